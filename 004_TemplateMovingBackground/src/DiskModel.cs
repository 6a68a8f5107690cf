using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using A5Model.Model;

namespace TemplateMovingBackground
{
    /// <summary>
    /// JSON snapshot of the wizard: the banner size and plain copies of each slide and its texts.
    /// </summary>
    public class DiskModel : DiskModelBase
    {
        public System.Windows.Size dFormat { get; set; }
        public List<DSlide> dSlides { get; set; }

        public DiskModel()
        {
            dSlides = new List<DSlide>();
            // TypeName is this class's namespace, TemplateMovingBackground.
            TypeName = this.GetType().Namespace;
        }

        public void Save(string filename, WizardWindowViewModel vm)
        {
            // Only the size is stored; Load matches a format back by width and height.
            this.dFormat = vm.FormatChooserViewModel.SelectedFormat.Size;
            foreach (Slide slide in vm.SlideShow.Slides)
            {
                DSlide ds = new DSlide();
                ds.Overlays = slide.Overlays.Select(DOverlay.FromOverlay).ToList();
                ds.KlickURL = slide.KlickURL;
                ds.SourceFileName = slide.SourceFileName;
                this.dSlides.Add(ds);
            }

            // Encoding.UTF8 writes a byte order mark at the start of the file.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            System.IO.File.WriteAllText(filename, json, Encoding.UTF8);
        }

        /// <summary>
        /// Takes JSON text, not a file path. Loaded slides are appended to the show.
        /// </summary>
        public void Load(string json, WizardWindowViewModel vm)
        {
            DiskModel dm = Newtonsoft.Json.JsonConvert.DeserializeObject<DiskModel>(json);

            var format = vm.FormatChooserViewModel.AllFormats.Where(f => f.Size.Width == dm.dFormat.Width
                && f.Size.Height == dm.dFormat.Height).FirstOrDefault();
            if (format != null)
                vm.FormatChooserViewModel.SelectedFormat = format;

            foreach (DSlide dslide in dm.dSlides)
            {
                vm.SlideShow.Slides.Add(dslide.ToSlide());
            }

            if (vm.SlideShow.Slides.Count > 0) vm.SlideShow.SelectedSlide = vm.SlideShow.Slides[0];
        }

        /// <summary>
        /// Serializable copy of a Slide.
        /// </summary>
        public class DSlide
        {
            public List<DOverlay> Overlays { get; set; }
            public string KlickURL { get; set; }
            public Uri SourceFileName { get; set; }

            public Slide ToSlide()
            {
                Slide sl = new Slide();
                foreach (var doverlay in this.Overlays)
                {
                    sl.Overlays.Add(doverlay.ToOverlay());
                }
                sl.KlickURL = this.KlickURL;
                sl.SourceFileName = this.SourceFileName;
                return sl;
            }
        }

        /// <summary>
        /// Serializable copy of an Overlay, field for field.
        /// </summary>
        public class DOverlay
        {
            public string Font { get; set; }
            public double FontSize { get; set; }
            public string ForeColor { get; set; }
            public string KlickURL { get; set; }
            public string Text { get; set; }
            public int DisplayDuration { get; set; }

            public static DOverlay FromOverlay(Overlay ov)
            {
                return new DOverlay() { Font = ov.Font, FontSize = ov.FontSize, ForeColor = ov.ForeColor, KlickURL = ov.KlickURL, Text = ov.Text, DisplayDuration = ov.DisplayDuration };
            }

            public Overlay ToOverlay()
            {
                return new Overlay() { Font = this.Font, FontSize = this.FontSize, ForeColor = this.ForeColor, KlickURL = this.KlickURL, Text = this.Text, DisplayDuration = this.DisplayDuration };
            }
        }
    }
}
