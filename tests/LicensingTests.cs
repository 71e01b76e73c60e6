/*
 * Calls Licensing directly, with no Session, against a server that refuses every request or one
 * that never answers. The constructor clears the plugin's data folder; xUnit makes a new instance
 * for each test, so each starts with no stored licence.
 */
using System.IO;
using App.Layers;
using Xunit;

namespace Katzz.Tests
{
    [Collection("Katzz")]
    public class LicensingTests
    {
        public LicensingTests() => PluginFixture.ClearData();

        [Fact]
        public void WithNoStoredLicenceATrialIsOfferedAndNothingIsLicensed()
        {
            Licensing.Initialize();

            // With nothing stored a trial is offered, while licensing and activation stay off.
            Assert.True(Licensing.TrialAvailable);
            Assert.False(Licensing.IsLicensed());
            Assert.False(Licensing.IsActivated());
        }

        [Fact]
        public async System.Threading.Tasks.Task TheRefusingServerGrantsNoTrialNoActivationAndNoValidation()
        {
            Assert.False(await Licensing.StartTrialAsync());
            Assert.False(await Licensing.ActivateAsync("ANY-KEY"));
            // The device name is the real machine's, yet validation still fails because the server
            // refuses.
            Assert.False(await Licensing.VerifyLicenseAsync("ANY-KEY", System.Environment.MachineName));

            // Nothing is stored after a refusal.
            Assert.Null(Licensing.GetStoredLicense());
            Assert.False(Licensing.IsActivated());
        }

        [Fact]
        public async System.Threading.Tasks.Task NoAnswerFromTheServerRefuses()
        {
            var address = System.Environment.GetEnvironmentVariable("KATZZ_LICENSE_SERVER");
            // Points the licence server variable at a local address that gives no answer, then
            // restores it in finally so later tests keep the original server.
            System.Environment.SetEnvironmentVariable("KATZZ_LICENSE_SERVER", "http://127.0.0.1:9/");
            try
            {
                Assert.False(await Licensing.VerifyLicenseAsync("ANY-KEY", "device"));
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("KATZZ_LICENSE_SERVER", address);
            }
        }

        [Fact]
        public void AStoredLicenceForAnotherDeviceDoesNotActivate()
        {
            Directory.CreateDirectory(PluginFixture.DataFolder);
            // A stored licence written for another device, in the key|plan|expiry|device form.
            File.WriteAllText(Path.Combine(PluginFixture.DataFolder, "license.lic"), "KEY:abc|PLAN:pro|EXP:never|DEVICE:other-machine");

            Licensing.Initialize();

            Assert.False(Licensing.IsLicensed());
            // Such a licence does not license this machine, and no trial is offered either.
            Assert.False(Licensing.TrialAvailable);
        }
    }
}
