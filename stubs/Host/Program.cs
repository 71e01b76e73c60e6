// Stand-in for Grasshopper's host program: loads the plug-in the way Grasshopper does, then shows an
// editor with a menu bar and a canvas holding one of two sample documents.
using System;
using System.Windows.Forms;
using App.Layers;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Rhino;

namespace Host
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            // Mono's Windows Forms would load GTK 2 for desktop colours, and GTK 3 then aborts.
            Environment.SetEnvironmentVariable("DESKTOP_SESSION", "KDE");
            new Eto.Forms.Application(new Eto.GtkSharp.Platform()).Attach();

            using (var server = new Stubs.LicenseServer())
            {
                if (Environment.GetEnvironmentVariable("KATZZ_LICENSE_SERVER") == null)
                    Environment.SetEnvironmentVariable("KATZZ_LICENSE_SERVER", server.Address);

                if (new WirePlugin().PriorityLoad() != GH_LoadingInstruction.Proceed) return;

                var editor = CreateEditor();
                Application.Idle += (sender, e) => RhinoApp.RaiseIdle();
                // Gtk's own events (a closed dialog's unmapping, say) are handled from Windows Forms' loop.
                var gtkEvents = new Timer { Interval = 50, Enabled = true };
                gtkEvents.Tick += (sender, e) => Eto.Forms.Application.Instance.RunIteration();
                Application.AddMessageFilter(new MenuClickReplay());
                editor.Shown += (sender, e) => Instances.RaiseCanvasCreated(Instances.ActiveCanvas);
                editor.FormClosed += (sender, e) => Instances.RaiseCanvasDestroyed(Instances.ActiveCanvas);
                Application.Run(editor);
            }
        }

        /// <summary>
        /// The editor: File switches between the sample documents, Edit undoes and redoes through the
        /// document's undo server; the canvas fills the rest. Sets Instances.
        /// </summary>
        public static GH_DocumentEditor CreateEditor()
        {
            var info = new PluginAssemblyInfo();
            var editor = new GH_DocumentEditor { Text = $"Grasshopper - {info.Name} {info.Version}", Width = 820, Height = 480 };
            var canvas = new GH_Canvas { Dock = DockStyle.Fill, Document = SampleDocuments.First() };
            var second = SampleDocuments.Second();
            var first = canvas.Document;

            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add(first.DisplayName, null, (sender, e) => canvas.Document = first);
            file.DropDownItems.Add(second.DisplayName, null, (sender, e) => canvas.Document = second);
            var edit = new ToolStripMenuItem("&Edit");
            edit.DropDownItems.Add(new ToolStripMenuItem("Undo", null, (sender, e) => canvas.Document?.UndoServer.Undo(), Keys.Control | Keys.Z));
            edit.DropDownItems.Add(new ToolStripMenuItem("Redo", null, (sender, e) => canvas.Document?.UndoServer.Redo(), Keys.Control | Keys.Y));
            var menu = new MenuStrip();
            menu.Items.Add(file);
            menu.Items.Add(edit);

            editor.Controls.Add(canvas);
            editor.Controls.Add(menu);
            editor.MainMenuStrip = menu;
            Instances.ActiveCanvas = canvas;
            Instances.DocumentEditor = editor;
            return editor;
        }
    }

    /// <summary>
    /// While Mono dispatches a menu item's click, the pointer stays with the menu, so a modal Eto
    /// dialog opened by the click would get no mouse input. The host takes the button-up from the
    /// menu, releases the pointer the press gave it (else the next click would only release it),
    /// closes the menu and replays the click a moment later instead.
    /// </summary>
    class MenuClickReplay : IMessageFilter
    {
        private const int WM_LBUTTONUP = 0x0202;

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_LBUTTONUP || !(Control.FromHandle(m.HWnd) is ToolStripDropDown dropDown)) return false;
            if (!(dropDown.GetItemAt(dropDown.PointToClient(Cursor.Position)) is ToolStripMenuItem item) || item.HasDropDownItems || !item.Enabled) return false;
            dropDown.Capture = false;
            for (var open = dropDown; open != null; open = open.OwnerItem?.Owner as ToolStripDropDown)
                open.Close(ToolStripDropDownCloseReason.ItemClicked);
            var timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                timer.Dispose();
                item.PerformClick();
            };
            timer.Start();
            return true;
        }
    }
}
