using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Animator
{
    /// <summary>
    /// Fingerprint of this machine (device code), used by the licence checks. It is computed once
    /// in the background as soon as the class is first touched; calcTask finishes when it is ready.
    /// </summary>
    public static class FingerPrint
    {
        public static readonly Task<string> calcTask = Task.Run(() => Calculate());

        /// <summary> The fingerprint of this machine; waits for the background calculation. </summary>
        public static string Value()
        {
            return calcTask.Result;
        }

        /// <summary> One-way hash of the given text (SHA-256, upper case hex). </summary>
        public static string GetHash(string s)
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(s ?? ""));
                var sb = new StringBuilder(hash.Length * 2);
                foreach (var b in hash)
                    sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }

        /// <summary> Values that stay the same on this machine, hashed into groups of four. </summary>
        static string Calculate()
        {
            var parts = new StringBuilder();
            parts.Append(Environment.MachineName).Append('|');
            parts.Append(Environment.ProcessorCount).Append('|');
            parts.Append(Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER")).Append('|');
            parts.Append(ReadMachineId());

            var hash = GetHash(parts.ToString());
            var result = new StringBuilder();
            for (int i = 0; i < 32; i += 4)
            {
                if (i > 0)
                    result.Append('-');
                result.Append(hash, i, 4);
            }
            return result.ToString();
        }

        /// <summary> Installation id of the system: MachineGuid on Windows, /etc/machine-id elsewhere. </summary>
        static string ReadMachineId()
        {
            try
            {
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    var guid = key?.GetValue("MachineGuid") as string;
                    if (!string.IsNullOrEmpty(guid))
                        return guid;
                }
            }
            catch (Exception)
            {
            }
            try
            {
                if (File.Exists("/etc/machine-id"))
                    return File.ReadAllText("/etc/machine-id").Trim();
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
