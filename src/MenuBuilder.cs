/*
 * Builds a top-level menu on the Grasshopper document editor's main menu strip and keeps its
 * contents in step with the license state. InsertMenu adds the root item once and calls
 * RebuildMenu. RebuildMenu clears the drop-down and fills it again: an unactivated install gets
 * only a trial or activation entry, while an activated one gets the wire display toggles, settings
 * and a Registry submenu for documents and license checks. The shared rootMenu field links all of
 * this, and RebuildMenu does nothing until InsertMenu has created it. The licensing handlers call
 * RebuildMenu again after the state changes, so the menu matches the new state.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.Drawing;
using System.Net.NetworkInformation;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Rhino;
using Rhino.UI;

namespace App.Layers
{
    static class MenuBuilder
    {
        /// <summary>
        /// Shared root item. It stays null until InsertMenu creates it, and while it is null
        /// RebuildMenu returns without doing anything.
        /// </summary>
        static ToolStripMenuItem rootMenu;

        public static void InsertMenu(GH_DocumentEditor editor)
        {
            // Returns quietly when there is no editor or the editor has no main menu strip.
            if (editor?.MainMenuStrip == null) return;
            MenuStrip menuStrip = editor.MainMenuStrip;

            // Both spellings are checked, with and without the mnemonic ampersand, so a root with
            // this text that is already on the strip is not added a second time.
            foreach (ToolStripItem item in menuStrip.Items)
            {
                if (item.Text == "Katzz" || item.Text == "&Katzz")
                {
                    return;
                }
            }

            // The root is filled before it is attached, so it appears on the strip already
            // complete.
            rootMenu = new ToolStripMenuItem("&Katzz");
            RebuildMenu();
            menuStrip.Items.Add(rootMenu);
        }

        public static void RebuildMenu()
        {
            if (rootMenu == null) return;

            // Clearing first makes repeated calls safe, and each call builds a fresh set of items
            // from the current license and wire state.
            rootMenu.DropDownItems.Clear();

            if (!Licensing.IsActivated())
            {
                if (Licensing.TrialAvailable)
                {
                    // The item is disabled while the asynchronous trial request runs, so repeated
                    // clicks cannot start overlapping requests. It is enabled again only on
                    // failure, to allow a retry.
                    rootMenu.DropDownItems.Add(Messages.StartTrialLabel(), null, async (sender, e) =>
                    {
                        {
                            if (sender is ToolStripMenuItem item)
                            {
                                item.Enabled = false;
                            }

                            if (await Licensing.StartTrialAsync())
                            {
                                Eto.Forms.MessageBox.Show(Messages.TrialStartedMessage(), Messages.NoticeTitle());
                            }
                            else
                            {
                                Eto.Forms.MessageBox.Show(Messages.TrialFailedMessage(), Messages.ErrorTitle());
                                if (sender is ToolStripMenuItem retryItem)
                                {
                                    retryItem.Enabled = true;
                                }
                            }
                        }
                    });
                }
                else
                {
                    rootMenu.DropDownItems.Add(Messages.ActivateLabel(), null, (sender, e) =>
                    {
                        {
                            var dialog = new LicenseActivationDialog();
                            var result = dialog.ShowModal(RhinoEtoApp.MainWindow);

                            // Only an Ok result leads to a rebuild into the activated layout and
                            // to wire watching on the active canvas.
                            if (result == Eto.Forms.DialogResult.Ok)
                            {
                                RebuildMenu();
                                var canvas = Instances.ActiveCanvas;
                                if (canvas != null) WirePlugin.StartWatching(canvas);
                                Instances.ActiveCanvas?.Refresh();
                            }
                        }
                    });
                }

                // Early return, so an unactivated menu holds only the trial or activation entry.
                ApplyPadding();
                return;
            }

            // The handler flips visibility and then reads it back, so Checked and the image follow
            // the state WireManager stored rather than a local flag.
            ToolStripMenuItem displayItem = new ToolStripMenuItem("Toggle Display", null, (sender, e) =>
            {
                WireManager.SetWireVisible(!WireManager.IsWireVisible());

                if (sender is ToolStripMenuItem mi)
                {
                    mi.Checked = WireManager.IsWireVisible();

                    mi.Image = WireManager.IsWireVisible() ? Resources.ToggleOnImage() : Resources.ToggleOffImage();
                }

                WireManager.GetInstance()?.RefreshWires();
                Instances.ActiveCanvas?.Refresh();
            })
            {
                // At build time the check mark and the image match the current visibility.
                Checked = WireManager.IsWireVisible()
            };
            displayItem.Image = WireManager.IsWireVisible() ? Resources.ToggleOnImage() : Resources.ToggleOffImage();

            rootMenu.DropDownItems.Add(displayItem);

            // Removing the handler before adding it leaves exactly one subscription, even though
            // RebuildMenu runs many times on the same rootMenu.
            rootMenu.DropDownOpening -= OnMenuDropDownOpening;

            rootMenu.DropDownOpening += OnMenuDropDownOpening;

            rootMenu.DropDownItems.Add("Layer Settings", Resources.SettingIcon(), (sender, e) =>
            {
                var dialog = new LayerSettingsDialog();
                dialog.ShowModal(RhinoEtoApp.MainWindow);
            });

            // Add returns a ToolStripItem, and the pattern match gets the menu item so its initial
            // state can be set. It is enabled only while auto-save is on and is handed to
            // WireManager through SetToggleMenuItem.
            if (rootMenu.DropDownItems.Add("FunMode", Resources.FunModeImage(), (sender, e) =>
            {
                WireManager.SetRandomColorMode(!WireManager.IsRandomColorMode());
                if (sender is ToolStripMenuItem mi)
                {
                    mi.Checked = WireManager.IsRandomColorMode();
                }
            }) is ToolStripMenuItem funModeItem)
            {
                funModeItem.Checked = WireManager.IsRandomColorMode();
                funModeItem.Enabled = WireManager.IsAutoSaveEnabled();
                WireManager.SetToggleMenuItem(funModeItem);
            }

            rootMenu.DropDownItems.Add(new ToolStripSeparator());

            ToolStripMenuItem registryMenu = new ToolStripMenuItem("Registry");
            // Network availability is checked once, when the menu is built. When offline, the
            // entries show bundled text in a dialog. When online, they open documentation pages
            // through the shell's default handler.
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                registryMenu.DropDownItems.Add("Readme", null, (sender, e) =>
                {
                    string text = Resources.ReadmeText();
                    ShowDocument("Plugin README Guide", text);
                });

                registryMenu.DropDownItems.Add("License", null, (sender, e) =>
                {
                    string text = Resources.LicenseText();
                    ShowDocument("Software License Agreement", text);
                });
            }
            else
            {
                registryMenu.DropDownItems.Add("Readme", null, (sender, e) =>
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = "https://plugin-docs.example/Katzz-Document/readme.html",
                        UseShellExecute = true
                    };
                    Process.Start(startInfo);
                });

                registryMenu.DropDownItems.Add("License", null, (sender, e) =>
                {
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = "https://plugin-docs.example/Katzz-Document/index.html",
                        UseShellExecute = true
                    };
                    Process.Start(startInfo);
                });
            }

            registryMenu.DropDownItems.Add(new ToolStripSeparator());

            // The item stays disabled while verification runs and is enabled again at the end of
            // the failure path.
            registryMenu.DropDownItems.Add(Messages.CheckLicenseLabel(), null, async (sender, e) =>
            {
                {
                    if (sender is ToolStripMenuItem item)
                    {
                        item.Enabled = false;
                    }

                    string stored = Licensing.GetStoredLicense();

                    if (!string.IsNullOrEmpty(stored))
                    {
                        // Expects fields separated by '|', each shaped "name:value". The key comes
                        // from the first field and the device id from the fourth. Split(':')[1]
                        // keeps only the text between the first and second colon, so "key:AB:CD"
                        // yields "AB".
                        string[] lines = stored.Split('|');

                        string licenseKey = lines[0].Split(':')[1];
                        string deviceId = lines[3].Split(':')[1];

                        // On success, activation is confirmed, and the canvas watching, menu
                        // rebuild and wire refresh are queued onto Rhino's UI thread through
                        // InvokeOnUiThread before the confirmation box is shown.
                        if (await Licensing.VerifyLicenseAsync(licenseKey, deviceId))
                        {
                            Licensing.ConfirmActivation();
                            RhinoApp.InvokeOnUiThread(() =>
                            {
                                GH_Canvas canvas = Instances.ActiveCanvas;
                                if (canvas != null)
                                {
                                    WirePlugin.StartWatching(canvas);
                                }
                                RebuildMenu();
                                Instances.ActiveCanvas?.Invalidate();
                                WireManager.GetInstance().RefreshWires();
                            });
                            string message = $"{Messages.VerifiedText()}, {Messages.LicenseStatusText()} {Messages.StatusValueText()}.";
                            Eto.Forms.MessageBox.Show(message, Messages.VerifiedText() ?? "");
                            return;
                        }
                    }

                    // Reached when no license is stored or verification fails. An install that was
                    // never activated only gets a warning, while an activated one is first marked
                    // not activated.
                    if (!Licensing.IsActivated())
                    {
                        var warning = Messages.NotActivatedMessage();
                        Eto.Forms.MessageBox.Show(warning ?? "", Messages.NoticeTitle() ?? "", Eto.Forms.MessageBoxButtons.OK, Eto.Forms.MessageBoxType.Error);
                    }
                    else
                    {
                        Licensing.SetActivated(false);
                        var warning = Messages.LicenseRevokedMessage();
                        Eto.Forms.MessageBox.Show(warning ?? "", Messages.ErrorTitle() ?? "", Eto.Forms.MessageBoxButtons.OK, Eto.Forms.MessageBoxType.Error);
                    }

                    // Rebuilds after the state change. In the deactivated case the menu shrinks to
                    // the trial or activation entry.
                    RebuildMenu();

                    if (sender is ToolStripMenuItem retryItem)
                    {
                        retryItem.Enabled = true;
                    }
                }
            });

            rootMenu.DropDownItems.Add(registryMenu);
            ApplyPadding();
        }

        /// <summary>
        /// Gives each top-level drop-down item 3 pixels of padding above and below. Items inside
        /// the Registry submenu are left alone.
        /// </summary>
        static void ApplyPadding()
        {
            foreach (ToolStripItem entry in rootMenu.DropDownItems)
            {
                entry.Padding = new Padding(0, 3, 0, 3);
            }
        }

        /// <summary>
        /// Refreshes the toggle's check mark and image each time the menu opens, so changes to
        /// visibility made elsewhere show up. The toggle is found by position and text, which only
        /// matches in the activated layout where it is the first item.
        /// </summary>
        static void OnMenuDropDownOpening(object sender, EventArgs e)
        {
            if (rootMenu.DropDownItems.Count > 0 &&
                rootMenu.DropDownItems[0] is ToolStripMenuItem mi &&
                mi.Text == "Toggle Display")
            {
                mi.Checked = WireManager.IsWireVisible();
                mi.Image = WireManager.IsWireVisible() ? Resources.ToggleOnImage() : Resources.ToggleOffImage();
            }
        }

        /// <summary>
        /// Shows the text read-only and wrapped in a 600 by 450 modal dialog with a scrollable
        /// area. Null or empty content is replaced by a fallback message.
        /// </summary>
        static void ShowDocument(string title, string content)
        {
            if (string.IsNullOrEmpty(content))
                content = "Documentation content could not be loaded.";

            var textArea = new Eto.Forms.TextArea
            {
                Text = content,
                ReadOnly = true,
                Wrap = true,
                Font = Eto.Drawing.Fonts.Sans(11)
            };

            var dialog = new Eto.Forms.Dialog
            {
                Title = title,
                Width = 600,
                Height = 450,
                Padding = new Eto.Drawing.Padding(12),
                Topmost = true,
                Content = new Eto.Forms.Scrollable
                {
                    Content = textArea,
                    Border = Eto.Forms.BorderType.None
                }
            };

            var editor = Instances.DocumentEditor;
            // The dialog is parented to the Grasshopper editor when its window handle exists, and
            // to Rhino's main window otherwise.
            if (editor != null && (editor as Control)?.Handle != IntPtr.Zero)
            {
                dialog.ShowModal(editor.ToEtoWindow());
            }
            else
            {
                dialog.ShowModal(RhinoEtoApp.MainWindow);
            }
        }
    }
}
