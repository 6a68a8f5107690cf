/*
 * Edits a video element taken from the DataContext's ElementView: buttons add or remove its OGG
 * and MP4 resources, and a checkbox writes the Playing value as a keyframe at the time pointer's
 * time. The TimePointer setter moves the CurrentTimeChanged subscription to the new pointer; that
 * handler, also run whenever PlayingAnimation is set, updates the time label and sets the checkbox
 * from the animation's value at that time. A pointer and an animation are both needed before the
 * checkbox reads or writes anything.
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
    /// Video element panel: choose or remove the OGG and MP4 file (copied into the project media
    /// folder), and a "playing" checkbox that keyframes the Playing animation at the current time.
    /// Works like UserControlAudio.
    /// </summary>
    public partial class UserControlVideo : UserControl
    {
        /// <summary>
        /// Null when the DataContext is not an ElementView or its element is not an EVideo; each
        /// button handler checks this before touching the project.
        /// </summary>
        EVideo Video
        {
            get
            {
                var ev = DataContext as ElementView;
                return ev?.Element as EVideo;
            }
        }

        public UserControlVideo()
        {
            InitializeComponent();
        }

        private string ChooseFile(string filter)
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = filter;
            if (dialog.ShowDialog() != true)
                return null;
            // The chosen path is lowered and handed to the project; the string it returns becomes
            // the element's file reference.
            return Video.Scene.Project.AddResource(ProjectResource.Resourcetypes.Video, dialog.FileName.ToLower());
        }

        private void chooseOgg_Click(object sender, RoutedEventArgs e)
        {
            if (Video == null)
                return;
            string url = ChooseFile("Video (ogg)|*.ogg;*.ogv;");
            if (url != null)
                Video.FileOgg = url;
        }

        private void delOgg_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to remove when the slot is empty; the project resource is removed first,
            // then the element's reference is cleared.
            if (Video == null || string.IsNullOrEmpty(Video.FileOgg))
                return;
            Video.Scene.Project.RemoveResource(ProjectResource.Resourcetypes.Video, Video.FileOgg);
            Video.FileOgg = null;
        }

        private void chooseMp4_Click(object sender, RoutedEventArgs e)
        {
            if (Video == null)
                return;
            string url = ChooseFile("Video (mp4)|*.mp4;");
            if (url != null)
                Video.FileMp4 = url;
        }

        private void delMp4_Click(object sender, RoutedEventArgs e)
        {
            if (Video == null || string.IsNullOrEmpty(Video.FileMp4))
                return;
            Video.Scene.Project.RemoveResource(ProjectResource.Resourcetypes.Video, Video.FileMp4);
            Video.FileMp4 = null;
        }

        TimePointer timePointer = null;

        public TimePointer TimePointer
        {
            get { return timePointer; }
            set
            {
                if (value == timePointer)
                    return;
                // The old pointer's handler is removed so it no longer updates this panel.
                if (timePointer != null)
                    timePointer.CurrentTimeChanged -= timePointer_CurrentTimeChanged;
                timePointer = value;
                if (timePointer != null)
                {
                    timePointer.CurrentTimeChanged += timePointer_CurrentTimeChanged;
                    // The label shows the new pointer's time at once rather than waiting for its
                    // next change; 75.5 seconds shows as 01:15.50.
                    labelCurrentTime.Content = timePointer.CurrentTime.ToString(@"mm\:ss\.ff");
                }
            }
        }

        void timePointer_CurrentTimeChanged(object sender, EventArgs e)
        {
            // Until an animation is set, the label is not updated on time changes either.
            if (PlayingAnimation == null || TimePointer == null)
                return;

            labelCurrentTime.Content = TimePointer.CurrentTime.ToString(@"mm\:ss\.ff");
            var b = AnimationHelper.GetPropertyValueWithoutTransitions(PlayingAnimation, TimePointer.CurrentTime);
            // No value at that time leaves the box unchecked.
            checkBoxPlaying.IsChecked = b != null && (bool)b;
        }

        Animation playingAnimation = null;
        public Animation PlayingAnimation
        {
            get { return playingAnimation; }
            // Calling the time handler with null arguments refreshes the label and checkbox for
            // the new animation at once.
            set { playingAnimation = value; timePointer_CurrentTimeChanged(null, null); }
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            if (PlayingAnimation == null || TimePointer == null)
                return;

            // Getting the keyframe and setting its value form one undo step labelled with the
            // Playing text.
            using (new MonitoredUndo.UndoBatch(MyUndoRoot.Instance, Properties.Resources.LabelPlaying, true))
            {
                var keyFrame = AnimationHelper.GetOrCreateKeyFrame(PlayingAnimation, TimePointer.CurrentTime, false);
                // Stores the checkbox's bool? state as the keyframe value at the current time.
                keyFrame.KeyValue = checkBoxPlaying.IsChecked;
            }
        }
    }
}
