/*
 * Settings panel for the clouds foreground effect. LoadData binds the panel to the effect and
 * shows its stored cloud image. The base class calls LoadTimeDependentData whenever the time
 * pointer moves, so the check box mirrors the effect's on/off value at that time. Toggling the box
 * writes a key frame at the current time as one undo step. Choosing a picture adds it to the
 * project's resources and stores the returned name.
 */
using Animator.Classes;
using Animator.Model;
using Animator.View;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Animator.Controls
{
    /// <summary>
    /// Settings of the clouds effect (named by Effect_CloudsForeground.ConfigurationControlType):
    /// on/off at the current time, the cloud image, duration, top, repeat count and direction.
    /// Works like EffectControl_FallingLeaves; the other values are bound to the effect.
    /// </summary>
    public partial class EffectControl_Clouds : EffectControlBase
    {
        public EffectControl_Clouds()
        {
            InitializeComponent();
        }

        private Effect_CloudsForeground Clouds
        {
            get { return (Effect_CloudsForeground)CurrentEffect; }
        }

        public override void LoadData(Effect effe, TimePointer timePointer)
        {
            base.LoadData(effe, timePointer);
            DataContext = effe;
            ShowImage(Clouds.CloudImage);
        }

        public override void LoadTimeDependentData()
        {
            base.LoadTimeDependentData();
            object o = AnimationHelper.GetPropertyValueWithoutTransitions(CurrentEffect, TimePointer.CurrentTime);
            // A missing value counts as off.
            checkBox.IsChecked = o != null && (bool)o;
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            using (new MonitoredUndo.UndoBatch(MyUndoRoot.Instance, Properties.Resources.EffectOnOff, true))
            {
                // Creates a key frame at the current time when none exists, so each click leaves a
                // key frame there holding the box's state.
                KeyFrame k = AnimationHelper.GetOrCreateKeyFrame(CurrentEffect, TimePointer.CurrentTime, false);
                k.KeyValue = checkBox.IsChecked;
            }
        }

        private void buttonChoose_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Properties.Resources.FileFilterImg;
            if (dlg.ShowDialog() != true)
                return;
            imageCloud.Source = null;
            string fileName = CurrentEffect.Storyboard.Project.AddResource(ProjectResource.Resourcetypes.Image, dlg.FileName.ToLower());
            Clouds.CloudImage = fileName;
            ShowImage(fileName);
        }

        private void ShowImage(string fileName)
        {
            // An empty name clears the preview.
            if (string.IsNullOrEmpty(fileName))
            {
                imageCloud.Source = null;
                return;
            }
            var image = new BitmapImage();
            image.BeginInit();
            // OnLoad reads the whole file during EndInit, so the image does not keep the file open
            // afterwards.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.UriSource = new Uri(System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(CurrentEffect.Storyboard.Project), fileName), UriKind.Absolute);
            image.EndInit();
            imageCloud.Source = image;
        }
    }
}
