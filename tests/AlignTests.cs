using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using Start;
using Xunit;

namespace Tests
{
    public class AlignTests
    {
        private static readonly string[] Slots = { "288", "290", "291", "292", "293", "294", "296", "297" };

        // Three document curves, every id slot empty, one point pair, then a Reset so no id is stored.
        private static Host Run(params string[] lines)
        {
            var host = new Host(TextWriter.Null);
            host.Run(new[] { "object c1 curve 0,0,0 2,1,0 4,0,0", "object c2 curve 0,5,0 3,7,0 6,5,0", "object c3 polyline 0,10,0 3,12,0 6,10,0", "component a AlignCurvesComponent" }
                .Concat(Slots.Select(s => $"set a {s} text \"\""))
                .Concat(new[] { "set a 109 bool False", "set a 105 point 0,0,0", "set a 299 point 1,0,0", "set a 300 bool True", "solve a", "set a 300 bool False" })
                .Concat(lines));
            return host;
        }

        private static List<object> Out(Host host, int index) => host.Components["a"].Params.Output[index].VolatileData;

        private static List<string> Labels(Host host)
        {
            var args = new GH_PreviewArgs();
            host.Components["a"].DrawViewportMeshes(args);
            return args.Display.Texts.Select(t => t.Text).OrderBy(t => t).ToList();
        }

        [Fact]
        public void CopiesLieOnTheirPointPairsWithMarkersStatusAndLabels()
        {
            Host host = Run("set a 288 id c1", "set a 290 id c2", "set a 291 id c3",
                "set a 105 point 10,0,0 20,0,0 40,0,0", "set a 299 point 10,10,0 26,-6,0 37,4,0", "solve a");

            var starts = new[] { new Point3d(10, 0, 0), new Point3d(20, 0, 0), new Point3d(40, 0, 0) };
            var ends = new[] { new Point3d(10, 10, 0), new Point3d(26, -6, 0), new Point3d(37, 4, 0) };
            List<Curve> copies = Out(host, 0).Cast<Curve>().ToList();
            Assert.Equal(3, copies.Count);
            for (int i = 0; i < 3; i++)
            {
                Assert.True(copies[i].PointAtStart.DistanceTo(starts[i]) < 1e-6);
                Assert.True(copies[i].PointAtEnd.DistanceTo(ends[i]) < 1e-6, "copy " + i + " ends at " + copies[i].PointAtEnd);
            }
            Assert.Equal(new object[] { "512", "512", "512", "", "", "", "", "" }, Enumerable.Range(1, 8).Select(i => Out(host, i).Single()));
            Assert.Equal(new object[] { true, "303", "3510" }, Enumerable.Range(9, 3).Select(i => Out(host, i).Single()));

            var args = new GH_PreviewArgs();
            host.Components["a"].DrawViewportMeshes(args);
            Assert.Equal(new[] { "281", "282", "283" }, args.Display.Texts.Select(t => t.Text).OrderBy(t => t));
            var anchors = new[] { "c1", "c2", "c3" }.Select(c => ((Curve)RhinoDoc.ActiveDoc.Objects.FindId(host.Objects[c]).Geometry).PointAtStart + new Point3d(0, -80, 0));
            Assert.All(args.Display.Texts, t => Assert.Contains(anchors, p => p.DistanceTo(t.Origin) < 1e-9));
            BoundingBox box = host.Components["a"].ClippingBox;
            Assert.All(args.Display.Texts, t => Assert.True(box.ClosestPoint(t.Origin).DistanceTo(t.Origin) < 1e-9, "label at " + t.Origin + " outside " + box));
        }

        [Fact]
        public void AClosedCurveKeepsItsSizeAndMovesOntoItsStartPoint()
        {
            Host host = Run("object c4 polyline 0,0,0 4,0,0 4,4,0 0,0,0", "set a 288 id c4", "set a 105 point 10,0,0", "set a 299 point 20,0,0", "solve a");
            Curve copy = Out(host, 0).Cast<Curve>().Single();
            Assert.True(copy.IsValid);
            Assert.True(copy.PointAtStart.DistanceTo(new Point3d(10, 0, 0)) < 1e-6);
            Assert.Equal(4 + 4 + System.Math.Sqrt(32), copy.GetLength(), 6);
        }

