/*
 * Hooks mouse and key events of a Grasshopper canvas to select wires and act on the selection kept
 * in a WireManager instance, alongside static WireManager state such as layers, the pending layer,
 * visibility and a revision count. A left click on a wire toggles it, a drag clears the selection,
 * and a double click drops every selected connection. Delete or X disconnects the selected wires
 * under one undo record and removes connections whose wire is gone. A right click on a wire opens
 * the canvas menu with a layer submenu, and D or a submenu item tags the selection with a layer.
 * RebuildWires reloads a document's stored records and re-tags them, and Dispose detaches the
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.GUI.Canvas;
using Grasshopper;

namespace App.Layers
{
    /// <summary>
    /// Handles wire selection on the canvas: click toggles, double-click removes, keys disconnect or assign layers.
    /// </summary>
    class WireLayerController : IDisposable
    {
        /// <summary>
        /// Set once in the constructor, which rejects null; Dispose unsubscribes from this same
        /// instance.
        /// </summary>
        private readonly GH_Canvas canvas;

        /// <summary>
        /// Holds the location of the last left press only. Mouse-up and double-click compare
        /// against it by exact pixel equality to tell a click from a drag; right presses never
        /// update it.
        /// </summary>
        private Point mouseDownLocation = Point.Empty;

        /// <summary>
        /// Set by HandleWireAt when a right click lands on a wire, and reset by OnMouseUp just
        /// before it shows the layer menu.
        /// </summary>
        private bool showLayerMenu = false;

        /// <summary>
        /// Holds this controller's selected connections and layer tags; the static WireManager
        /// members are shared across instances.
        /// </summary>
        private readonly WireManager manager = new WireManager();

        /// <summary>
        /// Subscribes four handlers, and Dispose must remove the same four, because the canvas's
        /// event lists otherwise keep referencing this controller and keep calling it.
        /// </summary>
        public WireLayerController(GH_Canvas canvas)
        {
            this.canvas = canvas ?? throw new ArgumentNullException("canvas");
            this.canvas.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.canvas.MouseUp += new MouseEventHandler(this.OnMouseUp);
            this.canvas.KeyDown += new KeyEventHandler(this.OnKeyDown);
            this.canvas.MouseDoubleClick += new MouseEventHandler(this.OnMouseDoubleClick);
        }

        /// <summary>
        /// Records where a left press starts and runs CheckUnlock first, so the auto-save gate is
        /// checked on every left press over a document.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            if (this.canvas == null || this.canvas.Document == null)
            {
                return;
            }
            this.mouseDownLocation = e.Location;
            this.CheckUnlock();
        }

        /// <summary>
        /// For a left button, any movement between press and release counts as a drag: down at
        /// (100,50) and up at (101,50) clears the selection, while an unmoved press is handled as a
        /// click. For a right button, a hit-test runs only when layers exist and something is
        /// already selected, and the menu opens only if that hit-test found a wire.
        /// </summary>
        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (this.canvas == null || this.canvas.Document == null)
            {
                return;
            }
            if (e.Button == MouseButtons.Left)
            {
                if (!this.mouseDownLocation.Equals(e.Location))
                {
                    this.manager.ClearSelection();
                    Instances.InvalidateCanvas();
                    return;
                }
                this.HandleWireAt(this.mouseDownLocation, true, false);
                return;
            }
            if (e.Button == MouseButtons.Right)
            {
                if (WireManager.Wires == null || WireManager.Wires.Count == 0)
                {
                    return;
                }
                if (!this.manager.GetConnections().Any())
                {
                    return;
                }
                this.HandleWireAt(e.Location, true, true);
                // The flag is reset before the menu opens because a later right click that misses
                // a wire leaves it untouched and would otherwise reopen the menu.
                if (this.showLayerMenu)
                {
                    this.showLayerMenu = false;
                    // Builds the canvas's own context menu, extends it with the layer submenu and
                    // shows it at the control-space click point.
                    ToolStripDropDownMenu menu = this.canvas.CanvasOldSchoolMenu();
                    this.AppendLayerMenu(menu);
                    menu.Show(this.canvas, e.Location);
                    return;
                }
            }
        }

        /// <summary>
        /// A double click at the same point as the last left press removes every selected
        /// connection from the manager; a double click anywhere else does nothing here.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.canvas == null || this.canvas.Document == null)
            {
                return;
            }
            if (e.Button == MouseButtons.Left && this.mouseDownLocation.Equals(e.Location))
            {
                // Iterates a copy so that RemoveConnection can change the manager's collection
                // without breaking the loop.
                foreach (WireConnection current in this.manager.GetConnections().ToList())
                {
                    this.manager.RemoveConnection(current);
                }
                this.manager.ClearSelection();
                Instances.InvalidateCanvas();
                return;
            }
        }

        /// <summary>
        /// D tags the selection with the pending layer, but only while wires are visible. When they
        /// are hidden, D falls into the else branch and is ignored there, because it is neither
        /// Delete nor X.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.D && WireManager.IsWireVisible())
            {
                if (!WireManager.GetPendingId().HasValue)
                {
                    Rhino.RhinoApp.WriteLine("Select a layer in Elmero.");
                    return;
                }
                LayerInfo layer;
                // The pending id can name a layer that is no longer in Wires; that case is
                // reported instead of tagging.
                if (WireManager.Wires.TryGetValue(WireManager.GetPendingId().Value, out layer))
                {
                    this.manager.TagConnections(layer.Id);
                    Instances.InvalidateCanvas();
                    return;
                }
                Rhino.RhinoApp.WriteLine("Selected Elmero layer no longer exists.");
                return;
            }
            else
            {
                if (e.KeyCode != Keys.Delete && e.KeyCode != Keys.X)
                {
                    return;
                }
                // toRemove gathers the wires disconnected here together with any stale tagged
                // connection, so a single RemoveConnections call drops them all.
                List<WireConnection> toRemove = new List<WireConnection>();
                List<WireConnection> selected = this.manager.GetConnections().ToList();
                if (selected.Count > 0)
                {
                    this.DisconnectWires(selected);
                    toRemove.AddRange(selected);
                }
                if (Instances.ActiveCanvas?.Document != null)
                {
                    foreach (KeyValuePair<WireConnection, Guid> current in this.manager.ConnectionTags)
                    {
                        WireConnection key = current.Key;
                        // A tag is stale when either end is null, has no attributes, belongs to an
                        // object no longer in a document (OnPingDocument returns null), or its
                        // target no longer lists the source. The checks short-circuit left to
                        // right, so later checks never touch a null end, and keys are only
                        // collected because ConnectionTags is being enumerated.
                        if (key.GetSource() == null || key.GetTarget() == null || key.GetSource().Attributes == null || key.GetSource().Attributes.GetTopLevel.DocObject.OnPingDocument() == null || key.GetTarget().Attributes == null || key.GetTarget().Attributes.GetTopLevel.DocObject.OnPingDocument() == null || !key.GetTarget().Sources.Contains(key.GetSource()))
                        {
                            if (!toRemove.Contains(key))
                            {
                                toRemove.Add(key);
                            }
                        }
                    }
                }
                if (toRemove.Count > 0)
                {
                    this.manager.RemoveConnections(toRemove);
                }
                this.manager.ClearSelection();
                // Marks the key event as handled once the selection has been acted on.
                e.Handled = true;
                Instances.InvalidateCanvas();
                return;
            }
        }

        /// <summary>
        /// location is a screen point. click means the action comes from a click. rightClick means
        /// it comes from a right click. With rightClick set, nothing here changes the selection; it
        /// only arms the layer menu.
        /// </summary>
        private void HandleWireAt(PointF location, bool click = false, bool rightClick = false)
        {
            if (this.canvas == null || this.canvas.Document == null)
            {
                return;
            }
            IGH_Param source = null;
            IGH_Param target = null;
            // Converts the control-space point to canvas coordinates, which FindWireAt works in.
            // The 10 is a pick tolerance in canvas units, so at a zoom of 0.5 it covers about 5
            // screen pixels.
            PointF point = this.canvas.Viewport.UnprojectPoint(location);
            if (!this.canvas.Document.FindWireAt(point, 10f, ref source, ref target))
            {
                // A right click that misses a wire leaves both the selection and showLayerMenu
                // unchanged.
                if (rightClick)
                {
                    return;
                }
                if (click)
                {
                    this.manager.ClearSelection();
                    Instances.InvalidateCanvas();
                }
                return;
            }
            else
            {
                if (click && !rightClick)
                {
                    // Reads the Shift and Control state at release time and passes it to
                    // ToggleWire, which decides how the modifiers change the selection.
                    bool shift = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
                    bool control = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                    this.manager.ToggleWire(source, target, shift, control);
                    Instances.InvalidateCanvas();
                    // While auto-save is off, each successful left-click toggle raises the shared
                    // revision. CheckUnlock turns auto-save on once the revision reaches 1000, and
                    // after that the count stops rising.
                    if (!WireManager.IsAutoSaveEnabled())
                    {
                        WireManager.SetRevision(WireManager.GetRevision() + 1);
                    }
                    return;
                }
                if (click && rightClick)
                {
                    this.showLayerMenu = true;
                }
                return;
            }
        }

        /// <summary>
        /// Disconnects each listed wire in the active canvas's document, not necessarily
        /// this.canvas, and groups all removals in one undo record so a single undo reconnects
        /// them. Pairs with a null end are skipped.
        /// </summary>
        public void DisconnectWires(List<WireConnection> connections)
        {
            if (connections == null)
            {
                return;
            }
            List<WireConnection> list = connections.ToList();
            if (list.Count == 0)
            {
                return;
            }
            GH_Document document = Instances.ActiveCanvas?.Document;
            if (document == null)
            {
                return;
            }
            GH_UndoRecord undoRecord = new GH_UndoRecord("Batch Disconnect Wires");
            foreach (WireConnection current in list)
            {
                if (current.GetSource() != null && current.GetTarget() != null)
                {
                    // The undo action stores only instance ids and is added before the removal; on
                    // undo it finds both parameters again by id.
                    undoRecord.AddAction(new WireConnectUndoAction(current.GetSource().InstanceGuid, current.GetTarget().InstanceGuid));
                    current.GetTarget().RemoveSource(current.GetSource());
                    current.GetTarget().ExpireSolution(true);
                }
            }
            // The record is pushed after every removal. NewSolution(false) does not expire all
            // objects, so the recompute comes from the targets expired above.
            document.UndoServer.PushUndoRecord(undoRecord);
            document.NewSolution(false);
        }

        /// <summary>
        /// Removing freshly created delegates works because delegates with the same target and
        /// method compare equal; nothing else is released.
        /// </summary>
        public void Dispose()
        {
            if (this.canvas != null)
            {
                this.canvas.MouseDown -= new MouseEventHandler(this.OnMouseDown);
                this.canvas.MouseUp -= new MouseEventHandler(this.OnMouseUp);
                this.canvas.KeyDown -= new KeyEventHandler(this.OnKeyDown);
                this.canvas.MouseDoubleClick -= new MouseEventHandler(this.OnMouseDoubleClick);
            }
        }

        /// <summary>
        /// Adds a separator and a logo-topped submenu holding a visibility toggle followed by one
        /// item per layer. After flipping visibility and refreshing wires and canvas, the toggle
        /// updates its own text, check mark and icon in place.
        /// </summary>
        private void AppendLayerMenu(ToolStripDropDownMenu menu)
        {
            GH_DocumentObject.Menu_AppendSeparator(menu);
            ToolStripMenuItem elmeroMenuItem = GH_DocumentObject.Menu_AppendItem(menu, "Elmero", null);
            elmeroMenuItem.Image = Resources.LogoImage();
            ToolStripMenuItem visibilityMenuItem = new ToolStripMenuItem(WireManager.IsWireVisible() ? "Enabled" : "Disabled")
            {
                Checked = WireManager.IsWireVisible()
            };
            visibilityMenuItem.Image = (WireManager.IsWireVisible() ? Resources.ToggleOnImage() : Resources.ToggleOffImage());
            visibilityMenuItem.CheckOnClick = false;
            visibilityMenuItem.Click += delegate (object s, EventArgs args)
            {
                WireManager.SetWireVisible(!WireManager.IsWireVisible());
                WireManager.GetInstance()?.RefreshWires();
                Instances.ActiveCanvas?.Refresh();
                visibilityMenuItem.Text = (WireManager.IsWireVisible() ? "Enabled" : "Disabled");
                visibilityMenuItem.Checked = WireManager.IsWireVisible();
                visibilityMenuItem.Image = (WireManager.IsWireVisible() ? Resources.ToggleOnImage() : Resources.ToggleOffImage());
            };
            elmeroMenuItem.DropDownItems.Add(visibilityMenuItem);
            elmeroMenuItem.DropDownItems.Add(new ToolStripSeparator());
            // The first layer yielded by Wires.Values is always skipped, as is any layer named
            // "Default Layer". With A, B, "Default Layer", C in that order, only B and C get
            // items.
            bool first = true;
            foreach (LayerInfo layer in WireManager.Wires.Values)
            {
                if (first || layer.Name == "Default Layer")
                {
                    first = false;
                }
                else
                {
                    ToolStripMenuItem layerMenuItem = new ToolStripMenuItem(layer.Name)
                    {
                        Checked = (WireManager.GetPendingId() == layer.Id),
                        Enabled = WireManager.IsWireVisible()
                    };
                    // Each handler captures its own layer, since a foreach variable is fresh on
                    // every iteration. Visibility is re-checked because Enabled was fixed when the
                    // menu was built; the handler then makes the layer pending and tags the
                    // current selection.
                    layerMenuItem.Click += delegate (object s, EventArgs args)
                    {
                        if (!WireManager.IsWireVisible())
                        {
                            return;
                        }
                        WireManager.SetPendingId(layer.Id);
                        LayerInfo selected;
                        if (WireManager.Wires.TryGetValue(WireManager.GetPendingId().Value, out selected))
                        {
                            this.manager.TagConnections(selected.Id);
                            Instances.InvalidateCanvas();
                        }
                    };
                    elmeroMenuItem.DropDownItems.Add(layerMenuItem);
                }
            }
        }

        /// <summary>
        /// Reloads the stored records for document. Records whose ends are missing or no longer wired are
        /// deleted and the state is saved. The rest are re-tagged one at a time.
        /// </summary>
        public void RebuildWires(GH_Document document)
        {
            // Suspension brackets the whole rebuild and is lifted only at the end.
            WireManager.SetSuspended(true);
            this.manager.ClearAll();
            WireManager.LoadDocument(document);
            // Stale keys are collected first and removed after the loop because the records are
            // being enumerated; the state is saved only when something was removed.
            List<string> staleKeys = new List<string>();
            foreach (KeyValuePair<string, WireRecord> current in WireManager.GetRecords())
            {
                WireRecord value = current.Value;
                IGH_Param source = this.FindParam(document, value.SourceId);
                IGH_Param target = this.FindParam(document, value.TargetId);
                if (source == null || target == null || !target.Sources.Contains(source))
                {
                    staleKeys.Add(current.Key);
                }
            }
            if (staleKeys.Count > 0)
            {
                foreach (string key in staleKeys)
                {
                    WireManager.GetRecords().Remove(key);
                }
                WireManager.SaveState();
            }
            foreach (KeyValuePair<string, WireRecord> current in WireManager.GetRecords())
            {
                WireRecord value = current.Value;
                // Records with no layer, or tagged with the active wire id, are left untagged.
                if (value.LayerId != Guid.Empty && value.LayerId != WireManager.GetActiveWireId())
                {
                    IGH_Param source = this.FindParam(document, value.SourceId);
                    IGH_Param target = this.FindParam(document, value.TargetId);
                    WireConnection item = new WireConnection(source, target);
                    // TagConnections acts on the manager's current Connections, so the list is
                    // reset to this single wire before each call; otherwise earlier wires would be
                    // re-tagged with this record's layer.
                    this.manager.Connections.Clear();
                    this.manager.Connections.Add(item);
                    this.manager.TagConnections(value.LayerId);
                }
            }
            // Clears the selection built up by the tagging loop before the canvas redraws.
            this.manager.ClearSelection();
            WireManager.SetSuspended(false);
            Instances.InvalidateCanvas();
        }

        /// <summary>
        /// Searches linearly for a parameter by instance id, checking a component's inputs and then
        /// its outputs, or a free-standing parameter itself, and returns null when nothing matches.
        /// RebuildWires calls it for both ends of each record, so rebuild time grows with record
        /// count times document size.
        /// </summary>
        private IGH_Param FindParam(GH_Document document, Guid id)
        {
            foreach (IGH_DocumentObject docObject in document.Objects)
            {
                if (docObject is IGH_Component component)
                {
                    foreach (IGH_Param input in component.Params.Input)
                    {
                        if (input.InstanceGuid == id)
                        {
                            return input;
                        }
                    }
                    foreach (IGH_Param output in component.Params.Output)
                    {
                        if (output.InstanceGuid == id)
                        {
                            return output;
                        }
                    }
                    // Components themselves are never matched by id, only their parameters.
                    continue;
                }
                if (docObject is IGH_Param param && param.InstanceGuid == id)
                {
                    return param;
                }
            }
            return null;
        }

        /// <summary>
        /// Once the shared revision reaches 1000 while auto-save is off, turns auto-save on and
        /// enables its menu item. For example, a toggle at revision 999 raises it to 1000, and the
        /// next left press enables auto-save; from then on this method returns at once.
        /// </summary>
        private void CheckUnlock()
        {
            if (WireManager.IsAutoSaveEnabled())
            {
                return;
            }
            if (WireManager.GetRevision() < 1000)
            {
                return;
            }
            WireManager.SetAutoSaveEnabled(true);
            if (WireManager.GetToggleMenuItem() != null)
            {
                WireManager.GetToggleMenuItem().Enabled = true;
            }
        }
    }
}
