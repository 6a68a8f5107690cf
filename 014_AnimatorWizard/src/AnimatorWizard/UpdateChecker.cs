using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using A5Model.Classes;
using Animator.Classes;
using AnimatorWizard.Properties;

namespace AnimatorWizard
{
    /// <summary>
    /// Asks the registration server (APIBackend, address from app.config) for a message to the
    /// user, such as a new version or an offer, and shows it. No answer means no message.
    /// </summary>
    public class UpdateChecker
    {
        public async Task CheckForUpdateMessage(DateTime installDate, int trialDaysLeft, bool isWizardVariant, bool force)
        {
            string message = null;
            try
            {
                string server = await APIBackend.GetCurrentServerURL();
                string url = server.TrimEnd('/') + "/" + Constants.CheckUpdatePath
                    + "?productNr=" + Constants.ProductNr.ToString(CultureInfo.InvariantCulture)
                    + "&version=" + Uri.EscapeDataString(Constants.Version)
                    + "&installDate=" + installDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                    + "&trialDaysLeft=" + trialDaysLeft.ToString(CultureInfo.InvariantCulture)
                    + "&wizard=" + (isWizardVariant ? "1" : "0")
                    + "&language=" + A5Culture.Instance.ProgramCulture;

                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    HttpResponseMessage response = await client.GetAsync(url);
                    if (response.IsSuccessStatusCode)
                        message = (await response.Content.ReadAsStringAsync()).Trim();
                }
            }
            catch (Exception ex)
            {
                // server not reachable: nothing to show
                Logger.LogString("CheckForUpdateMessage: " + ex.Message);
            }

            if (string.IsNullOrEmpty(message))
                return;

            // each message is shown once; force (the offer button) shows it again
            if (!force && message == Settings.Default.LastUpdateMessage)
                return;

            Settings.Default.LastUpdateMessage = message;
            Settings.Default.Save();
            MessageBox.Show(message, Constants.ProgramNameCommon, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
