/*
 * Saves and restores a slide show as JSON through Json.NET, using DiskModel and its nested DSlide
 * and DOverlay classes as a plain snapshot of the wizard's view models. Save copies the selected
 * format size, the click URL and the source file, plus one DSlide per slide that holds DOverlay
 * copies of its overlays, then writes the whole object as UTF-8 text. Load deserializes a new
 * DiskModel and rebuilds Slide and Overlay objects from it through ToSlide and ToOverlay, pushing
 * them into the given view model. Property names serve as JSON keys, so renaming one changes the
 * file layout, and values under the old key are ignored on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using A5Model.Model;
using Newtonsoft.Json;
using System.Windows;
using System.Collections.ObjectModel;
using System.IO;

namespace TemplateOverlays
{
    public class DiskModel : DiskModelBase
    {
        public DiskModel()
        {
            dSlides = new List<DSlide>();
            // Stores the namespace of the runtime type, here TemplateOverlays, in the base class's
            // TypeName, so it is written into every saved file.
            TypeName = this.GetType().Namespace;
        }

        /// <summary>
        /// Requires a selected format, because SelectedFormat.Size is read directly.
        /// </summary>
        public void Save(string filename, WizardWindowViewModel vm)
        {
            this.dFormat = vm.FormatChooserViewModel.SelectedFormat.Size;
            this.KlickURL = vm.SlideShow.KlickURL;
            this.SourceFileName = vm.SlideShow.SourceFileName;

            // Each call appends to dSlides, and only the constructor creates that list empty.
            foreach (Slide slide in vm.SlideShow.Slides)
            {
                DSlide dSlide = new DSlide();
                dSlide.Overlays = DSlide.DOverlayFromOverlays(slide.Overlays);
                dSlide.DisplayDuration = slide.DisplayDuration;
                dSlide.IsSelected = slide.IsSelected;
                dSlide.Transition = slide.Transition;

                dSlides.Add(dSlide);
            }


            // Serialize the DiskModel with JSON
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            // File.WriteAllText replaces any existing file at that path.
            System.IO.File.WriteAllText(filename, json, Encoding.UTF8);


        }

        /// <summary>
        /// The format is matched by exact width and height; if none matches, the current format
        /// stays. Loaded slides are added after any slides the show already holds, and the first
        /// slide in the show is then selected.
        /// </summary>
        public void Load(string json, WizardWindowViewModel vm)
        {
            // Deserialize the DiskModel with JSON
            DiskModel dm = JsonConvert.DeserializeObject<DiskModel>(json);

            // Sets the values in the WizardWindowViewModel

            var format = vm.FormatChooserViewModel.AllFormats.Where(f => f.Size.Width == dm.dFormat.Width && f.Size.Height == dm.dFormat.Height).FirstOrDefault();
            // For example, a saved 336 x 280 matches Large rect, and assigning it runs
            // SelectedFormat's setter, which also updates IsLandscape and IsSquare.
            if (format != null)
                vm.FormatChooserViewModel.SelectedFormat = format;
            // Values come from dm, the freshly deserialized object; the fields of this instance
            // are left unchanged by Load.
            vm.SlideShow.KlickURL = dm.KlickURL;
            vm.SlideShow.SourceFileName = dm.SourceFileName;

            foreach (DSlide dSlide in dm.dSlides)
            {
                // ToSlide builds a new Slide with its own Overlays collection and adds one Overlay
                // per saved DOverlay.
                Slide slide = dSlide.ToSlide();
                vm.SlideShow.Slides.Add(slide);
            }
            // Selecting the first slide runs SlideShow.SelectedSlide's loop, which may overwrite
            // the IsSelected values restored from the file; if that slide was already selected,
            // the setter returns early and the loop does not run.
            if (vm.SlideShow.Slides.Count > 0) vm.SlideShow.SelectedSlide = vm.SlideShow.Slides[0];
        }

        /// <summary>
        /// Saved under the key dFormat, and only its Width and Height are compared when loading.
        /// </summary>
        public Size dFormat { get; set; }
        public string KlickURL { get; set; }
        public Uri SourceFileName { get; set; }
        public List<DSlide> dSlides { get; set; }

        public class DSlide
        {
            /// <summary>
            /// Returns a new list with one DOverlay per overlay, in the same order; an empty
            /// collection gives an empty list.
            /// </summary>
            public static List<DOverlay> DOverlayFromOverlays(ObservableCollection<Overlay> overlays)
            {
                List<DOverlay> dOverlays = new List<DOverlay>();
                foreach (Overlay ov in overlays)
                {
                    dOverlays.Add(DOverlay.FromOverlay(ov));
                }
                return dOverlays;
            }

            public List<DOverlay> Overlays { get; set; }
            public int DisplayDuration { get; set; }
            public bool IsSelected { get; set; }
            public string Transition { get; set; }

            public Slide ToSlide()
            {
                Slide slide = new Slide();
                foreach (DOverlay ov in this.Overlays)
                {
                    slide.Overlays.Add(ov.ToOverlay());
                }
                slide.DisplayDuration = this.DisplayDuration;
                slide.IsSelected = this.IsSelected;
                slide.Transition = this.Transition;
                return slide;
            }
        }

        /// <summary>
        /// A flat copy of the Overlay properties that are saved; FromOverlay and ToOverlay must
        /// list the same members, or a property is lost in one direction.
        /// </summary>
        public class DOverlay
        {
            public int AniDurationIn { get; set; }
            public string Font { get; set; }
            public double FontSize { get; set; }
            public string ForeColor { get; set; }
            public bool IsSelected { get; set; }
            public string KlickURL { get; set; }
            public string Text { get; set; }
            public Size ImagePixelSize { get; set; }
            public Uri ImageSource { get; set; }
            public bool IsImage { get; set; }
            public bool IsText { get; set; }
            public Thickness Margin { get; set; }

            public static DOverlay FromOverlay(Overlay ov)
            {
                DOverlay dOv = new DOverlay();
                dOv.AniDurationIn = ov.AniDurationIn;
                dOv.Font = ov.Font;
                dOv.FontSize = ov.FontSize;
                dOv.ForeColor = ov.ForeColor;
                dOv.IsSelected = ov.IsSelected;
                dOv.KlickURL = ov.KlickURL;
                dOv.Text = ov.Text;
                dOv.ImagePixelSize = ov.ImagePixelSize;
                dOv.ImageSource = ov.ImageSource;
                dOv.IsImage = ov.IsImage;
                dOv.IsSelected = ov.IsSelected;
                dOv.IsText = ov.IsText;
                dOv.Margin = ov.Margin;
                return dOv;
            }

            public Overlay ToOverlay()
            {
                Overlay ov = new Overlay();
                ov.AniDurationIn = this.AniDurationIn;
                ov.Font = this.Font;
                ov.FontSize = this.FontSize;
                ov.ForeColor = this.ForeColor;
                ov.IsSelected = this.IsSelected;
                ov.KlickURL = this.KlickURL;
                ov.Text = this.Text;
                ov.ImagePixelSize = this.ImagePixelSize;
                // ImagePixelSize is assigned first, and a non-null ImageSource then makes
                // Overlay's setter replace it with the size ImageHelper reports for that source.
                ov.ImageSource = this.ImageSource;
                // Overlay keeps IsText and IsImage opposite, so the later of the two assignments
                // below decides both.
                ov.IsImage = this.IsImage;
                ov.IsSelected = this.IsSelected;
                ov.IsText = this.IsText;
                ov.Margin = this.Margin;
                return ov;
            }

        }
    }

}
