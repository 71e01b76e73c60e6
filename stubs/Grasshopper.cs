// Stand-in for Grasshopper's editor, canvas and tag artists: only the members the plug-in calls,
// plus what the host needs to show a document and pass mouse and key events on.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Grasshopper
{
    public static class Instances
    {
        public delegate void CanvasCreatedEventHandler(GH_Canvas canvas);

        public static GH_Canvas ActiveCanvas { get; set; }
        public static GH_DocumentEditor DocumentEditor { get; set; }

        public static event CanvasCreatedEventHandler CanvasCreated;
        public static event CanvasCreatedEventHandler CanvasDestroyed;

        public static void RaiseCanvasCreated(GH_Canvas canvas) => CanvasCreated?.Invoke(canvas);
        public static void RaiseCanvasDestroyed(GH_Canvas canvas) => CanvasDestroyed?.Invoke(canvas);

        public static void InvalidateCanvas() => ActiveCanvas?.Invalidate();
    }
}

namespace Grasshopper.GUI
{
    /// <summary>The editor window; the host gives it a menu bar and a canvas.</summary>
    public class GH_DocumentEditor : Form
    {
    }
}

namespace Grasshopper.GUI.Canvas
{
    public class GH_CanvasDocumentChangedEventArgs : EventArgs
    {
        public GH_CanvasDocumentChangedEventArgs(GH_Document oldDocument, GH_Document newDocument)
        {
            OldDocument = oldDocument;
            NewDocument = newDocument;
        }

        public GH_Document OldDocument { get; }
        public GH_Document NewDocument { get; }
    }

    /// <summary>Canvas coordinates are screen coordinates here: no pan, no zoom.</summary>
    public class GH_Viewport
    {
        public PointF UnprojectPoint(PointF point) => point;
    }

    public abstract class GH_TagArtist
    {
        public Guid ID { get; } = Guid.NewGuid();
        public abstract void Paint(Graphics graphics);
    }

    public class GH_Canvas : Control
    {
        public delegate void DocumentChangedEventHandler(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e);

        private readonly List<GH_TagArtist> tagArtists = new List<GH_TagArtist>();
        private GH_Document document;

        public GH_Canvas()
        {
            DoubleBuffered = true;
            BackColor = Color.FromArgb(212, 208, 200);
        }

        public event DocumentChangedEventHandler DocumentChanged;

        public GH_Viewport Viewport { get; } = new GH_Viewport();

        public IReadOnlyList<GH_TagArtist> TagArtists => tagArtists;

        public GH_Document Document
        {
            get => document;
            set
            {
                if (document == value) return;
                var old = document;
                if (old != null) old.SolutionEnd -= OnSolutionEnd;
                document = value;
                if (value != null) value.SolutionEnd += OnSolutionEnd;
                DocumentChanged?.Invoke(this, new GH_CanvasDocumentChangedEventArgs(old, value));
                Invalidate();
            }
        }

        private void OnSolutionEnd(object sender, EventArgs e) => Invalidate();

        public void AddTagArtist(GH_TagArtist artist)
        {
            tagArtists.Add(artist);
            Invalidate();
        }

        public bool RemoveTagArtist(Guid id)
        {
            int removed = tagArtists.RemoveAll(a => a.ID == id);
            Invalidate();
            return removed > 0;
        }

        public void RemoveAllTagArtists()
        {
            tagArtists.Clear();
            Invalidate();
        }

        /// <summary>A fresh context menu for the canvas; the last one handed out stays readable.</summary>
        public ToolStripDropDownMenu CanvasOldSchoolMenu() => OldSchoolMenu = new ContextMenuStrip();

        public ToolStripDropDownMenu OldSchoolMenu { get; private set; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Objects are drawn as plain labelled boxes with grip dots, and wires as straight-segment
        /// polylines along WirePath, whereas Grasshopper renders each object through its
        /// attributes; hidden wires are skipped and faint ones drawn in translucent black.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (document == null) return;
            var g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            foreach (var target in document.Parameters())
            {
                if (target.WireDisplay == GH_ParamWireDisplay.hidden) continue;
                using (var pen = new Pen(target.WireDisplay == GH_ParamWireDisplay.faint ? Color.FromArgb(60, Color.Black) : Color.Black, 2))
                {
                    foreach (var source in target.Sources) g.DrawLines(pen, GH_Document.WirePath(source, target));
                }
            }
            foreach (var obj in document.Objects)
            {
                var box = obj.Attributes.Bounds;
                g.FillRectangle(Brushes.WhiteSmoke, box);
                g.DrawRectangle(Pens.DimGray, box.X, box.Y, box.Width, box.Height);
                g.DrawString(obj.Name, Font, Brushes.Black, box.X + (obj is IGH_Component ? 16 : 4), box.Y + 3);
                var grips = obj is IGH_Component c
                    ? c.Params.Input.Select(p => p.Attributes.InputGrip).Concat(c.Params.Output.Select(p => p.Attributes.OutputGrip))
                    : new[] { obj.Attributes.InputGrip, obj.Attributes.OutputGrip };
                foreach (var grip in grips) g.FillEllipse(Brushes.DimGray, grip.X - 3, grip.Y - 3, 6, 6);
            }
            foreach (var artist in tagArtists) artist.Paint(g);
        }
    }
}

namespace Grasshopper.GUI.Canvas.TagArtists
{
    /// <summary>Paints one wire's path in a colour and width.</summary>
    public class GH_TagArtist_WirePainter : GH_TagArtist
    {
        private readonly IGH_Param source;
        private readonly IGH_Param target;

        public GH_TagArtist_WirePainter(IGH_Param source, IGH_Param target, Color colour, int width)
        {
            this.source = source;
            this.target = target;
            Colour = colour;
            Width = width;
        }

        public Color Colour { get; }
        public int Width { get; }

        public override void Paint(Graphics graphics)
        {
            using (var pen = new Pen(Colour, Width))
                graphics.DrawLines(pen, GH_Document.WirePath(source, target));
        }
    }
}
