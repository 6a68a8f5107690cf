/*
 * Feeds the JavaScript function window three lists: fixed runtime API entries whose Body is
 * inserted as code, the project's scenes, and the timelines of the chosen scene. Setting
 * SelectedScene replaces Storyboards and announces both properties, so a bound timeline list
 * follows the scene choice. JavaScriptApiMember pairs a display name, which ToString returns for
 * list display, with its code snippet.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Animator.Classes;
using Animator.Model;

namespace Animator.Windows
{
    /// <summary>
    /// The insertion lists of the JavaScript function window: the runtime API, the project's scenes
    /// and the timelines of the selected scene.
    /// </summary>
    public class JavaScriptFunctionViewModel : INotifyPropertyChanged
    {
        private JavaScriptApiMember selectedMember;
        private Scene selectedScene;
        private Storyboard selectedStoryboard;
        private IEnumerable<Storyboard> storyboards;

        public JavaScriptFunctionViewModel(Project project)
        {
            // Every snippet is prefixed with the script class name from Constants, so the inserted
            // code names the runtime object.
            string wa = Constants.ScriptClassName;
            // The custom entry ends with a dot, which leaves the member name for the user to type.
            this.Members = new List<JavaScriptApiMember>
            {
                new JavaScriptApiMember("switchScenes", wa + ".switchScenes('sceneId', 'instant', '', 0);"),
                new JavaScriptApiMember("switchTimelines", wa + ".switchTimelines('timelineId');"),
                new JavaScriptApiMember("stopMovie", wa + ".stopMovie();"),
                new JavaScriptApiMember("resumeMovie", wa + ".resumeMovie();"),
                new JavaScriptApiMember("sceneTimer", wa + ".sceneTimer"),
                new JavaScriptApiMember("activeTimelines", wa + ".activeTimelines"),
                new JavaScriptApiMember("currentScene", wa + "._currentScene"),
                new JavaScriptApiMember("custom", wa + ".custom."),
            };
            // project must not be null. Scenes is the project's own collection, so scenes added to
            // the project appear here.
            this.Scenes = project.Scenes;
            // With no scenes this is null and Storyboards stays null. Otherwise the first scene's
            // timelines are listed at once.
            this.SelectedScene = this.Scenes.FirstOrDefault();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public List<JavaScriptApiMember> Members { get; }

        public JavaScriptApiMember SelectedMember
        {
            get { return this.selectedMember; }
            set { this.selectedMember = value; this.OnPropertyChanged(nameof(SelectedMember)); }
        }

        public ObservableCollection<Scene> Scenes { get; }

        /// <summary>
        /// Selecting a scene lists its timelines.
        /// </summary>
        public Scene SelectedScene
        {
            get { return this.selectedScene; }
            set
            {
                this.selectedScene = value;
                this.OnPropertyChanged(nameof(SelectedScene));
                // This is raised after SelectedScene, so listeners see the new scene before its
                // timelines. A null scene sets the list to null.
                this.Storyboards = value?.Storyboards;
            }
        }

        public IEnumerable<Storyboard> Storyboards
        {
            get { return this.storyboards; }
            // The setter is private, so the list changes only through SelectedScene.
            private set { this.storyboards = value; this.OnPropertyChanged(nameof(Storyboards)); }
        }

        public Storyboard SelectedStoryboard
        {
            get { return this.selectedStoryboard; }
            set { this.selectedStoryboard = value; this.OnPropertyChanged(nameof(SelectedStoryboard)); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// A runtime API member and the code a double-click inserts.
    /// </summary>
    public class JavaScriptApiMember
    {
        public JavaScriptApiMember(string name, string body)
        {
            this.Name = name;
            this.Body = body;
        }

        public string Name { get; }

        public string Body { get; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
