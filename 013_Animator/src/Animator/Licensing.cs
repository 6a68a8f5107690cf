using System;
using System.Linq;
using System.Text;
using Animator.Classes;
using System.IO;
using Microsoft.Win32;
using static Animator.Classes.Constants;
using System.Globalization;
using System.Security.Cryptography;

namespace Animator
{
    /// <summary>
    /// Process-wide licence state: decides whether the program may start, which variant runs, and
    /// how many trial days remain.
    /// </summary>
    public class Licensing
    {

        /// <summary>
        /// Raised after UnlockInstallation has stored a new code and re-evaluated ProgramVariant.
        /// </summary>
        public event EventHandler LicenseChanged;

        public const int TrialDays = 14;

        private static Licensing _instance = null;
        /// <summary>
        /// Lazily created on first access. The check-and-assign is not locked, so two threads
        /// reading this at once could each create an instance.
        /// </summary>
        public static Licensing Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Licensing();
                }
                return _instance;
            }
        }

        private Licensing()
        {
        }

        /// <summary>
        /// Returns DateTime.MinValue when the registry key or value is missing or fails to parse.
        /// Callers then treat the trial as expired, because MinValue plus TrialDays is long past.
        /// </summary>
        public DateTime GetInstallationDate()
        {
            try
            {
                // if today is 1.dec.2018 start a new trial
                if (DateTime.Today == new DateTime(2018, 12, 01)) 
                {
                    // Returning yesterday leaves TrialDays - 1 days of trial on that single day.
                    return DateTime.Today.AddDays(-1);
                }

                //Try to get installation date from registry.
                RegistryKey currentUser = Registry.CurrentUser;

                // The subkey name includes the short main version, so each main version keeps its
                // own installation date.
                using (RegistryKey key = currentUser.OpenSubKey("SOFTWARE\\Talbelio\\" + Constants.ProgramNameExact + " " + Constants.MainVersionShort))
                {
                    // The value is read a second time below; a value removed in between yields "",
                    // which ParseUSDate turns into MinValue.
                    if (key != null && key.GetValue("InstallationDate") != null)
                    {
                        return ParseUSDate(key.GetValue("InstallationDate")?.ToString() ?? "");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, false);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Stringconvert is a bit crypt to be compatible to US date format (this program's default format)
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public DateTime ParseUSDate(string dateStr)
        {
            try
            {
                // Each part has a fixed width: 2 characters for month and day, 4 for the year.
                string dateString = dateStr[3].ToString() + dateStr[2].ToString() + "/" + dateStr[0] + dateStr[6] + "/" + dateStr[1] + dateStr[4] + dateStr[7] + dateStr[5];
                string[] parts = dateString.Split(new[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                int month = Convert.ToInt32(parts[0]);
                int day = Convert.ToInt32(parts[1]);
                int year = Convert.ToInt32(parts[2]);

                // An impossible month or day makes the constructor throw, so the result is
                // MinValue.
                return new DateTime(year, month, day);
            }
            catch (Exception e)
            {
                Logger.LogError(e, false);
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Reading this property has a side effect: it sets ProgramVariant. It returns false only
        /// for a demo whose trial has run out.
        /// </summary>
        public bool CanStart
        {
            get
            {
                ProgramVariants variant = GetLicensedVariant();
                if (!IsDemo(variant))
                {
                    this.ProgramVariant = variant;
                    return true;
                }
                else
                {
                    DateTime installationDate = this.GetInstallationDate();
                    // Compared with Now rather than Today, so the check is inclusive through
                    // midnight at the start of day TrialDays.
                    bool result = installationDate.AddDays(TrialDays) >= DateTime.Now;

                    // If trial is not expired we allow launching the program.
                    if (result)
                    {
                        this.ProgramVariant = ProgramVariants.Demo;
                        return true;
                    }
                    else
                        return false;
                }
            }
        }

        public ProgramVariants ProgramVariant { get; set; }

        /// <summary>
        /// Must list the same variants as the static overload below; keep the two in step.
        /// </summary>
        public bool IsDemo()
        {
            return this.ProgramVariant == ProgramVariants.Demo || this.ProgramVariant == ProgramVariants.StudentDemo || this.ProgramVariant == ProgramVariants.JA_Dev;
        }

        public static bool IsDemo(ProgramVariants variant)
        {
            return variant == ProgramVariants.Demo || variant == ProgramVariants.StudentDemo || variant == ProgramVariants.JA_Dev;
        }

        /// <summary>
        /// Example: IsFree() can be used to disable certain features in free/lite version.
        /// </summary>        
        public bool IsFree()
        {
            return this.ProgramVariant == ProgramVariants.Free;
        }

        /// <summary>
        /// Blocks until the fingerprint task has finished, so the first call can stall the calling
        /// thread.
        /// </summary>
        private ProgramVariants GetLicensedVariant()
        {
            // wait for the fingerprinting task to finish
            FingerPrint.calcTask.Wait();

            string serial = FingerPrint.Value();

            string storedGUI = ReadUnlockCode();

            //Try to match verstion with this GUI
            string personalCode = FingerPrint.GetHash(((int)ProgramVariants.Personal).ToString() + "|" + Constants.MainVersion + "|" + serial);

            if (personalCode == storedGUI)
            {
                return ProgramVariants.Personal;
            }
            else
            {
                // Any mismatch, including a missing unlock file, falls back to Demo.
                return ProgramVariants.Demo;
            }
        }

        /// <summary>
        /// Returns "" when no unlock file exists. The text is compared exactly, so a trailing
        /// newline in the file prevents a match.
        /// </summary>
        private string ReadUnlockCode()
        {
            string unlockFile = Path.Combine(StorageHelper.GetDataDir(), "unlock");
            if (File.Exists(unlockFile))
                return File.ReadAllText(unlockFile);
            else
                return "";
        }

        /// <summary>
        /// Checks again that the stored unlock code belongs to this machine and to the running
        /// variant. A demo, a missing or foreign code, or any failure of the check is invalid.
        /// </summary>
        public bool LicenseKeyIsValid(bool showMessageBox)
        {
            try
            {
                ProgramVariants variant = GetLicensedVariant();
                return !IsDemo(variant) && variant == this.ProgramVariant;
            }
            catch (Exception e)
            {
                Logger.LogError(e, showMessageBox);
                return false;
            }
        }

        /// <summary>
        /// Unlocks a demo installation. Stores given unlock code as final license key.
        /// </summary>
        /// <param name="unlockCode"></param>
        public void UnlockInstallation(string unlockCode)
        {
            string unlockFile = Path.Combine(StorageHelper.GetDataDir(), "unlock");
            // Overwrites any earlier code; an invalid code still gets written and leads to Demo on
            // re-evaluation.
            File.WriteAllText(unlockFile, unlockCode);

            // Reevaluate ProgramVariant.
            bool ps = CanStart;
            this.LicenseChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Not clamped: after expiry this goes negative, and with a MinValue installation date it
        /// is a large negative number.
        /// </summary>
        public int TrialDaysLeft
        {
            get
            {
                int daysLeft = (int)(DateTime.Today - this.GetInstallationDate()).TotalDays;

                return Licensing.TrialDays - daysLeft;
            }
        }

        /// <summary>
        /// Returns a string of 39 pseudo-random digits in which the runtime end date
        /// (installation date plus the trial days) is embedded at fixed positions.
        /// </summary>
        /// <returns></returns>
        public string GetCrippledRuntimeEnd()
        {
            DateTime runtimeStart = GetInstallationDate();

            //Set runtime end at installation date plus trial days
            DateTime runtimeEnd = runtimeStart.AddDays(TrialDays + 0);

            //Disable certain demo restrictions embedded in GetCrippledRuntimeEnd()
            if (!Licensing.Instance.IsDemo()) runtimeEnd = new DateTime(2040, 12, 31);

            // Only the first 8 characters of dates are used; a year with more than 4 digits would
            // shift the month and day out of them.
            string cripled = "";
            string dates = runtimeEnd.ToString("yyy", CultureInfo.InvariantCulture) + (runtimeEnd.Month - 1).ToString("00", CultureInfo.InvariantCulture) + runtimeEnd.ToString("dd", CultureInfo.InvariantCulture);

            // The seed depends only on the installation date, so the same date always gives the
            // same filler digits. Example: 2024-03-05 gives 2024*3*5*42 = 1275120.
            int seed = runtimeStart.Year * runtimeStart.Month * runtimeStart.Day * 42;
            var random = new Random(seed);

            //Just fill randomly.
            for (int j = 0; j < 39; j++)
            {
                cripled += random.Next(0, 10).ToString();
            }

            var sb = new StringBuilder(cripled);
            // Position in this array matches the character index in dates; reordering it changes
            // the encoding for any reader.
            var indices = new[] { 9, 4, 0, 3, 11, 8, 2, 7 }; //This is the order of the relevant characters.
            for (var j = 0; j < indices.Length; j++)
            {
                char c = dates[j];
                sb[indices[j]] = c;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Key and IV are both taken from the lowercase hex MD5 of the password: IV is its first 8
        /// characters, Key its first 24. Zero padding means trailing zero bytes in the plaintext
        /// are not recovered by decryption.
        /// </summary>
        public static string EncryptTripleDES(string cPhrase, string cPassword)
        {
            var DES = new TripleDESCryptoServiceProvider();
            var hashMD5Provider = new MD5CryptoServiceProvider();
            string cTmpPassword = "";

            // generate the hash
            byte[] byteHash = hashMD5Provider.ComputeHash(System.Text.Encoding.ASCII.GetBytes(cPassword));

            // the returned hash is a byte array and must be transformed to be used
            foreach (byte b in byteHash)
            {
                cTmpPassword += string.Format("{0:x2}", b);
            }

            byte[] toEncrypt = System.Text.Encoding.ASCII.GetBytes(cPhrase);

            // the key will be the first 24 charachters of the hashed cPassword 
            // so 'cKey' will always be the same for the same passphrase 
            DES.IV = System.Text.Encoding.ASCII.GetBytes(cTmpPassword.Substring(0, 8));
            DES.Key = System.Text.Encoding.ASCII.GetBytes(cTmpPassword.Substring(0, 24));
            DES.Mode = CipherMode.CBC;
            DES.Padding = PaddingMode.Zeros;

            byte[] Buffer = DES.CreateEncryptor().TransformFinalBlock(toEncrypt, 0, toEncrypt.Length);

            return Convert.ToBase64String(Buffer);
        }

        /// <summary>
        /// Must use the same key, IV, mode and padding derivation as EncryptTripleDES. Any failure,
        /// such as bad Base64, returns an empty string.
        /// </summary>
        public static string DecryptTripleDES(string cPhrase, string cPassword)
        {
            try
            {
                var DES = new TripleDESCryptoServiceProvider();
                var hashMD5Provider = new MD5CryptoServiceProvider();
            string cTmpPassword = "";

                // generate the hash
            byte[] byteHash = hashMD5Provider.ComputeHash(System.Text.Encoding.ASCII.GetBytes(cPassword));

                // the returned hash is a byte array and must be transformed to be used
            foreach (byte b in byteHash)
            {
                cTmpPassword += string.Format("{0:x2}", b);
            }

            byte[] toDecrypt = Convert.FromBase64String(cPhrase);

                // the key will be the first 24 charachters of the hashed cPassword 
                // so 'cKey' will always be the same for the same passphrase 
                DES.IV = System.Text.Encoding.ASCII.GetBytes(cTmpPassword.Substring(0, 8));
                DES.Key = System.Text.Encoding.ASCII.GetBytes(cTmpPassword.Substring(0, 24));
                DES.Mode = CipherMode.CBC;
                DES.Padding = PaddingMode.Zeros;

            byte[] Buffer = DES.CreateDecryptor().TransformFinalBlock(toDecrypt, 0, toDecrypt.Length);

            // Zero padding bytes remain in the decoded result as trailing '\0' characters.
            return System.Text.Encoding.UTF8.GetString(Buffer);
            }
            catch (Exception)
            {                
                return string.Empty;
            }
        }
    }
}
