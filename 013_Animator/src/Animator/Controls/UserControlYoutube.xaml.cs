using System.Windows.Controls;
using System.Windows.Data;
using Animator.Model;

namespace Animator.Controls
{
    /// <summary>
    /// YouTube element panel; its DataContext is the EYoutube element. The address typed in gives
    /// the element its video id: in the properties panel when the box loses the focus, in
    /// standalone mode (the video source dialog) at every keystroke, so the dialog can enable its
    /// OK button.
    /// </summary>
    public partial class UserControlYoutube : UserControl
    {
        private bool isStandalone;

        public UserControlYoutube()
        {
            InitializeComponent();
        }

        public void SetInStandaloneMode()
        {
            isStandalone = true;
        }

        private void textBoxVideoUrl_TextChanged(object sender, TextChangedEventArgs e)
        {
            EYoutube youtube = DataContext as EYoutube;
            if (youtube == null || !isStandalone)
                return;
            BindingExpression binding = textBoxVideoUrl.GetBindingExpression(TextBox.TextProperty);
            if (binding != null)
                binding.UpdateSource();
            youtube.VideoId = A5Model.Classes.YoutubeAPI.GetVideoIdFromURL(textBoxVideoUrl.Text);
        }

        private void textBoxVideoUrl_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            EYoutube youtube = DataContext as EYoutube;
            if (youtube != null && !isStandalone)
                youtube.VideoId = A5Model.Classes.YoutubeAPI.GetVideoIdFromURL(textBoxVideoUrl.Text);
        }
    }
}
