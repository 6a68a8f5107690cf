/*
 * Saves a slide show to a JSON file and rebuilds one from JSON text. Save copies the stage size
 * and every slide's properties into flat DSlide records on this instance, then serializes the
 * whole object and writes it as UTF-8. Load deserializes a separate DiskModel and turns the stored
 * size into a stage rectangle. For each record it regenerates the thumbnail and the stage-sized
 * image from the slide's source file, then appends the rebuilt slide to the given SlideShow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows;
using A5Model.Helper;
using System.Windows.Media.Imaging;
using Newtonsoft.Json;

namespace TemplateSlideShow
{
    /// <summary>
    /// Flattened json version of a the slide object
    /// </summary>
    public class DiskModel : A5Model.Model.DiskModelBase
    {
        public DiskModel()
        {
            dSlides = new List<DSlide>();
            TypeName = this.GetType().Namespace;
        }
        public Size dFormat { get; set; } // format of the slideshow

        public List<DSlide> dSlides { get; set; }

        public class DSlide
        {
            /// <summary>
            /// Stored FileName and ThumbName are ignored here: both images are recreated from
            /// SourceFileName, so that source file must still exist.
            /// </summary>
            public Slide ToSlide(double stageWidth, double stageHeight)
            {
                var slide = new Slide();
                slide.IsSelected = IsSelected;
                slide.SortNum = SortNum;
                slide.SourceFileName = SourceFileName;
                slide.Title = Title;
                // Each call makes new GUID-named temp files, so loading the same record twice
                // gives distinct paths. The thumbnail is a 100 by 75 PNG.
                slide.ThumbName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
                ImageHelper.CreateResizedImage(SourceFileName, slide.ThumbName, 100, 75, new PngBitmapEncoder(), false);

                slide.FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".jpg");
                // ResultingSize takes the size the helper reports for the stage-sized JPEG, not
                // the size that was saved.
                slide.ResultingSize = ImageHelper.CreateResizedImage(SourceFileName, slide.FileName, stageWidth, stageHeight, new JpegBitmapEncoder(), false);

                return slide;
            }

            public bool IsSelected { get; set; }
            public string FileName { get; set; }
            public Size ResultingSize { get; set; }
            public int SortNum { get; set; }
            public string SourceFileName { get; set; }
            public string ThumbName { get; set; }
            public string Title { get; set; }
        }

        public void Save(string filename, SlideShow slideShow, Rect rect)
        {
            // Only the size is kept. The rectangle's position is not written.
            this.dFormat = rect.Size;

            foreach (var slide in slideShow.Slides)
            {
                DSlide dSlide = new DSlide();
                dSlide.FileName = slide.FileName;
                dSlide.IsSelected = slide.IsSelected;
                dSlide.ResultingSize = slide.ResultingSize;
                dSlide.SortNum = slide.SortNum;
                dSlide.SourceFileName = slide.SourceFileName;
                dSlide.ThumbName = slide.ThumbName;
                dSlide.Title = slide.Title;
                this.dSlides.Add(dSlide);
            }

            var json = JsonConvert.SerializeObject(this);
            File.WriteAllText(filename, json, Encoding.UTF8);
        }

        public void Load(string json, SlideShow slideShow, out Rect rect)
        {
            // The argument is JSON text, not a file path. It is read into a new instance, so this
            // object's fields stay as they were.
            var dThis = JsonConvert.DeserializeObject<DiskModel>(json);
            // Rect built from a Size has X and Y at 0, so a saved 800 by 600 stage loads as
            // (0,0,800,600).
            rect = new Rect(dThis.dFormat);

            foreach (var dSlide in dThis.dSlides)
            {
                Slide slide = dSlide.ToSlide(rect.Width, rect.Height);

                // Slides are appended, so slides already in the collection are kept.
                slideShow.Slides.Add(slide);
            }
        }
    }
}
