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
            string factors = "50 40 30 20", string angles = "10 20 30 40")
        {
            var host = new Host(new StringWriter());
            var lines = new List<string>
            {
                "component o OffsetCurveComponent", "set o 090 point 0,0,0", "set o 093 point 100,0,0", "set o 152 number 10",
                "set o 105 point " + stations, "set o 107 vector 0,1,0 0,1,0 0,1,0 0,1,0", "set o 154 number " + factors,
                "set o 109 bool " + flags, "set o 177 point 0,0,0 10,0,0 20,0,0 30,0,0",
                "set o 179 point 0,5,0 10,5,0 20,5,0 30,5,0", "set o 181 number " + angles,
            };
            foreach (string name in new[] { "156", "131", "087", "170", "174", "102" })
                lines.Add("set o " + name + " point 0,0,0");
            foreach (string name in new[] { "160", "162", "164", "166", "168", "172" })
                lines.Add("set o " + name + " number 0");
            lines.Add("solve o");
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
        public void FailedOffsetEscapesAsErrorAfterTheProfile(string stations, string flags)
        {
            GH_Component c = Solve(stations, flags);
            Assert.Equal(GH_RuntimeMessageLevel.Error, Assert.Single(c.RuntimeMessages).Key);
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
