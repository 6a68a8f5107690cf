/*
 * Drives a license activation dialog. The window loads saved entries through
 * ActivateLicenseViewModel, which is also its DataContext. On OK it either closes with a true
 * result, when the saved input already records an unlock, or it validates the fields and sends
 * them with the device fingerprint as a GET request to the current licensing server. The reply
 * arrives on a RestSharp callback and is posted to the UI thread, where its prefix decides between
 * storing the unlock code with success flags and showing an error text. Input is saved before each
 * request and after each reply, so entries and flags persist between openings.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Animator;
using Animator.Classes;

namespace A5Model.AddOnLicensing
{
    /// <summary>
    /// Interaction logic for ActivateLicense.xaml
    /// </summary>
    public partial class ActivateLicense : Window
    {
        /// <summary>
        /// Set from the text after the server's OK prefix in OnRegisterResponse, and reset to empty
        /// at the start of each request so a failed attempt leaves no code behind.
        /// </summary>
        string unlockCode;
        string programNameLicensing;
        int productNr;
        string mainVersionShort;

        /// <summary>
        /// Stores the product identity sent with the request, then builds the view model, which
        /// loads saved input for programNameLicensing. InitializeComponent must run before the
        /// label and text box fields below are touched.
        /// </summary>
        public ActivateLicense(string programNameLicensing, int productNr, string mainVersionShort)
        {
            UnlockCode = "";
            this.ProgramNameLicensing = programNameLicensing;
            this.ProductNr = productNr;
            this.MainVersionShort = mainVersionShort;
            InitializeComponent();
            // For Japanese culture the last-name row is placed above the first-name row by
            // swapping Grid rows 0 and 1.
            if (A5Model.Classes.A5Culture.Instance.ProgramCulture == A5Model.Classes.A5Culture.ProgramCultures.Japanese)
            {
                labelFirstName.SetValue(Grid.RowProperty, 1);
                textBoxFirstName.SetValue(Grid.RowProperty, 1);
                labelLastName.SetValue(Grid.RowProperty, 0);
                textBoxLastName.SetValue(Grid.RowProperty, 0);
            }
            // Assigning ViewModel sets DataContext, so the XAML bindings pick up the loaded
            // values.
            this.ViewModel = new ActivateLicenseViewModel(programNameLicensing);
            this.ViewModel.Lizenz = this.ViewModel.Input.LicenseCode;
            this.ViewModel.Email = this.ViewModel.Input.Email;
            this.ViewModel.Vorname = this.ViewModel.Input.Vorname;
            this.ViewModel.Nachname = this.ViewModel.Input.Nachname;

            // The OK button reads Ok when the stored input records an unlock, and otherwise offers
            // the check action; buttonOk_Click branches on the same two flags.
            if (this.ViewModel.Input.SuccessUnlock ||
                this.ViewModel.Input.SuccessUnlockAndVerify)
                this.ViewModel.ButtonOkText = "Ok";
            else
                this.ViewModel.ButtonOkText = LicensingStrings.ACTI_CHECK;
        }
        public string UnlockCode
        {
            get { return unlockCode; }
            set { unlockCode = value; }
        }
        public string ProgramNameLicensing
        {
            get { return programNameLicensing; }
            set { programNameLicensing = value; }
        }
        public int ProductNr
        {
            get { return productNr; }
            set { productNr = value; }
        }
        public string MainVersionShort
        {
            get { return mainVersionShort; }
            set { mainVersionShort = value; }
        }



        /// <summary>
        /// There is no separate field: the view model lives in DataContext, so reading this returns
        /// null if DataContext holds any other type.
        /// </summary>
        public ActivateLicenseViewModel ViewModel
        {
            get { return this.DataContext as ActivateLicenseViewModel; }
            set { this.DataContext = value; }
        }

        /// <summary>
        /// Closes with a false result only when the click started on an Image inside the expander;
        /// other clicks on it are ignored.
        /// </summary>
        private void Expander_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource is System.Windows.Controls.Image)
            {
                this.DialogResult = false;
                this.Close();
            }
        }




        /// <summary>
        /// This is an async void handler, so exceptions from SendRegistration are caught and logged
        /// here with their message instead of escaping the handler.
        /// </summary>
        private async void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ViewModel.Input.SuccessUnlock ||
                    ViewModel.Input.SuccessUnlockAndVerify)
                {
                    DialogResult = true;
                    Close();
                }
                else
                {
                    await SendRegistration();
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, true, @"Registration failed" + "\r\n\r\n" + ex.Message);
            }
        }

        // Query
        private async Task SendRegistration()
        {
            // Clears any previous unlock code, then waits synchronously for the fingerprint
            // calculation, because FingerPrint.Value() is sent as deviceCode below.
            this.UnlockCode = "";

            FingerPrint.calcTask.Wait();

            // Turning on IsValidating raises ShowLicenseError and ShowEmailError, so error markers
            // appear from the first OK press onward. If either field fails, nothing is sent and
            // the markers stay visible.
            ViewModel.IsValidating = true;
            if (ViewModel.HasEmailError || ViewModel.HasLicenseError)
                return;

            // The server base URL is looked up on every request rather than cached.
            string currentServer = await A5Model.Classes.APIBackend.GetCurrentServerURL();


            RestSharp.RestClient client = new RestSharp.RestClient(currentServer);
            var request = new RestSharp.RestRequest(Constants.RegisterProductPath, RestSharp.Method.GET);

            // Lizenz goes out as licenseCode, and Vorname and Nachname as firstname and lastname,
            // along with the UI language as a two-letter ISO code and the original region.
            request.AddParameter("licenseCode", ViewModel.Lizenz);
            request.AddParameter("deviceCode", FingerPrint.Value());
            request.AddParameter("email", ViewModel.Email);
            request.AddParameter("firstname", ViewModel.Vorname);
            request.AddParameter("lastname", ViewModel.Nachname);
            request.AddParameter("language", A5Model.Classes.A5Culture.Instance.ProgramCultureInfo.TwoLetterISOLanguageName);
            request.AddParameter("country", A5Model.Classes.A5Culture.Instance.OriginalRegionInfo);

            request.AddParameter("productNr", this.ProductNr);
            request.AddParameter("mainVersion", this.MainVersionShort);
            // The entered values are copied into Input and saved before the request, so they
            // survive even if no reply arrives.
            ViewModel.Input.LicenseCode = ViewModel.Lizenz;
            ViewModel.Input.Email = ViewModel.Email;
            ViewModel.Input.Vorname = ViewModel.Vorname;
            ViewModel.Input.Nachname = ViewModel.Nachname;
            ViewModel.Input.Save(ProgramNameLicensing);

            ViewModel.Status = LicensingStrings.ACTI_Checking;
            ViewModel.IsWaiting = true;
            // The call returns immediately and the reply is handled in OnRegisterResponse.
            // IsWaiting stays true until that handler or HandleError resets it.
            var asyncHandle = client.ExecuteAsync(request, (response, handle) => OnRegisterResponse(response));
        }


        /// <summary>
        /// Maps a server reply of the form code:text to a localized message, decoding only replies
        /// with exactly one colon. For example, '10001:x' yields ACTI_ERR_10001, while 'a:b:c', a
        /// reply without a colon, an unlisted code and code 10006 all return the raw reply. Code
        /// 10002 also logs the device fingerprint.
        /// </summary>
        private string GetErrorText(string response)
        {
            string[] parts = response.Split(':');

            if (parts.Length == 2)
            {
                string checkInfo = parts[0];

                if (checkInfo == "10000")
                    return LicensingStrings.ACTI_ERR_10000;
                else if (checkInfo == "10001")
                    return LicensingStrings.ACTI_ERR_10001;
                else if (checkInfo == "10002")
                {
                    Logger.LogString("Ungültiger Geräteschlüssel. Bitte kontaktieren Sie den Support.", false);
                    Logger.LogString("Fingerprint: '" + FingerPrint.Value() + "'", false);
                    return LicensingStrings.ACTI_ERR_10002;
                }
                else if (checkInfo == "10003")
                    return LicensingStrings.ACTI_ERR_10003;
                else if (checkInfo == "10004")
                    return LicensingStrings.ACTI_ERR_10004;
                else if (checkInfo == "10005")
                    return LicensingStrings.ACTI_ERR_10005;
                else if (checkInfo == "10006")
                    return response;
                else if (checkInfo == "10007")
                    return LicensingStrings.ACTI_ERR_10007;
                else if (checkInfo == "10008")
                    return LicensingStrings.ACTI_ERR_10008;
                else
                    return response;
            }
            else
            {
                return response;
            }
        }

        // Aktion
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        // Aktion
        private void buttonUnlockCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs on the RestSharp callback thread, so every view model change is posted to the
        /// window's Dispatcher. A transport failure (ErrorException set) goes to HandleError. Any
        /// received body, with null treated as empty, is parsed by prefix.
        /// </summary>
        private void OnRegisterResponse(RestSharp.IRestResponse response)
        {
            if (response.ErrorException == null)
            {
                string content = response.Content ?? "";
                this.Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    // 'OK_DIRECT_UNLOCK_VERIFIED:' is 26 characters long, so
                    // 'OK_DIRECT_UNLOCK_VERIFIED:ABC' gives UnlockCode 'ABC', and both success
                    // flags are set.
                    if (content.StartsWith("OK_DIRECT_UNLOCK_VERIFIED:"))  // OK_DIRECT_UNLOCK_VERIFIED: kommt jetzt auch von der Registration
                    {
                        this.UnlockCode = content.Substring(26);

                        ViewModel.Status = LicensingStrings.ACTI_Complete;
                        ViewModel.Input.SuccessUnlock = true;
                        ViewModel.Input.SuccessUnlockAndVerify = true;
                        ViewModel.ButtonOkText = "Ok";
                    }
                    else if (content.StartsWith("OK_DIRECT_UNLOCK_NOT_VERIFIED:"))
                    {
                        this.UnlockCode = content.Substring(30);

                        ViewModel.Status = LicensingStrings.ACTI_1000;
                        ViewModel.Input.SuccessUnlock = true;
                        ViewModel.ButtonOkText = "Ok";
                    }
                    else
                    {
                        // Anything else, including an empty body, counts as an error: the status
                        // shows the error prefix plus GetErrorText, and the button goes back to
                        // the check action.
                        ViewModel.Status = LicensingStrings.ACTI_ERROR + this.GetErrorText(content);
                        ViewModel.ButtonOkText = LicensingStrings.ACTI_CHECK;
                    }

                    // Input is saved in every branch so the success flags persist along with the
                    // entered fields.
                    ViewModel.Input.Save(this.ProgramNameLicensing);
                    ViewModel.IsWaiting = false;
                }));
            }
            else
            {
                this.Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    this.HandleError();
                }));
            }
        }


        /// <summary>
        /// Reached only for transport failures: shows the no-server message and clears the waiting
        /// state so the form can be used again.
        /// </summary>
        private void HandleError()
        {
            ViewModel.Status = LicensingStrings.ACTI_ERR_NOSERVER;
            ViewModel.IsWaiting = false;
        }
    }

    /// <summary>
    /// Holds the dialog's editable fields and status for binding. Each setter skips equal values
    /// and raises PropertyChanged for the property and for any Show*Error flag derived from it.
    /// </summary>
    public class ActivateLicenseViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Persisted input shared with the window, which copies the edited fields back into it
        /// before saving.
        /// </summary>
        public LicenseInput Input;
        private string vorname;
        private string nachname;
        private string email;
        private string lizenz;
        private string status;
        private bool isWaiting;
        private bool isValidating;
        private String buttonOkText;

        /// <summary>
        /// Loads the saved input and clears both success flags, so each new dialog starts without
        /// an unlock whatever was saved; the fields are then filled from the loaded values.
        /// </summary>
        public ActivateLicenseViewModel(string programNameLicensing)
        {
            Status = "";
            this.Input = LicenseInput.Load(programNameLicensing);

            this.Input.SuccessUnlock = false;
            this.Input.SuccessUnlockAndVerify = false;

            Vorname = Input.Vorname;
            Nachname = Input.Nachname;
            Email = Input.Email;
            Lizenz = Input.LicenseCode;
        }

        public string Vorname
        {
            get { return vorname; }
            set
            {
                if (vorname == value) return;
                vorname = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Vorname"));
            }
        }

        public string Nachname
        {
            get { return nachname; }
            set
            {
                if (nachname == value) return;
                nachname = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Nachname"));
            }
        }

        public string Email
        {
            get { return email; }
            set
            {
                if (email == value) return;
                email = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Email"));
                    // ShowEmailError is computed from Email, so it is notified as well.
                    PropertyChanged(this, new PropertyChangedEventArgs("ShowEmailError"));
                }
            }
        }

        public string Lizenz
        {
            get { return lizenz; }
            set
            {
                if (lizenz == value) return;
                lizenz = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Lizenz"));
                    // Lizenz feeds HasLicenseError, hence the second notification for
                    // ShowLicenseError.
                    PropertyChanged(this, new PropertyChangedEventArgs("ShowLicenseError"));
                }
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                if (status == value) return;
                status = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Status"));
            }
        }

        public bool IsWaiting
        {
            get { return isWaiting; }
            set
            {
                if (isWaiting == value) return;
                isWaiting = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("IsWaiting"));
            }
        }



        /// <summary>
        /// Both Show*Error flags depend on this value, so they are notified together with it.
        /// </summary>
        public bool IsValidating
        {
            get { return isValidating; }
            set
            {
                if (isValidating == value) return;
                isValidating = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsValidating"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ShowLicenseError"));
                    PropertyChanged(this, new PropertyChangedEventArgs("ShowEmailError"));
                }
            }
        }


        /// <summary>
        /// Only emptiness is checked; any non-empty license code passes.
        /// </summary>
        public bool HasLicenseError
        {
            get { return String.IsNullOrEmpty(Lizenz); }
        }


        /// <summary>
        /// Errors show only once validation has started; HasLicenseError true with IsValidating
        /// false gives false.
        /// </summary>
        public bool ShowLicenseError
        {
            get { return HasLicenseError && IsValidating; }
        }

        public bool HasEmailError
        {
            get
            {
                // Null and empty are handled first because MailAddress rejects them with argument
                // exceptions, which the FormatException catch below would not catch. A value such
                // as 'abc' without an @ fails to parse and counts as an error.
                if (String.IsNullOrEmpty(Email)) return true;

                try
                {
                    System.Net.Mail.MailAddress vs = new System.Net.Mail.MailAddress(Email);
                    return false;
                }
                catch (FormatException)
                {
                    return true;
                }
            }
        }


        public bool ShowEmailError
        {
            get { return HasEmailError && IsValidating; }
        }





        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public string ButtonOkText
        {
            get { return buttonOkText; }
            set
            {
                if (buttonOkText == value) return;
                buttonOkText = value;

                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("ButtonOkText"));
            }
        }
    }
}
