// Stand-in host: two sample documents with fixed document and instance ids, so that layers saved
// for them come back on the next start.
using System;
using System.Drawing;
using Grasshopper.Kernel;

namespace Host
{
    public static class SampleDocuments
    {
        public static Guid Id(int document, int n) => new Guid($"6b61747a-7a00-4000-8000-{document:D4}{n:D8}");

        /// <summary>Two numbers into Addition, its result into Multiplication, its product into a panel: four wires.</summary>
        public static GH_Document First()
        {
            var doc = new GH_Document(Id(1, 0), "Sample A.gh");
            var a = new GH_Param(Id(1, 1), "Number", new RectangleF(40, 60, 70, 20));
            var b = new GH_Param(Id(1, 2), "Slider", new RectangleF(40, 180, 70, 20));
            var add = new GH_Component(Id(1, 3), "Addition", new PointF(220, 100), new[] { (Id(1, 4), "A"), (Id(1, 5), "B") }, new[] { (Id(1, 6), "R") });
            var mul = new GH_Component(Id(1, 7), "Multiply", new PointF(420, 140), new[] { (Id(1, 8), "A"), (Id(1, 9), "B") }, new[] { (Id(1, 10), "R") });
            var panel = new GH_Param(Id(1, 11), "Panel", new RectangleF(620, 240, 70, 20));
            foreach (var obj in new GH_DocumentObject[] { a, b, add, mul, panel }) doc.AddObject(obj);
            add.Params.Input[0].AddSource(a);
            add.Params.Input[1].AddSource(b);
            mul.Params.Input[0].AddSource(add.Params.Output[0]);
            panel.AddSource(mul.Params.Output[0]);
            return doc;
        }

        /// <summary>A number into Negative, its result into a panel: two wires.</summary>
        public static GH_Document Second()
        {
            var doc = new GH_Document(Id(2, 0), "Sample B.gh");
            var a = new GH_Param(Id(2, 1), "Number", new RectangleF(60, 120, 70, 20));
            var neg = new GH_Component(Id(2, 2), "Negative", new PointF(260, 60), new[] { (Id(2, 3), "x") }, new[] { (Id(2, 4), "y") });
            var panel = new GH_Param(Id(2, 5), "Panel", new RectangleF(480, 200, 70, 20));
            foreach (var obj in new GH_DocumentObject[] { a, neg, panel }) doc.AddObject(obj);
            neg.Params.Input[0].AddSource(a);
            panel.AddSource(neg.Params.Output[0]);
            return doc;
        }
    }
}
