using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CurveTools;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Start;
using Xunit;

namespace Tests
{
    // start/sail.def: luff along Y, battens at y 800, 2400 and 3200 (the station at 1600 has no batten).
    public class SailTests
    {
        private static GH_Component Solve(bool recalc, params (int Index, double Value)[] sail)
        {
            var host = new Host(new StringWriter());
            var lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sail.def"))
                .Where(l => !l.StartsWith("solve") && !l.StartsWith("print") && !l.StartsWith("set s 229")).ToList();
            int i = lines.FindIndex(l => l.StartsWith("set s 231"));
            string[] n = lines[i].Split(' ');
            foreach (var (index, value) in sail)
                n[4 + index] = value.ToString(CultureInfo.InvariantCulture);
            lines[i] = string.Join(" ", n);
            host.Run(lines.Concat(new[] { "set s 229 bool " + recalc, "solve s" }));
            return host.Components["s"];
        }

        private static List<T> Out<T>(GH_Component c, int index) => c.Params.Output[index].VolatileData.Cast<T>().ToList();

        [Fact]
        public void CutoutSeamsThenBattensRotatedLuffAndListsComeFromTheInput()
        {
            GH_Component c = Solve(false);
            Circle circle = Out<Circle>(c, 0).Single();
            Assert.True(circle.Center.DistanceTo(new Point3d(600, -60, 0)) < 0.5 && circle.Radius == 30);
            foreach (Point3d p in new[] { Out<Point3d>(c, 1).Single(), Out<Point3d>(c, 2).Single() })
                Assert.True(Math.Abs(p.DistanceTo(circle.Center) - 30) < 0.5 && Math.Abs(p.X - 600) > 25);
            Assert.Equal(4, Out<Curve>(c, 6).Count);
            Assert.Empty(Out<CurveSampler>(c, 13));

            c = Solve(true);
            var ends = new[] { new Point3d(1460, 800, 0), new Point3d(780, 2400, 0), new Point3d(440, 3200, 0) };
            List<Curve> battens = Out<Curve>(c, 7);
            Assert.Equal(3, battens.Count);
            for (int i = 0; i < 3; i++)
                Assert.True(Out<Point3d>(c, 11)[i].DistanceTo(ends[i]) < 0.2, "batten end " + Out<Point3d>(c, 11)[i]);
            // The luff edge turns -5 degrees about its chord: its section point at x 12.8 rises to z 12.8 sin 5.
            Assert.Equal(12.8 * Math.Sin(5 * Math.PI / 180), Out<Point3d>(c, 9)[0].Z, 3);
            Assert.Equal(battens, Out<CurveSampler>(c, 13).Select(s => s.Curve));
            List<UnrollInput> seams = Out<UnrollInput>(c, 14);
            Assert.Equal(4, seams.Count);
            Assert.Equal(Out<Curve>(c, 6).Skip(1), seams.Skip(1).Select(s => s.SourceCurve));
            Assert.Equal(new[] { 10.0, 10, 10, 10 }, seams.Select(s => s.Tolerance));
            Assert.Equal(new[] { false, true, false, true }, seams.Select(s => s.Reversed));
        }

        [Fact]
        public void SeamValuesAtMissingBattensAreDropped()
        {
            // Row 1 has 25 at all six stations, the missing batten's too: five points, none at y 1600.
            List<Point3d> all = Out<Point3d>(Solve(false), 4), points = all.Skip(5).Take(5).ToList();
            Assert.Equal(new[] { 800.0, 2400, 3200 }, points.Skip(1).Take(3).Select(p => Math.Round(p.Y, 3)));
            Assert.Equal(all[1].X + 0.25 * (1460 - all[1].X), points[1].X, 6);
            // Row 3 with values only at the missing batten and one real one makes no seam.
            GH_Component c = Solve(false, (131 + 36 + 2, 75), (131 + 36 + 3, 75), (131 + 36 + 4, 0));
            Assert.Equal(3, Out<Curve>(c, 6).Count);
        }

        [Fact]
        public void UnsetTangentsGiveStraightSeamsAndSetOnesBendThem()
        {
            Curve line = Out<Curve>(Solve(false), 6)[3];
            Assert.IsType<LineCurve>(line);
            Curve bent = Out<Curve>(Solve(false, (273, 280), (274, 260)), 6)[3];
            Assert.Equal(3, bent.Degree);
            Vector3d t = bent.TangentAtStart;
            Assert.True(t.IsParallelTo(new Vector3d(-Math.Cos(280 * Math.PI / 180), -Math.Sin(280 * Math.PI / 180), 0), 0.05) == 1, "tangent " + t);
            Assert.True(bent.GetLength() > line.GetLength() + 1);
        }

        [Fact]
        public void AttributeOneIsAPolylineOthersAFittedDegree()
        {
            GH_Component c = Solve(true);
            List<Curve> curves = Out<Curve>(c, 6);
            Assert.Equal(3, curves[0].Degree);
            Assert.IsType<PolylineCurve>(curves[2]);
            Assert.Equal(new[] { 3, 5, 1 }, Out<UnrollInput>(c, 14).Take(3).Select(s => s.Divisions));
            // Row 1 unset (-1000) without tangents: degree 5.
            Assert.Equal(5, Out<Curve>(Solve(false, (269, -1000), (270, -1000)), 6)[1].Degree);
            // A negative luff attribute fits that degree, then the seam becomes a polyline through the projected points.
            c = Solve(true, (91, -3));
            Assert.IsType<PolylineCurve>(Out<Curve>(c, 6)[0]);
            Assert.Equal(1, Out<UnrollInput>(c, 14)[0].Divisions);
        }
    }
}
