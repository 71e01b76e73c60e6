/*
 * Tracks which Grasshopper wires are selected, which layer each tagged wire belongs to, and paints
 * both on the active canvas through tag artists. Per-instance sets hold the selection, the tags
 * and the painters. Static fields hold the layer table, the per-document records and the flags
 * shared with storage. Edits update records keyed by source and target GUIDs and save through
 * WireProfileStorage unless suspended, then call RefreshWires, which removes earlier painters
 * before adding new ones. ReloadState fills the layer table and LoadDocument fills the records;
 * drawing skips any layer id missing from Wires.
 */
using Grasshopper;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.TagArtists;
using Grasshopper.Kernel;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;
using System.Linq;
using Rhino;
using System.Windows.Forms;

namespace App.Layers
{
    internal class WireManager
    {
        /// <summary>
        /// Used only in random colour mode, where each refresh draws every tagged wire in a fresh
        /// colour.
        /// </summary>
        private readonly Random random = new Random();
        /// <summary>
        /// Painters added to the canvas by this manager, kept so ClearWirePainters can remove
        /// exactly these by ID.
        /// </summary>
        private readonly HashSet<GH_TagArtist_WirePainter> painters = new HashSet<GH_TagArtist_WirePainter>();
        /// <summary>
        /// Maps a wire to the id of the layer it is tagged with; RefreshWires draws from it and
        /// drops entries whose wire no longer exists.
        /// </summary>
        public readonly Dictionary<WireConnection, Guid> ConnectionTags = new Dictionary<WireConnection, Guid>();
        /// <summary>
        /// Current selection, drawn in the active layer's style independently of any tags.
        /// </summary>
        public readonly HashSet<WireConnection> Connections = new HashSet<WireConnection>();
        public static List<DocumentWireProfile> Documents = new List<DocumentWireProfile>();
        /// <summary>
        /// Persisted wire records keyed by BuildWireKey, so each source/target pair holds at most
        /// one record.
        /// </summary>
        private static Dictionary<string, WireRecord> records = new Dictionary<string, WireRecord>();
        /// <summary>
        /// Layer table keyed by layer id, filled by ReloadState and written back by SaveState; a
        /// layer id missing here is never drawn.
        /// </summary>
        public static Dictionary<Guid, LayerInfo> Wires = new Dictionary<Guid, LayerInfo>();
        /// <summary>
        /// Stays Guid.Empty until LoadDocument; while empty, SaveState writes only the profile and
        /// skips the document package.
        /// </summary>
        private static Guid documentId = Guid.Empty;
        private static WireProfile state = null;
        /// <summary>
        /// Layer whose style draws the selection; ReloadState sets it to the first loaded layer.
        /// </summary>
        private static Guid activeWireId = Guid.Empty;
        private static Guid? pendingId = null;
        /// <summary>
        /// When true, edits still change records in memory but skip SaveState.
        /// </summary>
        private static bool suspended = false;

        public IEnumerable<WireConnection> GetConnections()
        {
            return Connections;
        }
        private static WireManager instance = null;
        /// <summary>
        /// When false, RefreshWires draws only the selection and skips tagged wires.
        /// </summary>
        private static bool wireVisible = true;
        private static ToolStripMenuItem toggleMenuItem = null;
        private static bool autoSaveEnabled = false;
        /// <summary>
        /// Incremented once per TagConnections call and persisted with SaveCounter.
        /// </summary>
        private static int revision = 0;
        private static bool randomColorMode = false;

        public static Dictionary<string, WireRecord> GetRecords()
        {
            return records;
        }

        public static void SetRecords(Dictionary<string, WireRecord> value)
        {
            records = value;
        }

        public static Guid GetDocumentId()
        {
            return documentId;
        }

        public static void SetDocumentId(Guid value)
        {
            documentId = value;
        }

        public static WireProfile GetState()
        {
            return state;
        }

        public static void SetState(WireProfile value)
        {
            state = value;
        }

        public static Guid GetActiveWireId()
        {
            return activeWireId;
        }

        public static void SetActiveWireId(Guid value)
        {
            activeWireId = value;
        }


        public static Guid? GetPendingId()
        {
            return pendingId;
        }

        public static void SetPendingId(Guid? value)
        {
            pendingId = value;
        }

        public static bool IsSuspended()
        {
            return suspended;
        }

