/*
 * Tests the GIF encoder, the image resizing helper, add-on licensing, stored licence input and
 * YouTube id parsing, all against real files. Each test writes files under names made unique with
 * a GUID and deletes them in a finally block, so a failed assertion leaves nothing behind. The GIF
 * tests read the output back in two ways: through System.Drawing to check size, frame count and
 * pixels, and as raw bytes to check the loop and delay fields of the file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using A5Model.AddOnLicensing;
using A5Model.GIFAnimation;
using A5Model.Helper;
using Xunit;

namespace Animator.Tests
{
    public class A5CoreTests
    {
        /// <summary>
        /// The GUID in "N" format is 32 hex digits without hyphens, so names never clash between
        /// tests or runs; the ending must include its dot.
        /// </summary>
        static string TempFile(string ending)
        {
            return Path.Combine(Path.GetTempPath(), "a5test_" + Guid.NewGuid().ToString("N") + ending);
        }

        [Fact]
        public void GifEncoderWritesAnimationThatSystemDrawingReadsBack()
        {
            string file = TempFile(".gif");
            var colors = new[] { Color.Red, Color.Lime, Color.Blue };
            try
            {
                var enc = new AnimatedGifEncoder();
                enc.Start(file);
                enc.SetFrameRate(10);
                enc.SetRepeat(0);
                enc.SetQuality(20);
                // Each frame is filled with one solid colour and disposed right after AddFrame, so
                // the encoder must have read its pixels by the time AddFrame returns.
                foreach (var c in colors)
                    using (var frame = new Bitmap(40, 30))
                    {
                        using (var g = Graphics.FromImage(frame))
                            g.Clear(c);
                        enc.AddFrame(frame);
                    }
                enc.Finish();

                // Image.FromFile keeps the file locked until it is disposed, so this block must
                // close before File.Delete in the finally block runs.
                using (var gif = Image.FromFile(file))
                {
                    Assert.Equal(ImageFormat.Gif.Guid, gif.RawFormat.Guid);
                    Assert.Equal(new Size(40, 30), gif.Size);
                    Assert.Equal(3, gif.GetFrameCount(FrameDimension.Time));
                    for (int i = 0; i < colors.Length; i++)
                    {
                        // SelectActiveFrame switches the image to frame i, and new Bitmap(gif)
                        // copies that frame; the centre pixel must match its colour exactly, so
                        // red, lime and blue have to survive quantisation unchanged.
                        gif.SelectActiveFrame(FrameDimension.Time, i);
                        using (var copy = new Bitmap(gif))
                            Assert.Equal(colors[i].ToArgb(), copy.GetPixel(20, 15).ToArgb());
                    }
                }
                // 10 frames per second: 10/100 s per frame; loop count 0 = forever.
                byte[] bytes = File.ReadAllBytes(file);
                // Code page 28591 is ISO-8859-1, which maps every byte to the character with the
                // same value, so string indices equal byte offsets in the file.
                string text = System.Text.Encoding.GetEncoding(28591).GetString(bytes);
                int netscape = text.IndexOf("NETSCAPE2.0", StringComparison.Ordinal);
                Assert.True(netscape > 0);
                // After the 11 characters of "NETSCAPE2.0" come the sub-block size (+11) and the
                // sub-block id (+12), then the little-endian loop count at +13 and +14.
                Assert.Equal(0, bytes[netscape + 13] | bytes[netscape + 14] << 8);
                // 0x21 0xF9 0x04 opens a graphic control extension with a block size of 4; the
                // packed flags are at +3 and the little-endian delay in hundredths of a second is
                // at +4 and +5. IndexOf finds only the first one, which belongs to the first
                // frame.
                int gce = text.IndexOf("\x21\xF9\x04", StringComparison.Ordinal);
                Assert.Equal(10, bytes[gce + 4] | bytes[gce + 5] << 8);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void GifEncoderKeepsEveryPixelOfANoisyFrameAndPlaysOnceWithoutLoopBlock()
        {
            // 200 colours in random order: more than 4096 LZW codes (table reset) and an exact palette.
            string file = TempFile(".gif");
            // The fixed seed gives the same palette and the same pixel layout on every run, so a
            // failure can be reproduced.
            var rnd = new Random(7);
            var palette = new Color[200];
            for (int i = 0; i < palette.Length; i++)
                palette[i] = Color.FromArgb(rnd.Next(256), rnd.Next(256), rnd.Next(256));
            try
            {
                // 128 × 96 = 12288 pixels, each taking one of the 200 colours at random.
                using (var frame = new Bitmap(128, 96))
                {
                    for (int y = 0; y < frame.Height; y++)
                        for (int x = 0; x < frame.Width; x++)
                            frame.SetPixel(x, y, palette[rnd.Next(palette.Length)]);

                    var enc = new AnimatedGifEncoder();
                    enc.Start(file);
                    enc.SetRepeat(-1);
                    enc.SetQuality(20);
                    enc.AddFrame(frame);
                    enc.Finish();

                    // new Bitmap(file) loads the first frame; every pixel is compared as ARGB with
                    // the source, so a single wrong palette entry or code fails the test.
                    using (var gif = new Bitmap(file))
                        for (int y = 0; y < frame.Height; y++)
                            for (int x = 0; x < frame.Width; x++)
                                Assert.Equal(frame.GetPixel(x, y).ToArgb(), gif.GetPixel(x, y).ToArgb());
                }
                // ASCII decoding turns bytes above 127 into '?', but the identifier is plain
                // ASCII, so it would still be found if the block had been written.
                Assert.DoesNotContain("NETSCAPE2.0", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(file)));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ImageHelperResizesIntoTheBoxKeepingAspectRatioAndFormat()
        {
            string src = TempFile(".png");
            string dst = TempFile(".png");
            string small = TempFile(".png");
            try
            {
                using (var bmp = new Bitmap(400, 200))
                    bmp.Save(src, ImageFormat.Png);

                // A 400 × 200 image in a 100 × 100 box scales by min(100/400, 100/200) = 0.25,
                // giving 100 × 50; the returned size and the written file must agree.
                var size = ImageHelper.CreateResizedImage_KeepFileFormat(src, dst, 100, 100);
                Assert.Equal(100, size.Width);
                Assert.Equal(50, size.Height);
                var written = ImageHelper.GetImagePixelSize(dst);
                Assert.Equal(100, written.Width);
                Assert.Equal(50, written.Height);
                Assert.Equal(".png", ImageHelper.GetRealImageFormat(dst));

                // The box limits by height here; without enlarge a smaller box side never grows the image.
                size = ImageHelper.CreateResizedImage_KeepFileFormat(src, small, 10000, 40, false);
                // 10000 × 40 box: the factor is min(25, 0.2) = 0.2, giving 80 × 40.
                Assert.Equal(80, size.Width);
                Assert.Equal(40, size.Height);
                // 10000 × 800 box: the factor would be 4, but with enlarge false the image keeps
                // its 400 × 200.
                size = ImageHelper.CreateResizedImage_KeepFileFormat(src, small, 10000, 800, false);
                Assert.Equal(400, size.Width);
                // With enlarge true the same box scales by 4 to 1600 × 800, and the file written
                // has that height.
                size = ImageHelper.CreateResizedImage_KeepFileFormat(src, small, 10000, 800, true);
                Assert.Equal(1600, size.Width);
                Assert.Equal(800, ImageHelper.GetImagePixelSize(small).Height);
            }
            finally
            {
                File.Delete(src);
                File.Delete(dst);
                File.Delete(small);
            }
        }

        [Fact]
        public void AddOnLicensingIsLockedWithoutUnlockFileAndWithAWrongOne()
        {
            // A GUID in the product name keeps this test from seeing licensing state left behind
            // by other runs.
            var licensing = new A5Model.AddOnLicensing.AddOnLicensing("A5Test" + Guid.NewGuid().ToString("N"), 100, "1.0", "1");
            // The folder the test expects the licensing to write to, under local application data
            // and named after the product; it is removed afterwards if it exists.
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "talbelio\\" + licensing.ProductName + " Version 1");
            try
            {
                Assert.False(licensing.CheckIsUnlocked());

                bool changed = false;
                licensing.LicenseChanged += (s, e) => changed = true;
                // A made-up code still raises LicenseChanged, but must not unlock the
                // installation.
                licensing.UnlockInstallation("0123456789ABCDEF");
                Assert.True(changed);
                Assert.False(licensing.CheckIsUnlocked());
            }
            finally
            {
                if (Directory.Exists(dir))
                    Directory.Delete(dir, true);
            }
        }
        [Fact]
        public void LicenseInputSavesAndLoadsItsFields()
        {
            string program = "A5Test " + Guid.NewGuid().ToString("N");
            // The test predicts the file that Save writes: "license input " plus the program name,
            // lower-cased, with spaces turned into underscores, in the data directory.
            string file = Path.Combine(Animator.Classes.StorageHelper.GetDataDir(), ("license input " + program).ToLower().Replace(" ", "_"));
            try
            {
                // Loading a program that was never saved gives an empty code and an unset unlock
                // flag.
                var fresh = LicenseInput.Load(program);
                Assert.Equal("", fresh.LicenseCode);
                Assert.False(fresh.SuccessUnlock);

                var input = new LicenseInput { LicenseCode = "ABCD-1234", Email = "a@b.example", Vorname = "Eva", Nachname = "Muster", SuccessUnlock = true };
                input.Save(program);
                var loaded = LicenseInput.Load(program);
                Assert.Equal("ABCD-1234", loaded.LicenseCode);
                Assert.Equal("a@b.example", loaded.Email);
                Assert.Equal("Eva", loaded.Vorname);
                Assert.Equal("Muster", loaded.Nachname);
                Assert.True(loaded.SuccessUnlock);
                // SuccessUnlockAndVerify is never set here and must still read false after the
                // round trip.
                Assert.False(loaded.SuccessUnlockAndVerify);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("https://www.youtube.com/watch?v=dQw4w9WgXcQ&t=42s", "dQw4w9WgXcQ")]
        [InlineData("https://youtu.be/dQw4w9WgXcQ", "dQw4w9WgXcQ")]
        [InlineData("https://video.example/watch?v=dQw4w9WgXcQ", "")]
        public void YoutubeApiReadsTheVideoIdFromLongAndShortUrls(string url, string id)
        {
            // The third case has a v parameter on a host other than YouTube and must give an empty
            // string.
            Assert.Equal(id, A5Model.Classes.YoutubeAPI.GetVideoIdFromURL(url));
        }
    }
}
