using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace A5Model.Helper
{
    /// <summary>
    /// Reads image sizes and formats and writes resized copies of image files. The "enlarge" flag
    /// of the resize methods allows the copy to grow beyond the source; without it an image that
    /// already fits is copied at its own size.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary> Size of the image file in pixels. </summary>
        public static System.Windows.Size GetImagePixelSize(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var image = Image.FromStream(stream, false, false))
            {
                return new System.Windows.Size(image.Width, image.Height);
            }
        }

        /// <summary>
        /// File ending (with dot) of the format the file really holds, read from its first
        /// bytes; "" when the format is not known.
        /// </summary>
        public static string GetRealImageFormat(string path)
        {
            byte[] head = new byte[512];
            int count;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                count = stream.Read(head, 0, head.Length);

            if (StartsWith(head, count, 0x89, 0x50, 0x4E, 0x47))
                return ".png";
            if (StartsWith(head, count, 0xFF, 0xD8, 0xFF))
                return ".jpg";
            if (StartsWith(head, count, 0x47, 0x49, 0x46, 0x38))
                return ".gif";
            if (StartsWith(head, count, 0x42, 0x4D))
                return ".bmp";
            if (StartsWith(head, count, 0x49, 0x49, 0x2A, 0x00) || StartsWith(head, count, 0x4D, 0x4D, 0x00, 0x2A))
                return ".tif";
            if (StartsWith(head, count, 0x00, 0x00, 0x01, 0x00))
                return ".ico";
            string text = System.Text.Encoding.UTF8.GetString(head, 0, count);
            if (text.IndexOf("<svg", StringComparison.OrdinalIgnoreCase) >= 0)
                return ".svg";
            return "";
        }

        /// <summary>
        /// Writes a copy of src to dst that fits into maxWidth x maxHeight keeping the aspect
        /// ratio, in the file format of src. Returns the size of the copy.
        /// </summary>
        public static System.Windows.Size CreateResizedImage_KeepFileFormat(string src, string dst, double maxWidth, double maxHeight, bool enlarge = false)
        {
            using (var image = LoadImage(src))
            {
                var size = FitSize(image.Width, image.Height, maxWidth, maxHeight, enlarge);
                SaveResized(image, dst, (int)size.Width, (int)size.Height);
                return size;
            }
        }

        /// <summary>
        /// Writes a copy of src to dst stretched to width x height, in the file format of src.
        /// Without enlarge neither side grows beyond the source. Returns the size of the copy.
        /// </summary>
        public static System.Windows.Size CreateResizedImagStretch_KeepFileFormat(string src, string dst, double width, double height, bool enlarge)
        {
            using (var image = LoadImage(src))
            {
                int w = Math.Max(1, (int)Math.Round(enlarge ? width : Math.Min(width, image.Width)));
                int h = Math.Max(1, (int)Math.Round(enlarge ? height : Math.Min(height, image.Height)));
                SaveResized(image, dst, w, h);
                return new System.Windows.Size(w, h);
            }
        }

        /// <summary>
        /// Writes a copy of src to dst that fits into maxWidth x maxHeight keeping the aspect
        /// ratio, written with the given encoder. Returns the size of the copy.
        /// </summary>
        public static System.Windows.Size CreateResizedImage(string src, string dst, double maxWidth, double maxHeight, BitmapEncoder encoder, bool enlarge)
        {
            BitmapFrame frame;
            using (var stream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.Read))
                frame = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];

            var size = FitSize(frame.PixelWidth, frame.PixelHeight, maxWidth, maxHeight, enlarge);
            var scaled = new TransformedBitmap(frame, new ScaleTransform(size.Width / frame.PixelWidth, size.Height / frame.PixelHeight));
            encoder.Frames.Add(BitmapFrame.Create(scaled));
            using (var stream = new FileStream(dst, FileMode.Create))
                encoder.Save(stream);
            return size;
        }

        static System.Windows.Size FitSize(double width, double height, double maxWidth, double maxHeight, bool enlarge)
        {
            double scale = Math.Min(maxWidth / width, maxHeight / height);
            if (!enlarge && scale > 1)
                scale = 1;
            return new System.Windows.Size(Math.Max(1, Math.Round(width * scale)), Math.Max(1, Math.Round(height * scale)));
        }

        /// <summary> Loads the image into memory so that src stays free (dst may be the same file). </summary>
        static Image LoadImage(string path)
        {
            return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
        }

        static void SaveResized(Image image, string dst, int width, int height)
        {
            ImageFormat format = image.RawFormat;
            using (var bitmap = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                bitmap.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                using (var g = Graphics.FromImage(bitmap))
                using (var attributes = new ImageAttributes())
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    attributes.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(image, new Rectangle(0, 0, width, height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel, attributes);
                }
                // Formats that GDI+ cannot write (icons, metafiles) are written as PNG.
                bool canWrite = false;
                foreach (var codec in ImageCodecInfo.GetImageEncoders())
                    canWrite |= codec.FormatID == format.Guid;
                bitmap.Save(dst, canWrite ? format : ImageFormat.Png);
            }
        }

        static bool StartsWith(byte[] data, int count, params byte[] magic)
        {
            if (count < magic.Length)
                return false;
            for (int i = 0; i < magic.Length; i++)
                if (data[i] != magic[i])
                    return false;
            return true;
        }
    }
}
