/*
 * Shows the layers held in WireManager.Wires in a three-column grid (colour swatch, editable name,
 * active checkbox) and lets the user add, rename, recolour, delete and reset them, and choose the
 * active one. Each change is applied to both the LayerRow in rows and the LayerInfo in
 * WireManager.Wires that shares its UniqueId, then persisted through WireManager.SaveState. Row 0
 * is kept as a protected entry: it cannot be renamed, deleted or marked active, and its IsActive
 * stays null. The isUpdating flag stops RefreshGrid and OnCellEdited from running while rows are
 * being changed by code.
 */
using Eto.Drawing;
using Eto.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Color = System.Drawing.Color;

namespace App.Layers
{
    public sealed class LayerSettingsDialog : Dialog
    {
        /// <summary>
        /// Bound to the grid as its DataStore, so list index equals grid row index. Rows are filled
        /// in the order WireManager.Wires enumerates, and added rows are appended after them.
        /// </summary>
        private readonly ObservableCollection<LayerRow> rows = new ObservableCollection<LayerRow>();
        private GridView grid;
        private Button addButton;
        private Button removeButton;
        private Button defaultButton;
        private ContextMenu contextMenu;
        /// <summary>
        /// Set only inside try/finally blocks, so an exception cannot leave it stuck at true; while
        /// it is set, RefreshGrid and OnCellEdited return at once.
        /// </summary>
        private bool isUpdating;

        public LayerSettingsDialog()
        {
            this.Title = "Layer Settings";
            this.ClientSize = new Size(265, 200);
            this.Resizable = false;
            this.Padding = 10;
            this.BackgroundColor = Colors.White;

            // InitializeComponents must run first, because AttachEventHandlers, LoadLayers and
            // BuildLayout all use the grid, buttons and menu it creates.
            this.InitializeComponents();
            this.AttachEventHandlers();
            this.LoadLayers();

            this.Content = this.BuildLayout();
        }

        private void InitializeComponents()
        {
            this.grid = new GridView
            {
                Height = 130,
                ShowHeader = false,
                GridLines = GridLines.None,
                Border = BorderType.None,
                BackgroundColor = Colors.White,
            };

            // Column order matters: the handlers test e.Column against 0 (swatch), 1 (name) and 2
            // (checkbox), so inserting or reordering columns changes which handler logic applies.
            this.grid.Columns.Add(new GridColumn
            {
                DataCell = new ImageViewCell("ColorBox"),
                Width = 24,
                Editable = false
            });

            this.grid.Columns.Add(new GridColumn
            {
                DataCell = new TextBoxCell("Name"),
                Expand = true,
                Editable = true
            });

            // Not editable, so the grid never toggles the box itself; OnCellClick flips IsActive
            // by hand and sends the change through OnCellEdited.
            this.grid.Columns.Add(
                new GridColumn
                {
                    DataCell = new CheckBoxCell("IsActive"),
                    Width = 30,
                    Editable = false
                });

            this.grid.DataStore = this.rows;

            this.addButton = new Button
            {
                Text = "+",
                Width = 30,
                BackgroundColor = Colors.AliceBlue,
            };

            this.removeButton = new Button
            {
                Text = "−",
                Width = 30,
                BackgroundColor = Colors.AliceBlue,
            };

            this.defaultButton = new Button
            {
                Text = "Default",
                Width = 55,
                BackgroundColor = Colors.AliceBlue,
            };

            // OnGridMouseDown looks menu items up by position (0 rename, 1 colour, 3 delete, with
            // the separator at 2), so adding or moving items here must be matched there.
            this.contextMenu = new ContextMenu();
            var menuItemRename = new ButtonMenuItem { Text = "Rename" };
            var menuItemColor = new ButtonMenuItem { Text = "Change Color..." };
            var menuItemDelete = new ButtonMenuItem { Text = "Delete" };

            this.contextMenu.Items.Add(menuItemRename);
            this.contextMenu.Items.Add(menuItemColor);
            this.contextMenu.Items.Add(new SeparatorMenuItem());
            this.contextMenu.Items.Add(menuItemDelete);

            menuItemRename.Click += this.OnRenameMenuClick;
            menuItemColor.Click += this.OnChangeColorMenuClick;
            menuItemDelete.Click += this.OnDeleteMenuClick;
        }

