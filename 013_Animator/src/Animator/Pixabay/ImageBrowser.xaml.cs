/*
 * Runs Pixabay image searches through a cache server and shows the hits in an animated tile panel,
 * with a list of result pages that fetch further pages when picked. Search and the page list share
 * the Url and Resource fields and both pass their hits through PrepareHits before binding. The
 * photo/vector and size radio buttons change the query type or which URL each hit displays. A
 * download button saves the chosen image to a temp file, stores its path in DownloadedImage and
 * closes the dialog with a true result.
 */
using RestSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using A5Model.Classes;
using Animator.Classes;
using PixelLab.Wpf;
using Xceed.Wpf.Toolkit.Core.Utilities;

namespace Animator.Pixabay
{
    public partial class ImageBrowser : Window
    {
        private string Url = Properties.Settings.Default.PixabayCacheServerUrl;
        private string Resource = "PixabayCache/api/Cache";
    
        /// <summary>
        /// Picks the image_type sent with each search and marks every returned hit as a vector
        /// result.
        /// </summary>
        public bool BrowseVectorGraphics { get; set; } = false;

        /// <summary>
        /// Path of the temp file written by DownloadImage; it is only set once a download has
        /// finished.
        /// </summary>
        public string DownloadedImage { get; set; }

        public ImageBrowser()
        {
            InitializeComponent();

            // Set the initial animating values for attraction and dampening.
            itemsImages.SetValue(AnimatingPanel.AttractionProperty, (double)8);
            itemsImages.SetValue(AnimatingPanel.DampeningProperty, 0.2);
            itemsImages.SetValue(AnimatingPanel.VariationProperty, (double)1);

            Loaded += ImageBrowser_Loaded;
        }
        private void ImageBrowser_Loaded(object sender, RoutedEventArgs e)
        {          
            // The first search runs as soon as the window loads, using whatever the query box
            // holds at that moment.
            buttonQuery_Click(null, null);

            textBoxQuery.Focus();

        }

        /// <summary>
        /// Also called directly with null arguments from the Loaded handler and from the Enter key.
        /// </summary>
        private async void buttonQuery_Click(object sender, RoutedEventArgs e)
        {
            await Search();
        }

        private async void radioPhoto_Click(object sender, RoutedEventArgs e)
        {
            // A photo/vector switch runs a new search at once. Hits only get their SVG flag in
            // PrepareHits, so results fetched before the switch keep the old type.
            BrowseVectorGraphics = radioVector.IsChecked == true;

            await Search();
        }

