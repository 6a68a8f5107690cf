/*
 * Saves and restores a slide show as JSON with Json.NET. Save copies the wizard's chosen format
 * size and each slide into the nested DSlide and DOverlay types, which hold only plain data, then
 * writes the whole object to a file. Load parses a JSON string, reselects the format with the same
 * size and appends rebuilt Slide and Overlay objects to the show. A field copied in one direction
 * must also be copied back in the other, or it is lost on reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using A5Model.Model;

namespace TemplateZoomRotate
{
    public class DiskModel : DiskModelBase
    {
        public System.Windows.Size dFormat { get; set; }
        public List<DSlide> dSlides { get; set; }

        public DiskModel()
        {
            dSlides = new List<DSlide>();
            // Sets the inherited TypeName to this class's namespace, "TemplateZoomRotate", so it
            // is written along with the data.
            TypeName = this.GetType().Namespace;
        }

        public void Save(string filename, WizardWindowViewModel vm)
        {

            // Only the size is stored, not the Format object; Load finds the format again by
            // comparing width and height.
            this.dFormat = vm.FormatChooserViewModel.SelectedFormat.Size;
            // SelectedSlide and each slide's SelectedOverlay are not stored; only the IsSelected
            // flags travel.
            foreach (Slide slide in vm.SlideShow.Slides)
            {
                DSlide ds = new DSlide();

                ds.Overlays = DSlide.DOverlayFromOverlays(slide.Overlays);
                ds.DisplayDuration = slide.DisplayDuration;
                ds.IsSelected = slide.IsSelected;
                ds.KlickURL = slide.KlickURL;
                ds.SourceFileName = slide.SourceFileName;

                this.dSlides.Add(ds);
            }

            // Serializes this object, so every public property goes into the file, including
            // dFormat, dSlides and the inherited ones.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            System.IO.File.WriteAllText(filename, json, Encoding.UTF8);       
        }

        public void Load(string json, WizardWindowViewModel vm)
        {
            // Parsed into a new object rather than into this one. Load takes a JSON string, while
            // Save takes a file name.
            DiskModel dm = Newtonsoft.Json.JsonConvert.DeserializeObject<DiskModel>(json);

             // When no format has the stored size, FirstOrDefault gives null, and the current
             // format and IsLandscape keep their previous values.
             var format =
                vm.FormatChooserViewModel.AllFormats.Where<Format>(f => f.Size.Width == dm.dFormat.Width 
                    && f.Size.Height == dm.dFormat.Height).FirstOrDefault<Format>();
             if (format != null)
                 vm.FormatChooserViewModel.SelectedFormat = format;

            // Rebuilt slides go after any slides already in the show, in file order.
            foreach (DSlide dslide in dm.dSlides)
            {
                Slide slide = dslide.ToSlide();
                vm.SlideShow.Slides.Add(slide);
            }

           // Selecting the first slide rewrites every slide's IsSelected through
           // SlideShow.SelectedSlide, so only slide 0 ends up marked, whatever the file held.
           if (vm.SlideShow.Slides.Count > 0) vm.SlideShow.SelectedSlide = vm.SlideShow.Slides[0];
        }

        
        
        public class DSlide
        {
            public List<DOverlay> Overlays { get; set; }

            public int DisplayDuration { get; set; }
            public bool IsSelected { get; set; }
            public string KlickURL { get; set; }
            public Uri SourceFileName { get; set; }

            public static List<DOverlay> DOverlayFromOverlays(System.Collections.ObjectModel.ObservableCollection<Overlay> overlays)
            {
                List<DOverlay> dOverlays = new List<DOverlay>();

                foreach (Overlay ov in overlays)
                {
                    dOverlays.Add(DOverlay.FromOverlay(ov));
                }

                return dOverlays;
            }

            /// <summary>
            /// Stored values overwrite the new Slide's defaults, so the stored duration always
            /// replaces the default of 5.
            /// </summary>
            public Slide ToSlide()
            {
                Slide sl = new Slide();

                foreach (var doverlay in this.Overlays)
                {
                    sl.Overlays.Add(doverlay.ToOverlay());
                }

                sl.DisplayDuration = this.DisplayDuration;
                sl.IsSelected = this.IsSelected;
                sl.KlickURL = this.KlickURL;
                sl.SourceFileName = this.SourceFileName;

                return sl;
            }
        }

        public class DOverlay
        {

            public string Alignment { get; set; }
            public string BackColor { get; set; }
            public string Font { get; set; }
            public double FontSize { get; set; }
            public string ForeColor { get; set; }
            public bool IsSelected { get; set; }
            public string KlickURL { get; set; }
            public string Text { get; set; }

            public static DOverlay FromOverlay(Overlay ov)
            {
                DOverlay dov = new DOverlay();

                dov.Alignment = ov.Alignment;
                dov.BackColor = ov.BackColor;
                dov.Font = ov.Font;
                dov.FontSize = ov.FontSize;
                dov.ForeColor = ov.ForeColor;
                dov.IsSelected = ov.IsSelected;
                dov.KlickURL = ov.KlickURL;
                dov.Text = ov.Text;

                return dov;
            }

            public Overlay ToOverlay()
            {
                // Every constructor default is overwritten, so a stored null Font or colour stays
                // null instead of becoming Arial, white or black.
                Overlay ov = new Overlay();

                ov.Alignment = this.Alignment;
                ov.BackColor = this.BackColor;
                ov.Font = this.Font;
                ov.FontSize = this.FontSize;
                ov.ForeColor = this.ForeColor;
                ov.IsSelected = this.IsSelected;
                ov.KlickURL = this.KlickURL;
                ov.Text = this.Text;

                return ov;
            }
            
        }
    }
}
