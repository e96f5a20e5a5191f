using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Start;
using Xunit;

namespace Tests
{
    public class OffsetTests
    {
        // Base line (0,0,0)-(100,0,0), thickness 10 %, stations at y = -50 pointing +Y (as start/offset.def).
        private static GH_Component Solve(string stations = "90,-50,0 60,-50,0 30,-50,0 0,-50,0", string flags = "true true true true",
            string factors = "50 40 30 20", string angles = "10 20 30 40", string distances = "20 10", string percentages = "50 25")
        {
            var host = new Host(new StringWriter());
            var lines = new List<string>
            {
                "component o OffsetCurveComponent", "set o 090 point 0,0,0", "set o 093 point 100,0,0", "set o 152 number 10",
                "set o 105 point " + stations, "set o 107 vector 0,1,0 0,1,0 0,1,0 0,1,0", "set o 154 number " + factors,
                "set o 109 bool " + flags, "set o 177 point 0,0,0 10,0,0 20,0,0 30,0,0",
                "set o 179 point 0,5,0 10,5,0 20,5,0 30,5,0", "set o 181 number " + angles,
            };
            // Segment stage as in start/offset.def.
            lines.AddRange(new[]
            {
                "set o 168 number 10 12 14", "set o 172 number 0 30 0", "set o 160 number " + distances, "set o 162 number " + percentages,
                "set o 164 number 0 10", "set o 166 number 0 -10", "set o 102 point 100,30,0 0,30,0", "set o 174 point 95,25,0",
                "set o 170 point 20,20,0", "set o 156 point 10,10,0", "set o 087 point 5,0,0", "set o 131 point 40,40,0", "solve o",
            });
            host.Run(lines);
            return host.Components["o"];
        }

        private static List<T> Output<T>(GH_Component c, int index) => c.Params.Output[index].VolatileData.Cast<T>().ToList();

        private static void Near(double x, double y, Point3d p) => Assert.True(p.DistanceTo(new Point3d(x, y, 0)) < 1e-3, $"expected ({x}, {y}), got {p}");

        [Fact]
        public void StartSolvesOffsetChainAndProfile()
        {
            GH_Component c = Solve();
            Assert.Empty(c.RuntimeMessages);
            // Head: first ray hits (90,0), shifted 10 to the far side. Station 30 (factor 40) sits on the
            // chord head-(0,0) plus 40 % of that chord; station 60 (factor 50) on the line head-first point.
            List<Point3d> chain = Output<Point3d>(c, 0);
            Assert.Equal(3, chain.Count);
            Near(90, 10, chain[0]);
            double d1 = Math.Sqrt(8200) * 0.4;
            Near(30, 10.0 / 3 + d1, chain[2]);
            Near(60, 10 + (10.0 / 3 + d1 - 10) / 2 + chain[0].DistanceTo(chain[2]) * 0.5, chain[1]);
            Assert.Equal(4, Output<Point3d>(c, 8).Count);
            Assert.Equal(4, Output<Point3d>(c, 9).Count);
            Assert.Equal(4, Output<Line>(c, 10).Count);

            // Segments: across each chain point, (0,1,0) turned by its angle, half its width over the cosine each side.
            List<Point3d> outer = Output<Point3d>(c, 6), inner = Output<Point3d>(c, 7);
            double[] widths = { 10, 12, 14 }, turns = { 0, 30, 0 };
            for (int i = 0; i < 3; i++)
            {
                double a = turns[i] * Math.PI / 180, half = widths[i] / 2 / Math.Cos(a);
                Near(chain[i].X + half * Math.Cos(a), chain[i].Y + half * Math.Sin(a), outer[i]);
                Near(chain[i].X - half * Math.Cos(a), chain[i].Y - half * Math.Sin(a), inner[i]);
            }
            // The polyline: first source point, middle points, start, mid, end, last source point.
            List<Point3d> polyline = Output<Point3d>(c, 3);
            Assert.Equal(new[] { new Point3d(100, 30, 0), new Point3d(95, 25, 0), new Point3d(20, 20, 0), new Point3d(10, 10, 0), new Point3d(5, 0, 0), new Point3d(0, 30, 0) }, polyline);
            Assert.Equal(polyline.Skip(1).Take(3), Output<Point3d>(c, 4));
            List<Vector3d> vectors = Output<Vector3d>(c, 5);
            Assert.Equal(5, vectors.Count);
            Assert.True((vectors[3] - new Vector3d(Math.Sqrt(0.5), Math.Sqrt(0.5), 0)).Length < 1e-9);
            // The head's segment only starts them: a curve from the first source point, then from each inner
            // point, to the next segment's outer point, each followed by the line across that segment.
            List<Curve> curves = Output<Curve>(c, 2);
            Assert.Equal(4, curves.Count);
            for (int k = 0; k < 2; k++)
            {
                Point3d from = k == 0 ? polyline[0] : inner[k];
                Assert.True(curves[2 * k].PointAtStart.DistanceTo(from) < 1e-3 && curves[2 * k].PointAtEnd.DistanceTo(outer[k + 1]) < 1e-3);
                Assert.True(curves[2 * k].GetLength() > from.DistanceTo(outer[k + 1]));
                Assert.True(curves[2 * k + 1].PointAtStart.DistanceTo(outer[k + 1]) < 1e-3 && curves[2 * k + 1].PointAtEnd.DistanceTo(inner[k + 1]) < 1e-3);
            }
            // Segment points: each curve's start and its middle point (50 % along, 20 % across to the right),
            // then the end and last source point.
            List<Point3d> segmentPoints = Output<Point3d>(c, 1);
            Assert.Equal(6, segmentPoints.Count);
            Vector3d chord = outer[1] - polyline[0];
            Point3d middle = polyline[0] + chord * (0.5 + 0.0001 / chord.Length) + new Vector3d(chord.Y, -chord.X, 0) * (0.2 + 0.0001 / chord.Length);
            Near(middle.X, middle.Y, segmentPoints[1]);
            Assert.Equal(inner[1], segmentPoints[2]);
            Assert.Equal(polyline.Skip(4), segmentPoints.Skip(4));
        }

