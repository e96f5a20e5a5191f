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
        private static GH_Component Solve(bool recalc, params (int Index, double Value)[] sail) => Solve(recalc, "", sail);

        // line, if given, takes the place of the definition's line that sets the same input.
        private static GH_Component Solve(bool recalc, string line, params (int Index, double Value)[] sail)
        {
            var host = new Host(new StringWriter());
            var lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sail.def"))
                .Where(l => !l.StartsWith("solve") && !l.StartsWith("print") && !l.StartsWith("set s 229")).ToList();
            if (line != "")
                lines[lines.FindIndex(l => l.StartsWith(line.Substring(0, 10)))] = line;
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
            // The luff edge turns -5 degrees about its chord: its ends stay, its section point at x 12.8 rises to z 12.8 sin 5.
            List<Point3d> luff = Out<Point3d>(c, 9);
            Assert.Equal(5, luff.Count);
            Assert.True(luff[0].DistanceTo(Point3d.Origin) < 1e-6 && luff[4].DistanceTo(new Point3d(0, 4000, 0)) < 1e-6);
            Assert.Equal(12.8 * Math.Sin(5 * Math.PI / 180), luff[1].Z, 3);
            Assert.Equal(battens, Out<CurveSampler>(c, 13).Select(s => s.Curve));
            List<UnrollInput> seams = Out<UnrollInput>(c, 14);
            Assert.Equal(4, seams.Count);
            Assert.Equal(Out<Curve>(c, 6).Skip(1), seams.Skip(1).Select(s => s.SourceCurve));
            Assert.Equal(new[] { 10.0, 10, 10, 10 }, seams.Select(s => s.Tolerance));
            Assert.Equal(new[] { false, true, false, true }, seams.Select(s => s.Reversed));
        }

        [Fact]
        public void CutoutMissingTheSleeveWarnsAndTheSolveGoesOn()
        {
            // A cutout of 4000 about x 600 holds the whole sleeve: the circle crosses it nowhere.
            GH_Component c = Solve(false, (55, 4000));
            Assert.Empty(Out<Circle>(c, 0));
            Assert.Equal(4, Out<Curve>(c, 6).Count);
            Assert.Equal(GH_RuntimeMessageLevel.Warning, Assert.Single(c.RuntimeMessages).Key);
        }

        [Fact]
        public void BattensAreFittedLuffToLeechAndOffsetsAreFlat()
        {
            // The first profile drawn from its leech end, the luff not turned: the batten still runs from the luff to the leech.
            GH_Component c = Solve(true, "set s 226 curve 0,0,0 -400,50,0 -1000,40,0 -1450,0,0", (0, 0));
            Assert.True(Out<Curve>(c, 7)[0].PointAtEnd.DistanceTo(new Point3d(1460, 800, 0)) < 0.2, "batten end " + Out<Curve>(c, 7)[0].PointAtEnd);
            // Luff section points 10 above the plane: the offsets from them to the flattened batten ends lie flat.
            c = Solve(true, "set s 220 point 12.8,800,10 19.2,2400,10 12.8,3200,10");
            Assert.Equal(3, Out<Vector3d>(c, 12).Count);
            Assert.All(Out<Vector3d>(c, 12), v => Assert.Equal(0, v.Z, 6));
        }

        [Fact]
        public void SamplesFollowTheFittedCurve()
        {
            var sampler = new CurveSampler(new LineCurve(new Line(new Point3d(0, 0, 0), new Point3d(100, 0, 0))));
            sampler.AddSample(0.25, 1);
            sampler.FitCurveBetween(sampler.Curve, new Point3d(0, 0, 0), new Point3d(200, 0, 0));
            sampler.AddSample(0.5, 2);
            Assert.Equal(new[] { 50.0, 100 }, sampler.SamplePoints().Select(p => Math.Round(p.X, 6)));
            Assert.Equal(new[] { 50.0, 100 }, sampler.Entries.Select(e => Math.Round(e.Length, 6)));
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
            // Its samples go to no seam, nor do those of a row 1 with one value, which leaves the luff seam's flags alone.
            c = Solve(true, (131 + 36 + 2, 75), (131 + 36 + 3, 75), (131 + 36 + 4, 0));
            Assert.All(Out<CurveSampler>(c, 13).SelectMany(s => s.Entries), e => Assert.True(e.SeamIndex < 3, "seam " + e.SeamIndex));
            c = Solve(true, (143, 0), (145, 0), (146, 0), (147, 0), (148, 0));
            List<UnrollInput> seams = Out<UnrollInput>(c, 14);
            Assert.Equal(3, seams.Count);
            Assert.True(seams[0].IsPlanar && seams[0].KeepEnds);
            Assert.Single(Out<CurveSampler>(c, 13)[0].Entries, e => e.SeamIndex == 0);
        }

        [Fact]
        public void LuffSeamFromTheFirstBattenAnchorsEachBattenAtItsOwnStation()
        {
            // Luff seam offset 0 at the luff start: the start station misses the seam, the batten stations still pair up.
            List<CurveSampler> all = Out<CurveSampler>(Solve(true), 13), fromFirst = Out<CurveSampler>(Solve(true, (131, 0)), 13);
            Assert.Equal(3, fromFirst.Count);
            for (int i = 0; i < 3; i++)
                Assert.Equal(all[i].Lengths[0], fromFirst[i].Lengths[0], 0);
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
            // Only the start angle set: still straight.
            Assert.IsType<LineCurve>(Out<Curve>(Solve(false, (273, 280)), 6)[3]);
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
