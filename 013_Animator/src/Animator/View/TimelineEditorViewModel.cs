using System.Collections.ObjectModel;
using System.ComponentModel;
using Animator.Model;

namespace Animator.View
{
    /// <summary>
    /// A timeline (storyboard) of a scene as shown in the timeline editor.
    /// </summary>
    public class TimelineViewModel
    {
        public TimelineViewModel(Storyboard storyboard)
        {
            Storyboard = storyboard;
        }

        public Storyboard Storyboard { get; private set; }
    }

    /// <summary>
    /// The timelines of the current scene. SelectedTimeline is the one chosen in the editor;
    /// DoClose asks the host to close the editor.
    /// </summary>
    public class TimelineEditorViewModel : INotifyPropertyChanged
    {
        private TimelineViewModel selectedTimeline;
        private bool doClose;

        public event PropertyChangedEventHandler PropertyChanged;

        public TimelineEditorViewModel(Scene scene)
        {
            CurrentScene = scene;
            Timelines = new ObservableCollection<TimelineViewModel>();
            if (scene != null)
            {
                foreach (Storyboard storyboard in scene.Storyboards)
                    Timelines.Add(new TimelineViewModel(storyboard));
            }
        }

        public Scene CurrentScene { get; private set; }

        public ObservableCollection<TimelineViewModel> Timelines { get; private set; }

        public TimelineViewModel SelectedTimeline
        {
            get { return selectedTimeline; }
            set { selectedTimeline = value; OnPropertyChanged("SelectedTimeline"); }
        }

        public bool DoClose
        {
            get { return doClose; }
            set { doClose = value; OnPropertyChanged("DoClose"); }
        }

        /// <summary>
        /// Adds the storyboard after the given timeline, or at the end when that is null.
        /// </summary>
        public TimelineViewModel AddTimeline(TimelineViewModel after, Storyboard storyboard)
        {
            TimelineViewModel timeline = new TimelineViewModel(storyboard);
            int index = after == null ? -1 : Timelines.IndexOf(after);
            if (index < 0) Timelines.Add(timeline);
            else Timelines.Insert(index + 1, timeline);
            return timeline;
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
