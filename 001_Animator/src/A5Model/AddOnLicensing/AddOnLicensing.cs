/*
 * Keeps a per-installation unlock for one add-on product. UnlockInstallation writes the code
 * received from activation to an 'unlock' file and raises LicenseChanged. CheckIsUnlocked
 * recomputes a hash from the product number, main version and device fingerprint and compares it
 * with that file's text. Both use GetLocalDir, which names a folder under local application data
 * from ProductName and MainVersionShort.
 */
using System;
using System.IO;
using Animator;
using Animator.Classes;

namespace A5Model.AddOnLicensing
{
    public class AddOnLicensing
    {
        public event EventHandler LicenseChanged;

        string productName;
        int productNr;
        string mainVersion;
        string mainVersionShort;

        public AddOnLicensing(string productName, int productNr, string mainVersion, string mainVersionShort)
        {
            this.ProductName = productName;
            this.ProductNr = productNr;
            this.MainVersion = mainVersion;
            this.MainVersionShort = mainVersionShort;
        }

        public string ProductName
        {
            get { return productName; }
            set { productName = value; }
        }

        public int ProductNr
        {
            get { return productNr; }
            set { productNr = value; }
        }

        public string MainVersion
        {
            get { return mainVersion; }
            set { mainVersion = value; }
        }

        public string MainVersionShort
        {
            get { return mainVersionShort; }
            set { mainVersionShort = value; }
        }

        /// <summary>
        /// For example, ProductNr 5, MainVersion '2.1' and fingerprint F hash the string '5|2.1|F'.
        /// The full MainVersion is hashed while only MainVersionShort names the folder. The method
        /// blocks until the fingerprint calculation has finished.
        /// </summary>
        public bool CheckIsUnlocked()
        {
            FingerPrint.calcTask.Wait();

            var finger = FingerPrint.Value();
            var store = ReadStoredUnlock();
            var valueHash = FingerPrint.GetHash(ProductNr.ToString() + "|" + MainVersion + "|" + finger);

            return valueHash == store;
        }

        /// <summary>
        /// A missing file yields an empty string instead of throwing.
        /// </summary>
        string ReadStoredUnlock()
        {
            var localDir = GetLocalDir();
            var storePath = Path.Combine(localDir, "unlock");

            if (File.Exists(storePath))
                return File.ReadAllText(storePath);
            else
                return "";
        }


        /// <summary>
        /// Overwrites any earlier code, and LicenseChanged subscribers are notified only after the
        /// write returns.
        /// </summary>
        public void UnlockInstallation(string unlockCode)
        {
            var localDir = GetLocalDir();
            var unlockPath = Path.Combine(localDir, "unlock");

            File.WriteAllText(unlockPath, unlockCode);

            LicenseChanged?.Invoke(this, new EventArgs());
        }


        /// <summary>
        /// Creates the folder when it is absent, so the file reads and writes above find their
        /// directory.
        /// </summary>
        string GetLocalDir()
        {
            var localDir = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "talbelio\\" + ProductName + " Version " + MainVersionShort);

            if (!Directory.Exists(localDir))
                Directory.CreateDirectory(localDir);

            return localDir;
        }
    }
}
