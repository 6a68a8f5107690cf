/*
 * Shows three file lists for images, videos and sounds, each a DateiListe rooted in its own
 * subfolder of the program directory and bound to its own tab. A list is loaded again each time
 * its tab becomes selected. Pressing the mouse on an item's Image in any list starts a drag that
 * carries the selected Datei. A double-click opens the selected file with its associated
 * application, and files with the program's image ending are first copied to the temp folder under
 * a real image extension.
 */
using Animator.Classes;
using Animator.Model;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Animator.Controls
{
    /// <summary>
    /// Interaktionslogik für LibraryControl.xaml
    /// </summary>
    public partial class LibraryControl : UserControl
    {
        /// <summary>
        /// One list per tab, each created in the constructor and set as that tab's DataContext, so
        /// the tab's bindings read from its own list rather than from this control.
        /// </summary>
        DateiListe ImageList;
        DateiListe VideoList;
        DateiListe SoundList;

        public LibraryControl()
        {
            InitializeComponent();

            this.DataContext = this;

            ImageList = new DateiListe();
            ImageList.FilePath = Path.Combine(StorageHelper.GetProgramDir(), "Bilder");
            ImageList.FileType = DateiListe.ListType.Image;
            tabImages.DataContext = ImageList;

            VideoList = new DateiListe();
            VideoList.FilePath = Path.Combine(StorageHelper.GetProgramDir(), "Videos");
            VideoList.FileType = DateiListe.ListType.Video;
            tabVideos.DataContext = VideoList;

            SoundList = new DateiListe();
            SoundList.FilePath = Path.Combine(StorageHelper.GetProgramDir(), "Sounds");
            SoundList.FileType = DateiListe.ListType.Sound;
            tabSounds.DataContext = SoundList;

            // The handler is registered with handledEventsToo set to true because the ListBox
            // marks mouse-down as handled when it selects an item, and a normal subscription would
            // not see it. It runs after selection, so SelectedValue is already the clicked item.
            listBoxImages.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(listBox_MouseLeftButtonDown), true);
            listBoxVideos.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(listBox_MouseLeftButtonDown), true);
            listBoxSounds.AddHandler(Control.MouseDownEvent, new MouseButtonEventHandler(listBox_MouseLeftButtonDown), true);
        }

        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from the list boxes inside the tabs. This check keeps a
            // change of item selection from reloading a list.
            if (e.OriginalSource == tabControl1)
            {
                if (tabImages.IsSelected)
                    ImageList.LoadListe();
                else if (tabVideos.IsSelected)
                    VideoList.LoadListe();
                else if (tabSounds.IsSelected)
                    SoundList.LoadListe();
            }
        }

        private void listBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only presses that land on an Image element start a drag. Presses on text or empty
            // item space fall through and just select.
            if (!(e.OriginalSource is Image))
                return;

            var listBox = sender as ListBox;
            if (listBox == null)
                return;

            var datei = listBox.SelectedValue as Datei;
            if (datei != null)
            {
                // The data is keyed by the Datei type, so a drop target must ask for that format
                // to get the file back.
                DataObject dragData = new DataObject(typeof(Datei), datei);
                DragDrop.DoDragDrop(sender as Control, dragData, DragDropEffects.Move);
            }
        }

        private void listBoxImages_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!(e.OriginalSource is Image))
                return;

            OpenSelectedFile(sender);
        }

        private static void OpenSelectedFile(object sender)
        {
            var listBox = sender as ListBox;
            if (listBox == null)
                return;

            var datei = listBox.SelectedValue as Datei;
            if (datei == null)
                return;
            string path = datei.FullPath;

            // The helper's format string is appended straight after the file name, so it has to
            // carry its own dot. The copy overwrites any earlier temp copy of the same name, and
            // the shell then picks a viewer from the new extension.
            if (Path.GetExtension(path) == Constants.ImageFileEnding)
            {
                string format = A5Model.Helper.ImageHelper.GetRealImageFormat(path);
                string newext = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(path)) + format;
                File.Copy(path, newext, true);
                path = newext;
            }

            System.Diagnostics.Process.Start(path);
        }

        private void listBoxVideos_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedFile(sender);
        }

        private void listBoxSounds_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenSelectedFile(sender);
        }
    }
}
