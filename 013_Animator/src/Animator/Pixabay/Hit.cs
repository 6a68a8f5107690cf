/*
 * Holds one image result of a page together with the browser state of its tile. The lowercase URL
 * properties carry the server's field names and raise no notification. UseURL,
 * BrowseVectorGraphics, IsDownloading and ProgressPercentage raise PropertyChanged on every set,
 * even when the value is unchanged, so bound tiles refresh.
 */
using System.ComponentModel;

namespace Animator.Pixabay
{
    /// <summary>
    /// One image of a result page (Pixabay field names) and its state in the browser.
    /// </summary>
    public class Hit : INotifyPropertyChanged
    {
        private string useURL;
        private bool browseVectorGraphics;
        private bool isDownloading;
        private int progressPercentage;

        public event PropertyChangedEventHandler PropertyChanged;

        public string previewURL { get; set; }

        public string webformatURL { get; set; }

        public string largeImageURL { get; set; }

        public string fullHDURL { get; set; }

        public string vectorURL { get; set; }

        /// <summary>
        /// The preview URL the tile shows; the small preview until one is chosen.
        /// </summary>
        public string UseURL
        {
            // Falls back to previewURL while no URL has been chosen; setting null returns the tile
            // to the preview. A later change of previewURL alone raises no notification.
            get { return this.useURL ?? this.previewURL; }
            set { this.useURL = value; this.OnPropertyChanged(nameof(UseURL)); }
        }

        public bool BrowseVectorGraphics
        {
            get { return this.browseVectorGraphics; }
            set { this.browseVectorGraphics = value; this.OnPropertyChanged(nameof(BrowseVectorGraphics)); }
        }

        public bool IsDownloading
        {
            get { return this.isDownloading; }
            set { this.isDownloading = value; this.OnPropertyChanged(nameof(IsDownloading)); }
        }

        public int ProgressPercentage
        {
            get { return this.progressPercentage; }
            set { this.progressPercentage = value; this.OnPropertyChanged(nameof(ProgressPercentage)); }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // With no subscriber the event is null and nothing is raised.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