        // ——————————————————————————————————————————————————————————————————————
        // Business Logic
        // ——————————————————————————————————————————————————————————————————————

        #region Business Logic

        private void AttachEventHandlers()
        {
            this.grid.CellEdited += this.OnCellEdited;
            this.grid.MouseDown += this.OnGridMouseDown;
            this.grid.CellDoubleClick += this.OnCellDoubleClick;
            this.grid.CellClick += this.OnCellClick;

            this.addButton.Click += this.OnAddClick;
            this.removeButton.Click += this.OnRemoveClick;
            this.defaultButton.Click += this.OnDefaultClick;

            this.Closed += this.OnClosed;
        }

        private void LoadLayers()
        {
            // The grid is detached while rows is cleared and refilled, then reattached once at the
            // end, so it reloads the finished list in one pass.
            if (this.grid is not null)
            {
                this.grid.DataStore = null;
            }

            // Reloads stored state only when the dictionary is missing or empty; a non-empty
            // dictionary is shown as it is.
            if (WireManager.Wires == null || WireManager.Wires.Count == 0)
            {
                WireManager.ReloadState();
            }

            this.rows.Clear();

            // The first entry enumerated becomes the protected row 0, shown with IsActive null;
            // every other row is checked only if its Id equals the pending id.
            var isFirst = true;

            foreach (KeyValuePair<Guid, LayerInfo> kvp in WireManager.Wires)
            {
                LayerInfo layer = kvp.Value;

                this.rows.Add(new LayerRow
                {
                    UniqueId = layer.Id,
                    ColorBox = CreateColorImage(layer.Color),
                    Name = layer.Name,
                    IsActive = isFirst ? null : layer.Id == WireManager.GetPendingId(),
                    Weight = layer.Width
                });

                isFirst = false;
            }

            if (this.grid is not null)
            {
                this.grid.DataStore = this.rows;
            }
        }

        private DynamicLayout BuildLayout()
        {
            // The expanding empty item pushes the Default button to the right edge, away from +
            // and −.
            var buttonLayout = new StackLayout
            {
                Orientation = Orientation.Horizontal,
                Spacing = 5,
                Items =
                {
                    this.addButton,
                    this.removeButton,
                    new StackLayoutItem { Expand = true },
                    this.defaultButton
                }
            };

            var layout = new DynamicLayout
            {
                Spacing = new Size(5, 5)
            };

            layout.AddRow(new Control[] { new Label { Text = "Saved Layers" } });
            layout.AddRow(this.grid);
            layout.AddRow(buttonLayout);

            return layout;
        }

        private void RefreshGrid()
        {
            if (this.isUpdating)
            {
                return;
            }

            // Swapping DataStore to null and back makes the grid rebuild its rows from the
            // collection, so changed Name, ColorBox or IsActive values are displayed.
            if (this.grid is not null && this.rows is not null)
            {
                try
                {
                    this.isUpdating = true;

                    var dataStore = this.grid.DataStore;
                    this.grid.DataStore = null;
                    this.grid.DataStore = dataStore;
                }
                finally
                {
                    this.isUpdating = false;
                }
            }
        }

        #endregion Business Logic


        #region Helper

        /// <summary>
        /// Converts a System.Drawing colour to a 14×14 solid Eto bitmap for the swatch column,
        /// keeping the alpha channel; the Eto FromArgb call takes red, green, blue, then alpha.
        /// </summary>
        private static Eto.Drawing.Image CreateColorImage(Color layerColor)
        {
            var etoColor = Eto.Drawing.Color.FromArgb(
                layerColor.R,
                layerColor.G,
                layerColor.B,
                layerColor.A);

            var colorImage = new Eto.Drawing.Bitmap(14, 14, PixelFormat.Format32bppRgba);

            // The Graphics and brush are disposed once the fill is drawn, but the bitmap is
            // returned and held by the row's ColorBox.
            using (var graphics = new Eto.Drawing.Graphics(colorImage))
            {
                using (var brush = new SolidBrush(etoColor))
                {
                    graphics.FillRectangle(brush, new Eto.Drawing.RectangleF(0, 0, 14, 14));
                }
            }

            return colorImage;
        }

