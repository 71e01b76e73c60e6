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
        private readonly GH_Canvas canvas;

        private Point mouseDownLocation = Point.Empty;

        private bool showLayerMenu = false;

        private readonly WireManager manager = new WireManager();

        public WireLayerController(GH_Canvas m)
        {
            this.canvas = m ?? throw new ArgumentNullException("canvas");
            this.canvas.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.canvas.MouseUp += new MouseEventHandler(this.OnMouseUp);
            this.canvas.KeyDown += new KeyEventHandler(this.OnKeyDown);
            this.canvas.MouseDoubleClick += new MouseEventHandler(this.OnMouseDoubleClick);
        }

        /// <summary>
        /// Only the left button records a press point. OnMouseUp and OnMouseDoubleClick compare
        /// against this point to tell a click from a drag.
        /// </summary>
        private void OnMouseDown(object m, MouseEventArgs n)
        {
            if (n.Button != MouseButtons.Left)
            {
                return;
            }
            if (this.canvas == null || this.canvas.Document == null)
            {
                return;
            }
            Point location = n.Location;
            this.mouseDownLocation = location;
            // Each left press checks whether the revision count has reached the unlock threshold.
            this.CheckUnlock();
        }

        private void OnMouseUp(object m, MouseEventArgs n)
        {
            if (this.canvas == null || this.canvas.Document == null)
            {
                return;
            }
            if (n.Button == MouseButtons.Left)
            {
                // If the pointer moved between press and release, it was a drag, not a click. A
                // drag clears the wire selection instead of toggling a wire.
                if (!this.mouseDownLocation.Equals(n.Location))
                {
                    this.manager.ClearSelection();
                    Instances.InvalidateCanvas();
                    return;
                }
                this.HandleWireAt(this.mouseDownLocation, true, false);
                return;
            }
            if (n.Button == MouseButtons.Right)
            {
                // A right click does nothing unless layers exist and at least one wire is already
                // selected. Otherwise the canvas keeps its normal context menu.
                if (WireManager.Wires == null || WireManager.Wires.Count == 0)
                {
                    return;
                }
                if (!this.manager.GetConnections().Any<WireConnection>())
                {
                    return;
                }
                // This call only sets showLayerMenu when a wire lies under the pointer. The layer
                // submenu then appears only over a hit.
                this.HandleWireAt(n.Location, true, true);
                if (this.showLayerMenu)
                {
                    this.showLayerMenu = false;
                    ToolStripDropDownMenu toolStripDropDownMenu = this.canvas.CanvasOldSchoolMenu();
                    this.AppendLayerMenu(toolStripDropDownMenu);
                    toolStripDropDownMenu.Show(this.canvas, n.Location);
                    return;
                }
            }
        }

        private void OnMouseDoubleClick(object m, MouseEventArgs n)
        {
            if (this.canvas == null || this.canvas.Document == null)
            {
                return;
            }
            // A double-click must land on the same point as the last press. It then removes every
            // selected connection from the manager and leaves the actual wires connected.
            if (n.Button == MouseButtons.Left && this.mouseDownLocation.Equals(n.Location))
            {
                foreach (WireConnection current in this.manager.GetConnections().ToList())
                {
                    this.manager.RemoveConnection(current);
                }
                this.manager.ClearSelection();
                Instances.InvalidateCanvas();
                return;
            }
        }

        private void OnKeyDown(object m, KeyEventArgs n)
        {
            // D tags the selection with the pending layer, and only while wire display is on. With
            // display off, D falls through to the else branch, which ignores it.
            if (n.KeyCode == Keys.D && WireManager.IsWireVisible())
            {
                if (!WireManager.GetPendingId().HasValue)
                {
                    Rhino.RhinoApp.WriteLine("Select a layer in Elmero.");
                    return;
                }
                LayerInfo layer;
                // The pending id can point to a layer that has since been removed from Wires, so
                // it is checked again here.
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
                if (n.KeyCode != Keys.Delete && n.KeyCode != Keys.X)
                {
                    return;
                }
                // This list gathers every connection to drop from the manager. It holds the wires
                // just disconnected plus any tagged connection that is now stale.
                List<WireConnection> list = new List<WireConnection>();
                List<WireConnection> list2 = this.manager.GetConnections().ToList<WireConnection>();
                if (list2.Count > 0)
                {
                    this.DisconnectWires(list2);
                    list.AddRange(list2);
                }
                GH_Canvas activeCanvas = Instances.ActiveCanvas;
                if (((activeCanvas != null) ? activeCanvas.Document : null) != null)
                {
                    // A tag is stale if either end is gone, no longer belongs to a document, or
                    // the target no longer lists the source. Such tags are pruned even when
                    // nothing was selected.
                    foreach (KeyValuePair<WireConnection, Guid> current in this.manager.ConnectionTags)
                    {
                        WireConnection key = current.Key;
                        if (key.GetSource() == null || key.GetTarget() == null || key.GetSource().Attributes == null || key.GetSource().Attributes.GetTopLevel.DocObject.OnPingDocument() == null || key.GetTarget().Attributes == null || key.GetTarget().Attributes.GetTopLevel.DocObject.OnPingDocument() == null || !key.GetTarget().Sources.Contains(key.GetSource()))
                        {
                            if (!list.Contains(key))
                            {
                                list.Add(key);
                            }
                        }
                    }
                }
                if (list.Count > 0)
                {
                    this.manager.RemoveConnections(list);
                }
                this.manager.ClearSelection();
                // The key is marked handled so the host does not also act on Delete or X.
                n.Handled = true;
                Instances.InvalidateCanvas();
                return;
            }
        }

        /// <summary>
        /// m is a screen point. n means the action comes from a click. o means it comes from a
        /// right click. With o set, nothing here changes the selection; it only arms the layer
        /// menu.
        /// </summary>
        private void HandleWireAt(PointF m, bool n = false, bool o = false)
        {
            if (this.canvas == null || this.canvas.Document == null)
            {
                return;
            }
            IGH_Param iGH_Param = null;
            IGH_Param iGH_Param2 = null;
            PointF point = this.canvas.Viewport.UnprojectPoint(m);
            // The 10 is a hit tolerance in canvas units, applied after unprojecting from screen
            // space.
            if (!this.canvas.Document.FindWireAt(point, 10f, ref iGH_Param, ref iGH_Param2))
            {
                if (o)
                {
                    return;
                }
                if (n)
                {
                    this.manager.ClearSelection();
                    Instances.InvalidateCanvas();
                }
                return;
            }
            else
            {
                if (n && !o)
                {
                    // The Shift and Control state is read at release time and passed to ToggleWire
                    // as its two modifier flags.
                    bool flag = (Control.ModifierKeys & Keys.Shift) == Keys.Shift;
                    bool flag2 = (Control.ModifierKeys & Keys.Control) == Keys.Control;
                    this.manager.ToggleWire(iGH_Param, iGH_Param2, flag, flag2);
                    Instances.InvalidateCanvas();
                    // Until auto-save is unlocked, each toggle adds one to the revision count.
                    // CheckUnlock compares this count against 1000.
                    if (!WireManager.IsAutoSaveEnabled())
                    {
                        WireManager.SetRevision(WireManager.GetRevision() + 1);
                    }
                    return;
                }
                if (n & o)
                {
                    this.showLayerMenu = true;
                }
                return;
            }
        }

        /// <summary>
        /// All disconnects go into one undo record, so a single undo reconnects the whole batch.
        /// Pairs with a null end are skipped, and nothing happens without an active document.
        /// </summary>
        public void DisconnectWires(List<WireConnection> m)
        {
            if (m == null)
            {
                return;
            }
            List<WireConnection> list = m.ToList<WireConnection>();
            if (list.Count == 0)
            {
                return;
            }
            GH_Document document = Instances.ActiveCanvas?.Document;
            if (document == null)
            {
                return;
            }
            GH_UndoRecord gH_UndoRecord = new GH_UndoRecord("Batch Disconnect Wires");
            foreach (WireConnection current in list)
            {
                if (current.GetSource() != null && current.GetTarget() != null)
                {
                    // The undo action is recorded before the source is removed, capturing the pair
                    // by instance id. Undo re-adds the source and redo removes it again.
                    gH_UndoRecord.AddAction(new WireConnectUndoAction(current.GetSource().InstanceGuid, current.GetTarget().InstanceGuid));
                    current.GetTarget().RemoveSource(current.GetSource());
                    current.GetTarget().ExpireSolution(true);
                }
            }
            // The record is pushed even if every pair was skipped.
            document.UndoServer.PushUndoRecord(gH_UndoRecord);
            document.NewSolution(false);
        }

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

        private void AppendLayerMenu(ToolStripDropDownMenu m)
        {
            GH_DocumentObject.Menu_AppendSeparator(m);
            ToolStripMenuItem toolStripMenuItem = GH_DocumentObject.Menu_AppendItem(m, "Elmero", null);
            toolStripMenuItem.Image = Resources.LogoImage();
            ToolStripMenuItem toolStripMenuItem2 = new ToolStripMenuItem(WireManager.IsWireVisible() ? "Enabled" : "Disabled")
            {
                Checked = WireManager.IsWireVisible()
            };
            toolStripMenuItem2.Image = (WireManager.IsWireVisible() ? Resources.ToggleOnImage() : Resources.ToggleOffImage());
            toolStripMenuItem2.CheckOnClick = false;
            toolStripMenuItem2.Click += delegate (object s, EventArgs args)
            {
                WireManager.SetWireVisible(!WireManager.IsWireVisible());
                WireManager.GetInstance()?.RefreshWires();
                Instances.ActiveCanvas?.Refresh();
                toolStripMenuItem2.Text = (WireManager.IsWireVisible() ? "Enabled" : "Disabled");
                toolStripMenuItem2.Checked = WireManager.IsWireVisible();
                toolStripMenuItem2.Image = (WireManager.IsWireVisible() ? Resources.ToggleOnImage() : Resources.ToggleOffImage());
            };
            toolStripMenuItem.DropDownItems.Add(toolStripMenuItem2);
            toolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
            bool flag = true;
            // The first layer in Wires is never listed, and neither is any layer named "Default
            // Layer".
            using (Dictionary<Guid, LayerInfo>.ValueCollection.Enumerator enumerator = WireManager.Wires.Values.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    LayerInfo layer = enumerator.Current;
                    if (flag || layer.Name == "Default Layer")
                    {
                        flag = false;
                    }
                    else
                    {
                        ToolStripMenuItem valueMenuItem = new ToolStripMenuItem(layer.Name)
                        {
                            Checked = (WireManager.GetPendingId() == layer.Id),
                            Enabled = WireManager.IsWireVisible()
                        };
                        valueMenuItem.Click += delegate (object s, EventArgs args)
                        {
                            if (!WireManager.IsWireVisible())
                            {
                                return;
                            }
                            // Choosing a layer both makes it pending for later D presses and tags
                            // the current selection with it right away.
                            WireManager.SetPendingId(layer.Id);
                            LayerInfo selected;
                            if (WireManager.Wires.TryGetValue(WireManager.GetPendingId().Value, out selected))
                            {
                                this.manager.TagConnections(selected.Id);
                                Instances.InvalidateCanvas();
                            }
                        };
                        toolStripMenuItem.DropDownItems.Add(valueMenuItem);
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the stored records for m. Records whose ends are missing or no longer wired are
        /// deleted and the state is saved. The rest are re-tagged one at a time.
        /// </summary>
        public void RebuildWires(GH_Document m)
        {
            // Suspension stays on for the whole rebuild and is released at the end. If any call in
            // between throws, it stays on.
            WireManager.SetSuspended(true);
            this.manager.ClearAll();
            WireManager.LoadDocument(m);
            List<string> list = new List<string>();
            foreach (KeyValuePair<string, WireRecord> current in WireManager.GetRecords())
            {
                WireRecord value = current.Value;
                IGH_Param iGH_Param = this.FindParam(m, value.SourceId);
                IGH_Param iGH_Param2 = this.FindParam(m, value.TargetId);
                if (iGH_Param == null || iGH_Param2 == null || !iGH_Param2.Sources.Contains(iGH_Param))
                {
                    list.Add(current.Key);
                }
            }
            if (list.Count > 0)
            {
                foreach (string current2 in list)
                {
                    WireManager.GetRecords().Remove(current2);
                }
                WireManager.SaveState();
            }
            foreach (KeyValuePair<string, WireRecord> current3 in WireManager.GetRecords())
            {
                WireRecord value = current3.Value;
                // Records with no layer or with the active layer need no tag and are skipped.
                if (!(value.LayerId == Guid.Empty) && !(value.LayerId == WireManager.GetActiveWireId()))
                {
                    IGH_Param iGH_Param = this.FindParam(m, value.SourceId);
                    IGH_Param iGH_Param2 = this.FindParam(m, value.TargetId);
                    WireConnection item = new WireConnection(iGH_Param, iGH_Param2);
                    // TagConnections acts on the current Connections, so the list is reset to hold
                    // just this wire before each call. It is cleared again afterwards, leaving no
                    // selection behind.
                    this.manager.Connections.Clear();
                    this.manager.Connections.Add(item);
                    this.manager.TagConnections(value.LayerId);
                }
            }
            this.manager.ClearSelection();
            WireManager.SetSuspended(false);
            Instances.InvalidateCanvas();
        }

        /// <summary>
        /// Searches component inputs, then component outputs, then free-standing parameters. The
        /// first match by instance id wins, and null means no match.
        /// </summary>
        private IGH_Param FindParam(GH_Document m, Guid n)
        {
            foreach (IGH_DocumentObject docObject in m.Objects)
            {
                IGH_Component iGH_Component = docObject as IGH_Component;
                if (iGH_Component != null)
                {
                    foreach (IGH_Param iGH_Param in iGH_Component.Params.Input)
                    {
                        if (iGH_Param.InstanceGuid == n)
                        {
                            return iGH_Param;
                        }
                    }
                    using (List<IGH_Param>.Enumerator enumerator3 = iGH_Component.Params.Output.GetEnumerator())
                    {
                        while (enumerator3.MoveNext())
                        {
                            IGH_Param iGH_Param2 = enumerator3.Current;
                            if (iGH_Param2.InstanceGuid == n)
                            {
                                return iGH_Param2;
                            }
                        }
                        // A component is never tested as a parameter itself, so the search moves
                        // on to the next object.
                        continue;
                    }
                }
                IGH_Param iGH_Param3 = docObject as IGH_Param;
                if (iGH_Param3 != null && iGH_Param3.InstanceGuid == n)
                {
                    return iGH_Param3;
                }
            }
            return null;
        }

        private void CheckUnlock()
        {
            if (WireManager.IsAutoSaveEnabled())
            {
                return;
            }
            // Auto-save stays locked until the stored revision count reaches 1000. Unlocking also
            // enables the toggle menu item, if one exists.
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
