/*
 * Encodes a series of images into an animated GIF89a file. Start opens the file and writes the
 * signature. Each AddFrame draws its image onto a white canvas of the first frame's size, reduces
 * it to its own 256-entry palette and writes it as one image block. Finish writes the trailer and
 * closes the stream. Delay, repeat and quality live in fields that the write methods read. Repeat
 * only counts if it is set before the first AddFrame, because the loop block is written together
 * with the screen descriptor for that frame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace A5Model.GIFAnimation
{
    /// <summary>
    /// Writes an animated GIF (GIF89a): Start(file), the settings, AddFrame per image, Finish.
    /// Every frame gets its own palette of up to 256 colours (median cut). The first frame sets
    /// the size of the animation; later frames are drawn scaled to it.
    /// </summary>
    public class AnimatedGifEncoder
    {
        /// <summary>
        /// Null before Start and after Finish; AddFrame throws while it is null, and Finish then
        /// does nothing.
        /// </summary>
        private Stream output;
        private int width;
        private int height;
        private int delay;          // frame delay in 1/100 s
        private int repeat = -1;    // -1: play once, 0: loop forever, n: loop n times
        private int quality = 10;   // 1 (fast, every 20th pixel sampled) .. 20 (every pixel)
        private bool firstFrame = true;

        /// <summary> Creates the GIF file; it is complete after Finish. </summary>
        public void Start(string file)
        {
            this.output = new FileStream(file, FileMode.Create, FileAccess.Write, FileShare.None);
            // Resetting the flag lets a reused encoder take its size from the next first frame and
            // write a new screen descriptor for it.
            this.firstFrame = true;
            WriteString("GIF89a");
        }

        /// <summary> Frames per second; sets the delay of the following frames. </summary>
        public void SetFrameRate(float fps)
        {
            // Values of zero or below are ignored and keep the previous delay; for example 30 fps
            // gives 100/30 = 3.33, rounded to 3 hundredths of a second.
            if (fps > 0f)
                this.delay = (int)Math.Round(100f / fps);
        }

        /// <summary> 0 loops forever, -1 plays once, n loops n times. Must be set before the first frame. </summary>
        public void SetRepeat(int iter)
        {
            // Written later as a 16-bit little-endian number, so only the low 16 bits of the value
            // reach the file.
            this.repeat = iter;
        }

        /// <summary> Colour quality from 1 (fastest) to 20 (best). </summary>
        public void SetQuality(int quality)
        {
            // Clamped, so 0 becomes 1 and 25 becomes 20; Quantize turns it into a sampling step of
            // 21 - quality.
            this.quality = Math.Max(1, Math.Min(20, quality));
        }

        public void AddFrame(Image image)
        {
            if (image == null || this.output == null)
                throw new InvalidOperationException("AddFrame needs an image and a started encoder.");

            // The size must be set before GetPixels, which draws every frame into a bitmap of
            // exactly width x height.
            if (this.firstFrame)
            {
                this.width = image.Width;
                this.height = image.Height;
            }
            int[] pixels = GetPixels(image);
            byte[] palette;
            byte[] indexed = Quantize(pixels, out palette);

            // The logical screen descriptor must follow the signature before any other block, and
            // the NETSCAPE loop block must come before the first image.
            if (this.firstFrame)
            {
                WriteLogicalScreenDescriptor();
                if (this.repeat >= 0)
                    WriteNetscapeExtension();
                this.firstFrame = false;
            }
            // Every frame is written as a graphic control extension, an image descriptor, a local
            // colour table, and then the LZW data, in that order.
            WriteGraphicControlExtension();
            WriteImageDescriptor();
            // The palette is always 768 bytes, which matches the 256-entry size in the descriptor
            // flags; entries past the number of boxes stay zero.
            this.output.Write(palette, 0, palette.Length);
            // A minimum code size of 8 covers every possible byte index 0..255.
            new LzwEncoder(indexed, 8).Encode(this.output);
        }

        /// <summary> Writes the trailer and closes the file. </summary>
        public void Finish()
        {
            if (this.output == null)
                return;
            // 0x3B is the GIF trailer that ends the file.
            this.output.WriteByte(0x3B);
            this.output.Flush();
            this.output.Close();
            this.output = null;
        }

        private int[] GetPixels(Image image)
        {
            using (var bitmap = new Bitmap(this.width, this.height, PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(bitmap))
                {
                    // Transparent parts become white; a frame of the animation's size is copied pixel by pixel.
                    g.Clear(Color.White);
                    bool sameSize = image.Width == this.width && image.Height == this.height;
                    g.InterpolationMode = sameSize ? System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor : System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.Half;
                    g.DrawImage(image, new Rectangle(0, 0, this.width, this.height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                }
                // Rows are copied one at a time, because Stride may be larger than width*4; each
                // int then holds the pixel as 0xAARRGGBB.
                var data = bitmap.LockBits(new Rectangle(0, 0, this.width, this.height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                var pixels = new int[this.width * this.height];
                for (int y = 0; y < this.height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, pixels, y * this.width, this.width);
                bitmap.UnlockBits(data);
                return pixels;
            }
        }

        /// <summary>
        /// Builds a 256 entry palette (768 bytes) by median cut over the sampled pixels and maps
        /// every pixel to its nearest palette colour.
        /// </summary>
        private byte[] Quantize(int[] pixels, out byte[] palette)
        {
            // Quality 10 samples every 11th pixel, quality 20 samples every pixel, and quality 1
            // every 20th pixel.
            int step = 21 - this.quality;
            var samples = new List<int>(pixels.Length / step + 1);
            for (int i = 0; i < pixels.Length; i += step)
                samples.Add(pixels[i] & 0xFFFFFF);

            var boxes = new List<ColorBox> { new ColorBox(samples, 0, samples.Count) };
            // Repeatedly splits the box with the largest channel range among boxes holding more
            // than one sample, until 256 boxes exist or none can be split.
            while (boxes.Count < 256)
            {
                ColorBox widest = null;
                foreach (var box in boxes)
                    if (box.Count > 1 && (widest == null || box.Range > widest.Range))
                        widest = box;
                // If the widest splittable box has range 0, every box with several samples holds a
                // single colour, so splitting further would add nothing.
                if (widest == null || widest.Range == 0)
                    break;
                boxes.Remove(widest);
                boxes.AddRange(widest.Split());
            }

            palette = new byte[256 * 3];
            var colors = new int[boxes.Count];
            for (int i = 0; i < boxes.Count; i++)
            {
                // Each palette colour is the channel-wise mean of the samples in its box.
                colors[i] = boxes[i].Average();
                palette[i * 3] = (byte)(colors[i] >> 16);
                palette[i * 3 + 1] = (byte)(colors[i] >> 8);
                palette[i * 3 + 2] = (byte)colors[i];
            }

            // Maps each distinct colour once; every later pixel of the same colour reuses the
            // cached index.
            var cache = new Dictionary<int, byte>();
            var indexed = new byte[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                int c = pixels[i] & 0xFFFFFF;
                byte index;
                if (!cache.TryGetValue(c, out index))
                {
                    index = Nearest(colors, c);
                    cache[c] = index;
                }
                indexed[i] = index;
            }
            return indexed;
        }

        /// <summary>
        /// Linear search by squared RGB distance. Because the test is strict, a tie keeps the lower
        /// index. Only the box colours are searched, so the result is always below the box count.
        /// </summary>
        private static byte Nearest(int[] colors, int c)
        {
            int r = (c >> 16) & 0xFF, g = (c >> 8) & 0xFF, b = c & 0xFF;
            int best = 0, bestDist = int.MaxValue;
            for (int i = 0; i < colors.Length; i++)
            {
                int dr = ((colors[i] >> 16) & 0xFF) - r, dg = ((colors[i] >> 8) & 0xFF) - g, db = (colors[i] & 0xFF) - b;
                int dist = dr * dr + dg * dg + db * db;
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = i;
                }
            }
            return (byte)best;
        }

        private void WriteLogicalScreenDescriptor()
        {
            WriteShort(this.width);
            WriteShort(this.height);
            this.output.WriteByte(0x70); // no global colour table, 8 bit colour resolution
            this.output.WriteByte(0);    // background colour index
            this.output.WriteByte(0);    // no aspect ratio
        }

        /// <summary>
        /// Application extension with the 11-byte identifier "NETSCAPE2.0", followed by a 3-byte
        /// sub-block: a 1, then the 16-bit loop count, then a zero terminator.
        /// </summary>
        private void WriteNetscapeExtension()
        {
            this.output.WriteByte(0x21);
            this.output.WriteByte(0xFF);
            this.output.WriteByte(11);
            WriteString("NETSCAPE2.0");
            this.output.WriteByte(3);
            this.output.WriteByte(1);
            WriteShort(this.repeat);
            this.output.WriteByte(0);
        }

        private void WriteGraphicControlExtension()
        {
            this.output.WriteByte(0x21);
            this.output.WriteByte(0xF9);
            this.output.WriteByte(4);
            this.output.WriteByte(0x04); // dispose: leave in place, no transparency
            // Delay in hundredths, then transparent colour index 0, which is unused because the
            // flags set no transparency, and the block terminator.
            WriteShort(this.delay);
            this.output.WriteByte(0);
            this.output.WriteByte(0);
        }

        private void WriteImageDescriptor()
        {
            // 0x2C starts an image; it is placed at 0,0 and covers the full screen size.
            this.output.WriteByte(0x2C);
            WriteShort(0);
            WriteShort(0);
            WriteShort(this.width);
            WriteShort(this.height);
            this.output.WriteByte(0x87); // local colour table of 256 entries, not interlaced
        }

        /// <summary>
        /// Little-endian order; for example 300 is written as 0x2C, 0x01.
        /// </summary>
        private void WriteShort(int value)
        {
            this.output.WriteByte((byte)(value & 0xFF));
            this.output.WriteByte((byte)((value >> 8) & 0xFF));
        }

        private void WriteString(string s)
        {
            var bytes = Encoding.ASCII.GetBytes(s);
            this.output.Write(bytes, 0, bytes.Length);
        }

        /// <summary> A range of the sample list, split at the median of its widest channel. </summary>
        private class ColorBox
        {
            /// <summary>
            /// All boxes share one sample list and own disjoint index ranges [start, start+Count);
            /// Split reorders only its own range in place.
            /// </summary>
            private readonly List<int> samples;
            private readonly int start;
            public readonly int Count;
            public readonly int Range;
            private readonly int channel;

            public ColorBox(List<int> samples, int start, int count)
            {
                this.samples = samples;
                this.start = start;
                this.Count = count;
                int[] min = { 255, 255, 255 }, max = { 0, 0, 0 };
                for (int i = start; i < start + count; i++)
                    for (int ch = 0; ch < 3; ch++)
                    {
                        int v = (samples[i] >> (16 - ch * 8)) & 0xFF;
                        if (v < min[ch]) min[ch] = v;
                        if (v > max[ch]) max[ch] = v;
                    }
                // Range is the largest min-to-max spread of the three channels (0 red, 1 green, 2
                // blue); on a tie the earlier channel is kept. An empty box keeps range 0.
                for (int ch = 0; ch < 3; ch++)
                    if (count > 0 && max[ch] - min[ch] > this.Range)
                    {
                        this.Range = max[ch] - min[ch];
                        this.channel = ch;
                    }
            }

            public IEnumerable<ColorBox> Split()
            {
                int shift = 16 - this.channel * 8;
                this.samples.Sort(this.start, this.Count, Comparer<int>.Create((a, b) => ((a >> shift) & 0xFF).CompareTo((b >> shift) & 0xFF)));
                // Split between two different values next to the median, so that each part keeps
                // colours of its own: values up to the median go left, or below it if none are above.
                int end = this.start + this.Count;
                // Example: values 10,10,10,20 give median 10, so the split falls at index 3 (left
                // 3, right 1). Values 10,20,20,20 give median 20; the first loop reaches the end,
                // and the second loop stops at 1 (left 1, right 3). Since Quantize only splits
                // boxes with range above 0, both parts get at least one sample.
                int median = (this.samples[this.start + this.Count / 2] >> shift) & 0xFF;
                int split = this.start;
                while (split < end && ((this.samples[split] >> shift) & 0xFF) <= median)
                    split++;
                if (split == end)
                {
                    split = this.start;
                    while (((this.samples[split] >> shift) & 0xFF) < median)
                        split++;
                }
                return new[] { new ColorBox(this.samples, this.start, split - this.start), new ColorBox(this.samples, split, end - split) };
            }

            public int Average()
            {
                if (this.Count == 0)
                    return 0;
                long r = 0, g = 0, b = 0;
                for (int i = this.start; i < this.start + this.Count; i++)
                {
                    r += (this.samples[i] >> 16) & 0xFF;
                    g += (this.samples[i] >> 8) & 0xFF;
                    b += this.samples[i] & 0xFF;
                }
                // The per-channel integer mean, truncated and packed as 0xRRGGBB.
                return (int)(r / this.Count) << 16 | (int)(g / this.Count) << 8 | (int)(b / this.Count);
            }
        }

        /// <summary> GIF variant of LZW: variable code length up to 12 bits, data sub-blocks of up to 255 bytes. </summary>
        private class LzwEncoder
        {
            /// <summary>
            /// 4096 codes is the most that 12-bit codes can address.
            /// </summary>
            private const int MaxCode = 4096;
            private readonly byte[] data;
            private readonly int minCodeSize;
            private readonly byte[] block = new byte[255];
            private int blockLength;
            private int bitBuffer;
            private int bitCount;
            private Stream output;

            public LzwEncoder(byte[] data, int minCodeSize)
            {
                this.data = data;
                this.minCodeSize = minCodeSize;
            }

            public void Encode(Stream output)
            {
                this.output = output;
                output.WriteByte((byte)this.minCodeSize);

                // With a minimum code size of 8: clear is 256, end is 257, the first free code is
                // 258, and codes start 9 bits wide.
                int clearCode = 1 << this.minCodeSize;
                int endCode = clearCode + 1;
                int codeSize = this.minCodeSize + 1;
                int nextCode = endCode + 1;
                var table = new Dictionary<int, int>();

                WriteCode(clearCode, codeSize);
                // An empty frame keeps prefix -1, so only the clear and end codes are written.
                int prefix = this.data.Length > 0 ? this.data[0] : -1;
                for (int i = 1; i < this.data.Length; i++)
                {
                    int k = this.data[i];
                    // The key joins the current prefix code with the next byte; since a prefix is
                    // below 4096, the key fits in 20 bits.
                    int key = (prefix << 8) | k;
                    int code;
                    if (table.TryGetValue(key, out code))
                    {
                        prefix = code;
                        continue;
                    }
                    WriteCode(prefix, codeSize);
                    if (nextCode < MaxCode)
                    {
                        table[key] = nextCode++;
                        // The width grows once nextCode passes the current limit; for example,
                        // after code 512 is assigned at 9 bits, nextCode 513 is greater than 512,
                        // so 10 bits are used.
                        if (nextCode > (1 << codeSize) && codeSize < 12)
                            codeSize++;
                    }
                    else
                    {
                        // When the table is full, the clear code tells the decoder to start again,
                        // and the table and width are reset to match.
                        WriteCode(clearCode, codeSize);
                        table.Clear();
                        codeSize = this.minCodeSize + 1;
                        nextCode = endCode + 1;
                    }
                    prefix = k;
                }
                // The last open string has not been written yet.
                if (prefix >= 0)
                    WriteCode(prefix, codeSize);
                WriteCode(endCode, codeSize);
                // Remaining bits go out as one byte, with the unused high bits zero.
                if (this.bitCount > 0)
                    AddByte((byte)this.bitBuffer);
                FlushBlock();
                // A zero-length sub-block ends the image data.
                output.WriteByte(0); // block terminator
            }

            private void WriteCode(int code, int codeSize)
            {
                // Codes are packed starting at the low bits; at most 7 leftover bits plus a 12-bit
                // code fit easily in the int.
                this.bitBuffer |= code << this.bitCount;
                this.bitCount += codeSize;
                while (this.bitCount >= 8)
                {
                    AddByte((byte)(this.bitBuffer & 0xFF));
                    this.bitBuffer >>= 8;
                    this.bitCount -= 8;
                }
            }

            private void AddByte(byte b)
            {
                this.block[this.blockLength++] = b;
                // Data goes out in sub-blocks of at most 255 bytes, each preceded by its length
                // byte.
                if (this.blockLength == 255)
                    FlushBlock();
            }

            private void FlushBlock()
            {
                if (this.blockLength == 0)
                    return;
                this.output.WriteByte((byte)this.blockLength);
                this.output.Write(this.block, 0, this.blockLength);
                this.blockLength = 0;
            }
        }
    }
}
