/*
 * Drives a licensed Session on the first sample document with clicks, presses, keys and menu
 * clicks, then checks the selection and tags in the session's manager, the canvas's tag artists,
 * the package saved for the document and the document's undo server. Each test runs its body
 * through Ui.Run and disposes its Session when done. Two helpers read state back: Layer turns a
 * saved profile index into the live LayerInfo held in WireManager.Wires, and SavedLayers lists the
 * layer ids stored for the canvas's current document. The shared "Katzz" collection makes xUnit
 * run these tests one at a time with the other classes in it.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using App.Layers;
using Grasshopper.GUI.Canvas.TagArtists;
using Xunit;

namespace Katzz.Tests
{
    /// <summary>The canvas gestures' jobs, through the host's canvas and sample documents.</summary>
    [Collection("Katzz")]
    public class CanvasJobTests
    {
        /// <summary>
        /// Takes the id of the saved profile layer at that index and returns the matching entry of
        /// WireManager.Wires, so assertions compare against the live layer's colour and id.
        /// </summary>
        private static LayerInfo Layer(int index) => WireProfileStorage.LoadProfile().Layers[index] is var saved ? WireManager.Wires[saved.Id] : null;

        /// <summary>
        /// Reads the package stored under the current document's id; with no package the
        /// null-conditional yields an empty array, so a document with nothing saved and one with no
        /// tagged connections both give an empty result.
        /// </summary>
        private static Guid[] SavedLayers(Session session) =>
            WireProfileStorage.LoadDocumentPackage(session.Canvas.Document.DocumentID)?.Connections.Select(c => c.LayerId).ToArray() ?? new Guid[0];

        [Fact]
        public void ClickSelectsAWireInTheActiveLayersStyleAndCountsARevision() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                // A single left click on a point of the first wire is the only input before the
                // checks.
                session.Click(Session.PointOn(session.Wires[0]));

                // The selection must hold exactly this one source/target pair.
                Assert.Equal(new[] { new WireConnection(session.Wires[0].source, session.Wires[0].target) }, session.Manager.Connections);
                var painter = (GH_TagArtist_WirePainter)session.Canvas.TagArtists.Single();
                // The one painter must carry the first layer's colour and a width of 7.
                Assert.Equal((Layer(0).Color, 7), (painter.Colour, painter.Width));
                // One selecting click counts as one revision.
                Assert.Equal(1, WireManager.GetRevision());
            }
        });

        [Fact]
        public void ModifiersDragsAndEmptyCanvasChangeTheSelection() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                var (a, b) = (session.Wires[0], session.Wires[1]);
                session.Click(Session.PointOn(a));
                // Toggling with the first flag set adds b next to a, giving two connections.
                session.Manager.ToggleWire(b.source, b.target, true, false);
                Assert.Equal(2, session.Manager.Connections.Count);
                // The same call on the already selected a removes it, and the second flag removes
                // b, so both flag forms clear a selected wire here.
                session.Manager.ToggleWire(a.source, a.target, true, false);
                session.Manager.ToggleWire(b.source, b.target, false, true);
                Assert.Empty(session.Manager.Connections);

                session.Click(Session.PointOn(a));
                // A press on b and a release 30 pixels further right must leave nothing selected,
                // not even a from the click before.
                session.Press(Session.PointOn(b));
                session.Release(Session.PointOn(b) + new Size(30, 0));
                Assert.Empty(session.Manager.Connections);

                session.Click(Session.PointOn(a));
                // A click on empty canvas clears the selection and takes every tag artist off the
                // canvas.
                session.Click(Session.Empty);
                Assert.Empty(session.Manager.Connections);
                Assert.Empty(session.Canvas.TagArtists);
            }
        });

        [Fact]
        public void RightClickOffersEveryLayerButTheFirstAndTagsTheSelection() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                var point = Session.PointOn(session.Wires[0]);
                session.Click(point);
                // The right click comes after the selecting left click, so the menu acts on a
                // selected wire.
                session.Click(point, MouseButtons.Right);

                var elmero = session.Canvas.OldSchoolMenu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "Elmero");
                // Expected items are "Enabled", a separator with empty text, then the names of
                // layers 1 to 4: the first layer is not listed.
                Assert.Equal(new[] { "Enabled", "", "Static Wire", "Upstrem Wire", "Volatile Wire", "Restricted Wire" }, elmero.DropDownItems.Cast<ToolStripItem>().Select(i => i.Text));
                // Index 2 skips "Enabled" and the separator, so this clicks the entry for
                // Layer(1).
                elmero.DropDownItems[2].PerformClick();

                // Picking a layer makes it pending and also tags the selected wire, which is saved
                // right away.
                Assert.Equal(Layer(1).Id, WireManager.GetPendingId());
                Assert.Equal(new[] { Layer(1).Id }, SavedLayers(session));
            }
        });

        [Fact]
        public void DTagsWithThePendingLayerAndAgainUntags() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                session.Click(Session.PointOn(session.Wires[0]));
                // The pending layer is set directly, not through the menu.
                WireManager.SetPendingId(Layer(2).Id);

                session.Key(Keys.D);
                Assert.Equal(new[] { Layer(2).Id }, SavedLayers(session));
                Assert.Contains(session.Canvas.TagArtists, p => ((GH_TagArtist_WirePainter)p).Colour == Layer(2).Color);

                // A second D on the same selection removes the tag from both the saved package and
                // the manager.
                session.Key(Keys.D);
                Assert.Empty(SavedLayers(session));
                Assert.Empty(session.Manager.ConnectionTags);
            }
        });

        [Fact]
        public void DWithoutAPendingOrWithADeletedLayerOnlySaysSo() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                session.Click(Session.PointOn(session.Wires[0]));
                // The first D runs with no pending layer and must only print a hint.
                session.Key(Keys.D);
                // A fresh Guid names no layer in WireManager.Wires, so the second D must report a
                // missing layer.
                WireManager.SetPendingId(Guid.NewGuid());
                session.Key(Keys.D);

                Assert.Contains("Select a layer in Elmero.", session.Console.ToString());
                Assert.Contains("Selected Elmero layer no longer exists.", session.Console.ToString());
                Assert.Empty(SavedLayers(session));
            }
        });

        [Fact]
        public void DeleteDisconnectsTheSelectionInOneUndoRecord() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                var wires = session.Wires.Take(2).ToArray();
                session.Select(wires);
                // The editor's second main menu is used as Edit: its first item as undo and its
                // second as redo.
                var edit = (ToolStripMenuItem)session.Editor.MainMenuStrip.Items[1];

                session.Key(Keys.Delete);
                Assert.DoesNotContain(wires, w => w.target.Sources.Contains(w.source));
                // Both disconnections must land in a single undo record, so one undo brings both
                // wires back.
                Assert.Equal(1, session.Canvas.Document.UndoServer.UndoCount);

                edit.DropDownItems[0].PerformClick();
                Assert.All(wires, w => Assert.Contains(w.source, w.target.Sources));
                edit.DropDownItems[1].PerformClick();
                Assert.DoesNotContain(wires, w => w.target.Sources.Contains(w.source));
            }
        });

        [Fact]
        public void XPrunesTagsOfDisconnectedWiresAndOfObjectsThatLeftTheDocument() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                var (disconnected, removed) = (session.Wires[2], session.Wires[3]);
                // Both wires are tagged with Layer(3) and the selection is cleared before the
                // wires go stale.
                session.Select(disconnected, removed);
                session.Manager.TagConnections(Layer(3).Id);
                session.Click(Session.Empty);
                // One wire loses its connection and the other loses its target object, leaving two
                // different kinds of stale tag.
                disconnected.target.RemoveSource(disconnected.source);
                // RemoveObject takes a document object, hence the cast of the wire's target.
                session.Canvas.Document.RemoveObject((Grasshopper.Kernel.GH_DocumentObject)removed.target);

                // X must prune both tags, whatever made each one stale.
                session.Key(Keys.X);

                Assert.Empty(session.Manager.ConnectionTags);
                Assert.Empty(SavedLayers(session));
            }
        });

        [Fact]
        public void DoubleClickForgetsTheSelectedWiresLayersAndKeepsThemConnected() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                var wires = session.Wires.Take(2).ToArray();
                session.Select(wires);
                session.Manager.TagConnections(Layer(1).Id);

                var point = Session.PointOn(wires[0]);
                // The press comes before the double click on the same point.
                session.Press(point);
                session.DoubleClick(point);

                // The double click forgets the wires' layers and clears the selection but must
                // leave the connections in place.
                Assert.Empty(SavedLayers(session));
                Assert.Empty(session.Manager.Connections);
                Assert.True(wires.All(w => w.target.Sources.Contains(w.source)));
            }
        });

        [Fact]
        public void ReopeningADocumentBringsItsTagsBackAndDropsStaleOnes() => Ui.Run(() =>
        {
            using (var session = new Session(licensed: true))
            {
                var (kept, stale) = (session.Wires[0], session.Wires[1]);
                session.Click(Session.PointOn(kept));
                session.Manager.TagConnections(Layer(1).Id);
                session.Click(Session.PointOn(stale));
                session.Manager.TagConnections(Layer(2).Id);

                // Switching to the second sample document must show no tags, as the first
                // document's tags are not painted there.
                session.Canvas.Document = Host.SampleDocuments.Second();
                Assert.Empty(session.Canvas.TagArtists);

                // SampleDocuments builds every id from fixed numbers, so a new First() has the
                // same document and instance ids and picks up the tags saved before.
                var reopened = Host.SampleDocuments.First();
                var staleTarget = reopened.FindParameter(stale.target.InstanceGuid);
                // Cutting the stale wire's only source before opening makes its saved tag stale.
                staleTarget.RemoveSource(staleTarget.Sources.Single());
                session.Canvas.Document = reopened;

                // Only the kept wire's tag may come back, and the saved package must drop the
                // stale entry.
                var painter = (GH_TagArtist_WirePainter)session.Canvas.TagArtists.Single();
                Assert.Equal(Layer(1).Color, painter.Colour);
                Assert.Equal(new[] { Layer(1).Id }, SavedLayers(session));
            }
        });
    }
}
