using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using A5Model.ClipboardClasses;
using Animator.Classes;
using Animator.Model;
using Animator.View;
using Xunit;

namespace Animator.Tests
{
    /// <summary>
    /// The editor's stage size panel (013 View/ProjectViewModel): a width and height select the
    /// preset of that size or none, and a preset sets the project's stage. Project's constructor
    /// builds scene collections, and Scene needs PresentationCore, which Mono lacks; the project is
    /// therefore made without running its constructor (the view model only uses StageRect).
    /// </summary>
    public class EditorViewTests
    {
        [Fact]
        public void ProjectViewModel_SelectsThePresetOfTheStageSize()
        {
            var project = (Project)FormatterServices.GetUninitializedObject(typeof(Project));
            project.StageRect = new Rect(0, 0, 1920, 1080);
            var viewModel = new ProjectViewModel(new ResolutionCollection(), project);

            Assert.Equal("FullHD", viewModel.SelectedResolution.Name);

            // A size no preset has selects none and still sets the stage.
            viewModel.Width = 1000;
            Assert.Null(viewModel.SelectedResolution);
            Assert.Equal(new Rect(0, 0, 1000, 1080), project.StageRect);

            // A stage changed elsewhere to another size no preset has still updates the shown size.
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            project.StageRect = new Rect(0, 0, 900, 700);
            Assert.Equal(new[] { 900, 700 }, new[] { viewModel.Width, viewModel.Height });
            Assert.Contains("Width", changed);
            Assert.Contains("Height", changed);

            // Typing the other side of a preset selects it again.
            viewModel.Width = 1280;
            viewModel.Height = 720;
            Assert.Equal("HD", viewModel.SelectedResolution.Name);
        }

        /// <summary>
        /// An event's Action list (View/EventListViewModel) offers only the actions the export writes.
        /// </summary>
        [Fact]
        public void EventViewModel_OffersOnlyTheActionsTheExportWrites()
        {
            Assert.Equal(new[] { EventTypes.ExecCustomFunction, EventTypes.LoadScene, EventTypes.LoadTimeLine, EventTypes.GoToUrl },
                new EventViewModel(new Element(), "OnMouseClick").Actions);
        }

        /// <summary>
        /// Copy key frames (MainWindow.Clipboard): the clipboard keeps each key's time relative to the
        /// earliest copied key, and the copy survives the serialisation the clipboard uses.
        /// </summary>
        [Fact]
        public void ClipKeyFrame_KeepsRelativeTimeValueAndEasingThroughTheClipboard()
        {
            var storyboard = new Storyboard();
            var element = new Element();
            var animation = AnimationHelper.GetOrCreateAnimation(storyboard, element, "Left");
            KeyFrame source = AnimationHelper.GetOrCreateKeyFrame(animation, TimeSpan.FromSeconds(3.5));
            source.KeyValue = 40.0;
            source.TimingFunction = new EasingItem("Ease In/Out", Easing.EasingType.EaseInOut);

            var copied = new List<ClipKeyFrame> { new ClipKeyFrame(source, TimeSpan.FromSeconds(2)) };
            var formatter = new BinaryFormatter();
            var stream = new MemoryStream();
            formatter.Serialize(stream, copied);
            stream.Position = 0;
            ClipKeyFrame pasted = ((List<ClipKeyFrame>)formatter.Deserialize(stream))[0];

            Assert.Equal(TimeSpan.FromSeconds(1.5), pasted.KeyTime);
            Assert.Equal("Left", pasted.Property.PropName);
            KeyFrame target = AnimationHelper.GetOrCreateKeyFrame(animation, TimeSpan.FromSeconds(11.5));
            pasted.ToKeyFrame(target, TimeSpan.FromSeconds(10));
            Assert.Equal(40.0, (double)target.KeyValue);
            Assert.Equal("Ease In/Out", target.TimingFunction.Name);
        }
    }
}
