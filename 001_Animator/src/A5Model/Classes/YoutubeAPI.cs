/*
 * Finds a YouTube video's thumbnail size through the YouTube Data API v3 and returns it as a
 * height-to-width ratio. A caller gets the id from a watch or short link with GetVideoIdFromURL,
 * and GetVideoInfo passes it to GetVideoSnippetInfo. That method deserializes the JSON into the
 * lowercase nested classes at the end, whose names match the JSON keys. Failures are logged and
 * returned as null or an empty id instead of being thrown.
 */
using Animator.Classes;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace A5Model.Classes
{
    public class ClientProduct
    {
        public int ProductNr { get; set; }

        public string MainVersion { get; set; }

        public string Version { get; set; }

        public int TrialDaysLeft { get; set; }

        public bool IsLicensed { get; set; }

        public string Language { get; set; }
    }

    public class DownloadStringTaskAsyncExProgress
    {
        public int ProgressPercentage { get; set; }

        public string Text { get; set; }
    }
    
    public class YoutubeAPI
    {
        private const string googleApiKey = "YOUR_GOOGLE_API_KEY";

        public static async Task<YoutubeResponse> GetVideoSnippetInfo(string videoId)
        {
            try
            {
                // The base address comes from the "YoutubeApiUrl" app setting, with the public
                // Google host as the fallback when it is unset.
                var client = new RestClient(System.Configuration.ConfigurationManager.AppSettings["YoutubeApiUrl"] ?? "https://www.googleapis.com");
                // The fields filter keeps only items/snippet/thumbnails in the reply, so the
                // classes below model only that path.
                var request = new RestRequest($"youtube/v3/videos?id={videoId}&key={googleApiKey}&part=snippet&fields=items/snippet/thumbnails", RestSharp.Method.GET);
                request.RequestFormat = DataFormat.Json;
                var jsonResponse = await client.ExecuteTaskAsync(request);
                var json = jsonResponse.Content;
                return JsonConvert.DeserializeObject<YoutubeResponse>(json);
            }
            catch(Exception ex)
            {
                Logger.LogError(ex, false, "");
            }
            // Reached only after an exception, so callers must allow for null, as GetVideoInfo
            // does with its ?. chain.
            return null;
            
        }

        public static string GetVideoIdFromURL(string url)
        {
            try
            {
                if (string.IsNullOrEmpty(url))
                    return "";

                string videoId = "";
                
                // A relative or malformed string makes the Uri constructor throw, which the catch
                // turns into "".
                Uri myUri = new Uri(url);
                if (url.Contains("www.youtube.com/watch"))
                {
                    videoId = System.Web.HttpUtility.ParseQueryString(myUri.Query).Get("v");
                }
                else if (url.StartsWith("https://youtu.be"))
                {
                    videoId = myUri.LocalPath.Trim('/'); //short youtube url
                }
                return videoId;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, false, "Error while getting video id from youtube URL: " + url);
                return "";
            }
        }

        public async static Task<double> GetVideoInfo(string videoId)
        {
            YoutubeResponse info = await GetVideoSnippetInfo(videoId);
            Thumbnails thumbnails = info?.items?.FirstOrDefault()?.snippet?.thumbnails;

            
            // These defaults apply when the request failed or no thumbnail came back, and they
            // give 720/1280 = 0.5625.
            double w = 1280;
            double h = 720;
            // Sizes are tried from largest to smallest, and the first one present wins.
            if (thumbnails?.maxres != null)
            {
                w = thumbnails.maxres.width;
                h = thumbnails.maxres.height;
            }
            else if (thumbnails?.standard != null)
            {
                w = thumbnails.standard.width;
                h = thumbnails.standard.height;
            }
            else if (thumbnails?.high != null)
            {
                w = thumbnails.high.width;
                h = thumbnails.high.height;
            }
            else if (thumbnails?.medium != null)
            {
                w = thumbnails.medium.width;
                h = thumbnails.medium.height;
            }
            else if (thumbnails?.@default != null)
            {
                w = thumbnails.@default.width;
                h = thumbnails.@default.height;
            }
            return h/w;
        }
    }

    public class Thumbnail
    {
        public string url { get; set; }
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Thumbnails
    {
        /// <summary>
        /// The @ escapes the C# keyword so the property still binds to the JSON key "default".
        /// </summary>
        public Thumbnail @default { get; set; }
        public Thumbnail medium { get; set; }
        public Thumbnail high { get; set; }
        public Thumbnail standard { get; set; }
        public Thumbnail maxres { get; set; }
    }

    public class Snippet
    {
        public Thumbnails thumbnails { get; set; }
    }

    public class Item
    {
        public Snippet snippet { get; set; }        
    }

    public class YoutubeResponse
    {
        public List<Item> items { get; set; }
    }
}