        [Fact]
        public void CountsThatDoNotMatchGiveNoCopiesAndNoLabels()
        {
            Host host = Run("set a 288 id c1", "set a 105 point 0,0,0 5,0,0", "set a 299 point 1,0,0 6,0,0", "solve a");
            Assert.Empty(Out(host, 0));
            Assert.Equal(new object[] { false, "507", "1510" }, Enumerable.Range(9, 3).Select(i => Out(host, i).Single()));
            Assert.Empty(Labels(host));

            host.Run(new[] { "set a 290 id c2", "set a 105 point 0,0,0", "set a 299 point 1,0,0", "solve a" });
            Assert.Equal(new object[] { false, "508", "2510" }, Enumerable.Range(9, 3).Select(i => Out(host, i).Single()));
            Assert.Empty(Labels(host));

            host = Run("set a 288 id c1", "set a 290 id c2", "set a 105 point 0,0,0 5,0,0", "set a 299 point 1,0,0", "solve a");
            Assert.Empty(host.Components["a"].RuntimeMessages);
            Assert.Empty(Out(host, 0));
            Assert.Equal(new object[] { false, "508", "2510" }, Enumerable.Range(9, 3).Select(i => Out(host, i).Single()));
            Assert.Empty(Labels(host));

            host = Run("set a 288 id c1", "solve a");
            Assert.Equal(new object[] { true, "303", "1510" }, Enumerable.Range(9, 3).Select(i => Out(host, i).Single()));
            Assert.Equal(new[] { "281" }, Labels(host));
        }

        [Fact]
        public void IdsStayStoredUntilResetAndBadOrDeletedIdsAreSkipped()
        {
            Host host = Run("set a 288 id c1", "solve a", "set a 288 text \"\"", "solve a");
            Assert.Equal("512", Out(host, 1).Single());
            Assert.Single(Out(host, 0));

            host.Run(new[] { "object b1 brep 0,0,0 1,0,0 1,1,0 0,0,0" });
            foreach (string bad in new[] { "set a 290 text not-a-guid", "set a 290 text 00000000-0000-0000-0000-000000000001", "set a 290 id b1" })
            {
                host.Run(new[] { bad, "solve a" });
                Assert.Empty(host.Components["a"].RuntimeMessages);
                Assert.Equal(new object[] { "512", "" }, new[] { 1, 2 }.Select(i => Out(host, i).Single()));
                Assert.Single(Out(host, 0));
                Assert.Equal("", RhinoDoc.ActiveDoc.Strings.GetValue("513"));
            }

            host.Run(new[] { "set a 290 id c2", "solve a", "set a 290 text \"\"" });
            Assert.Equal(host.Objects["c2"].ToString(), RhinoDoc.ActiveDoc.Strings.GetValue("513"));
            Assert.True(RhinoDoc.ActiveDoc.Objects.Delete(host.Objects["c2"], true));
            host.Run(new[] { "solve a" });
            Assert.Empty(host.Components["a"].RuntimeMessages);
            Assert.Equal(new object[] { "512", "" }, new[] { 1, 2 }.Select(i => Out(host, i).Single()));
            Assert.Equal(new[] { "281" }, Labels(host));

            host.Run(new[] { "set a 300 bool True", "solve a" });
            Assert.Empty(host.Components["a"].RuntimeMessages);
            Assert.Empty(Labels(host));
            Assert.All(new[] { "511", "513", "514", "515", "516", "517", "518", "519" }, k => Assert.Equal("", RhinoDoc.ActiveDoc.Strings.GetValue(k)));

            host.Run(new[] { "set a 300 bool False", "solve a" });
            Assert.Empty(host.Components["a"].RuntimeMessages);
            Assert.Equal(new object[] { false, "507", "0510" }, Enumerable.Range(9, 3).Select(i => Out(host, i).Single()));
        }
    }
}
