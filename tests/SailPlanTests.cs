using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Start;
using Xunit;
using Plan = CurveTools.SailComponent2;

namespace Tests
{
    // The licence library always refuses, so the plan is tried from behind the check: the nested classes
    // are called as SolveInstance calls them after it, on the inputs of start/sailplan.def.
    public class SailPlanTests
    {
        private static GH_Component Load(params string[] changes)
        {
            var host = new Host(new StringWriter());
            host.Run(File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sailplan.def"))
                .Where(l => !l.StartsWith("solve") && !l.StartsWith("print")).Concat(changes));
            return host.Components["s"];
        }

        // SolveInstance after the check; the layout as ReadLayout makes it from inputs 0 to 7.
        private static (Plan.SailLayout, Plan.SailPointBuilder, Plan.SailCurveBuilder) Build(GH_Component c)
        {
            var DA = new GH_DataAccess(c);
            Func<int, double> n = i => { double v = 0; DA.GetData(i, ref v); return v; };
            Point3d basePoint = default;
            var luffOffsets = new List<double>();
            DA.GetData(0, ref basePoint);
            DA.GetDataList(6, luffOffsets);
            var layout = new Plan.SailLayout(basePoint, n(1), n(3), n(2), n(4), n(5), luffOffsets, n(7));
            Assert.True(layout.TryBuild());
            var points = new Plan.SailPointBuilder(DA, layout);
            points.Build();
            var curves = new Plan.SailCurveBuilder(DA, layout, points);
            Assert.True(curves.TryBuildCurve());
            curves.SolveTopPoint();
            curves.BuildOffsetCurve();
            curves.ComputeProfileOutputs();
            curves.ComputeClewPoint();
            curves.ComputeArea();
            return (layout, points, curves);
        }

        private static void Near(Point3d expected, Point3d actual, double tol = 1e-6) =>
            Assert.True(expected.DistanceTo(actual) <= tol, $"expected {expected}, got {actual}");

        private static void Distances(IEnumerable<double> expected, IList<Point3d> a, IList<Point3d> b, int skip = 0) =>
            Assert.Equal(expected.Select(d => Math.Round(d, 6)), b.Skip(skip).Take(a.Count).Select((p, i) => Math.Round(p.DistanceTo(a[i]), 6)));

        [Fact]
        public void StartSolveGivesOnlyTheRefusal()
        {
            GH_Component c = Load("solve s");
            Assert.Empty(c.RuntimeMessages.Select(m => m.Value));
            Assert.Equal(new object[] { "145" }, c.Params.Output.Single(p => p.Name == "133").VolatileData);
            Assert.All(c.Params.Output.Where(p => p.Name != "133"), p => Assert.Empty(p.VolatileData));
        }

