/*
 * Shows a license activation form whose fields start from the saved registration input, and sends
 * that input to the registration server. Pressing OK first checks the saved success flags: if the
 * installation is already unlocked it just closes, otherwise DeployMemory saves the input and
 * sends a GET request with the device fingerprint. The response callback hands control to the UI
 * thread. There, CloseDialog either unlocks the installation or shows a mapped error, and
 * SortMemory reports an unreachable server. Every outcome clears IsWaiting, which DeployMemory set
 * before sending.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Animator.Classes;
using A5Model.Classes;
using Animator;

namespace Animator.Windows
{
    public partial class ActivateLicense : Window
    {
        public ActivateLicenseViewModel ViewModel
        {
            get => DataContext as ActivateLicenseViewModel;
            set => DataContext = value;
        }

        public ActivateLicense()
        {
            InitializeComponent();

            // In the German program culture the first-name pair is moved to grid row 0 and the
            // last-name pair to row 1, overriding the rows given in markup.
            if (A5Culture.Instance.ProgramCulture == A5Culture.ProgramCultures.Germany)
            {
                labelLastName.SetValue(Grid.RowProperty, 1);
                textBoxLastName.SetValue(Grid.RowProperty, 1);
                labelFirstName.SetValue(Grid.RowProperty, 0);
                textBoxFirstName.SetValue(Grid.RowProperty, 0);
            }
            ViewModel = new ActivateLicenseViewModel();
            ViewModel.Lizenz = ViewModel.Input.LicenseCode;
            ViewModel.Email = ViewModel.Input.Email;
            ViewModel.Vorname = ViewModel.Input.Vorname;
            ViewModel.Nachname = ViewModel.Input.Nachname;
            // A saved successful unlock turns the OK button into a plain close button;
            // buttonOk_Click checks the same two flags.
            if (ViewModel.Input.SuccessUnlock || ViewModel.Input.SuccessUnlockAndVerify)
                ViewModel.ButtonOkText = "Ok";
            else
                ViewModel.ButtonOkText = Properties.Resources.ACTI_CHECK;
        }

        void Expander_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click that lands on an Image inside the expander cancels; other clicks on it
            // are ignored.
            if (e.OriginalSource is Image)
            {
                // Diese Aktion führt zum Abbruch der Lizenzierung
                DialogResult = false;
                Close();
            }
        } // End of: Expander_MouseDown()

        private async void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            // Without this catch, an exception in an async void handler would be raised on the
            // dispatcher instead of being logged.
            try
            {
                if (ViewModel.Input.SuccessUnlock || ViewModel.Input.SuccessUnlockAndVerify)
                {
                    Close();
                    return;
                }
                await DeployMemory().ConfigureAwait(true);
            }
            catch(Exception ex)
            {
                Logger.LogError(ex, true, $"Registration failed\r\n\r\n{ex.Message}");
            }
        }

        private async System.Threading.Tasks.Task DeployMemory()
        {
            // Blocks until the fingerprint calculation has finished, because FingerPrint.Value()
            // is read for the request below.
            FingerPrint.calcTask.Wait();
            ViewModel.IsValidating = true;
            // If either error flag is set, nothing is sent and only IsValidating changes.
            if (!ViewModel.HasEmailError && !ViewModel.HasLicenseError)
            {
                string serverURL = await APIBackend.GetCurrentServerURL();
                var client = new RestSharp.RestClient(serverURL);
                var request = new RestSharp.RestRequest(Animator.Classes.Constants.RegisterProductPath, RestSharp.Method.GET);
                request.AddParameter("licenseCode", ViewModel.Lizenz);
                request.AddParameter("deviceCode", FingerPrint.Value());
                request.AddParameter("email", ViewModel.Email);
                request.AddParameter("firstname", ViewModel.Vorname);
                request.AddParameter("lastname", ViewModel.Nachname);
                request.AddParameter("language", A5Culture.Instance.ProgramCultureInfo.TwoLetterISOLanguageName);
                request.AddParameter("country", A5Culture.Instance.OriginalRegionInfo);
                request.AddParameter("productNr", Animator.Classes.Constants.ProductNr);
                request.AddParameter("mainVersion", Animator.Classes.Constants.MainVersionShort);
                // The entered values are saved before the request, so they are kept even if the
                // server cannot be reached.
                ViewModel.Input.LicenseCode = ViewModel.Lizenz;
                ViewModel.Input.Email = ViewModel.Email;
                ViewModel.Input.Vorname = ViewModel.Vorname;
                ViewModel.Input.Nachname = ViewModel.Nachname;
                ViewModel.Input.Save(Animator.Classes.Constants.ProgramNameExact);
                ViewModel.Status = Properties.Resources.ACTI_Checking;
                ViewModel.IsWaiting = true;
                // The response is not awaited; the callback may run off the UI thread, and
                // IsWaiting stays true until CloseDialog or SortMemory clears it.
                var asyncHandle = client.ExecuteAsync(request, (response, handle) => IncreaseRegistry(response));
            }
        } // End of: DeployMemory()

        private string AddPath(string message)
        {
            // Only a message with exactly one colon is mapped, e.g. "10001:x" gives
            // ACTI_ERR_10001. "10006:x", unknown codes, "a:b:c" and text without a colon are
            // returned unchanged.
            string[] strArray = message.Split(':');
            if (strArray.Length == 2)
            {
                string str = strArray[0];
                if (str == "10000")
                    return Properties.Resources.ACTI_ERR_10000;
                if (str == "10001")
                    return Properties.Resources.ACTI_ERR_10001;
                if (str == "10002")
                {
                    // For code 10002 the fingerprint is also logged.
                    Logger.LogString("Ungültiger Geräteschlüssel. Bitte kontaktieren Sie den Support.", false);
                    Logger.LogString("Fingerprint: '" + FingerPrint.Value() + "'", false);
                    return Properties.Resources.ACTI_ERR_10002;
                }
                if (str == "10003")
                    return Properties.Resources.ACTI_ERR_10003;
                if (str == "10004")
                    return Properties.Resources.ACTI_ERR_10004;
                if (str == "10005")
                    return Properties.Resources.ACTI_ERR_10005;
                if (str == "10006")
                    return message;
                if (str == "10007")
                    return Properties.Resources.ACTI_ERR_10007;
                return str == "10008" ? Properties.Resources.ACTI_ERR_10008 : message;
            }
            return message;
        } // End of: AddPath()

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void buttonUnlockCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void IncreaseRegistry(RestSharp.IRestResponse response)
        {
            // A transport failure sets ErrorException and leads to the no-server status; any
            // received body goes to CloseDialog, and a null body becomes an empty string.
            if (response.ErrorException == null)
            {
                string content = response.Content ?? "";   
                Dispatcher.BeginInvoke(new Action(() => CloseDialog(content)));
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(SortMemory));
            }
        }

        private void CloseDialog(string content)
        {
            // The substring lengths equal the prefix lengths, e.g. "OK_DIRECT_UNLOCK_VERIFIED:abc"
            // yields user ID "abc" (26 characters skipped).
            if (content.StartsWith("OK_DIRECT_UNLOCK_VERIFIED:"))
            {
                string userID = content.Substring(26);
                Licensing.Instance.UnlockInstallation(userID);
                ViewModel.Status = Properties.Resources.ACTI_Complete;
                ViewModel.Input.SuccessUnlock = true;
                ViewModel.Input.SuccessUnlockAndVerify = true;
                ViewModel.ButtonOkText = "Ok";
            }
            else if (content.StartsWith("OK_DIRECT_UNLOCK_NOT_VERIFIED:"))
            {
                string userID = content.Substring(30);
                Licensing.Instance.UnlockInstallation(userID);
                ViewModel.Status = Properties.Resources.ACTI_1000;
                ViewModel.Input.SuccessUnlock = true;
                ViewModel.ButtonOkText = "Ok";
            }
            else
            {
                // Any other reply is shown as an error, and the button returns to the check text
                // so the user can retry.
                ViewModel.Status = Properties.Resources.ACTI_ERROR + AddPath(content);
                ViewModel.ButtonOkText = Properties.Resources.ACTI_CHECK;
            }
            // Saving the success flags makes the next opening of this window show "Ok" and close
            // on OK.
            ViewModel.Input.Save(Animator.Classes.Constants.ProgramNameExact);
            ViewModel.IsWaiting = false;
        }

        void SortMemory()
        {
            ViewModel.Status = Properties.Resources.ACTI_ERR_NOSERVER;
            ViewModel.IsWaiting = false;
        } // End of SortMemory(), UI Thread
    }
} // End of: namespace Animator.Windows