        public static void SetSuspended(bool value)
        {
            suspended = value;
        }
        public static WireManager GetInstance()
        {
            return instance;
        }
        private static void SetInstance(WireManager value)
        {
            instance = value;
        }
        public static bool IsWireVisible()
        {
            return wireVisible;
        }
        public static void SetWireVisible(bool value)
        {
            wireVisible = value;
        }
        public static ToolStripMenuItem GetToggleMenuItem()
        {
            return toggleMenuItem;
        }
        public static void SetToggleMenuItem(ToolStripMenuItem value)
        {
            toggleMenuItem = value;
        }
        public static bool IsAutoSaveEnabled()
        {
            return autoSaveEnabled;
        }
        public static void SetAutoSaveEnabled(bool value)
        {
            autoSaveEnabled = value;
        }
        public static int GetRevision()
        {
            return revision;
        }
        public static void SetRevision(int value)
        {
            revision = value;
        }
        public static bool IsRandomColorMode()
        {
            return randomColorMode;
        }
        public static void SetRandomColorMode(bool value)
        {
            randomColorMode = value;
        }


        /// <summary>
        /// Clears the layer table and the current records, then loads the profile and counter from
        /// storage and indexes layers by id, so a later layer with a duplicate id replaces an
        /// earlier one. Records are not reloaded here; LoadDocument restores them per document.
        /// </summary>
        public static void ReloadState()
        {
            Wires.Clear();
            GetRecords().Clear();

            SetState(WireProfileStorage.LoadProfile());
            SetRevision(WireProfileStorage.LoadCounter());

            foreach (var l in GetState().Layers)
            {
                Wires[l.Id] = l;
            }

            // With an empty profile the previous active id is kept, and the selection is drawn
            // only if that id is still in Wires.
            if (GetState().Layers.Count > 0)
            {
                SetActiveWireId(GetState().Layers[0].Id);
            }


            LayerInfo.GetLayerByName("Default Wire");
        }

        /// <summary>
        /// Each new manager replaces the static instance, so GetInstance returns the most recently
        /// constructed one.
        /// </summary>
        public WireManager()
        {
            SetInstance(this);
        }

        /// <summary>
        /// Clears records before loading so tags from a previous document do not carry over. Each
        /// saved connection is re-keyed as source-&gt;target, so two saved entries for the same
        /// pair leave only the later one. The display name is set on the loaded package in memory
        /// only; nothing is saved here.
        /// </summary>
        public static void LoadDocument(GH_Document doc)
        {
            GetRecords().Clear();

            SetDocumentId(doc.DocumentID);

            var documentPreset = WireProfileStorage.LoadDocumentPackage(doc.DocumentID);
            if (documentPreset != null)
            {
                documentPreset.DocumentName = doc.DisplayName;
                foreach (var w in documentPreset.Connections)
                {
                    var key = BuildWireKey(w.SourceId, w.TargetId);
                    GetRecords()[key] = w;
                }
            }
        }

        /// <summary>
        /// Rebuilds the profile's layer list from Wires so storage reflects in-memory layer edits,
        /// creating an empty profile if none was loaded. The document package is written only when
        /// a document id is set, named after the active canvas document or "Untitled.gh" when there
        /// is none, with a list copy of the current records.
        /// </summary>
        public static void SaveState()
        {
            if (GetState() == null)
            {
                SetState(new WireProfile());
            }

            GetState().Layers.Clear();
            foreach (var kvp in Wires)
            {
                GetState().Layers.Add(kvp.Value);
            }

            WireProfileStorage.SaveProfile(GetState());

            if (GetDocumentId() == Guid.Empty) return;

            var ghDocument = Instances.ActiveCanvas?.Document;
            string docName = ghDocument != null ? ghDocument.DisplayName : "Untitled.gh";

            var updatedDocPreset = new DocumentWireProfile
            {
                DocumentID = GetDocumentId(),
                DocumentName = docName,
                Connections = GetRecords().Values.ToList()
            };

            WireProfileStorage.SaveDocumentPackage(updatedDocPreset);
        }

        /// <summary>
        /// Direction matters: source A and target B give "A-&gt;B", while B to A gives the
        /// different key "B-&gt;A".
        /// </summary>
        public static string BuildWireKey(Guid sourceId, Guid targetId)
        {
            return $"{sourceId}->{targetId}";
        }



        /// <summary>
        /// remove takes precedence and only drops the pair; toggle flips its membership; otherwise
        /// the selection is replaced by this one wire. Every path ends in a redraw but none saves.
        /// </summary>
        public void ToggleWire(IGH_Param source, IGH_Param target, bool toggle, bool remove)
        {
            var wireSelect = new WireConnection(source, target);

            if (remove)
            {
                if (Connections.Contains(wireSelect))
                {
                    Connections.Remove(wireSelect);
                }
            }
            else
            {
                if (toggle)
                {
                    if (Connections.Contains(wireSelect))
                    {
                        Connections.Remove(wireSelect);
                    }
                    else
                    {
                        Connections.Add(wireSelect);
                    }
                }
                else
                {
                    Connections.Clear();
                    Connections.Add(wireSelect);
                }
            }


            RefreshWires();
        }