        [Fact]
        public void PlanBehindTheCheck()
        {
            GH_Component c = Load();
            var (layout, points, curves) = Build(c);

            // Luff offsets 25 40 200 40 25: entry 2 scales the others (percent), six spans of the 10000 luff.
            var luff = new[] { 50.0, 80, 200, 80, 50 }.Select((o, i) => new Point3d(10000 - 10000.0 / 6 * (i + 1), -o, 0));
            var expected = new[] { new Point3d(10000, 0, 0) }.Concat(luff).Concat(new[] { Point3d.Origin }).ToList();
            Assert.Equal(7, layout.CurvePoints.Count);
            for (int i = 0; i < 7; i++)
                Near(expected[i], layout.CurvePoints[i]);
            Near(new Point3d(4000 * Math.Cos(Math.PI * 80 / 180), 4000 * Math.Sin(Math.PI * 80 / 180), 0), layout.FootPoint);

            // Clew 10 % of 10000 - 1500 back from the tip; luff anchors 25, 50, 75 % of clew to boom (7650).
            Assert.Equal(new[] { 9150.0, 7237.5, 5325, 3412.5, 1500, 200 }, points.OutputPoints.Select(p => p.X));
            Assert.Equal(new[] { true, true, false, true, true, true, true }, points.IncludeFlags);
            Distances(new[] { 20.0, 40, 60, 60, 40, 20 }, curves.AnchorPoints, curves.LuffPoints, 1);
            Distances(new[] { 100.0, 600, 1800, 2700, 3400, 3900, 4000, 4000 }, curves.LuffPoints, curves.AdjustedPoints);
            Near(curves.LuffPoints[0], curves.MainCurve.PointAtStart);
            Near(curves.AdjustedPoints[7], curves.OffsetCurve.PointAtEnd);

            // Top: on x = 1500, 4000 from the main curve's point at x = 1500. Clew: 500 from the last adjusted
            // point, the base-to-it direction turned 90 degrees.
            Assert.Equal(1500, curves.CurvePoint.X, 6);
            Near(new Point3d(1500, curves.CurvePoint.Y + 4000, 0), curves.TopPoint);
            Vector3d d = curves.AdjustedPoints[7] - Point3d.Origin;
            d.Unitize();
            Near(curves.AdjustedPoints[7] + new Vector3d(-d.Y, d.X, 0) * 500, curves.ClewPoint);
            Assert.Equal(curves.ClewPoint, c.Params.Output.Single(p => p.Name == "131").VolatileData[0]);

            // Area between main and offset curves (shoelace over both), in millions of square units.
            var outline = Enumerable.Range(0, 2001).Select(i => curves.MainCurve.PointAtNormalizedLength(i / 2000.0))
                .Concat(Enumerable.Range(0, 2001).Select(i => curves.OffsetCurve.PointAtNormalizedLength(1 - i / 2000.0))).ToList();
            double area = Math.Abs(Enumerable.Range(0, outline.Count).Sum(i => outline[i].X * outline[(i + 1) % outline.Count].Y - outline[(i + 1) % outline.Count].X * outline[i].Y)) / 2e6;
            Assert.InRange(area, 20, 30);
            Assert.Equal(area, (double)c.Params.Output.Single(p => p.Name == "142").VolatileData[0], 2);
        }

        [Fact]
        public void ZeroLuffPercentageAddsNoAnchorAndDropsItsEntries()
        {
            var (_, points, curves) = Build(Load("set s 068 number 0 0 50 0", "set s 070 number 10 20 90 30"));

            Assert.Equal(new[] { true, false, false, true, false, true, true }, points.IncludeFlags);
            Assert.Equal(new[] { 9150.0, 9150 - 7650 * 0.5, 1500, 200 }, points.OutputPoints.Select(p => p.X));
            Assert.Equal(0, points.OutputDirections[1].X, 9);
            Distances(new[] { 20.0, 60, 40, 20 }, curves.AnchorPoints, curves.LuffPoints, 1);
            Distances(new[] { 100.0, 600, 2700, 3900, 4000, 4000 }, curves.LuffPoints, curves.AdjustedPoints);
        }

        [Fact]
        public void SolverChainEndsOnTheOffsetEndsAndUsesOnlyValuesOfKeptAnchors()
        {
            var (_, points, curves) = Build(Load());
            int n = curves.AdjustedPoints.Count;
            // As WriteOutputs calls it when a solver value (input 085) is non-zero.
            Func<double[], Plan.LuffCurveSolver> solve = v => new Plan.LuffCurveSolver(new List<bool>(points.IncludeFlags), v.ToList(),
                new List<Point3d>(points.OutputPoints), new List<Vector3d>(points.OutputDirections), curves.AdjustedPoints[0], curves.AdjustedPoints[n - 1], true, new List<Point3d>(curves.ResultPoints));

            Plan.LuffCurveSolver zero = solve(new double[7]), kept = solve(new double[] { 0, 5, 0, 0, 0, 0, 0 }), dropped = solve(new double[] { 0, 0, 5, 0, 0, 0, 0 });
            foreach (var s in new[] { zero, kept })
            {
                Assert.Equal(8, s.CurvePoints.Count);
                Near(curves.AdjustedPoints[0], s.ResultCurve.PointAtStart);
                Near(curves.AdjustedPoints[n - 1], s.ResultCurve.PointAtEnd);
                Assert.True(s.LastPoint.DistanceTo(curves.AdjustedPoints[n - 1]) < 0.2);
                for (int i = 0; i < 5; i++)
                    Assert.Equal(points.OutputPoints[i].X, s.CurvePoints[i + 1].X, 6);
                Assert.Equal(s.CurvePoints.Skip(1).Take(6), s.TrimmedPoints);
            }
            Assert.NotEqual(zero.CurvePoints[1], kept.CurvePoints[1]);
            Assert.Equal(zero.CurvePoints, dropped.CurvePoints);
        }
    }
}
