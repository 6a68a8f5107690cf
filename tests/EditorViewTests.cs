using System.Runtime.Serialization;
using System.Windows;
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

            // Typing the other side of a preset selects it again.
            viewModel.Width = 1280;
            viewModel.Height = 720;
            Assert.Equal("HD", viewModel.SelectedResolution.Name);
        }
    }
}
