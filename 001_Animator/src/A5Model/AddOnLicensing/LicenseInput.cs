/*
 * Stores the activation form's entries and success flags as JSON in the program data folder, one
 * file per licensed program. Save and Load derive the same file name: 'license input ' plus the
 * program name, lowercased with spaces turned into underscores, so 'My Addon' becomes
 * 'license_input_my_addon'.
 */
using System;
using System.IO;
using Animator.Classes;
using Newtonsoft.Json;

namespace A5Model.AddOnLicensing
{
    [Serializable]
    public class LicenseInput
    {
        /// <summary>
        /// The strings start empty so a fresh or fallback instance has no null fields; both flags
        /// default to false.
        /// </summary>
        public LicenseInput()
        {
            this.LicenseCode = "";
            this.Email = "";
            this.Vorname = "";
            this.Nachname = "";
        }

        public string LicenseCode { get; set; }
        public string Email { get; set; }
        public string Vorname { get; set; }
        public string Nachname { get; set; }
        public bool SuccessUnlock { get; set; }
        public bool SuccessUnlockAndVerify { get; set; }

        public void Save(string programNameLicensing)
        {
            String programDataPath = Path.Combine(StorageHelper.GetDataDir(), ("license input " + programNameLicensing).ToLower().Replace(" ", "_"));

            // FileMode.Create replaces any earlier file, so the file holds only the latest save.
            Stream stream = new FileStream(programDataPath, FileMode.Create);
            StreamWriter writer = new StreamWriter(stream);
            writer.Write(JsonConvert.SerializeObject(this));
            writer.Close();
        }

        /// <summary>
        /// A missing file, a read or parse error (logged, not rethrown), or JSON that deserializes
        /// to null all yield a new empty instance, so callers always receive an object.
        /// </summary>
        public static LicenseInput Load(string programNameLicensing)
        {
            String programDataPath = Path.Combine(StorageHelper.GetDataDir(), ("license input " + programNameLicensing).ToLower().Replace(" ", "_"));
            LicenseInput li = null;

            if (File.Exists(programDataPath))
            {
                try
                {
                    FileStream fs = new FileStream(programDataPath, FileMode.Open, FileAccess.Read);
                    StreamReader reader = new StreamReader(fs);
                    li = JsonConvert.DeserializeObject<LicenseInput>(reader.ReadToEnd());
                    reader.Close();
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex, false, "");
                }
            }

            if (li == null)
                li = new LicenseInput();

            return li;
        }
    }
}
