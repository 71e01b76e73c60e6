// Stand-in for RhinoCommon: only the members the plug-in calls, doing their work in a plain way.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Rhino
{
    public static class RhinoApp
    {
        /// <summary>Raised by the host from Windows Forms' idle.</summary>
        public static event EventHandler Idle;

        public static void WriteLine(string message) => Console.WriteLine(message);

        public static void RaiseIdle() => Idle?.Invoke(null, EventArgs.Empty);

        /// <summary>Runs the action on the document editor's UI thread.</summary>
        public static void InvokeOnUiThread(Action action)
        {
            Form editor = Grasshopper.Instances.DocumentEditor;
            if (editor != null && editor.IsHandleCreated && editor.InvokeRequired)
                editor.Invoke(action);
            else
                action();
        }
    }
}

namespace Rhino.Display
{
    public struct Color4f
    {
        public float R, G, B, A;

        public Color4f(Color color)
        {
            R = color.R / 255f;
            G = color.G / 255f;
            B = color.B / 255f;
            A = color.A / 255f;
        }

        public Color AsSystemColor() => Color.FromArgb((int)Math.Round(A * 255), (int)Math.Round(R * 255), (int)Math.Round(G * 255), (int)Math.Round(B * 255));
    }
}

namespace Rhino.UI
{
    public static class RhinoEtoApp
    {
        /// <summary>No Eto window wraps the host's Windows Forms editor under Gtk, so dialogs get no owner.</summary>
        public static Eto.Forms.Window MainWindow => null;
    }

    public static class EtoExtensions
    {
        /// <summary>A Windows Forms window can't be wrapped by Eto's Gtk platform: no owner.</summary>
        public static Eto.Forms.Window ToEtoWindow(this Control control) => null;
    }

    public static class Dialogs
    {
        /// <summary>Shows Eto's colour dialog and writes the pick back.</summary>
        public static bool ShowColorDialog(ref Display.Color4f color, bool allowAlpha)
        {
            var dialog = new Eto.Forms.ColorDialog
            {
                AllowAlpha = allowAlpha,
                Color = new Eto.Drawing.Color(color.R, color.G, color.B, color.A)
            };
            if (dialog.ShowDialog((Eto.Forms.Control)null) != Eto.Forms.DialogResult.Ok) return false;
            color = new Display.Color4f { R = dialog.Color.R, G = dialog.Color.G, B = dialog.Color.B, A = dialog.Color.A };
            return true;
        }
    }
}
