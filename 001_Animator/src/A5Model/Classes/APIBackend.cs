using Animator.Classes;
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading.Tasks;

namespace A5Model.Classes
{
    /// <summary>
    /// Registration server. The addresses come from Constants unless the application settings
    /// (appSettings keys "RegisterServerUrl" and "RegisterServerUrlBackup") name others.
    /// </summary>
    public static class APIBackend
    {
        /// <summary>
        /// Base URL of the registration server: the first address when its ServerInfo answers,
        /// else the backup when that answers, else the first address.
        /// </summary>
        public static async Task<string> GetCurrentServerURL()
        {
            string first = ConfigurationManager.AppSettings["RegisterServerUrl"] ?? Constants.RegisterProductServerUrl_New;
            string backup = ConfigurationManager.AppSettings["RegisterServerUrlBackup"] ?? Constants.RegisterProductServerUrl;

            if (await IsServerUp(first))
                return first;
            if (await IsServerUp(backup))
                return backup;
            return first;
        }

        static async Task<bool> IsServerUp(string serverUrl)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.Timeout = TimeSpan.FromSeconds(10);
                    var response = await client.GetAsync(serverUrl.TrimEnd('/') + "/" + Constants.ServerInfoPath);
                    return response.IsSuccessStatusCode;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
