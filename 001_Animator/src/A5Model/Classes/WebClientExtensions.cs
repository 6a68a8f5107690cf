/*
 * Both methods download a URL through the client's read stream in 1 KB chunks, one returning a
 * string and one a byte array. After each chunk they send a percentage to an optional progress
 * sink. The total comes from the Content-Length header, and when that header is missing or
 * unparsable the percentage stays 0.
 */
using System.Net;
using System.Threading.Tasks;
using System.IO;
using System;




namespace A5Model.Classes
{
    public static class WebClientExtensions
    {
        /// <summary>
        /// Reads the response in 1 KB chunks, decoding them with one decoder of the client's
        /// encoding so a character split between chunks stays whole, and reports each chunk's
        /// text with the percentage. Progress may be null.
        /// </summary>
        public static async Task<string> DownloadStringTaskAsyncEx(this WebClient wc, string url
            , IProgress<DownloadStringTaskAsyncExProgress> progress)
        {
            var totalRead = 0;

            var result = string.Empty;

            using (var stream = await wc.OpenReadTaskAsync(url))
            {
                var totalSize = -1;
                // TryParse sets totalSize to 0 on failure rather than leaving it at -1, so the
                // later <= 0 check covers both a missing header and a zero length.
                int.TryParse(wc.ResponseHeaders[HttpResponseHeader.ContentLength], out totalSize);
                //  reporting progress
                var buffer = new byte[1024];
                var decoder = wc.Encoding.GetDecoder();
                // Sizing by GetMaxCharCount means the decoded characters of any one chunk fit in
                // this buffer. It can be reused on each pass because each chunk's string is copied
                // out before the next read.
                var charBuffer = new char[wc.Encoding.GetMaxCharCount(buffer.Length)];

                while (true)
                {
                    var read = await stream.ReadAsync(buffer, 0, buffer.Length);

                    if (read == 0)
                    {
                        // This flush call passes no new bytes and emits any bytes the decoder
                        // still holds from an incomplete trailing sequence.
                        result += new string(charBuffer, 0, decoder.GetChars(buffer, 0, 0, charBuffer, 0, true));
                        await Task.Yield();
                        break; // download finished
                    }

                    //  getting our string
                    var data = new string(charBuffer, 0, decoder.GetChars(buffer, 0, read, charBuffer, 0));

                    totalRead += read;

                    result += data;

                    if (progress != null)
                    {
                        var progressReport = new DownloadStringTaskAsyncExProgress();
                        // Using 100L makes the product a long, so 100 * totalRead cannot overflow
                        // an int. For example, 512 of 2048 bytes gives 25.
                        progressReport.ProgressPercentage = totalSize <= 0 ? 0 : (int)(100L * totalRead / totalSize);
                        progressReport.Text = data;
                        progress.Report(progressReport);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// This method runs the same loop as the string version, but it collects raw bytes in a
        /// MemoryStream. Its progress reports set only the percentage and leave Text unset.
        /// </summary>
        public static async Task<byte[]> DownloadBinaryTaskAsyncEx(this WebClient wc, string url
            , IProgress<DownloadStringTaskAsyncExProgress> progress)
        {
            var totalRead = 0;
            byte[] Output;
            using (var stream = await wc.OpenReadTaskAsync(url))
            {
                var totalSize = -1;
                int.TryParse(wc.ResponseHeaders[HttpResponseHeader.ContentLength], out totalSize);

                using (var result = new MemoryStream())
                {
                    //  reporting progress
                    var buffer = new byte[1024];

                    while (true)
                    {
                        var read = await stream.ReadAsync(buffer, 0, buffer.Length);

                        if (read == 0)
                        {
                            await Task.Yield();
                            break; // download finished
                        }
                        // Only the bytes actually read are written, because ReadAsync may fill the
                        // buffer partially.
                        result.Write(buffer, 0, read);
                        totalRead += read;

                        if (progress != null)
                        {
                            var progressReport = new DownloadStringTaskAsyncExProgress();
                            progressReport.ProgressPercentage = totalSize <= 0 ? 0 : (int)(100L * totalRead / totalSize);
                            progress.Report(progressReport);
                        }
                    }
                    // ToArray copies the bytes out before the using block disposes the
                    // MemoryStream.
                    Output = result.ToArray();
                }
            }
            return Output;
        }
    }
}