        #endregion Helper


        #region Event Handlers

        /// <summary>
        /// Add new layer
        /// </summary>
        private void OnAddClick(object sender, EventArgs e)
        {
            // The new layer is stored in WireManager.Wires at once under a fresh Guid, so later
            // name edits can find it by UniqueId; nothing is saved until an edit or another action
            // calls SaveState.
            var newGuid = Guid.NewGuid();
            var newColor = Color.FromArgb(130, Color.Gray);

            var newLayer = new LayerInfo("New Layer", newColor, 3)
            {
                Id = newGuid
            };

            WireManager.Wires[newGuid] = newLayer;

            var newItem = new LayerRow
            {
                UniqueId = newGuid,
                ColorBox = CreateColorImage(newColor),
                Name = "New Layer",
                IsActive = false
            };

            this.rows.Add(newItem);
            this.RefreshGrid();

            // The new row is always last; BeginEdit on column 1 opens its name cell, and the
            // committed text reaches the LayerInfo through OnCellEdited.
            var rowIndex = this.rows.Count - 1;

            this.grid.SelectedRow = rowIndex;
            this.grid.BeginEdit(rowIndex, 1);
        }

        /// <summary>
        /// Delete selected layer
        /// </summary>
        private void OnRemoveClick(object sender, EventArgs e)
        {
            this.DeleteSelectedLayer();
        }

        /// <summary>
        /// Reset To Default
        /// </summary>
        private void OnDefaultClick(object sender, EventArgs e)
        {
            // Five fixed entries; the first one lands on row 0, the protected row.
            var defaultLayers = new[]
            {
                new
                {
                    Name = "Default Wire",
                    Color = Color.FromArgb(150, 139, 0, 0),
                    Weight = 7
                },
                new
                {
                    Name = "Static Wire",
                    Color = Color.FromArgb(150, 0, 200, 0),
                    Weight = 3
                },
                new
                {
                    Name = "Upstrem Wire",
                    Color = Color.FromArgb(150, 65, 105, 225),
                    Weight = 3
                },
                new
                {
                    Name = "Volatile Wire",
                    Color = Color.FromArgb(150, 255, 165, 0),
                    Weight = 3
                },
                new
                {
                    Name = "Restricted Wire",
                    Color = Color.FromArgb(150, 255, 0, 0),
                    Weight = 3
                },
            };

            if (this.rows is null)
            {
                return;
            }

            // Existing rows are overwritten in place, keeping their Guid and IsActive, and only
            // missing positions get new layers. Example: with 3 rows, rows 0 to 2 take the first
            // three defaults and two new rows are appended; with 7 rows, rows 5 and 6 are left
            // unchanged.
            for (int i = 0; i < defaultLayers.Length; i++)
            {
                var layerData = defaultLayers[i];

                if (i < this.rows.Count)
                {
                    var row = this.rows[i];
                    // The row is updated even when no matching LayerInfo is found, so the grid can
                    // then differ from the stored dictionary.
                    if (WireManager.Wires.TryGetValue(row.UniqueId, out LayerInfo layer))
                    {
                        layer.Name = layerData.Name;
                        layer.Color = layerData.Color;
                        layer.Width = layerData.Weight;
                    }

                    row.Name = layerData.Name;
                    row.ColorBox = CreateColorImage(layerData.Color);
                    row.Weight = layerData.Weight;
                    continue;
                }

                var newGuid = Guid.NewGuid();

                var newLayer = new LayerInfo(
                    layerData.Name,
                    layerData.Color,
                    layerData.Weight
                    )
                {
                    Id = newGuid
                };

                WireManager.Wires[newGuid] = newLayer;

                this.rows.Add(new LayerRow()
                {
                    UniqueId = newGuid,
                    ColorBox = CreateColorImage(layerData.Color),
                    Name = layerData.Name,
                    Weight = layerData.Weight,
                    IsActive = false
                });
            }

            // Selection is cleared before the refresh so no row stays highlighted at an index
            // whose contents changed.
            this.grid.UnselectAll();
            this.RefreshGrid();
            this.SaveState();
        }

