/*
 * Drives the Katzz menu from the host's editor in unlicensed and licensed sessions, some starting
 * with a stored licence for another device, against a server that refuses. Menu clicks start
 * licence requests that end later, so tests pump the UI with Ui.PumpUntil until a message box
 * appears or the state changes. Ui.MessageBoxes collects the message texts shown, and these are
 * compared with the Messages helpers. Other tests check how the menu and painting depend on
 * licensing: watching the canvas, the display toggle and FunMode.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Layers;
using Eto.Forms;
using Grasshopper;
using Xunit;
using DialogResult = Eto.Forms.DialogResult;
using TextBox = Eto.Forms.TextBox;

namespace Katzz.Tests
{
    /// <summary>The Katzz menu's jobs, from the host's editor.</summary>
    [Collection("Katzz")]
    public class MenuJobTests
    {
        /// <summary>
        /// A licence stored for another device; the session starts with it in place.
        /// </summary>
        private const string OtherDevicesLicence = "KEY:K-1|PLAN:pro|EXP:never|DEVICE:other-device";

        [Fact]
        public void LoadWritesTheDefaultProfileAddsTheMenuAndWatchesNothingWhileUnlicensed() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: false))
            {
                // Loading writes a profile of five layers even with no licence.
                Assert.Equal(5, WireProfileStorage.LoadProfile().Layers.Count);
                // While unlicensed the menu holds only the Start Trial item.
                Assert.Equal(new[] { Messages.StartTrialLabel() }, session.KatzzMenu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                Assert.Contains(Messages.GetLicenseMessage(), session.Console.ToString());

                session.Click(Session.PointOn(session.Wires[0]));

                // Clicking a wire paints nothing, as the canvas is not watched without a licence.
                Assert.Empty(session.Canvas.TagArtists);
            }
        });

        [Fact]
        public void StartTrialRefusedSaysSoAndEnablesTheItemAgain() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: false))
            {
                var item = session.MenuItem(Messages.StartTrialLabel());
                item.PerformClick();
                // The refusal arrives after PerformClick returns, so the test pumps until a
                // message box shows up.
                Ui.PumpUntil(() => Ui.MessageBoxes.Count > 0);

                Assert.Equal(new[] { Messages.TrialFailedMessage() }, Ui.MessageBoxes);
                // The item is enabled again once the request ends.
                Assert.True(item.Enabled);
                Assert.Null(Licensing.GetStoredLicense());
            }
        });

        [Fact]
        public void ActivateOpensTheDialogWhichShowsTheRefusalAndCancels() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: false, storedLicence: OtherDevicesLicence))
            {
                DialogResult? result = null;
                Ui.WhenOpen<LicenseActivationDialog>(dialog =>
                {
                    var buttons = dialog.Children.OfType<Eto.Forms.Button>().ToList();
                    dialog.Children.OfType<TextBox>().Single().Text = "K-2";
                    // The result is captured when the dialog closes, since the dialog is gone by
                    // the time the menu click returns.
                    dialog.Closed += (sender, e) => result = dialog.Result;
                    Ui.Press(buttons.Single(b => b.Text == "Activate"));
                    // Cancel is pressed only once the refusal's message box has appeared, so the
                    // refusal is shown before the dialog closes.
                    var wait = new UITimer { Interval = 0.05 };
                    wait.Elapsed += (sender, e) =>
                    {
                        if (Ui.MessageBoxes.Count == 0) return;
                        wait.Stop();
                        Ui.Press(buttons.Single(b => b.Text == "Cancel"));
                    };
                    wait.Start();
                });

                session.MenuItem(Messages.ActivateLabel()).PerformClick();

                Assert.Single(Ui.MessageBoxes);
                Assert.Equal(DialogResult.Cancel, result);
                Assert.False(Licensing.IsActivated());
                // The other device's licence stays stored.
                Assert.Equal(OtherDevicesLicence, Licensing.GetStoredLicense());
                // Activate is still offered after the cancel.
                Assert.NotNull(session.MenuItem(Messages.ActivateLabel()));
            }
        });

        [Fact]
        public void CheckLicenseRefusedRevokesWhileActivatedAndWarnsWhenNot() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true, storedLicence: OtherDevicesLicence))
            {
                var check = session.MenuItem(Messages.CheckLicenseLabel());
                check.PerformClick();
                // Waits for the refusal message and for the item to be enabled again, so the next
                // click is not lost.
                Ui.PumpUntil(() => Ui.MessageBoxes.Count > 0 && check.Enabled);

                Assert.Equal(new[] { Messages.LicenseRevokedMessage() }, Ui.MessageBoxes);
                Assert.False(Licensing.IsActivated());
                // After revocation the menu is reduced to Activate.
                Assert.Equal(new[] { Messages.ActivateLabel() }, session.KatzzMenu.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));

                check.PerformClick();
                // The second check runs while not activated and only warns.
                Ui.PumpUntil(() => Ui.MessageBoxes.Count > 1);

                Assert.Equal(Messages.NotActivatedMessage(), Ui.MessageBoxes[1]);
            }
        });

        [Fact]
        public void BackgroundValidationRefusedDeactivatesAndStopsWatching() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true, storedLicence: OtherDevicesLicence))
            {
                // Stops watching and loads the plugin again, then raises Idle and CanvasCreated,
                // so that the plugin starts watching this canvas under the current licence state.
                WirePlugin.StopWatching();
                new WirePlugin().PriorityLoad();
                Licensing.SetActivated(true);
                Rhino.RhinoApp.RaiseIdle();
                Instances.RaiseCanvasCreated(session.Canvas);
                session.Click(Session.PointOn(session.Wires[0]));
                // Painting works at first, before background validation fails.
                Assert.NotEmpty(session.Canvas.TagArtists);

                // Background validation ends with a refusal after some pumping, which turns
                // licensing off.
                Ui.PumpUntil(() => !Licensing.IsLicensed());

                Assert.Contains(Messages.LicenseRevokedMessage(), session.Console.ToString());
                // Revocation takes the tags off the canvas and replaces the first menu item with
                // Activate.
                Assert.Empty(session.Canvas.TagArtists);
                Assert.Equal(Messages.ActivateLabel(), session.KatzzMenu.DropDownItems[0].Text);
                session.Click(Session.PointOn(session.Wires[1]));
                Assert.Empty(session.Canvas.TagArtists);
                // Switching documents after revocation must not throw.
                session.Canvas.Document = Host.SampleDocuments.Second();
            }
        });

        [Fact]
        public void ToggleDisplayFlipsTheStylingAndRepaints() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                session.Click(Session.PointOn(session.Wires[0]));
                // Tags the selected wire with the second layer; after the empty click one painter
                // remains.
                session.Manager.TagConnections(WireManager.GetState().Layers[1].Id);
                session.Click(Session.Empty);
                Assert.Single(session.Canvas.TagArtists);

                var toggle = session.MenuItem("Toggle Display");
                toggle.PerformClick();

                // Turning the display off hides the painting, unchecks the item and gives it an
                // image.
                Assert.False(WireManager.IsWireVisible());
                Assert.False(toggle.Checked);
                Assert.NotNull(toggle.Image);
                Assert.Empty(session.Canvas.TagArtists);

                // A second click turns the painting back on.
                toggle.PerformClick();

                Assert.True(toggle.Checked);
                Assert.Single(session.Canvas.TagArtists);
            }
        });

        [Fact]
        public void FunModeUnlocksAtAThousandRevisionsThenPaintsRandomColours() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                var funMode = session.MenuItem("FunMode");
                // FunMode starts disabled.
                Assert.False(funMode.Enabled);

                WireManager.SetRevision(1000);
                // Setting the revision to 1000 alone is not checked; a press on empty canvas
                // follows and the item is then enabled.
                session.Press(Session.Empty);
                Assert.True(funMode.Enabled);

                session.Click(Session.PointOn(session.Wires[0]));
                var layer = WireManager.GetState().Layers[2];
                session.Manager.TagConnections(layer.Id);
                session.Click(Session.Empty);
                funMode.PerformClick();
                // Rewires the painting after FunMode is turned on.
                session.Manager.RefreshWires();

                Assert.True(funMode.Checked);
                var painter = (Grasshopper.GUI.Canvas.TagArtists.GH_TagArtist_WirePainter)session.Canvas.TagArtists.Single();
                // The painted colour differs from the layer's colour but has alpha 150.
                Assert.NotEqual(layer.Color.ToArgb(), painter.Colour.ToArgb());
                Assert.Equal(150, painter.Colour.A);
                // The layer's own colour stays at its saved value.
                Assert.Equal(System.Drawing.Color.FromArgb(150, 65, 105, 225), layer.Color);
            }
        });
    }
}
