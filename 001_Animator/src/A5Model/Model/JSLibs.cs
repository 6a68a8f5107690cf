using System;
using System.IO;
using System.Text;

namespace A5Model.Model
{
    /// <summary> The runtime files a web page of a project loads, embedded in this assembly (folder Model\JSLibs). </summary>
    public class JSLibs
    {
        /// <summary> jQuery 3.3.1 (npm jquery@3.3.1, dist/jquery.min.js). </summary>
        public static readonly JSLibs Jquery_3_3_1 = new JSLibs("jquery-3.3.1.min.js");

        /// <summary> spin.js 2.3.2 (npm spin.js@2.3.2, spin.min.js), the preload spinner. </summary>
        public static readonly JSLibs SpinJS = new JSLibs("spin.min.js");

        /// <summary> Own jQuery plugin that shows a list of texts one after the other. </summary>
        public static readonly JSLibs JQ_Textualizer = new JSLibs("jquery.textualizer.js");

        /// <summary> Own feature detection (window.Modernizr). </summary>
        public static readonly JSLibs Modernizr = new JSLibs("modernizr.js");

        /// <summary> Style sheet of the runtime. </summary>
        public static readonly JSLibs WACSS = new JSLibs("wa_runtime.css");

        /// <summary> The runtime that plays the stage script. </summary>
        public static readonly JSLibs WAJS = new JSLibs("wa_runtime.js");

        /// <summary> Poster shown by video elements before they play (blank). </summary>
        public static readonly JSLibs VideoPng = new JSLibs("video.png");

        private JSLibs(string name)
        {
            this.Name = name;
        }

        /// <summary> File name of this file in the output folder. </summary>
        public string Name { get; private set; }

        /// <summary> Writes this file into the given folder, which is created if needed. </summary>
        public void CopyTo(string dir)
        {
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            using (Stream source = OpenResource())
            using (FileStream target = new FileStream(Path.Combine(dir, this.Name), FileMode.Create, FileAccess.Write))
            {
                source.CopyTo(target);
            }
        }

        /// <summary> Returns the content of this (text) file. </summary>
        public string GetContent()
        {
            using (StreamReader reader = new StreamReader(OpenResource(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        private Stream OpenResource()
        {
            string resourceName = typeof(JSLibs).FullName + "." + this.Name;
            Stream stream = typeof(JSLibs).Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
                throw new FileNotFoundException("Embedded runtime file missing", resourceName);
            return stream;
        }
    }
}