        /// <summary>
        /// Requests page 1, builds one page entry for each 100 total hits, then binds both lists;
        /// the busy overlay is shown for the whole call.
        /// </summary>
        async Task Search()
        {
            try
            {
                gridBusy.Visibility = Visibility.Visible;

                if (Debugger.IsAttached)
                {
                    // This overwrites the field, so page requests made later in the session go to
                    // the same local server.
                    Url = "https://localhost:44349";
                }

                var client = new RestClient(Url);

                // The query text is URL-escaped, and the page number here is always 1.
                var request =
                    new RestRequest($"{Resource}?page={1}&q={Uri.EscapeDataString(textBoxQuery.Text)}&image_type={(BrowseVectorGraphics ? "vector" : "photo")}", Method.GET);        

                IRestResponse<Query> response = await client.ExecuteGetTaskAsync<Query>(request);

                var container = response.Data.Hits;

                // If no hits come back, neither list is rebound, so the previous results stay on
                // screen.
                if (container != null)
                {
                    var totalHits = response.Data?.totalHits;
                    var list = new List<PixabayCachePage>();
                    int page = 1;
                    // Each step covers 100 hits: with totalHits 250, i takes the values 1, 101 and
                    // 201, giving pages "1", "2" and "3". A null totalHits makes the comparison
                    // false, so no pages are built.
                    for (int i = 1; i <= totalHits; i += 100)
                    {
                        PixabayCachePage row = new PixabayCachePage();
                        row.Number = page.ToString();                       
                        // Each page keeps its full relative request, which the page list replays
                        // later against Url.
                        row.Request = $"{Resource}?page={page}&q={Uri.EscapeDataString(textBoxQuery.Text)}&image_type={(BrowseVectorGraphics ? "vector" : "photo")}";

                        list.Add(row);

                        page++;
                    }
               
                    // PrepareHits has to run before the list is bound. The template binds UseURL
                    // and BrowseVectorGraphics as soon as the items are shown.
                    PrepareHits(container);


                    itemsImages.ItemsSource = container;
                    // Picking an entry here raises listBoxPages_SelectionChanged, which fetches
                    // that page.
                    listBoxPages.ItemsSource = list;
                }
            }
            catch (Exception ex)
            {
                // The error is logged with a user-facing message, and the finally block still
                // hides the busy overlay.
                Logger.LogError(ex, true, "Can't get information from server. Please try again later.");
            }
            finally
            {
                gridBusy.Visibility = Visibility.Collapsed;
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the site in the default browser.
            Process.Start("https://pixabay.com");
        }

        private async void listBoxPages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A failed page request is logged like a search.
            try
            {
                gridBusy.Visibility = Visibility.Visible;

                // Reacts only when exactly one item was newly selected. A selection event that
                // adds no item, such as one that only removes a selection, leaves the results
                // unchanged.
                if (e.AddedItems != null && e.AddedItems.Count == 1)
                {
                    var selected = e.AddedItems[0] as PixabayCachePage;

                    if (selected != null)
                    {
                        var client = new RestClient(Url);

                        var request =
                            new RestRequest(selected.Request, Method.GET);

                        IRestResponse<Query> response = await client.ExecuteGetTaskAsync<Query>(request);

                        var container = response.Data?.Hits;

                        if (container != null)
                        {
                            PrepareHits(container);

                            itemsImages.ItemsSource = container;
                        }
                    }

                    // The results are scrolled back to the top even when the page returned no
                    // hits.
                    VisualTreeHelperEx.FindDescendantByType<ScrollViewer>(itemsImages)?.ScrollToTop();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, true, "Can't get information from server. Please try again later.");
            }
            finally
            {
                gridBusy.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only ever sets flags to true and only sets UseURL for the medium size. Otherwise each
        /// hit keeps the UseURL it arrived with.
        /// </summary>
        void PrepareHits(List<Hit> container)
        {
            if (BrowseVectorGraphics)
            {
                foreach (Hit row in container)
                {
                    row.BrowseVectorGraphics = true;
                }
            }

            // Mirrors the medium branch of radio_Click, so newly fetched hits match the selected
            // size.
            if (radioMedium.IsChecked == true)
            {
                if (container != null)
                {
                    foreach (Hit row in container)
                    {
                        row.UseURL = row.webformatURL;
                    }
                }
            }
        }

        /// <summary>
        /// Downloads the bytes with progress reporting into the hit, then writes them to a new temp
        /// file. Exceptions are not caught here; they pass up to DownloadAndClose.
        /// </summary>
        private async Task DownloadImage(string url, Hit container)
        {
            try
            {
                gridBusy.Visibility = Visibility.Visible;

                container.IsDownloading = true;

                using (WebClient client = new WebClient())
                {
                    var progress = new Progress<DownloadStringTaskAsyncExProgress>();
                    // Progress<T> raises this on the context it was created on, here the UI
                    // thread, so the bound percentage can be updated directly.
                    progress.ProgressChanged += (s, e) =>
                    {
                        container.ProgressPercentage = e.ProgressPercentage;
                    };

                    byte[] binaryData = await client.DownloadBinaryTaskAsyncEx(url, progress);

                    // A new GUID name per download means no earlier file is overwritten. The
                    // extension is taken from the URL.
                    DownloadedImage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + Path.GetExtension(url));

                    File.WriteAllBytes(DownloadedImage, binaryData);
                }
            }
            finally
            {
                // The hit's downloading state and the overlay are reset even when the download
                // fails.
                container.IsDownloading = false;

                gridBusy.Visibility = Visibility.Collapsed;
            }
        }

        private void Image_MouseDown_1(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Switches every displayed hit between preview and web-format URLs and resizes the tiles
        /// to match.
        /// </summary>
        private void radio_Click(object sender, RoutedEventArgs e)
        {
            var itemSource = itemsImages.ItemsSource as List<Hit>;

            // Before any search has bound results there is nothing to update.
            if (itemSource == null) return;

            if (radioSmall.IsChecked == true)
            {
                foreach (Hit row in itemSource)
                {
                    row.UseURL = row.previewURL;
                }

                // Small tiles are 200 units square and the other size is 400.
                itemsImages.SetValue(AnimatingTilePanel.ItemWidthProperty, 200d);
                itemsImages.SetValue(AnimatingTilePanel.ItemHeightProperty, 200d);
            }
            else
            {
                foreach (Hit row in itemSource)
                {
                    row.UseURL = row.webformatURL;
                }

                itemsImages.SetValue(AnimatingTilePanel.ItemWidthProperty, 400d);
                itemsImages.SetValue(AnimatingTilePanel.ItemHeightProperty, 400d);
            }
        }

        /// <summary>
        /// The small button downloads webformatURL, medium downloads largeImageURL, large downloads
        /// fullHDURL and SVG downloads vectorURL.
        /// </summary>
        private async void useSmall_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var row = button?.DataContext as Hit;

            await DownloadAndClose(row.webformatURL, row);
        }

        private async void useMedium_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var row = button?.DataContext as Hit;

            await DownloadAndClose(row.largeImageURL, row);
        }

        private async void useLarge_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var row = button?.DataContext as Hit;

            await DownloadAndClose(row.fullHDURL, row);
        }

        private async void useSVG_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var row = button?.DataContext as Hit;

            await DownloadAndClose(row.vectorURL, row);
        }

        /// <summary>
        /// Shared by all four download buttons; a failed download is logged and the dialog stays
        /// open.
        /// </summary>
        private async Task DownloadAndClose(string url, Hit row)
        {
            try
            {
                await DownloadImage(url, row);

                // Closing the dialog with true tells the caller that DownloadedImage holds the saved
                // file. If DownloadImage throws, this line is never reached.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, true, "Can't download the image. Please try again later.");
            }
        }

        private void textBoxQuery_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter runs the same search as the query button.
            if (e.Key == Key.Return) buttonQuery_Click(null, null);
        }
    }
}