        /// <summary>
        /// Resets selection, tags and the painter list in memory; unlike ClearSelection it neither
        /// redraws nor saves.
        /// </summary>
        public void ClearAll()
        {
            Connections.Clear();
            ConnectionTags.Clear();
            painters.Clear();
        }


        public void ClearSelection()
        {
            Connections.Clear();
            RefreshWires();
        }

        /// <summary>
        /// Needs a non-null active canvas; an unknown layer id draws nothing.
        /// </summary>
        private void AddPainter(IGH_Param source, IGH_Param target, Guid layerId, Color color, int width)
        {
            if (!Wires.ContainsKey(layerId))
            {
                return;
            }

            var painter = new GH_TagArtist_WirePainter(source, target, color, width);
            this.painters.Add(painter);
            Instances.ActiveCanvas.AddTagArtist(painter);
        }

        private void DrawWire(WireConnection connection, Guid layerId, LayerInfo layer)
        {
            AddPainter(connection.GetSource(), connection.GetTarget(), layerId, layer.Color, layer.Width);
        }

        /// <summary>
        /// Reads the layer's Width and Color at call time, which the faint and random-colour
        /// branches of RefreshWires rely on when they alter a layer briefly.
        /// </summary>
        private void DrawWire(WireConnection connection, Guid layerId)
        {
            if (Wires.TryGetValue(layerId, out var value))
            {
                DrawWire(connection, layerId, value);
            }
        }

        /// <summary>
        /// A null argument does nothing, not even a redraw. Saving happens once after the loop,
        /// only if at least one record was removed and saving is not suspended.
        /// </summary>
        public void RemoveConnections(IEnumerable<WireConnection> connections)
        {
            if (connections == null) return;

            var needSave = false;

            foreach (var wire in connections)
            {
                this.Connections.Remove(wire);
                this.ConnectionTags.Remove(wire);
                var key = BuildWireKey(wire.GetSource().InstanceGuid, wire.GetTarget().InstanceGuid);
                if (GetRecords().ContainsKey(key))
                {
                    GetRecords().Remove(key);
                    needSave = true;
                }
            }

            if (needSave && !IsSuspended())
            {
                SaveState();
            }

            RefreshWires();
        }



        /// <summary>
        /// Works as a toggle per selected wire: a wire already tagged with this layer loses its tag
        /// and record, any other wire is tagged with it and its record is created or moved. For
        /// example, with wire W tagged L, TagConnections(L) untags W, while TagConnections(M)
        /// retags W to M. The revision is bumped and saved on every call, even when nothing
        /// changed.
        /// </summary>
        public void TagConnections(Guid activePresetGuid)
        {
            var toRemove = new List<WireConnection>();
            var needSave = false;

            // Iterates a copy because the untag path calls RemoveConnections, which removes from
            // Connections during the loop.
            foreach (var wire in this.Connections.ToList())
            {
                var sourceId = wire.GetSource().InstanceGuid;
                var targetId = wire.GetTarget().InstanceGuid;
                var key = BuildWireKey(sourceId, targetId);

                if (this.ConnectionTags.TryGetValue(wire, out var existingLayerId) && existingLayerId == activePresetGuid)
                {
                    toRemove.Add(wire);
                    RemoveConnections(toRemove);

                    if (GetRecords().ContainsKey(key))
                    {
                        GetRecords().Remove(key);
                        needSave = true;
                    }
                }
                else
                {
                    this.ConnectionTags[wire] = activePresetGuid;

                    if (GetRecords().TryGetValue(key, out var record))
                    {
                        record.LayerId = activePresetGuid;
                    }
                    else
                    {
                        GetRecords()[key] = new WireRecord
                        {
                            SourceId = sourceId,
                            TargetId = targetId,
                            LayerId = activePresetGuid
                        };
                    }

                    needSave = true;
                }
            }

            if (needSave && !IsSuspended())
            {
                SaveState();
            }

            SetRevision(GetRevision() + 1);

            WireProfileStorage.SaveCounter(GetRevision());

            RefreshWires();
        }

        /// <summary>
        /// A wire counts as present only when both params exist, both belong to an object still in
        /// a document, and the target still lists the source among its Sources; RefreshWires drops
        /// tags that fail this.
        /// </summary>
        private bool IsConnectionValid(WireConnection connection)
        {
            if (connection.GetSource() == null || connection.GetTarget() == null) return false;
            if (connection.GetSource().Attributes == null || connection.GetSource().Attributes.GetTopLevel.DocObject.OnPingDocument() == null) return false;
            if (connection.GetTarget().Attributes == null || connection.GetTarget().Attributes.GetTopLevel.DocObject.OnPingDocument() == null) return false;
            if (!connection.GetTarget().Sources.Contains(connection.GetSource())) return false;

            return true;
        }