        /// <summary>
        /// Delete Layer
        /// </summary>
        private void OnDeleteMenuClick(object sender, EventArgs e)
        {
            this.DeleteSelectedLayer();
        }

        /// <summary>
        /// Delete selected layer
        /// </summary>
        private void DeleteSelectedLayer()
        {
            // SelectedRow is −1 when nothing is selected and 0 for the protected row; both cases
            // leave everything unchanged.
            if (this.grid.SelectedRow <= 0)
            {
                return;
            }

            if (this.grid.SelectedItem is LayerRow layerViewModel)
            {
                // The layer is removed from both the dictionary and the grid list, then saved, so
                // it does not come back on the next load.
                WireManager.Wires.Remove(layerViewModel.UniqueId);
                this.rows.Remove(layerViewModel);

                this.grid.UnselectAll();
                this.RefreshGrid();
                this.SaveState();
            }
        }

        /// <summary>
        /// Cell edited: rename the layer or make it the active one
        /// </summary>
        private void OnCellEdited(object sender, GridViewCellEventArgs e)
        {
            // Skips edits raised while this class is itself changing rows, which also blocks
            // re-entry from the row updates below.
            if (this.isUpdating)
            {
                return;
            }

            if (e.Item is LayerRow layerViewModel)
            {
                // Row 0 is the protected default: any edit to its name or checkbox is undone by
                // putting back the stored layer's name and setting its IsActive to null, and
                // nothing reaches WireManager.
                if (e.Row == 0 && e.Column > 0)
                {
                    try
                    {
                        this.isUpdating = true;
                        layerViewModel.Name = WireManager.Wires[layerViewModel.UniqueId].Name;

                        if (this.rows.Count > 0)
                        {
                            this.rows[0].IsActive = null;
                        }
                    }
                    finally
                    {
                        this.isUpdating = false;
                    }

                    this.RefreshGrid();
                    return;
                }

                // Only a name-column edit copies the text into the stored layer; checkbox edits
                // arrive here with column 2.
                if (e.Column == 1 && WireManager.Wires.TryGetValue(layerViewModel.UniqueId, out LayerInfo layer))
                {
                    layer.Name = layerViewModel.Name;
                }

                // Only a true value changes the pending id; unchecking a row updates the row alone
                // and then falls through to the save below.
                if (layerViewModel.IsActive == true)
                {
                    WireManager.SetPendingId(layerViewModel.UniqueId);

                    try
                    {
                        this.isUpdating = true;
                        // Keeps at most one active row: the chosen row becomes true, all others
                        // false, and row 0 goes back to null. Example: checking row 3 of 5 gives
                        // null, false, false, true, false.
                        for (int i = 0; i < this.rows.Count; i++)
                        {
                            if (i == 0)
                            {
                                this.rows[i].IsActive = null;
                            }
                            else
                            {
                                this.rows[i].IsActive = this.rows[i] == layerViewModel;
                            }
                        }
                    }
                    finally
                    {
                        this.isUpdating = false;
                    }

                    // The data store is reset directly, because RefreshGrid would return early if
                    // isUpdating were set.
                    this.grid.DataStore = null;
                    this.grid.DataStore = this.rows;

                    this.SaveState();
                }
            }

            this.SaveState();
        }

        /// <summary>
        /// Double-click opens the color dialog on the color cell or starts editing the name.
        /// </summary>
        private void OnCellDoubleClick(object sender, GridCellMouseEventArgs e)
        {

            if (e.Item is LayerRow)
            {
                // Column 0 opens the colour dialog, which works on the selected row, not on
                // e.Item; row 0 is allowed here, so the protected layer can still be recoloured.
                if (e.Column == 0)
                {
                    this.OnChangeColorMenuClick(sender, e);
                    return;
                }

                if (e.Column > 0)
                {
                    // Name edits are refused for row 0, and double-clicking the checkbox column
                    // does nothing here.
                    if (e.Row == 0)
                    {
                        return;
                    }

                    if (e.Column == 1)
                    {
                        this.grid.BeginEdit(e.Row, e.Column);
                    }
                }
            }
        }

