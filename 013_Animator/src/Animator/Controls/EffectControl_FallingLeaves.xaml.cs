/*
 * A WPF editor panel for a falling-leaves effect that previews the effect's leaf image and edits
 * its time-keyed on/off value. LoadData resolves the stored image name against the project's media
 * directory. LoadTimeDependentData reads the value at the time pointer into the checkbox, and a
 * checkbox click writes it back as a keyframe. The choose button adds a picked image to the
 * project and stores the name it returns. The other members rely on CurrentEffect and TimePointer,
 * which base.LoadData sets from its arguments.
 */
using Animator.Classes;
using Animator.Model;
using Animator.Properties;
using Animator.View;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Animator.Controls
{
    /// <summary>
    /// Interaction logic for EffectControl_FallingLeaves.xaml
    /// </summary>
    public partial class EffectControl_FallingLeaves : EffectControlBase
    {
        public EffectControl_FallingLeaves()
        {
            InitializeComponent();
        }

        public override void LoadData(Effect effe, TimePointer timePointer)
        {
            base.LoadData(effe, timePointer);
            
            // A null LeafImage counts as empty, so an effect with no image clears the preview
            // instead of building a path.
            string lastImg = ((Effect_FallingLeaves)CurrentEffect).LeafImage ?? "";
            if (lastImg != "") {
                string fullPath = System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(CurrentEffect.Storyboard.Project), ((Effect_FallingLeaves)CurrentEffect).LeafImage);
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit, so the preview keeps no open handle
                // on the media file.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(fullPath, UriKind.Absolute);
                image.EndInit();
                imageLeaf.Source = image;
            } else {
                imageLeaf.Source = null;
            }
        }

        public override void LoadTimeDependentData()
        {
            base.LoadTimeDependentData();

            // Transitions are ignored, so the checkbox shows the keyed value; null, for example
            // before any keyframe exists, shows as unchecked.
            object o = AnimationHelper.GetPropertyValueWithoutTransitions(CurrentEffect, this.TimePointer.CurrentTime);

            if (o != null)
                this.checkBox.IsChecked = (bool)o;
            else
                this.checkBox.IsChecked = false;
        }

        private void checkBox_Click(object sender, RoutedEventArgs e)
        {
            // Creating the keyframe and setting its value form a single undo step.
            using (new MonitoredUndo.UndoBatch(MyUndoRoot.Instance, Properties.Resources.EffectOnOff, true))
            {
                // Reuses the keyframe at the current time or creates one there.
                KeyFrame k = AnimationHelper.GetOrCreateKeyFrame(CurrentEffect, this.TimePointer.CurrentTime, false);
                k.KeyValue = this.checkBox.IsChecked;
            }
        }

        private void buttonChoose_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = Properties.Resources.FileFilterImg;

            // Show open file dialog box
            bool? result = dlg.ShowDialog();
            // Process open file dialog box results
            if (result == true)
            {
                // The preview is cleared before the new image is added to the project.
                if (imageLeaf.Source!=null) {
                    imageLeaf.Source = null;
                }

                // The stored name and the preview path both use the file name the project gives
                // the copy, so they point to the same file in the media directory.
                string sourcePath = dlg.FileName.ToLower();
                string fileName = CurrentEffect.Storyboard.Project.AddResource(ProjectResource.Resourcetypes.Image, sourcePath);
                
                string fullPath = System.IO.Path.Combine(StorageHelper.Instance.GetProjectMediaDir(CurrentEffect.Storyboard.Project), fileName);
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(fullPath, UriKind.Absolute);
                image.EndInit();
                // The preview is set before the new file name is stored on the effect.
                imageLeaf.Source = image;
                ((Effect_FallingLeaves)CurrentEffect).LeafImage = fileName;
            }
        }
    }
}