        /// <summary>
        /// Single-wire form of RemoveConnections that saves at once when a record was removed and
        /// saving is not suspended.
        /// </summary>
        public void RemoveConnection(WireConnection connection)
        {
            this.Connections.Remove(connection);
            this.ConnectionTags.Remove(connection);
            var key = BuildWireKey(connection.GetSource().InstanceGuid, connection.GetTarget().InstanceGuid);
            if (GetRecords().ContainsKey(key))
            {
                GetRecords().Remove(key);
                if (!IsSuspended())
                {
                    SaveState();
                }
            }

            RefreshWires();
        }

        /// <summary>
        /// Always removes this manager's earlier painters first, so repeated refreshes do not stack
        /// artists.
        /// </summary>
        public void RefreshWires()
        {
            ClearWirePainters();
            // Hidden mode: refresh the canvas, then draw only selected wires in the active layer's
            // style; a target whose wire display is hidden is skipped.
            if (!IsWireVisible())
            {
                Instances.ActiveCanvas?.Refresh();
                if (Wires.TryGetValue(GetActiveWireId(), out var value))
                {
                    foreach (var wire in Connections)
                    {
                        if (wire.GetTarget() == null || wire.GetTarget().WireDisplay != 
                            GH_ParamWireDisplay.hidden)
                        {
                            DrawWire(wire, value.Id, value);
                        }
                    }
                }

                return;
            }

            if (IsWireVisible())
            {
                // Iterates a snapshot so invalid entries can be removed from ConnectionTags inside
                // the loop.
                var list = ConnectionTags.ToList();
                foreach (var item in list)
                {
                    if (!IsConnectionValid(item.Key))
                    {
                        ConnectionTags.Remove(item.Key);
                        continue;
                    }
                    if (item.Key.GetTarget() != null && item.Key.GetTarget().WireDisplay == GH_ParamWireDisplay.hidden)
                    {
                        continue;
                    }

                    var wire = item.Key;
                    var presetGuid = item.Value;


                    // Faint wires are drawn one pixel wide by changing the shared layer object,
                    // drawing, then restoring its width, so other wires on that layer keep their
                    // normal width.
                    if (wire.GetTarget() != null && wire.GetTarget().WireDisplay == GH_ParamWireDisplay.faint && Wires.TryGetValue(presetGuid, out var individualPreset))
                    {
                        var originalStyle = individualPreset.Width;
                        // Draw faint wires one pixel wide
                        individualPreset.Width = 1;

                        // Use this temporarily modified preset to draw the wire
                        this.DrawWire(wire, presetGuid);

                        // Restore the original width of the preset
                        individualPreset.Width = originalStyle;
                    }
                    else if (IsRandomColorMode() && Wires.TryGetValue(presetGuid, out var randomPreset))
                    {
                        // Random colour mode: replace the preset's colour for this wire
                        var originalColor = randomPreset.Color;
                        // Alpha is fixed, so only the hue changes; tagged wires on the same layer
                        // get different colours and change again on every refresh.
                        int r = random.Next(0, 256);
                        int g = random.Next(0, 256);
                        int b = random.Next(0, 256);
                        int alpha = 150; // 150 out of 255 gives ~59% opacity
                        randomPreset.Color = Color.FromArgb(alpha, r, g, b);

                        // Draw the wire with this temporary random color
                        this.DrawWire(wire, presetGuid);

                        // Restore the preset's original color for the next draw cycle
                        randomPreset.Color = originalColor;
                    }
                    else
                    {
                        // Normal drawing logic for all other cases
                        this.DrawWire(item.Key, item.Value);
                    }

                }
            }
            // A selected wire that is also tagged gets two painters, one in its layer's style and
            // one in the active layer's style.
            if (Wires.TryGetValue(GetActiveWireId(), out var anyValue))
            {
                foreach (var item in Connections)
                {
                    if (item.GetTarget() == null || item.GetTarget().WireDisplay != GH_ParamWireDisplay.hidden)
                    {
                        this.DrawWire(item, anyValue.Id, anyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Requires a non-null active canvas whenever painters exist, since each is removed through
        /// it by ID.
        /// </summary>
        public void ClearWirePainters()
        {
            foreach (var painter in painters)
            {
                Instances.ActiveCanvas.RemoveTagArtist(painter.ID);
            }

            painters.Clear();
        }
    }
}
