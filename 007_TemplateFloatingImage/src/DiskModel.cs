/*
 * Writes the wizard's current slide-show settings to a JSON file and restores them from JSON text.
 * Save copies the chosen banner size, click URL, both image URIs, the image pixel size and one
 * DOverlay per overlay from the view model into this object. It then serializes the whole object
 * with Json.NET and writes it as UTF-8. Load parses the JSON into a fresh DiskModel and pushes its
 * values back into the given view model, turning each DOverlay into a new Overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using A5Model.Model;
using Newtonsoft.Json;
using System.Windows;
using System.IO;
using Newtonsoft.Json.Converters;

namespace TemplateFloatingImage
{
    public class DiskModel : DiskModelBase
    {
        public DiskModel()
        {
            // The list starts empty, so Save can add to it and a model with no overlays serializes
            // an empty list rather than null.
            this.dOverlays = new List<DOverlay>();

            // Stores the namespace name, here "TemplateFloatingImage", in TypeName, which is
            // inherited from DiskModelBase.
            this.TypeName = GetType().Namespace;
        }

        /// <summary>
        /// Expects a fresh DiskModel and a selected format: overlays are appended to dOverlays, so
        /// a second call on the same instance would write each overlay twice.
        /// </summary>
        public void Save(string filename, WizardWindowViewModel vm)
        {
            // Only the pixel size of the format is kept; Load finds the matching Format again by
            // exact width and height.
            this.dFormat = vm.FormatChooserViewModel.SelectedFormat.Size;
            this.KlickURL = vm.SlideShow.KlickURL;
            this.BackgroundImage = vm.SlideShow.BackgroundImage;
            this.FloatingImage = vm.SlideShow.FloatingImage;
            this.ImagePixelSize = vm.SlideShow.ImagePixelSize;

            // Overlays are written in collection order and Load adds them back in that order, so
            // the first overlay saved is the one Load selects.
            foreach (var ov in vm.SlideShow.Overlays)
            {
                DiskModel.DOverlay dov = new DOverlay();
                dov.AniDurationIn = ov.AniDurationIn;
                dov.Font = ov.Font;
                dov.FontSize = ov.FontSize;
                dov.ForeColor = ov.ForeColor;
                dov.IsSelected = ov.IsSelected;
                dov.KlickURL = ov.KlickURL;
                dov.Text = ov.Text;
                dov.IsSelected = ov.IsSelected;
                dov.Margin = ov.Margin;
                dov.DisplayDuration = ov.DisplayDuration;
                dov.BackColor = ov.BackColor;
                dov.HasBackground = ov.HasBackground;
                dOverlays.Add(dov);
            }
            // Load reads this same shape back with DeserializeObject<DiskModel>.
            string jSON = JsonConvert.SerializeObject(this);
            File.WriteAllText(filename, jSON, System.Text.Encoding.UTF8);
        }

        /// <summary>
        /// The stored copy of Overlay, without BackColorResolved, which follows from BackColor and
        /// HasBackground.
        /// </summary>
        public class DOverlay
        {
            public int AniDurationIn { get; set; }

            public String Font { get; set; }

            public double FontSize { get; set; }

            public string ForeColor { get; set; }

            public bool IsSelected { get; set; }

            public String KlickURL { get; set; }

            public String Text { get; set; }

            public Thickness Margin { get; set; }

            public int DisplayDuration { get; set; }

            public string BackColor { get; set; }

            public bool HasBackground { get; set; }

            /// <summary>
            /// Builds the stored copy of a live overlay. Its field list mirrors ToOverlay, so a
            /// field added to only one of them will not survive a save and load.
            /// </summary>
            public static DOverlay FromOverlay(Overlay ov)
            {
                DiskModel.DOverlay dov = new DOverlay();
                dov.AniDurationIn = ov.AniDurationIn;
                dov.Font = ov.Font;
                dov.FontSize = ov.FontSize;
                dov.ForeColor = ov.ForeColor;
                dov.IsSelected = ov.IsSelected;
                dov.KlickURL = ov.KlickURL;
                dov.Text = ov.Text;
                dov.IsSelected = ov.IsSelected;
                dov.Margin = ov.Margin;
                dov.DisplayDuration = ov.DisplayDuration;
                dov.BackColor = ov.BackColor;
                dov.HasBackground = ov.HasBackground;
                return dov;
            }

            /// <summary>
            /// The new Overlay starts with its constructor defaults, and every stored field then
            /// overwrites them, so a loaded overlay keeps its saved colours, margin and durations.
            /// </summary>
            public Overlay ToOverlay()
            {
                Overlay ovr = new Overlay();
                ovr.AniDurationIn = this.AniDurationIn;
                ovr.Font = this.Font;
                ovr.FontSize = this.FontSize;
                ovr.ForeColor = this.ForeColor;
                ovr.IsSelected = this.IsSelected;
                ovr.KlickURL = this.KlickURL;
                ovr.Text = this.Text;
                ovr.IsSelected = this.IsSelected;
                ovr.Margin = this.Margin;
                ovr.DisplayDuration = this.DisplayDuration;
                ovr.BackColor = this.BackColor;
                ovr.HasBackground = this.HasBackground;
                return ovr;
            }
        }


        /// <summary>
        /// Reads only from the parsed copy dm and leaves this instance's own properties unchanged.
        /// Overlays from the file are added after any already in vm.SlideShow.Overlays.
        /// </summary>
        public void Load(String json ,WizardWindowViewModel vm)
        { 
             DiskModel dm = JsonConvert.DeserializeObject<DiskModel>(json);
             // Width and height must match exactly. With no match, FirstOrDefault yields null, and
             // the current format and IsLandscape keep their previous values.
             var format = vm.FormatChooserViewModel.AllFormats.Where(f => f.Size.Width == dm.dFormat.Width && f.Size.Height == dm.dFormat.Height).FirstOrDefault();
             if (format != null)
                 vm.FormatChooserViewModel.SelectedFormat = format;
             vm.SlideShow.KlickURL = dm.KlickURL;
             vm.SlideShow.BackgroundImage = dm.BackgroundImage;
             // Setting FloatingImage can itself set ImagePixelSize from the image file, so the
             // next line must come after it to restore the stored size.
             vm.SlideShow.FloatingImage = dm.FloatingImage;
             vm.SlideShow.ImagePixelSize = dm.ImagePixelSize;
            
             foreach (var dov in dm.dOverlays)
             {
                 vm.SlideShow.Overlays.Add(dov.ToOverlay());
             }
             // Going through the SelectedOverlay setter also sets IsSelected on every overlay.
             // With no overlays loaded, the selection stays as it was.
             if (vm.SlideShow.Overlays.Count > 0)
                 vm.SlideShow.SelectedOverlay = vm.SlideShow.Overlays[0];
        }
        
       
        #region Properties
        /// <summary>
        /// Holds only width and height, for example 336 x 280 for the default Large rect.
        /// </summary>
        public Size dFormat { get; set; }
        public String KlickURL { get; set; }
 
        public Uri BackgroundImage { get; set; }

        public Uri FloatingImage { get; set; }

        public Size ImagePixelSize { get; set; }
        
        public List<DOverlay> dOverlays {get;set;}

        #endregion
    }
}
