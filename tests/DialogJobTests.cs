/*
 * Opens Layer Settings from the licensed Katzz menu and works in it, then checks the profile saved
 * to disk and the pending layer; it also shows the Readme and License texts. InLayerSettings
 * registers a callback with Ui.WhenOpen before clicking the menu item, and the callback does the
 * work and closes the dialog. Grid edits and clicks are made by calling the dialog's handlers by
 * name through Ui.Call with built event args, after changing the row object where needed. In the
 * grid, column 0 is the colour, column 1 the name and column 2 the active mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Layers;
using Eto.Forms;
using Xunit;

namespace Katzz.Tests
{
    /// <summary>Layer Settings, Readme and License, opened from the licensed Katzz menu.</summary>
    [Collection("Katzz")]
    public class DialogJobTests
    {
        /// <summary>
        /// Expects exactly one GridView among the dialog's children; Single throws on none or
        /// several.
        /// </summary>
        private static GridView Grid(Dialog dialog) => dialog.Children.OfType<GridView>().Single();

        /// <summary>
        /// The data store is cast to a list of LayerRow, so tests change rows in place and read
        /// them back.
        /// </summary>
        private static IList<LayerRow> Rows(Dialog dialog) => (IList<LayerRow>)Grid(dialog).DataStore;

        private static Button ButtonOf(Dialog dialog, string text) => dialog.Children.OfType<Button>().Single(b => b.Text == text);

        /// <summary>
        /// Raises the edited event for a row whose object the test has already changed, as an
        /// in-grid edit would.
        /// </summary>
        private static void Edit(Dialog dialog, int row, int column) =>
            Ui.Call(dialog, "OnCellEdited", Grid(dialog), new GridViewCellEventArgs(Grid(dialog).Columns[column], row, column, Rows(dialog)[row]));

        private static void ClickCell(Dialog dialog, string handler, int row, int column) =>
            Ui.Call(dialog, handler, Grid(dialog), new GridCellMouseEventArgs(Grid(dialog).Columns[column], row, column, Rows(dialog)[row], MouseButtons.Primary, Keys.None, default));

        private static string[] SavedNames() => WireProfileStorage.LoadProfile().Layers.Select(l => l.Name).ToArray();

        /// <summary>Opens Layer Settings from the menu, works in it, and closes it.</summary>
        private static void InLayerSettings(Session session, Action<LayerSettingsDialog> work)
        {
            // Registered before the menu click that opens the dialog, so the work runs once it is
            // open.
            Ui.WhenOpen<LayerSettingsDialog>(dialog =>
            {
                work(dialog);
                // Closing the dialog is what leads to the later checks on the saved profile.
                dialog.Close();
            });
            session.MenuItem("Layer Settings").PerformClick();
        }

        [Fact]
        public void LayerSettingsListsTheLayersAddsRenamesActivatesAndSavesOnClose() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                Guid added = Guid.Empty;
                InLayerSettings(session, dialog =>
                {
                    // The grid lists the saved layers in order; the first row's active mark is
                    // null and the other four are false.
                    Assert.Equal(SavedNames(), Rows(dialog).Select(r => r.Name));
                    Assert.Equal(new bool?[] { null, false, false, false, false }, Rows(dialog).Select(r => r.IsActive));

                    Ui.Press(ButtonOf(dialog, "+"));
                    added = Rows(dialog).Last().UniqueId;
                    // A new layer gets gray with alpha 130.
                    Assert.Equal(System.Drawing.Color.FromArgb(130, System.Drawing.Color.Gray), WireManager.Wires[added].Color);
                    Grid(dialog).SelectedRow = 5;
                    // The rename menu acts on the selected row 5, the one just added.
                    Ui.Call(dialog, "OnRenameMenuClick", null, EventArgs.Empty);
                    Rows(dialog)[5].Name = "Mine";
                    Edit(dialog, 5, 1);
                    // Row 3 is activated first and row 5 second; after closing, the pending layer
                    // is the added one, so the later activation wins.
                    ClickCell(dialog, "OnCellClick", 3, 2);
                    ClickCell(dialog, "OnCellClick", 5, 2);
                });

                Assert.Equal("Mine", SavedNames()[5]);
                Assert.Equal(added, WireManager.GetPendingId());
                session.Click(Session.PointOn(session.Wires[0]));
                session.Click(Session.PointOn(session.Wires[0]), System.Windows.Forms.MouseButtons.Right);
                var layerMenu = session.Canvas.OldSchoolMenu.Items.OfType<System.Windows.Forms.ToolStripMenuItem>().Single(i => i.Text == "Elmero");
                // The activated layer's new name is the checked entry in the wire's right-click
                // menu.
                Assert.True(layerMenu.DropDownItems.OfType<System.Windows.Forms.ToolStripMenuItem>().Single(i => i.Text == "Mine").Checked);
            }
        });

        [Fact]
        public void TheFirstRowCannotBeRenamedDeletedOrActivated() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                InLayerSettings(session, dialog =>
                {
                    Rows(dialog)[0].Name = "Renamed";
                    Edit(dialog, 0, 1);
                    ClickCell(dialog, "OnCellClick", 0, 2);
                    Grid(dialog).SelectedRow = 0;
                    // Deleting row 0 is tried through both the − button and the delete menu.
                    Ui.Press(ButtonOf(dialog, "−"));
                    Ui.Call(dialog, "OnDeleteMenuClick", null, EventArgs.Empty);

                    // None of the four actions may change row 0 or the row count of 5.
                    Assert.Null(Rows(dialog)[0].IsActive);
                    Assert.Equal(5, Rows(dialog).Count);
                });

                Assert.Equal("Default Wire", SavedNames()[0]);
                Assert.Equal(5, SavedNames().Length);
                // Clicking row 0's active cell must not make it pending.
                Assert.Null(WireManager.GetPendingId());
            }
        });

        [Fact]
        public void DeleteRemovesTheSelectedLayerAndDefaultRestoresTheFirstFive() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                var defaults = SavedNames();
                InLayerSettings(session, dialog =>
                {
                    Ui.Press(ButtonOf(dialog, "+"));
                    Rows(dialog)[1].Name = "Renamed";
                    Edit(dialog, 1, 1);
                    Ui.Press(ButtonOf(dialog, "Default"));
                    // Saved names are read while the dialog is still open, so Default writes
                    // straight away: it restores the five default names and keeps the added layer
                    // at the end.
                    Assert.Equal(defaults.Concat(new[] { "New Layer" }), SavedNames());

                    // Removing row 1 three times deletes defaults 1 to 3; the rows below move up
                    // after each removal.
                    for (int i = 0; i < 3; i++)
                    {
                        Grid(dialog).SelectedRow = 1;
                        Ui.Press(ButtonOf(dialog, "−"));
                    }
                    Assert.Equal(new[] { defaults[0], defaults[4], "New Layer" }, SavedNames());

                    Ui.Press(ButtonOf(dialog, "Default"));
                    // After this Default the grid shows just the five default names.
                    Assert.Equal(defaults, Rows(dialog).Select(r => r.Name));
                });

                // Compared sorted, so the order of the saved layers is not part of the test.
                Assert.Equal(defaults.OrderBy(n => n), SavedNames().OrderBy(n => n));
            }
        });

        [Fact]
        public void ChangeColorWritesThePickedColourBack() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                InLayerSettings(session, dialog =>
                {
                    // A timer checks every 0.05 s for a visible Gtk colour chooser, picks blue at
                    // half alpha, confirms with OK and stops itself.
                    var picker = new UITimer { Interval = 0.05 };
                    picker.Elapsed += (sender, e) =>
                    {
                        var chooser = Gtk.Window.ListToplevels().OfType<Gtk.ColorChooserDialog>().FirstOrDefault(d => d.Visible);
                        if (chooser == null) return;
                        picker.Stop();
                        chooser.Rgba = new Gdk.RGBA { Red = 0, Green = 0, Blue = 1, Alpha = 0.5 };
                        chooser.Respond(Gtk.ResponseType.Ok);
                    };
                    picker.Start();
                    Grid(dialog).SelectedRow = 2;
                    // Double-clicking row 2's colour cell opens the chooser that the timer
                    // answers.
                    ClickCell(dialog, "OnCellDoubleClick", 2, 0);
                });

                var layer = WireProfileStorage.LoadProfile().Layers[2];
                // The half alpha is expected back as 128, from 0.5 × 255 = 127.5.
                Assert.Equal(System.Drawing.Color.FromArgb(128, 0, 0, 255), layer.Color);
            }
        });

        [Fact]
        public void ReadmeAndLicenseShowTheEmbeddedTexts() => Ui.Run(() =>
        {
            // The using has no braces, so the one Session spans both iterations of the loop.
            using (new Session(licensed: true))
            foreach (var (title, text) in new[] { ("Plugin README Guide", Resources.ReadmeText()), ("Software License Agreement", Resources.LicenseText()) })
            {
                string shown = null;
                Ui.WhenOpen<Dialog>(dialog =>
                {
                    Assert.Equal(title, dialog.Title);
                    var area = dialog.Children.OfType<TextArea>().Single();
                    Assert.True(area.ReadOnly);
                    shown = area.Text;
                    dialog.Close();
                });
                // MenuBuilder is found by its assembly-qualified name, and its ShowDocument is
                // invoked by name with the title and text.
                Ui.Call(Type.GetType("App.Layers.MenuBuilder, Katzz"), "ShowDocument", title, text);

                Assert.Equal(text, shown);
            }
            Assert.Contains("Delete or X", Resources.ReadmeText());
            Assert.Contains("licensed, not sold", Resources.LicenseText());
        });
    }
}
