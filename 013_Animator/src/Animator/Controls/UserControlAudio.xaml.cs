/*
 * Edits an ESound element reached through an ElementView DataContext. For each of the Ogg, MP3 and
 * WAV slots, picking a file adds it to the sound's project as an audio resource and stores the
 * returned URL. Clearing a slot removes that resource first. The control also follows a
 * TimePointer: it shows the current time and mirrors into a check box the value of
 * PlayingAnimation at that time. The check box is written back as a key frame inside one undo
 * batch, and TimePointer has to be set before a non-null PlayingAnimation.
 */
using Animator.Classes;
using Animator.Model;
using Animator.View;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Animator.Controls
{
    /// <summary>
    /// Interaktionslogik für UserControlAudio.xaml
    /// </summary>
    public partial class UserControlAudio : UserControl
    {
        /// <summary>
        /// Resolved on every access, so it follows DataContext changes. It is null when the
        /// DataContext is not an ElementView or its Element is not an ESound, and every handler
        /// returns early then.
        /// </summary>
        ESound Sound
        {
            get
            {
                var ev = DataContext as ElementView;
                return ev?.Element as ESound;
            }
        }

        public UserControlAudio()
        {
            InitializeComponent();
        }

        private void chooseOgg_Click(object sender, RoutedEventArgs e)
        {
            if (Sound == null)
                return;

            var dialog = new OpenFileDialog();
            dialog.Filter = "Audio (ogg)|*.ogg;";
            if (dialog.ShowDialog() != true)
                return;

            // The chosen path is lower-cased before AddResource. The URL it returns, not the path,
            // is what the slot stores and what delete later passes to RemoveResource.
            string path = dialog.FileName.ToLower();
            string url = Sound.Scene.Project.AddResource(ProjectResource.Resourcetypes.Audio, path);
            Sound.FileOgg = url;
        }

        private void delOgg_Click(object sender, RoutedEventArgs e)
        {
            if (Sound == null)
                return;

            // An empty or null slot has nothing to remove, so a second click on delete does
            // nothing.
            if (!string.IsNullOrEmpty(Sound.FileOgg))
            {
                Sound.Scene.Project.RemoveResource(ProjectResource.Resourcetypes.Audio, Sound.FileOgg);
                Sound.FileOgg = null;
            }
        }

        private void chooseMp3_Click(object sender, RoutedEventArgs e)
        {
            if (Sound == null)
                return;

            var dialog = new OpenFileDialog();
            // Same flow as the Ogg handler, but with the mp3 filter. Each format has its own
            // property, so a sound can hold all three at once.
            dialog.Filter = "Audio (mp3)|*.mp3;";
            if (dialog.ShowDialog() != true)
                return;

            string path = dialog.FileName.ToLower();
            string url = Sound.Scene.Project.AddResource(ProjectResource.Resourcetypes.Audio, path);
            Sound.FileMp3 = url;
        }

        private void delMp3_Click(object sender, RoutedEventArgs e)
        {
            if (Sound == null)
                return;

            if (!string.IsNullOrEmpty(Sound.FileMp3))
            {
                Sound.Scene.Project.RemoveResource(ProjectResource.Resourcetypes.Audio, Sound.FileMp3);
                Sound.FileMp3 = null;
            }
        }

        private void chooseWav_Click(object sender, RoutedEventArgs e)
        {
            if (Sound == null)
                return;

            var dialog = new OpenFileDialog();
            dialog.Filter = "Audio (wav)|*.wav;";
            if (dialog.ShowDialog() != true)
                return;

            string path = dialog.FileName.ToLower();
            string url = Sound.Scene.Project.AddResource(ProjectResource.Resourcetypes.Audio, path);
            Sound.FileWav = url;
        }

        private void delWav_Click(object sender, RoutedEventArgs e)
        {
            if (Sound == null)
                return;

            if (!string.IsNullOrEmpty(Sound.FileWav))
            {
                Sound.Scene.Project.RemoveResource(ProjectResource.Resourcetypes.Audio, Sound.FileWav);
                Sound.FileWav = null;
            }
        }

        TimePointer timePointer = null;

        public TimePointer TimePointer
        {
            get { return timePointer; }
            set
            {
                // Assigning the same pointer again returns here, so the handler is never
                // subscribed twice.
                if (value == timePointer)
                    return;

                // The old pointer is unsubscribed first so it stops updating this control. A new
                // delegate works for removal because delegates compare by target and method.
                if (timePointer != null)
                    timePointer.CurrentTimeChanged -= new EventHandler(timePointer_CurrentTimeChanged);
                timePointer = value;

                if (timePointer != null)
                {
                    timePointer.CurrentTimeChanged += new EventHandler(timePointer_CurrentTimeChanged);
                    // For example, 1 min 15.5 s shows as 01:15.50. Hours are not shown, so 1 h 2
                    // min shows only the minutes as 02.
                    labelCurrentTime.Content = timePointer.CurrentTime.ToString(@"mm\:ss\.ff");
                }
            }
        }

        void timePointer_CurrentTimeChanged(object sender, EventArgs e)
        {
            // Without a PlayingAnimation, even the time label is left unchanged.
            if (PlayingAnimation == null)
                return;

            labelCurrentTime.Content = TimePointer.CurrentTime.ToString(@"mm\:ss\.ff");
            // The value is read at the current time while ignoring transitions. A null result
            // shows as unchecked, and any other value is cast to bool.
            var b = AnimationHelper.GetPropertyValueWithoutTransitions(PlayingAnimation, TimePointer.CurrentTime);
            if (b != null)
                checkBoxPlaying.IsChecked = (bool)b;
            else
                checkBoxPlaying.IsChecked = false;
        }

        Animation playingAnimation = null;
        public Animation PlayingAnimation
        {
            get { return playingAnimation; }
            // Assigning refreshes the check box at once through the time handler, which reads
            // TimePointer.
            set { playingAnimation = value; timePointer_CurrentTimeChanged(null, null); }
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            if (PlayingAnimation == null)
                return;

            // The batch groups the key-frame lookup or creation and the value change, so one undo
            // reverts both.
            using (new MonitoredUndo.UndoBatch(MyUndoRoot.Instance, Properties.Resources.LabelPlaying, true))
            {
                var keyFrame = AnimationHelper.GetOrCreateKeyFrame(PlayingAnimation, TimePointer.CurrentTime, false);
                // IsChecked is a nullable bool and is stored as the key value just as it is.
                keyFrame.KeyValue = checkBoxPlaying.IsChecked;
            }
        }
    }
}
