/*
 * Saves and restores the wizard's slide show settings as JSON through Json.NET. Save copies the
 * selected format size, the slide show values and each overlay into this object and writes the
 * whole object, including whatever the base class exposes, as UTF-8 text. Load parses JSON text
 * into a separate DiskModel and pushes its values back into the view model, choosing the format
 * whose size matches the saved one. DOverlay is the flat, notification-free copy of Overlay that
 * goes into the file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;

namespace TemplateBackgroundEffect
{
    public class DiskModel : A5Model.Model.DiskModelBase
    {
        public DiskModel()
        {
            dOverlays = new List<DOverlay>();
            // The namespace name, not the class name, goes into the inherited TypeName and is
            // written out with the rest of the object.
            TypeName = this.GetType().Namespace;
        }
        /// <summary>
        /// Only the size of the chosen format is kept; Load maps it back to a listed format by
        /// exact width and height.
        /// </summary>
        public Size dFormat { get; set; }
        public string KlickURL { get; set; }
        public Uri BackgroundImage { get; set; }
        public double FallDuration { get; set; }
        public int LeafCount { get; set; }
        public  Uri LeafImage { get; set; }
        public List<DOverlay> dOverlays { get; set; }
       

        /// <summary>
        /// Carries the stored Overlay properties; BackColorResolved is left out because Overlay
        /// derives it from BackColor and HasBackground.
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
            public Thickness Margin { get; set; }
            public string BackColor { get; set; }
            public int DisplayDuration { get; set; }
            public bool HasBackground { get; set; }

            /// <summary>
            /// Copies each property one to one; a property added to Overlay is not saved unless it
            /// is also added here and in ToOverlay.
            /// </summary>
            public static DOverlay FromOverlay(Overlay ov)
            {

                DOverlay d = new DOverlay();
                d.AniDurationIn = ov.AniDurationIn;
                d.Font = ov.Font;
                d.FontSize = ov.FontSize;
                d.ForeColor = ov.ForeColor;
                d.IsSelected = ov.IsSelected;
                d.KlickURL = ov.KlickURL;
                d.Text = ov.Text;
                d.Margin = ov.Margin;
                d.BackColor = ov.BackColor;
                d.DisplayDuration = ov.DisplayDuration;
                d.HasBackground = ov.HasBackground;
                return d;
            }

            /// <summary>
            /// Builds a new Overlay through its setters; every constructor default is overwritten
            /// by the saved values.
            /// </summary>
            public Overlay ToOverlay()
            {
                Overlay d = new Overlay();
                d.AniDurationIn = this.AniDurationIn;
                d.Font = this.Font;
                d.FontSize = this.FontSize;
                d.ForeColor = this.ForeColor;
                d.IsSelected = this.IsSelected;
                d.KlickURL = this.KlickURL;
                d.Text = this.Text;
                d.Margin = this.Margin;
                d.BackColor = this.BackColor;
                d.DisplayDuration = this.DisplayDuration;
                d.HasBackground = this.HasBackground;
                return d;
            }
        }

        public void Save(string filename, WizardWindowViewModel vm)
        {
            //Transferte 

            //FormatChooserViewModel
            this.dFormat = vm.FormatChooserViewModel.SelectedFormat.Size;
         

            //SildeShow
            this.KlickURL = vm.SlideShow.KlickURL;
            this.BackgroundImage  = vm.SlideShow.BackgroundImage;
            this.FallDuration = vm.SlideShow.FallDuration;
            this.LeafCount = vm.SlideShow.LeafCount;
            this.LeafImage = vm.SlideShow.LeafImage;

            //Overlay
            foreach (Overlay ov in vm.SlideShow.Overlays)
            {
                // Overlays are appended in collection order, so the file keeps the order they had
                // in the view model.
                this.dOverlays.Add(DOverlay.FromOverlay(ov));
            }
            
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(this);
            // The whole file is replaced; a missing directory or a locked file makes WriteAllText
            // throw.
            System.IO.File.WriteAllText(filename, json, Encoding.UTF8);
        }

        /// <summary>
        /// Takes JSON text, not a file name, so the caller reads the file. The parsed values land
        /// in dm, and this instance's own properties are left unchanged.
        /// </summary>
        public  void Load(string json, WizardWindowViewModel vm)
        {

            // If no listed format has the saved width and height, the current format stays.
            DiskModel dm = Newtonsoft.Json.JsonConvert.DeserializeObject<DiskModel>(json);

            //FormatChooserViewModel
            var format = vm.FormatChooserViewModel.AllFormats.Where(f => f.Size.Width == dm.dFormat.Width && f.Size.Height == dm.dFormat.Height).FirstOrDefault();
            if (format != null)
                vm.FormatChooserViewModel.SelectedFormat = format;

            //SildeShow
            vm.SlideShow.KlickURL = dm.KlickURL;
            vm.SlideShow.BackgroundImage = dm.BackgroundImage;
            vm.SlideShow.FallDuration = dm.FallDuration;
            vm.SlideShow.LeafCount = dm.LeafCount;
            vm.SlideShow.LeafImage = dm.LeafImage;

            //Overlay
            foreach (DiskModel.DOverlay dOverlay in dm.dOverlays)
            {
                // Loaded overlays are added after any already in the collection, each as a new
                // object; their saved IsSelected flags are normally replaced when the first
                // overlay is selected afterwards.
                vm.SlideShow.Overlays.Add(dOverlay.ToOverlay());
            }

            //Select First Overlay
            if (vm.SlideShow.Overlays.Count > 0)
                vm.SlideShow.SelectedOverlay = vm.SlideShow.Overlays[0];

        }


    }

}
