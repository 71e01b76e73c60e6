using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Rhino;

namespace App.Layers
{
    /// <summary>
    /// Licence state and the licence server's calls. The stored licence is one line of
    /// '|'-separated "NAME:value" fields, the key first and the device id fourth; it is written
    /// only from a server's grant.
    /// </summary>
    static class Licensing
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        private static bool activated = false;

        private static string LicenseFile => Path.Combine(WireProfileStorage.DataFolder, "license.lic");

        /// <summary>
        /// The licence server's address, from the KATZZ_LICENSE_SERVER setting.
        /// </summary>
        private static string ServerAddress => Environment.GetEnvironmentVariable("KATZZ_LICENSE_SERVER") ?? "https://plugin-license.example/";

        private static string DeviceId => Environment.MachineName;

        /// <summary>
        /// A trial can be asked for while no licence is stored.
        /// </summary>
        public static bool TrialAvailable => string.IsNullOrEmpty(GetStoredLicense());

        /// <summary>
        /// Activated when a licence is stored for this device.
        /// </summary>
        public static void Initialize()
        {
            string stored = GetStoredLicense();
            activated = !string.IsNullOrEmpty(stored) && Field(stored, 3) == DeviceId;
        }

        public static bool IsActivated() => activated;

        public static bool IsLicensed() => activated;

        public static void SetActivated(bool value) => activated = value;

        public static void ConfirmActivation() => activated = true;

        public static string GetStoredLicense() => File.Exists(LicenseFile) ? File.ReadAllText(LicenseFile).Trim() : null;

        public static async Task<bool> StartTrialAsync()
        {
            string line = await RequestAsync("trial", "", DeviceId).ConfigureAwait(false);
            if (!Grant(line)) return false;
            RhinoApp.InvokeOnUiThread(() =>
            {
                MenuBuilder.RebuildMenu();
                WirePlugin.StartWatching(Instances.ActiveCanvas);
            });
            return true;
        }

        /// <summary>
        /// Asks the server to activate the key on this device; a grant is stored and activates.
        /// </summary>
        public static async Task<bool> ActivateAsync(string key)
        {
            return Grant(await RequestAsync("activate", key, DeviceId).ConfigureAwait(false));
        }

        public static async Task<bool> VerifyLicenseAsync(string key, string device)
        {
            return await RequestAsync("validate", key, device).ConfigureAwait(false) != null;
        }

        /// <summary>
        /// Verifies the stored licence; refused, the plug-in is deactivated on the UI thread.
        /// </summary>
        public static async Task ValidateAsync(GH_Canvas canvas)
        {
            string stored = GetStoredLicense();
            if (!string.IsNullOrEmpty(stored) && await VerifyLicenseAsync(Field(stored, 0), Field(stored, 3)).ConfigureAwait(false))
            {
                return;
            }

            RhinoApp.InvokeOnUiThread(() =>
            {
                SetActivated(false);
                WirePlugin.StopWatching();
                canvas?.RemoveAllTagArtists();
                MenuBuilder.RebuildMenu();
                RhinoApp.WriteLine(Messages.LicenseRevokedMessage());
            });
        }

        private static bool Grant(string line)
        {
            if (string.IsNullOrEmpty(line)) return false;
            Directory.CreateDirectory(WireProfileStorage.DataFolder);
            File.WriteAllText(LicenseFile, line.Trim());
            activated = true;
            return true;
        }

        private static string Field(string line, int index)
        {
            string[] fields = line.Split('|');
            string[] pair = index < fields.Length ? fields[index].Split(':') : new string[0];
            return pair.Length > 1 ? pair[1] : null;
        }

        /// <summary>
        /// POSTs the key and device id; a 2xx answer gives its body, anything else or no answer null.
        /// </summary>
        private static async Task<string> RequestAsync(string action, string key, string device)
        {
            try
            {
                var content = new FormUrlEncodedContent(new Dictionary<string, string> { ["key"] = key ?? "", ["device"] = device ?? "" });
                using (var response = await client.PostAsync(ServerAddress.TrimEnd('/') + "/" + action, content).ConfigureAwait(false))
                {
                    return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync().ConfigureAwait(false) : null;
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine("[Katzz] License server unreachable: " + ex.Message);
                return null;
            }
        }
    }
}
