using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CurveTools;
using Rhino;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    // SailPanelComponent on start/panels.def: SailComponent's samplers and unroll inputs wired in.
    public class PanelTests
    {
        private static string[] Definition() => File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "panels.def"));

        // The definition with values of its SailData (by index) replaced.
        private static string[] WithSail(params (int Index, string Value)[] values) => Definition().Select(l =>
        {
            if (!l.StartsWith("set p 231 sail"))
                return l;
            string[] w = l.Split(' ');
            foreach (var (index, value) in values)
                w[4 + index] = value;
            return string.Join(" ", w);
        }).ToArray();

        private static List<Curve> Baked(string section) => RhinoDoc.ActiveDoc.Strings.GetEntryNames(section)
            .Select(k => (Curve)RhinoDoc.ActiveDoc.Objects.FindId(Guid.Parse(RhinoDoc.ActiveDoc.Strings.GetValue(section, k))).Geometry).ToList();

        [Fact]
        public void PlainRunCutsThePanelsAndTheReleaseUnrollsThemAndBakesTheStrip()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            string[] lines = Definition();
            var host = new Start.Host(TextWriter.Null);
            host.Run(lines.TakeWhile(l => !l.StartsWith("print p")));
            var outputs = host.Components["p"].Params.Output;
            // Head triangle, two gaps between the three battens, boom.
            Assert.Equal(4, outputs[0].VolatileData.Cast<Surface>().Count());
            var cut = outputs[1].VolatileData.Cast<Brep>().ToList();
            Assert.Equal(4, cut.Count);
            // The outline 20 inside the leech takes the leech side off: no piece reaches past it.
            Assert.All(cut, b => Assert.True(b.GetBoundingBox(true).Max.Y < 1650 - 0.35 * b.GetBoundingBox(true).Min.X));
            // The trim guide (y 4-5) cuts every panel, the head fan too, and the piece above it is kept.
            var trimmed = outputs[5].VolatileData.Cast<Brep>().ToList();
            Assert.Equal(4, trimmed.Count);
            Assert.All(trimmed, b => Assert.InRange(b.GetBoundingBox(true).Min.Y, 0, 10));
            // The luff seam (not cut) is pulled onto each panel as one curve, each beginning where the one before ends.
            var luffSeam = outputs[4].VolatileData.Cast<Curve>().ToList();
            Assert.Equal(4, luffSeam.Count);
            for (int i = 1; i < 4; i++)
                Assert.Equal(0, luffSeam[i].PointAtStart.DistanceTo(luffSeam[i - 1].PointAtEnd), 2);
            // Profile: top, closing line, bottom, then one section line per batten and the two ends.
            Assert.Equal(3 + 5, outputs[22].VolatileData.Cast<Curve>().Count());
            Assert.Equal(0, RhinoDoc.ActiveDoc.Objects.Count);

            // Released: every trimmed panel lies flat on XY with its own area; the flat area (m²) is their sum.
            host.Run(lines.SkipWhile(l => !l.StartsWith("print p")));
            trimmed = outputs[5].VolatileData.Cast<Brep>().ToList();
            var flat = outputs[6].VolatileData.Cast<Brep>().ToList();
            Assert.Equal(4, flat.Count);
            for (int i = 0; i < 4; i++)
            {
                Assert.InRange(flat[i].GetBoundingBox(true).Diagonal.Z, 0, 1e-6);
                Assert.InRange(flat[i].GetArea() / trimmed[i].GetArea(), 0.998, 1.002);
            }
            double flatArea = outputs[9].VolatileData.Cast<double>().Single();
            Assert.Equal(flat.Sum(b => b.GetArea()) / 1e6, flatArea, 6);
            // The seams and the user line cut the flat panels into pieces that keep the whole area.
            var pieces = outputs[12].VolatileData.Cast<Brep>().ToList();
            Assert.True(pieces.Count > 4);
            Assert.Equal(flatArea, pieces.Sum(b => b.GetArea()) / 1e6, 3);
            // The unfolder's strip: a line as long as the joint curve, one bend mark (2 x BendSock 20) at each of
            // the five kept rows (luff ends and the three battens), from the line's start to its end.
            Curve line = Baked("483").Single();
            var marks = Baked("482");
            Assert.Equal(5, marks.Count);
            Assert.All(marks, m => Assert.Equal(40, m.GetLength(), 6));
            Assert.Equal(line.PointAtStart.X, marks.First().PointAtStart.X, 3);
            Assert.Equal(line.PointAtEnd.X, marks.Last().PointAtStart.X, 3);
            Assert.Equal(marks.Select(m => m.PointAtStart.X).OrderBy(x => x), marks.Select(m => m.PointAtStart.X));
            Assert.Equal(2, Baked("481").Count);
            // The overview: each panel's luff seam edge (shifted 1500 up) is the whole cut across the panel, and the end-cap
            // rays end the luff seam's radius (VerticalSeams 100) off the outer ends of the first and last.
            var starts = RhinoDoc.ActiveDoc.Strings.GetEntryNames("488").Select(k => ((Point)RhinoDoc.ActiveDoc.Objects.FindId(Guid.Parse(RhinoDoc.ActiveDoc.Strings.GetValue("488", k))).Geometry).Location).ToList();
            var seams = Baked("492");
            var rays = Baked("490");
            Assert.Equal(starts.Count - 1, seams.Count);
            for (int i = 0; i < seams.Count; i++)
                Assert.True(seams[i].GetLength() > 0.95 * Math.Abs(starts[i + 1].X - starts[i].X));
            Func<Curve, Curve, Point3d> outer = (c, next) => (next.ClosestPoint(c.PointAtStart, out double t) && next.PointAt(t).DistanceTo(c.PointAtStart) > next.PointAt(t).DistanceTo(c.PointAtEnd) ? c.PointAtStart : c.PointAtEnd) - new Vector3d(0, 1500, 0);
            Assert.Equal(100, rays.First().PointAtEnd.DistanceTo(outer(seams.First(), seams[1])), 1);
            Assert.Equal(100, rays.Last().PointAtEnd.DistanceTo(outer(seams.Last(), seams[seams.Count - 2])), 1);
        }

        // A foot extension angle of 15 leaves the luff seam's end 0.64 off the boom surface's edge, within the tolerance (1)
        // of the circle about the tack that attaches it: it is attached at its own side. The luff seam, cut here
        // (SeamCurveCuttingYN row 1), crosses each panel as one cut line, so it adds one piece to each and no slivers.
        [Fact]
        public void ASeamEndJustOffTheBoomSurfaceIsAttachedAtItsOwnSideAndTheCutLuffSeamAddsOnePiecePerPanel()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            string[] lines = Definition().Select(l =>
            {
                if (l.StartsWith("set s 082 "))
                    return "set s 082 number 15";
                if (!l.Contains(" 231 sail "))
                    return l;
                string[] w = l.Split(' ');
                w[4 + 101] = "1";
                return string.Join(" ", w);
            }).ToArray();
            var host = new Start.Host(TextWriter.Null);
            host.Run(lines);
            var outputs = host.Components["p"].Params.Output;
            // Attach points of the luff seam: its start (not attached), its end, the end's hit on the boom surface.
            var attach = outputs[10].VolatileData.Cast<Point3d>().ToList();
            Assert.InRange(attach[2].DistanceTo(attach[1]), 0, 1);
            // The three cut seams, one curve on each of the four panels; the luff seam's on the boom panel ends by its end.
            var cutLines = outputs[13].VolatileData.Cast<Curve>().ToList();
            Assert.Equal(12, cutLines.Count);
            Assert.InRange(cutLines[9].PointAtEnd.DistanceTo(attach[1]), 0, 20);
            var trimmed = outputs[5].VolatileData.Cast<Brep>().ToList();
            double flatArea = outputs[9].VolatileData.Cast<double>().Single();
            Assert.InRange(flatArea * 1e6 / trimmed.Sum(b => b.GetArea()), 0.99, 1.01);
            var pieces = outputs[12].VolatileData.Cast<Brep>().ToList();
            Assert.Equal(12 + 4, pieces.Count);
            Assert.All(pieces, b => Assert.True(b.GetArea() > 0.005 * flatArea * 1e6));
            Assert.Equal(flatArea, pieces.Sum(b => b.GetArea()) / 1e6, 3);
        }

        // The batten flags pick the rows of BendSock that become bend marks; the ends always count.
        [Fact]
        public void BendMarksTakeBendSockOfTheFlaggedRowsOnly()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            // batten row 1 (flag False) and batten row 2 (flag True)
            string[] lines = WithSail((66, "35"), (67, "35"));
            new Start.Host(TextWriter.Null).Run(lines);
            Assert.Equal(new[] { 40.0, 40, 40, 40, 70 }, Baked("482").Select(m => Math.Round(m.GetLength(), 6)).OrderBy(x => x));
        }

        // The panels' loft (input 337 false): UnrollApi.LoftCurves reports the loft the native side made.
        [Fact]
        public void LoftCurvesReportsTheLoftItMade()
        {
            var curves = new List<Curve> { new LineCurve(new Point3d(0, 0, 0), new Point3d(0, 100, 0)), new LineCurve(new Point3d(50, 0, 0), new Point3d(50, 100, 0)) };
            Assert.True(CurveTools.UnrollApi.LoftCurves(curves, out List<Brep> breps));
            Assert.Equal(5000, Assert.Single(breps).GetArea(), 6);
        }

        // The panels' unroll: a brep the native side cannot unroll (no face) gives no flat brep and is reported as failed.
        [Fact]
        public void UnrollSurfaceAIOReportsAFailedUnroll()
        {
            Assert.False(CurveTools.UnrollApi.UnrollSurfaceAIO(new Brep(), new List<Curve>(), new List<Point3d>(), 0.001, out _, out Brep flat, out _));
            Assert.Null(flat);
        }

        // A trim guide that starts below the head panel (x 2600) misses it: the head panel is kept whole, and the run does
        // not drop it and fail every height.
        [Fact]
        public void APanelTheTrimGuideMissesIsKeptWhole()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            string[] lines = Definition().Select(l => l.StartsWith("set p 331 ") ? "set p 331 polyline 2600,4,0 -500,5,0" : l).ToArray();
            var host = new Start.Host(TextWriter.Null);
            host.Run(lines.TakeWhile(l => !l.StartsWith("print p")));
            var outputs = host.Components["p"].Params.Output;
            var cut = outputs[1].VolatileData.Cast<Brep>().ToList();
            var trimmed = outputs[5].VolatileData.Cast<Brep>().ToList();
            Assert.Equal(4, trimmed.Count);
            Assert.Equal(cut[0].GetArea(), trimmed[0].GetArea(), 3);
            Assert.All(trimmed.Skip(1), b => Assert.InRange(b.GetBoundingBox(true).Min.Y, 0, 10));
        }

        // Each solve once subscribed the component to document opening again; it subscribes once.
        [Fact]
        public void RepeatedSolvesSubscribeToDocumentOpeningOnce()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var host = new Start.Host(TextWriter.Null);
            host.Run(Definition().TakeWhile(l => !l.StartsWith("print p")));
            FieldInfo handlers = typeof(RhinoDoc).GetField("EndOpenDocument", BindingFlags.NonPublic | BindingFlags.Static);
            int count = ((Delegate)handlers.GetValue(null)).GetInvocationList().Length;
            host.Run(new[] { "solve p", "solve p" });
            Assert.Equal(count, ((Delegate)handlers.GetValue(null)).GetInvocationList().Length);
        }

        // A solve while the button is still held (true, true, then false) keeps it held: the release still unrolls.
        [Fact]
        public void AReleaseAfterASolveWithTheButtonHeldStillUnrolls()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var lines = Definition().ToList();
            lines.Insert(lines.FindIndex(l => l.StartsWith("set p 335 bool True")) + 1, "solve p");
            var host = new Start.Host(TextWriter.Null);
            host.Run(lines);
            var outputs = host.Components["p"].Params.Output;
            Assert.Equal(4, outputs[6].VolatileData.Cast<Brep>().Count());
            Assert.True(outputs[20].VolatileData.Cast<bool>().Single());
        }

        // BendSock unset (-1000) on three of the five kept rows leaves two points, too few for the unfolder's main curve:
        // the overview is baked, the strip is not, and the flat panels still come out.
        [Fact]
        public void TooFewBendSockValuesBakeNoStripAndKeepTheFlatPanels()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            string[] lines = WithSail((67, "-1000"), (69, "-1000"), (71, "-1000")); // the flagged batten rows
            var host = new Start.Host(TextWriter.Null);
            host.Run(lines);
            var outputs = host.Components["p"].Params.Output;
            Assert.DoesNotContain(host.Components["p"].RuntimeMessages, m => m.Key == Grasshopper.Kernel.GH_RuntimeMessageLevel.Error);
            Assert.Equal(4, outputs[6].VolatileData.Cast<Brep>().Count());
            Assert.Equal(4, Baked("492").Count);
            Assert.Empty(RhinoDoc.ActiveDoc.Strings.GetEntryNames("483"));
        }

        // No edge joins the two start corners (opposite corners of a square): the join curve is null, which ExtractEdges
        // skips, not a null reference exception. The component cannot be led to such a flat panel here.
        [Fact]
        public void NoSharedEdgeBetweenTheStartCornersGivesNoJoinCurve()
        {
            Brep square = Brep.CreatePlanarBreps(new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 100, 0), new Point3d(0, 100, 0), new Point3d(0, 0, 0) }), 0.01)[0];
            var patch = new BrepPatch { SecondBrep = square };
            var corners = Enumerable.Range(0, square.Vertices.Count).Select(i => square.Vertices[i]).ToList();
            BrepVertex a = corners.OrderBy(v => v.Location.DistanceTo(Point3d.Origin)).First();
            BrepVertex c = corners.OrderBy(v => v.Location.DistanceTo(new Point3d(100, 100, 0))).First();
            object solver = FormatterServices.GetUninitializedObject(typeof(SailPanelComponent.PanelSolver));
            MethodInfo join = typeof(SailPanelComponent.PanelSolver).GetMethod("cutOutJoinCurve", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Null(join.Invoke(solver, new object[] { patch, c, a, -1, -1 }));
        }

        // CurveSimplifier (no caller yet), on clean closed polycurves of line segments: a square (its return
        // segments run against the kept direction) and a twenty-sided polygon (its last segments end near the
        // start) both come back closed and whole.
        [Fact]
        public void SimplifyKeepsTheSquareAndTheTwentySidedPolygonClosedAndWhole()
        {
            foreach (int sides in new[] { 4, 20 })
            {
                Curve polygon = Curve.JoinCurves(Enumerable.Range(0, sides).Select(i => (Curve)new LineCurve(
                    new Point3d(10 * Math.Cos(2 * Math.PI * i / sides), 10 * Math.Sin(2 * Math.PI * i / sides), 0),
                    new Point3d(10 * Math.Cos(2 * Math.PI * (i + 1) / sides), 10 * Math.Sin(2 * Math.PI * (i + 1) / sides), 0))))[0];
                Curve simplified = CurveSimplifier.Simplify(polygon, 0.01);
                Assert.True(simplified.IsClosed);
                Assert.Equal(polygon.GetLength(), simplified.GetLength(), 6);
            }
        }

        // CurveHelpers.ExtendAndFilterCurves (no caller yet) on four lines of a square with open corners.
        [Fact]
        public void ExtendAndFilterCurvesClosesTheSquareAndAddsNothingToTheDocument()
        {
            int before = RhinoDoc.ActiveDoc.Objects.Count;
            var sides = new List<Curve> { new LineCurve(new Point3d(1, 0, 0), new Point3d(9, 0, 0)), new LineCurve(new Point3d(10, 1, 0), new Point3d(10, 9, 0)),
                new LineCurve(new Point3d(9, 10, 0), new Point3d(1, 10, 0)), new LineCurve(new Point3d(0, 9, 0), new Point3d(0, 1, 0)) };
            Curve square = CurveHelpers.ExtendAndFilterCurves(sides).Single();
            Assert.True(square.IsClosed);
            Assert.Equal(40, square.GetLength(), 6);
            Assert.Equal(before, RhinoDoc.ActiveDoc.Objects.Count);
        }
    }
}
