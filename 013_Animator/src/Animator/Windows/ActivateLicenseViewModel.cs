/*
 * Backs a license activation form. The constructor loads a saved LicenseInput for the program name
 * and copies its Vorname, Nachname, Email and LicenseCode into bindable properties, and each
 * setter raises PropertyChanged only when the value changes. HasLicenseError and HasEmailError
 * check the current text each time they are read. ShowLicenseError and ShowEmailError also require
 * IsValidating, so they stay false until a caller sets IsValidating to true. Setters whose value
 * feeds a derived flag announce that flag too, which keeps bound error indicators in step.
 */
using Animator.Classes;
using A5Model.AddOnLicensing;
using Animator.Windows;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using static Animator.Classes.Constants;

namespace Animator.Windows
{
    public class ActivateLicenseViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled by LicenseInput.Load in the constructor. The property setters below change only
        /// their own backing fields, so this class never writes edits back to Input.
        /// </summary>
        public LicenseInput Input;
        private string _vorname;
        private string _nachname;
        private string _email;
        private string _lizenz;
        private string _status;
        private bool _waiting;
        private bool _validating;

        public ActivateLicenseViewModel()
        {
            Status = "";
            Input = LicenseInput.Load(ProgramNameExact);

            // Both success flags are cleared when licensing reports it cannot start, or when the
            // variant is Demo or AffiliateSite. The non-short-circuit | evaluates all three
            // operands.
            if (Licensing.Instance.CanStart == false | Licensing.Instance.ProgramVariant == ProgramVariants.Demo | Licensing.Instance.ProgramVariant == ProgramVariants.AffiliateSite)
            {
                Input.SuccessUnlock = false;
                Input.SuccessUnlockAndVerify = false;
            }

            // Copying runs the setters, but no handler can have subscribed while the constructor
            // is still running, so these notifications reach no one.
            Vorname = Input.Vorname;
            Nachname = Input.Nachname;
            Email = Input.Email;
            Lizenz = Input.LicenseCode;
        }

        public string Vorname
        {
            get => _vorname;
            set
            {
                if (_vorname == value) return;
                _vorname = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Vorname)));
            }
        }

        public string Nachname
        {
            get => _nachname;
            set
            {
                if (_nachname == value) return;
                _nachname = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Nachname)));
            }
        }

        public string Email
        {
            get => _email;
            set
            {
                if (_email == value) return;
                _email = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Email)));
                // ShowEmailError is derived from Email, so bindings to it are refreshed here as
                // well.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowEmailError)));
            }
        }

        public string Lizenz
        {
            get => _lizenz;
            set
            {
                if (_lizenz == value) return;
                _lizenz = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Lizenz)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowLicenseError)));
            }
        }

        public string Status
        {
            get => _status;
            set
            {
                if (_status == value) return;
                _status = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }

        public bool IsWaiting
        {
            get => _waiting;
            set
            {
                if (_waiting == value) return;
                _waiting = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsWaiting)));
            }
        }

        public bool IsValidating
        {
            get => _validating;
            set
            {
                if (_validating == value) return;
                _validating = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValidating)));
                // Both Show flags read _validating, so toggling it must announce them.
                // HasLicenseError and HasEmailError raise no notification of their own.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowLicenseError)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ShowEmailError)));
            }
        }

        public bool HasLicenseError
        {
            get
            {
                // An error unless the text has exactly 29 characters (16 + 13) and contains at
                // least one hyphen. For example, a 29-character code containing '-' passes, while
                // the same code without the hyphen, or with 28 characters, counts as an error.
                // Null or empty also counts as an error.
                return (string.IsNullOrEmpty(Lizenz) || Lizenz.Length != 16 + 13 || Lizenz.Contains("-") == false);
            }
        }

        public bool ShowLicenseError { get { return HasLicenseError && _validating; } }

        public bool HasEmailError
        {
            get
            {
                // Null or empty is an error. Otherwise the MailAddress constructor parses the
                // text, and a FormatException marks it as malformed. The created address is
                // discarded, because only whether parsing succeeds matters, and no other exception
                // type is caught.
                if (string.IsNullOrEmpty(this.Email))
                    return true;
                try
                {
                    var addr = new MailAddress(this.Email);
                    return false;
                }
                catch (FormatException)
                {
                    return true;
                }
            }
        }

        public bool ShowEmailError { get { return HasEmailError && _validating; } }

        public event PropertyChangedEventHandler PropertyChanged;

        private string _buttonOkText;
        public string ButtonOkText
        {
            get => _buttonOkText;
            set
            {
                if (_buttonOkText == value) return;
                _buttonOkText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ButtonOkText)));
            }
        }
    }
}
