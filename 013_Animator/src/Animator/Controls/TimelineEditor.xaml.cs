/*
 * Handles a panel listing a scene's timelines, where each row can be chosen, renamed or deleted
 * and a button adds a new one. Row handlers read the TimelineViewModel from the clicked button's
 * DataContext and the panel's TimelineEditorViewModel from its own DataContext. Choosing sets
 * SelectedTimeline and closes the panel, by raising CloseRequested on double-click or by setting
 * DoClose from the choose button. Adding builds a uniquely named storyboard seeded from the main
 * storyboard's values at the current time.
 */
using Animator.Classes;
using System;
using System.Windows;
using System.Windows.Controls;
using Animator.View;
using System.Windows.Input;
using Animator.Model;
using Animator.Windows;
using MonitoredUndo;

namespace Animator.Controls
{
    /// <summary>
    /// Interaction logic for TimelineEditor.xaml
    /// </summary>
    public partial class TimelineEditor : UserControl
    {
        public TimelineEditor()
        {
            InitializeComponent();
        }

        public event EventHandler CloseRequested;

        /// <summary>
        /// A double-click selects the timeline and then raises CloseRequested.
        /// </summary>
        private void ListBox_MouseDoubleClick_1(object sender, MouseButtonEventArgs e)
        {
            TimelineViewModel item = listBox.SelectedValue as TimelineViewModel;
            if (item == null) return;
            TimelineEditorViewModel viewModel = this.DataContext as TimelineEditorViewModel;
            viewModel.SelectedTimeline = item;

            CloseRequested?.Invoke(this, new EventArgs());
        }

        private void buttonRename_Click_1(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            TimelineViewModel timeline = button.DataContext as TimelineViewModel;
            // The dialog opens with the current name filled in, and the name changes only when the
            // user confirms with OK.
            AskTextWindow win = new Windows.AskTextWindow(Constants.ProgramNameCommon, Properties.Resources.LabelRenameTimeline, timeline.Storyboard.Name);
            win.ShowDialog();
            if (win.Result == MessageBoxResult.OK)
            {
                timeline.Storyboard.Name = win.NewValue;
            }
        }

        private void buttonDelete_Click_1(object sender, RoutedEventArgs e)
        {
            MessageWindow win = new Windows.MessageWindow(true, true, false, false, Constants.ProgramNameCommon, Properties.Resources.AskDeleteTimeline);
            win.ShowDialog();
            if (win.Result != MessageBoxResult.Yes) return;

            var button = sender as Button;
            TimelineViewModel timeline = button.DataContext as TimelineViewModel;
            // The main storyboard is never removed, even after a Yes; any other storyboard leaves
            // the scene's collection first and then the view model's list, keeping both in step.
            if (timeline.Storyboard.IsMainStoryboard) return;
            timeline.Storyboard.Scene.Storyboards.Remove(timeline.Storyboard);

            TimelineEditorViewModel viewModel = this.DataContext as TimelineEditorViewModel;
            viewModel.Timelines.Remove(timeline);
        }

        /// <summary>
        /// Returns true when the scene already has a storyboard with this name.
        /// </summary>
        private bool HasStoryboardNamed(Scene scene, string name)
        {
            foreach (Storyboard storyboard in scene.Storyboards)
            {
                // The == comparison is ordinal and case-sensitive, so an existing "timeline 1"
                // does not block a new "Timeline 1".
                if (storyboard.Name == name) return true;
            }
            return false;
        }

        private void addTimeline_Click_1(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            TimelineEditorViewModel viewModel = button.DataContext as TimelineEditorViewModel;

            // Everything created inside this block, the storyboard and its seeded animations, is
            // undone as a single step.
            using (new UndoBatch(MyUndoRoot.Instance, "Scene", true))
            {
                Scene scene = viewModel.CurrentScene;
                Project project = scene.Project;
                Storyboard mainStoryboard = scene.FindMainStoryboard();

                if (scene != null && project != null)
                {
                    Storyboard storyboard = new Storyboard();

                    int cpt = 0;
                    string name = "";
                    // name starts empty so the loop runs at least once; if the prefix followed by
                    // 1 and 2 is already taken, cpt climbs to 3 and the first free name ends in "
                    // 3".
                    while (name == "" || HasStoryboardNamed(scene, name))
                    {
                        cpt++;
                        name = Animator.Properties.Resources.Timeline + " " + cpt.ToString();
                    }

                    storyboard.Name = name;
                    storyboard.IsMainStoryboard = false;
                    storyboard.Project = project;
                    storyboard.Scene = scene;
                    storyboard.Scene.Storyboards.Add(storyboard);

                    // Seeds the new timeline with the current state: for each element other than
                    // the background, every main-storyboard animation of that element, except the
                    // Playing property, is read at the global time pointer and that value starts
                    // an animation on the new storyboard.
                    foreach (Element el in scene.Elements)
                    {
                        if (el is ESceneBackground) continue;
                        foreach (Animation anim in mainStoryboard.Animations)
                        {
                            if (anim.Element != el) continue;

                            if (anim.Property.PropName == "Playing")
                            {
                                continue;
                            }
                            object currentValue = mainStoryboard.GetPropertyValue(MainWindow.StaticTimePointer.CurrentTime, el, anim.Property);
                            Animation newAnim = AnimationHelper.GetOrCreateAnimation(storyboard, el, anim.Property.PropName, true, currentValue);
                        }
                    }
                    viewModel.AddTimeline(null, storyboard);
                }
            }
        }

        private void buttonChoose_Click_1(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            TimelineViewModel timeline = button.DataContext as TimelineViewModel;
            if (timeline == null) return;

            TimelineEditorViewModel viewModel = this.DataContext as TimelineEditorViewModel;
            viewModel.SelectedTimeline = timeline;
            viewModel.DoClose = true;
        }
    }
}
