// Stand-in for Grasshopper.Kernel: documents, components, parameters and undo, only as far as the
// plug-in and the host use them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Undo;

namespace Grasshopper.Kernel
{
    public enum GH_LoadingInstruction { Proceed, Abort }

    public enum GH_ParamWireDisplay { @default, faint, hidden }

    public abstract class GH_AssemblyInfo
    {
        public abstract string Name { get; }
        public abstract string Version { get; }
        public abstract string AuthorName { get; }
        public abstract Bitmap Icon { get; }
        public abstract string Description { get; }
        public abstract Guid Id { get; }
        public abstract string AuthorContact { get; }
        public abstract string AssemblyVersion { get; }
    }

    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    public interface IGH_Attributes
    {
        IGH_Attributes GetTopLevel { get; }
        IGH_DocumentObject DocObject { get; }
        RectangleF Bounds { get; }
        PointF InputGrip { get; }
        PointF OutputGrip { get; }
    }

    public class GH_Attributes : IGH_Attributes
    {
        private readonly IGH_Attributes parent;

        public GH_Attributes(IGH_DocumentObject owner, RectangleF bounds, IGH_Attributes parent = null)
        {
            DocObject = owner;
            Bounds = bounds;
            this.parent = parent;
        }

        public IGH_Attributes GetTopLevel => parent?.GetTopLevel ?? this;
        public IGH_DocumentObject DocObject { get; }
        public RectangleF Bounds { get; }
        public PointF InputGrip => new PointF(Bounds.Left, Bounds.Top + Bounds.Height / 2);
        public PointF OutputGrip => new PointF(Bounds.Right, Bounds.Top + Bounds.Height / 2);
    }

    public interface IGH_DocumentObject
    {
        Guid InstanceGuid { get; }
        string Name { get; }
        IGH_Attributes Attributes { get; }
        GH_Document OnPingDocument();
    }

    public abstract class GH_DocumentObject : IGH_DocumentObject
    {
        internal GH_Document Document;

        protected GH_DocumentObject(Guid id, string name)
        {
            InstanceGuid = id;
            Name = name;
        }

        public Guid InstanceGuid { get; }
        public string Name { get; }
        public IGH_Attributes Attributes { get; protected set; }

        /// <summary>The document that holds this object's top-level owner; null once it has left it.</summary>
        public GH_Document OnPingDocument()
        {
            var top = Attributes?.GetTopLevel.DocObject;
            return top == this || top == null ? Document : top.OnPingDocument();
        }

