/*
 * Round-trips the wizard state of two templates through their DiskModel classes. A filled view
 * model is saved to a temp file, the file's text is loaded into a fresh view model, and the test
 * compares format, slides, overlays and selection. Save takes a path while Load takes JSON text,
 * so each test reads the file in between. ZoomRotate keeps a display duration per slide, while
 * MovingBackground keeps one per overlay.
 */
using System;
using System.IO;
using Xunit;

namespace Animator.Tests
{
    public class TemplatesATests
    {
        /// <summary>
        /// 002 writes its wizard state with DiskModel.Save and reads it back with DiskModel.Load:
        /// the format (matched by size), every slide with its captions, and the first slide selected.
        /// </summary>
        [Fact]
        public void ZoomRotate_DiskModelSaveThenLoadRestoresTheWizard()
        {
            var vm = new TemplateZoomRotate.WizardWindowViewModel();
            // Picking SuperBanner rather than the default LargeRect shows that the format really
            // comes from the file.
            vm.FormatChooserViewModel.SelectedFormat = vm.FormatChooserViewModel.SuperBanner;
            var slide = new TemplateZoomRotate.Slide { SourceFileName = new Uri(@"C:\pics\a.jpg"), DisplayDuration = 7, KlickURL = "example.org" };
            slide.Overlays.Add(new TemplateZoomRotate.Overlay { Text = "one", Font = "Georgia", FontSize = 14, ForeColor = "#ff112233", BackColor = "#ff445566", KlickURL = "x.org/1", Alignment = "LeftTop" });
            slide.Overlays.Add(new TemplateZoomRotate.Overlay { Text = "two" });
            vm.SlideShow.Slides.Add(slide);
            vm.SlideShow.Slides.Add(new TemplateZoomRotate.Slide { SourceFileName = new Uri(@"C:\pics\b.png") });

            // GetTempFileName creates an empty file, and the finally block deletes it even when an
            // assert fails.
            string file = Path.GetTempFileName();
            try
            {
                new TemplateZoomRotate.DiskModel().Save(file, vm);
                var loaded = new TemplateZoomRotate.WizardWindowViewModel();
                new TemplateZoomRotate.DiskModel().Load(File.ReadAllText(file), loaded);

                // Same rather than Equal: the format is restored as one of the new view model's
                // own instances, found by its size.
                Assert.Same(loaded.FormatChooserViewModel.SuperBanner, loaded.FormatChooserViewModel.SelectedFormat);
                Assert.Equal(2, loaded.SlideShow.Slides.Count);
                var back = loaded.SlideShow.Slides[0];
                // Loading selects the first slide.
                Assert.Same(back, loaded.SlideShow.SelectedSlide);
                // Packing the fields into object arrays checks them in one assert; boxed values
                // must also match in type, so 7 is compared as an int.
                Assert.Equal(new object[] { slide.SourceFileName, 7, "example.org", 2 },
                    new object[] { back.SourceFileName, back.DisplayDuration, back.KlickURL, back.Overlays.Count });
                var o = back.Overlays[0];
                // The 14.0 is needed because FontSize holds a double, and a boxed int 14 would not
                // equal it.
                Assert.Equal(new object[] { "one", "Georgia", 14.0, "#ff112233", "#ff445566", "x.org/1", "LeftTop" },
                    new object[] { o.Text, o.Font, o.FontSize, o.ForeColor, o.BackColor, o.KlickURL, o.Alignment });
                // The overlay that set only its Text comes back with Arial as its font.
                Assert.Equal("Arial", back.Overlays[1].Font);
                Assert.Equal(new Uri(@"C:\pics\b.png"), loaded.SlideShow.Slides[1].SourceFileName);

                // A stored size that no format has keeps the current format, so the wizard saves again.
                var json = File.ReadAllText(file);
                // The size is written as a quoted "Width,Height" string, so replacing it with
                // "1,1" leaves no format that matches.
                var size = vm.FormatChooserViewModel.SuperBanner.Size;
                var unlisted = new TemplateZoomRotate.WizardWindowViewModel();
                new TemplateZoomRotate.DiskModel().Load(json.Replace($"\"{size.Width},{size.Height}\"", "\"1,1\""), unlisted);
                // A new view model starts with LargeRect, and that format stays selected.
                Assert.Same(unlisted.FormatChooserViewModel.LargeRect, unlisted.FormatChooserViewModel.SelectedFormat);
                // Saving with the kept format must complete without throwing.
                new TemplateZoomRotate.DiskModel().Save(file, unlisted);
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// 004 saves the texts' display time (read by GetResult) and reads every field back.
        /// </summary>
        [Fact]
        public void MovingBackground_DiskModelSaveThenLoadKeepsTexts()
        {
            var vm = new TemplateMovingBackground.WizardWindowViewModel();
            vm.FormatChooserViewModel.SelectedFormat = vm.FormatChooserViewModel.Skyscraper;
            var slide = new TemplateMovingBackground.Slide { SourceFileName = new Uri(@"C:\pics\a.jpg"), KlickURL = "example.org" };
            // In this template the display time sits on the overlay, not on the slide.
            slide.Overlays.Add(new TemplateMovingBackground.Overlay { Text = "one", Font = "Georgia", FontSize = 14, ForeColor = "#ff112233", KlickURL = "x.org/1", DisplayDuration = 8 });
            vm.SlideShow.Slides.Add(slide);

            string file = Path.GetTempFileName();
            try
            {
                new TemplateMovingBackground.DiskModel().Save(file, vm);
                var loaded = new TemplateMovingBackground.WizardWindowViewModel();
                new TemplateMovingBackground.DiskModel().Load(File.ReadAllText(file), loaded);

                Assert.Same(loaded.FormatChooserViewModel.Skyscraper, loaded.FormatChooserViewModel.SelectedFormat);
                // Assert.Single also returns the only slide for the checks that follow.
                var back = Assert.Single(loaded.SlideShow.Slides);
                Assert.Same(back, loaded.SlideShow.SelectedSlide);
                Assert.Equal(new object[] { slide.SourceFileName, "example.org" }, new object[] { back.SourceFileName, back.KlickURL });
                var o = Assert.Single(back.Overlays);
                // The 14.0 and 8 match the boxed types of FontSize and DisplayDuration.
                Assert.Equal(new object[] { "one", "Georgia", 14.0, "#ff112233", "x.org/1", 8 },
                    new object[] { o.Text, o.Font, o.FontSize, o.ForeColor, o.KlickURL, o.DisplayDuration });
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
