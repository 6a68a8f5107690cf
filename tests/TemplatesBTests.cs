/*
 * Exercises the non-UI parts of several templates. It covers the TransText settings round trip,
 * how TransText slides keep per-alignment overlay lists in step with each overlay's Alignment, the
 * format flags of Overlays, and the paging and finish logic of ProductPresentation and SlideShow.
 * Each test builds its objects directly, drives them through properties, DoNext, DoPrev and
 * DoCancel, and counts raised events with lambdas.
 */
using System;
using System.IO;
using Xunit;

namespace Animator.Tests
{
    /// <summary>
    /// Templates 008-012: the parts that run without WPF (settings files, slide and overlay
    /// models, wizard paging).
    /// </summary>
    public class TemplatesBTests
    {
        [Fact]
        public void TransTextSettingsRoundTripRestoresFormatSlidesAndOverlays()
        {
            var formats = new TemplateTransText.FormatChooserViewModel();
            formats.SelectedFormat = formats.Skyscraper;
            var show = new TemplateTransText.SlideShow();
            var slide = new TemplateTransText.Slide { SourceFileName = new Uri(Path.Combine(Path.GetTempPath(), "a.png")), Transition = "Slats", DisplayDuration = 3, KlickURL = "example.org" };
            slide.Overlays.Add(new TemplateTransText.Overlay { Text = "Hallo", Alignment = "RightBottom", AniDurationIn = 5, FontSize = 12, BackColor = "#ff112233", FadeIn = true });
            show.Slides.Add(slide);
            // A second, empty slide checks that a slide with no image or overlays survives the
            // round trip.
            show.Slides.Add(new TemplateTransText.Slide());
            // A GUID in the name keeps runs apart, and the finally block removes the file.
            string file = Path.Combine(Path.GetTempPath(), "tt_" + Guid.NewGuid().ToString("N") + ".json");
            try
            {
                // This DiskModel takes the format chooser and the slide show as separate objects,
                // for both Save and Load.
                new TemplateTransText.DiskModel().Save(file, formats, show);
                string json = File.ReadAllText(file);
                // The saved JSON names the template type.
                Assert.Contains("\"TypeName\":\"TemplateTransText\"", json);

                var formats2 = new TemplateTransText.FormatChooserViewModel();
                var show2 = new TemplateTransText.SlideShow();
                new TemplateTransText.DiskModel().Load(json, formats2, show2);

                Assert.Same(formats2.Skyscraper, formats2.SelectedFormat);
                // IsLandscape follows from the loaded format, and a Skyscraper is not landscape.
                Assert.False(formats2.IsLandscape);
                Assert.Equal(2, show2.Slides.Count);
                var s = show2.Slides[0];
                // After loading, the first slide is the selected one.
                Assert.Same(s, show2.SelectedSlide);
                Assert.Equal(slide.SourceFileName, s.SourceFileName);
                Assert.Equal("Slats", s.Transition);
                Assert.Equal(3, s.DisplayDuration);
                Assert.Equal("example.org", s.KlickURL);
                var ov = Assert.Single(s.Overlays);
                Assert.Equal("Hallo", ov.Text);
                Assert.Equal(5, ov.AniDurationIn);
                Assert.Equal(12, ov.FontSize);
                Assert.Equal("#ff112233", ov.BackColor);
                Assert.True(ov.FadeIn);
                // Loaded overlays land in the position list of their alignment.
                Assert.Same(ov, Assert.Single(s.RightBottomOverlays));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TransTextSlideMovesOverlayBetweenPositionListsOnAlignmentChange()
        {
            var slide = new TemplateTransText.Slide();
            var a = new TemplateTransText.Overlay { Alignment = "LeftTop" };
            var b = new TemplateTransText.Overlay { Alignment = "LeftTop" };
            slide.Overlays.Add(a);
            slide.Overlays.Add(b);
            // Adding to Overlays places each overlay in the list for its alignment, keeping
            // insertion order.
            Assert.Equal(new[] { a, b }, slide.LeftTopOverlays);

            // Changing Alignment takes the overlay out of its old list and puts it into the new
            // one.
            a.Alignment = "CenterMiddle";
            Assert.Same(b, Assert.Single(slide.LeftTopOverlays));
            Assert.Same(a, Assert.Single(slide.CenterMiddleOverlays));

            // Removing an overlay from Overlays also removes it from its position list.
            slide.Overlays.Remove(a);
            Assert.Empty(slide.CenterMiddleOverlays);
            // A removed overlay no longer moves lists.
            a.Alignment = "LeftTop";
            Assert.Same(b, Assert.Single(slide.LeftTopOverlays));
        }

        [Fact]
        public void OverlaysFormatFlagsFollowPixelSize()
        {
            var vm = new TemplateOverlays.FormatChooserViewModel();
            // The flags follow the pixel size: SquareButton is square, LargeRect is landscape, and
            // Skyscraper is neither.
            vm.SelectedFormat = vm.SquareButton;
            Assert.True(vm.IsSquare);
            Assert.False(vm.IsLandscape);
            vm.SelectedFormat = vm.LargeRect;
            Assert.True(vm.IsLandscape);
            Assert.False(vm.IsSquare);
            vm.SelectedFormat = vm.Skyscraper;
            Assert.False(vm.IsLandscape);
            Assert.False(vm.IsSquare);
        }

        [Fact]
        public void ProductPresentationOrientationSwapsSizeLimits()
        {
            var p = new TemplateProductPresentation.Presentation();
            // A new Presentation starts with IsQuer set.
            Assert.True(p.IsQuer);
            // IsHoch and IsQuer exclude each other. Setting either one clears the other and swaps
            // the limits between 266 by 400 and 400 by 266.
            p.IsHoch = true;
            Assert.False(p.IsQuer);
            Assert.Equal(266, p.SizeLimitWidth);
            Assert.Equal(400, p.SizeLimitHeight);
            p.IsQuer = true;
            Assert.False(p.IsHoch);
            Assert.Equal(400, p.SizeLimitWidth);
            Assert.Equal(266, p.SizeLimitHeight);
        }

        [Fact]
        public void ProductPresentationPagesNeedProductsAndFinishOnSecondPage()
        {
            var p = new TemplateProductPresentation.Presentation();
            int ok = 0;
            p.DoOk += (s, e) => ok++;
            // With no products, DoNext stays on page 0 and CanNext is false.
            p.DoNext();
            Assert.Equal(0, p.SelectedTabPage);
            Assert.False(p.CanNext);

            p.Products.Add(new TemplateProductPresentation.Product { SortNum = 1 });
            // One product is enough to move on to page 1 without finishing.
            p.DoNext();
            Assert.Equal(1, p.SelectedTabPage);
            Assert.Equal(0, ok);
            Assert.True(p.CanPrev);
            // On page 1, DoNext raises DoOk instead of moving on.
            p.DoNext();
            Assert.Equal(1, ok);
            p.DoPrev();
            Assert.Equal(0, p.SelectedTabPage);
        }

        [Fact]
        public void SlideShowFinishesOnlyWithSlides()
        {
            var show = new TemplateSlideShow.SlideShow();
            int ok = 0, cancel = 0;
            show.DoOk += (s, e) => ok++;
            show.DoCancelEvent += (s, e) => cancel++;
            // Without any slides, DoNext raises no DoOk.
            show.DoNext();
            Assert.Equal(0, ok);
            show.Slides.Add(new TemplateSlideShow.Slide { SortNum = 1 });
            show.DoNext();
            Assert.Equal(1, ok);
            // DoCancel raises DoCancelEvent exactly once.
            show.DoCancel();
            Assert.Equal(1, cancel);
        }
    }
}