        [Fact]
        public void SegmentValuesFollowTheStationFlagsAfterTheAlwaysKeptFirst()
        {
            // With the first station's flag false, the second distance and percentage are dropped.
            List<Point3d> expected = Output<Point3d>(Solve(), 1);
            Assert.Equal(expected, Output<Point3d>(Solve(flags: "false true true true", distances: "20 99 10", percentages: "50 99 25"), 1));
        }

        [Fact]
        public void FactorKGoesToInteriorStationKPlusOneAndLaterStepsUseTheFirstPoint()
        {
            // Factors 2 and 3 are never used; station 30 gets factor 1 (0), station 60 factor 0 (50 %).
            List<Point3d> chain = Output<Point3d>(Solve(factors: "50 0 99 99"), 0);
            Near(30, 10.0 / 3, chain[2]);
            Near(60, 20.0 / 3 + 0.5 * Math.Sqrt(3600 + 400.0 / 9), chain[1]);
        }

        [Theory]
        [InlineData("150,-50,0 60,-50,0 30,-50,0 0,-50,0", "true true true true")] // first ray misses the base line
        [InlineData("90,-50,0 60,-50,0 30,-50,0 0,-50,0", "true true false true")] // too few factors kept
        public void FailedOffsetGivesTheOffsetWarningAfterTheProfile(string stations, string flags)
        {
            GH_Component c = Solve(stations, flags);
            Assert.Equal(new KeyValuePair<GH_RuntimeMessageLevel, string>(GH_RuntimeMessageLevel.Warning, "203"), Assert.Single(c.RuntimeMessages));
            Assert.Empty(c.Params.Output[0].VolatileData);
            Assert.Equal(4, Output<Point3d>(c, 8).Count);
        }

        [Theory]
        [InlineData("true true true true", "10 20 30 40", new[] { 0.0, 10, 30, 60 })]
        [InlineData("false true true true", "10 20 30 40", new[] { 0.0, 10, 40, 80 })] // flag k keeps angle k+1
        [InlineData("true true true true", "0 0 0 0", new[] { 0.0, 0, 0, 0 })]
        public void ProfileTurnsAccumulateAndNormalsPointLeft(string flags, string angles, double[] turns)
        {
            GH_Component c = Solve(flags: flags, angles: angles);
            List<Point3d> inner = Output<Point3d>(c, 8), outer = Output<Point3d>(c, 9);
            List<Line> normals = Output<Line>(c, 10);
            var p = new Point3d(0, 0, 0);
            for (int k = 0; k < 4; k++)
            {
                double a = turns[k] * Math.PI / 180;
                if (k > 0)
                    p += new Vector3d(10 * Math.Cos(a), 10 * Math.Sin(a), 0);
                Near(p.X, p.Y, inner[k]);
                Near(p.X - 5 * Math.Sin(a), p.Y + 5 * Math.Cos(a), outer[k]);
                Assert.Equal(inner[k], normals[k].From);
                Assert.Equal(40, normals[k].Length, 6);
                Vector3d travel = inner[Math.Min(k + 1, 3)] - inner[Math.Max(k - 1, 0)];
                Assert.True(Vector3d.CrossProduct(travel, normals[k].Direction).Z > 0);
            }
        }
    }
}
