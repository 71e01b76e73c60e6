/*
 * Sets up a fresh plug-in session for one test. It wipes stored data and recorded message boxes,
 * optionally seeds a licence file, resets the wire manager's static settings and captures console
 * output. It then creates the editor and loads the plug-in in the host's order. Tests drive the
 * canvas through the mouse and key helpers, which reach its non-public handlers by reflection
 * through Ui.Call, and read back the document's wires and the plug-in's menu. Dispose undoes the
 * setup and restores the earlier console writer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Layers;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;

namespace Katzz.Tests
{
    /// <summary>
    /// The plug-in loaded as the host loads it, on the host's editor and first sample document.
    /// The canvas is created while unlicensed; licensed sessions then begin behind the check with
    /// the test's own Licensing.SetActivated(true) and start watching the canvas.
    /// Use on the UI thread only.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public readonly GH_DocumentEditor Editor;
        public readonly GH_Canvas Canvas;
        /// <summary>
        /// Collects everything written to standard output while the session lives; the field below
        /// keeps the previous writer so Dispose can put it back.
        /// </summary>
        public readonly StringWriter Console = new StringWriter();
        private readonly TextWriter console = System.Console.Out;

        public Session(bool licensed, string storedLicence = null)
        {
            // Clearing first keeps a licence or package left by an earlier test out of this one.
            PluginFixture.ClearData();
            Ui.MessageBoxes.Clear();
            if (storedLicence != null)
            {
                Directory.CreateDirectory(PluginFixture.DataFolder);
                // The file is written before PriorityLoad runs, so it is already on disk while the
                // plug-in loads.
                File.WriteAllText(Path.Combine(PluginFixture.DataFolder, "license.lic"), storedLicence);
            }
            // These settings are static state shared by every test, so each session starts from
            // the same values: no pending id, wires shown, no random colours, no auto-save.
            WireManager.SetPendingId(null);
            WireManager.SetWireVisible(true);
            WireManager.SetRandomColorMode(false);
            WireManager.SetAutoSaveEnabled(false);
            System.Console.SetOut(Console);

            Editor = Host.Program.CreateEditor();
            Canvas = Instances.ActiveCanvas;
            if (Editor.Handle == IntPtr.Zero) throw new InvalidOperationException("The editor has no window.");
            new WirePlugin().PriorityLoad();
            // The canvas-created event fires while activation is still off; activation, the idle
            // pass and StartWatching follow only for licensed sessions, in that order.
            Instances.RaiseCanvasCreated(Canvas);
            if (licensed) Licensing.SetActivated(true);
            RhinoApp.RaiseIdle();
            if (licensed) WirePlugin.StartWatching(Canvas);
        }

        /// <summary>
        /// Single throws when the menu is absent or appears twice, so a renamed menu fails the test
        /// at once.
        /// </summary>
        public ToolStripMenuItem KatzzMenu => Editor.MainMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Katzz");

        /// <summary>
        /// Looks at top-level items and one level of their submenus only; deeper items are not
        /// found, and zero or several matches throw.
        /// </summary>
        public ToolStripMenuItem MenuItem(string text) =>
            KatzzMenu.DropDownItems.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(i.DropDownItems.OfType<ToolStripMenuItem>())).Single(i => i.Text == text);

        internal WireManager Manager => WireManager.GetInstance();

        /// <summary>The document's wires, each as (source, target).</summary>
        public (IGH_Param source, IGH_Param target)[] Wires =>
            Canvas.Document.Parameters().SelectMany(t => t.Sources.Select(s => (s, t))).ToArray();

        /// <summary>A point on the canvas with no object or wire near it.</summary>
        public static readonly Point Empty = new Point(5, 400);

        /// <summary>
        /// Takes the path point at index 12 rather than an end of the wire, rounded to whole pixels
        /// for the mouse events.
        /// </summary>
        public static Point PointOn((IGH_Param source, IGH_Param target) wire) => Point.Round(GH_Document.WirePath(wire.source, wire.target)[12]);

        /// <summary>
        /// Press and Release always report a single click with zero wheel delta at the given point.
        /// </summary>
        public void Press(Point at, MouseButtons button = MouseButtons.Left) => Raise("OnMouseDown", new MouseEventArgs(button, 1, at.X, at.Y, 0));

        public void Release(Point at, MouseButtons button = MouseButtons.Left) => Raise("OnMouseUp", new MouseEventArgs(button, 1, at.X, at.Y, 0));

        public void Click(Point at, MouseButtons button = MouseButtons.Left)
        {
            Press(at, button);
            Release(at, button);
        }

        /// <summary>Clicks the first wire, then adds the others as Shift+click does.</summary>
        public void Select(params (IGH_Param source, IGH_Param target)[] wires)
        {
            // An empty array throws here; later wires go straight to ToggleWire rather than
            // through mouse events.
            Click(PointOn(wires[0]));
            foreach (var wire in wires.Skip(1)) Manager.ToggleWire(wire.source, wire.target, true, false);
        }

        public void DoubleClick(Point at) => Raise("OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, at.X, at.Y, 0));

        public void Key(Keys key) => Raise("OnKeyDown", new KeyEventArgs(key));

        private void Raise(string handler, EventArgs e) => Ui.Call(Canvas, handler, e);

        public void Dispose()
        {
            // The canvas-destroyed event is raised before watching stops and activation is
            // cleared, and the editor is disposed before the console is restored.
            Instances.RaiseCanvasDestroyed(Canvas);
            WirePlugin.StopWatching();
            Licensing.SetActivated(false);
            Editor.Dispose();
            System.Console.SetOut(console);
        }
    }
}
