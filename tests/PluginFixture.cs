using System;
using System.IO;
using Xunit;

namespace Katzz.Tests
{
    /// <summary>
    /// Points the data folder at a temporary folder and the licence server at the refusing
    /// stand-in, before any of the plug-in's code runs.
    /// </summary>
    public sealed class PluginFixture : IDisposable
    {
        public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "katzz-tests-" + Guid.NewGuid().ToString("N"));

        private readonly Stubs.LicenseServer server = new Stubs.LicenseServer();

        public PluginFixture()
        {
            Directory.CreateDirectory(ConfigHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
            Environment.SetEnvironmentVariable("KATZZ_LICENSE_SERVER", server.Address);
        }

        public static string DataFolder => Path.Combine(ConfigHome, "Elmero");

        public static void ClearData()
        {
            if (Directory.Exists(DataFolder)) Directory.Delete(DataFolder, true);
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(ConfigHome, true);
        }
    }

    [CollectionDefinition("Katzz")]
    public class PluginCollection : ICollectionFixture<PluginFixture>
    {
    }
}