        public static void Menu_AppendSeparator(ToolStrip menu) => menu.Items.Add(new ToolStripSeparator());

        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click)
        {
            var item = new ToolStripMenuItem(text, null, click);
            menu.Items.Add(item);
            return item;
        }
    }

    public interface IGH_Param : IGH_DocumentObject
    {
        IList<IGH_Param> Sources { get; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        void AddSource(IGH_Param source);
        void RemoveSource(IGH_Param source);
        void ExpireSolution(bool recompute);
    }

    public class GH_Param : GH_DocumentObject, IGH_Param
    {
        private readonly List<IGH_Param> sources = new List<IGH_Param>();

        /// <summary>A free parameter when parent is null, else one of a component's inputs or outputs.</summary>
        public GH_Param(Guid id, string name, RectangleF bounds, IGH_Attributes parent = null) : base(id, name)
        {
            Attributes = new GH_Attributes(this, bounds, parent);
        }

        public IList<IGH_Param> Sources => sources.AsReadOnly();
        public GH_ParamWireDisplay WireDisplay { get; set; }

        public void AddSource(IGH_Param source)
        {
            if (!sources.Contains(source)) sources.Add(source);
        }

        public void RemoveSource(IGH_Param source) => sources.Remove(source);

        /// <summary>
        /// Nothing is expired here and downstream objects are untouched; with recompute, the owning
        /// document only raises SolutionEnd, whereas Grasshopper expires this parameter and
        /// everything downstream of it.
        /// </summary>
        public void ExpireSolution(bool recompute)
        {
            if (recompute) OnPingDocument()?.NewSolution(false);
        }
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public interface IGH_Component : IGH_DocumentObject
    {
        GH_ComponentParamServer Params { get; }
    }

    /// <summary>
    /// This class is concrete and built from explicit input and output lists, unlike Grasshopper's
    /// abstract GH_Component, whose parameters come from overridden registration methods and whose
    /// results come from SolveInstance; nothing is ever computed here.
    /// </summary>
    public class GH_Component : GH_DocumentObject, IGH_Component
    {
        private const float Width = 90, Row = 20, GripWidth = 14;

        /// <summary>A box at location with one row a parameter; inputs on the left, outputs on the right.</summary>
        public GH_Component(Guid id, string name, PointF location, (Guid id, string name)[] inputs, (Guid id, string name)[] outputs) : base(id, name)
        {
            float height = Row * Math.Max(1, Math.Max(inputs.Length, outputs.Length));
            Attributes = new GH_Attributes(this, new RectangleF(location, new SizeF(Width, height)));
            for (int i = 0; i < inputs.Length; i++)
                Params.Input.Add(new GH_Param(inputs[i].id, inputs[i].name, new RectangleF(location.X, location.Y + i * Row, GripWidth, Row), Attributes));
            for (int i = 0; i < outputs.Length; i++)
                Params.Output.Add(new GH_Param(outputs[i].id, outputs[i].name, new RectangleF(location.X + Width - GripWidth, location.Y + i * Row, GripWidth, Row), Attributes));
        }

        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
    }

    public class GH_Document
    {
        private readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();

        public GH_Document(Guid id, string displayName)
        {
            DocumentID = id;
            DisplayName = displayName;
            UndoServer = new GH_UndoServer(this);
        }

        public Guid DocumentID { get; }
        public string DisplayName { get; }
        public IReadOnlyList<IGH_DocumentObject> Objects => objects;
        public GH_UndoServer UndoServer { get; }

        /// <summary>Raised by NewSolution; the host repaints on it.</summary>
        public event EventHandler SolutionEnd;

        public void AddObject(GH_DocumentObject obj)
        {
            obj.Document = this;
            objects.Add(obj);
        }

        public void RemoveObject(GH_DocumentObject obj)
        {
            obj.Document = null;
            objects.Remove(obj);
        }

        /// <summary>
        /// This only raises SolutionEnd and ignores its argument: no object is expired or computed,
        /// unlike Grasshopper, where a new solution recomputes expired objects before the event.
        /// </summary>
        public void NewSolution(bool expireAllObjects) => SolutionEnd?.Invoke(this, EventArgs.Empty);

        /// <summary>Every parameter: components' inputs and outputs, then free parameters.</summary>
        public IEnumerable<IGH_Param> Parameters() =>
            objects.SelectMany(o => o is IGH_Component c ? c.Params.Input.Concat(c.Params.Output) : o is IGH_Param p ? new[] { p } : Enumerable.Empty<IGH_Param>());

        public IGH_Param FindParameter(Guid id) => Parameters().FirstOrDefault(p => p.InstanceGuid == id);

        /// <summary>A wire's path: a curve from the source's output grip to the target's input grip.</summary>
        public static PointF[] WirePath(IGH_Param source, IGH_Param target, int segments = 24)
        {
            PointF a = source.Attributes.OutputGrip, b = target.Attributes.InputGrip;
            float pull = Math.Max(Math.Abs(b.X - a.X) / 2, 30);
            var path = new PointF[segments + 1];
            for (int i = 0; i <= segments; i++)
            {
                float t = (float)i / segments, u = 1 - t;
                float x = u * u * u * a.X + 3 * u * u * t * (a.X + pull) + 3 * u * t * t * (b.X - pull) + t * t * t * b.X;
                float y = u * u * u * a.Y + 3 * u * u * t * a.Y + 3 * u * t * t * b.Y + t * t * t * b.Y;
                path[i] = new PointF(x, y);
            }
            return path;
        }

        /// <summary>Finds the wire whose path passes nearest the point, within radius.</summary>
        public bool FindWireAt(PointF point, float radius, ref IGH_Param source, ref IGH_Param target)
        {
            float best = radius;
            bool found = false;
            foreach (var t in Parameters())
            {
                foreach (var s in t.Sources)
                {
                    var path = WirePath(s, t);
                    for (int i = 1; i < path.Length; i++)
                    {
                        float d = Distance(point, path[i - 1], path[i]);
                        if (d > best) continue;
                        best = d;
                        source = s;
                        target = t;
                        found = true;
                    }
                }
            }
            return found;
        }

        private static float Distance(PointF p, PointF a, PointF b)
        {
            float dx = b.X - a.X, dy = b.Y - a.Y, len = dx * dx + dy * dy;
            float t = len == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len));
            float x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return (float)Math.Sqrt(x * x + y * y);
        }
    }
}

namespace Grasshopper.Kernel.Undo
{
    public abstract class GH_UndoAction
    {
        public virtual bool ExpiresSolution => false;
        protected abstract void Internal_Undo(GH_Document doc);
        protected abstract void Internal_Redo(GH_Document doc);
        public void Undo(GH_Document doc) => Internal_Undo(doc);
        public void Redo(GH_Document doc) => Internal_Redo(doc);
    }

    public class GH_UndoRecord
    {
        private readonly List<GH_UndoAction> actions = new List<GH_UndoAction>();

        public GH_UndoRecord(string name) => Name = name;

        public string Name { get; }

        public void AddAction(GH_UndoAction action) => actions.Add(action);

        /// <summary>Undoes the actions in reverse order.</summary>
        public void Undo(GH_Document doc)
        {
            for (int i = actions.Count - 1; i >= 0; i--) actions[i].Undo(doc);
            if (actions.Any(a => a.ExpiresSolution)) doc.NewSolution(false);
        }

        public void Redo(GH_Document doc)
        {
            foreach (var action in actions) action.Redo(doc);
            if (actions.Any(a => a.ExpiresSolution)) doc.NewSolution(false);
        }
    }

    public class GH_UndoServer
    {
        private readonly GH_Document document;
        private readonly Stack<GH_UndoRecord> undo = new Stack<GH_UndoRecord>();
        private readonly Stack<GH_UndoRecord> redo = new Stack<GH_UndoRecord>();

        public GH_UndoServer(GH_Document document) => this.document = document;

        public int UndoCount => undo.Count;

        public void PushUndoRecord(GH_UndoRecord record)
        {
            undo.Push(record);
            redo.Clear();
        }

        public void Undo()
        {
            if (undo.Count == 0) return;
            var record = undo.Pop();
            record.Undo(document);
            redo.Push(record);
        }

        public void Redo()
        {
            if (redo.Count == 0) return;
            var record = redo.Pop();
            record.Redo(document);
            undo.Push(record);
        }
    }
}