        /// <summary>
        /// Mouse click on active CheckBox
        /// </summary>
        private void OnCellClick(object sender, GridCellMouseEventArgs e)
        {
            if (e.Item is LayerRow layerViewModel && e.Column == 2)
            {
                if (e.Row == 0)
                {
                    return;
                }

                // Negating a bool? gives true for false, false for true, and null stays null; rows
                // other than 0 normally hold true or false.
                layerViewModel.IsActive = !layerViewModel.IsActive;
                // A synthetic cell-edited event for column 2 sends the toggle through the same
                // path as a real edit, so the pending id and the other rows' checkboxes are
                // updated.
                var evt = new GridViewCellEventArgs(
                    this.grid.Columns[e.Column],
                    e.Row,
                    e.Column,
                    layerViewModel);

                this.OnCellEdited(this.grid, evt);
            }
        }

        /// <summary>
        /// Right click on control
        /// </summary>
        private void OnGridMouseDown(object sender, MouseEventArgs e)
        {
            // Alternate is the secondary (usually right) mouse button; the menu acts on the
            // currently selected row, not on the row under the pointer.
            if (e.Buttons == MouseButtons.Alternate)
            {
                var index = this.grid.SelectedRow;
                var menuItemRename = this.contextMenu.Items[0] as ButtonMenuItem;
                var menuItemColor = this.contextMenu.Items[1] as ButtonMenuItem;
                var menuItemDelete = this.contextMenu.Items[3] as ButtonMenuItem;

                // For the protected row, rename and delete are disabled and only colour change
                // stays available; every other row, and the no-selection case (−1), enables all
                // three.
                if (index == 0)
                {
                    if (menuItemRename is not null)
                    {
                        menuItemRename.Enabled = false;
                    }

                    if (menuItemDelete is not null)
                    {
                        menuItemDelete.Enabled = false;
                    }

                    if (menuItemColor is not null)
                    {
                        menuItemColor.Enabled = true;
                    }
                }
                else
                {
                    if (menuItemRename is not null)
                    {
                        menuItemRename.Enabled = true;
                    }

                    if (menuItemColor is not null)
                    {
                        menuItemColor.Enabled = true;
                    }

                    if (menuItemDelete is not null)
                    {
                        menuItemDelete.Enabled = true;
                    }
                }

                this.contextMenu.Show(this.grid);
            }
        }

        /// <summary>
        /// Rename Layer context menu 
        /// </summary>
        private void OnRenameMenuClick(object sender, EventArgs e)
        {
            // Row 0 and no selection are excluded; SaveState runs before the edit is committed,
            // and the new name is stored later when OnCellEdited handles the commit.
            if (this.grid.SelectedRow > 0)
            {
                this.grid.BeginEdit(this.grid.SelectedRow, 1);
                this.SaveState();
                this.grid.UnselectAll();
            }
        }

        /// <summary>
        /// Change Layer Color Context Menu
        /// </summary>
        private void OnChangeColorMenuClick(object sender, EventArgs e)
        {
            // Unlike delete and rename, row 0 passes this check, so its colour can be changed.
            if (this.grid.SelectedRow < 0)
            {
                return;
            }

            if (this.grid.SelectedItem is LayerRow layerViewModel &&
                WireManager.Wires.TryGetValue(layerViewModel.UniqueId, out LayerInfo layer))
            {
                // The layer's current colour seeds the dialog; the true argument lets the user set
                // alpha, and the method returns true only if a colour was accepted.
                var color = new Rhino.Display.Color4f(layer.Color);

                if (Rhino.UI.Dialogs.ShowColorDialog(ref color, true))
                {
                    var wColor = color.AsSystemColor();

                    // The stored layer and the row swatch are both updated before saving, so grid
                    // and dictionary agree.
                    layer.Color = wColor;
                    layerViewModel.ColorBox = CreateColorImage(wColor);

                    this.RefreshGrid();
                    this.SaveState();
                    this.grid.UnselectAll();
                }
            }
        }

        /// <summary>
        /// On Close
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            // Commits any cell still being edited before the final save, so a name typed just
            // before closing is not lost.
            this.grid.CommitEdit();
            this.SaveState();
        }

        /// <summary>
        /// Auto save
        /// </summary>
        private void SaveState()
        {
            // All persistence in this dialog goes through this single call to WireManager.
            WireManager.SaveState();
        }

        #endregion Event Handlers
    }
}
