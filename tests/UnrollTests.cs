using System.Collections.Generic;
using System.Linq;
using CurveTools;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    // The native unroll library (stubs/native/unroll.c) through UnrollApi, as SailPanelComponent and the offsetting callers reach it.
    public class UnrollTests
    {
        private static Curve Spline(params double[] v) => Curve.CreateInterpolatedCurve(Enumerable.Range(0, v.Length / 3).Select(i => new Point3d(v[3 * i], v[3 * i + 1], v[3 * i + 2])), 3);

        private static readonly Curve A = Spline(0, 0, 0, 5, 0, 0.6, 10, 0, 0), B = Spline(0, 6, 0.3, 5, 6, 1.0, 10, 6, 0.2);

        private static Brep Loft()
        {
            UnrollApi.LoftCurves(new List<Curve> { A, B }, out List<Brep> lofts);
            return Assert.Single(lofts);
        }

        private static Brep Unroll(out Brep panel, out List<Curve> edges, out List<Curve> flatEdges, out List<Point3d> points, out List<Point3d> flatPoints)
        {
            panel = Loft();
            Curve back = B.DuplicateCurve();
            back.Reverse();
            edges = new List<Curve> { A, new LineCurve(A.PointAtEnd, B.PointAtEnd), back, new LineCurve(B.PointAtStart, A.PointAtStart) };
            points = new List<Point3d> { A.PointAtStart, A.PointAtEnd, B.PointAtEnd, B.PointAtStart, A.PointAtNormalizedLength(0.5) };
            UnrollApi.UnrollSurfaceAIO(panel, edges, points, 0.001, out flatEdges, out Brep flat, out flatPoints);
            return flat;
        }

        [Fact]
        public void NativeLoftRunsTheCurvesAlongVAsTheManagedLoftAndLiesFlatWithItsArea()
        {
            Brep flat = Unroll(out Brep panel, out _, out _, out _, out _);
            Brep managed = Brep.CreateFromLoft(new[] { A, B }, Point3d.Unset, Point3d.Unset, LoftType.Normal, false)[0];
            for (double u = 0; u <= 1; u += 0.25)
                for (double v = 0; v <= 1; v += 0.125)
                    Assert.True(panel.Faces[0].PointAt(u, v).DistanceTo(managed.Faces[0].PointAt(u, v)) < 1e-9);
            Assert.True(panel.Faces[0].PointAt(0, 1).DistanceTo(A.PointAtEnd) < 1e-9 && panel.Faces[0].PointAt(1, 0).DistanceTo(B.PointAtStart) < 1e-9);
            Assert.Equal(1, panel.Faces[0].Extend(IsoStatus.North, 1, true).PointAt(0, 1).DistanceTo(A.PointAtEnd), 9);
            double area = AreaMassProperties.Compute(panel).Area;
            Assert.Equal(AreaMassProperties.Compute(managed).Area, area, 9);
            BoundingBox box = flat.GetBoundingBox(true);
            Assert.True(box.Min.Z == 0 && box.Max.Z == 0 && box.Diagonal.Length > 11);
            Assert.Equal(area, AreaMassProperties.Compute(flat).Area, 3);
        }

        [Fact]
        public void CurvesAndPointsMapOntoTheFlatPanelInOrder()
        {
            Unroll(out _, out List<Curve> edges, out List<Curve> flatEdges, out List<Point3d> points, out List<Point3d> flatPoints);
            Assert.Equal(edges.Count, flatEdges.Count);
            Assert.Equal(points.Count, flatPoints.Count);
            for (int i = 0; i < edges.Count; i++)
            {
                Assert.Equal(edges[i].GetLength(), flatEdges[i].GetLength(), 2);
                Assert.True(flatEdges[i].PointAtStart.DistanceTo(flatPoints[i]) < 1e-6 && flatEdges[i].PointAtEnd.DistanceTo(flatPoints[(i + 1) % 4]) < 1e-6);
            }
            Assert.Equal(flatEdges[0].GetLength() / 2, flatEdges[0].ClosestPoint(flatPoints[4], out double t) ? flatEdges[0].GetLength(new Interval(0, t)) : 0, 2);
        }

        [Fact]
        public void TrimmedPanelUnrollsToItsRegionOnly()
        {
            Brep cutter = Surface.CreateExtrusion(new LineCurve(new Point3d(3, -1, -5), new Point3d(8, 7, -5)), new Vector3d(0, 0, 10)).ToBrep();
            Brep piece = Loft().Split(cutter, 0.001).OrderBy(b => AreaMassProperties.Compute(b).Area).First();
            List<Curve> outline = piece.DuplicateNakedEdgeCurves(true, true).ToList();
            var corners = outline.Select(c => c.PointAtStart).ToList();
            UnrollApi.UnrollSurfaceAIO(piece, outline, corners, 0.001, out List<Curve> flatOutline, out Brep flat, out List<Point3d> flatCorners);
            double area = AreaMassProperties.Compute(piece).Area;
            Assert.True(area < 0.5 * AreaMassProperties.Compute(Loft()).Area);
            Assert.Equal(area, AreaMassProperties.Compute(flat).Area, 3);
            Curve[] flatNaked = flat.DuplicateNakedEdgeCurves(true, true);
            Assert.Equal(outline.Sum(c => c.GetLength()), flatNaked.Sum(c => c.GetLength()), 3);
            for (int i = 0; i < outline.Count; i++)
            {
                Assert.Equal(outline[i].GetLength(), flatOutline[i].GetLength(), 3);
                Assert.True(flatOutline[i].PointAtStart.DistanceTo(flatCorners[i]) < 1e-6);
                foreach (Point3d p in Enumerable.Range(0, 11).Select(k => flatOutline[i].PointAtNormalizedLength(k / 10.0)))
                    Assert.True(flatNaked.Min(c => c.ClosestPoint(p, out double t) ? c.PointAt(t).DistanceTo(p) : 1) < 1e-6);
            }
        }

        [Fact]
        public void OffsetMovesBySignedDistanceToTheRight()
        {
            var square = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(10, 0, 0), new Point3d(10, 10, 0), new Point3d(0, 10, 0), new Point3d(0, 0, 0) });
            foreach (double d in new[] { 2.0, -2.0 })
            {
                UnrollApi.OffsetCurves(square, out List<Curve> offsets, 0.01, d);
                Curve offset = Assert.Single(offsets);
                BoundingBox box = offset.GetBoundingBox(true);
                Assert.True(offset.IsClosed && box.Min.DistanceTo(new Point3d(-d, -d, 0)) < 1e-9 && box.Max.DistanceTo(new Point3d(10 + d, 10 + d, 0)) < 1e-9);
                Assert.Equal(4 * (10 + 2 * d), offset.GetLength(), 9);
            }
            UnrollApi.OffsetCurves(new LineCurve(new Point3d(0, 0, 0), new Point3d(10, 0, 0)), out List<Curve> line, 0.01, 3);
            Assert.True(line[0].PointAtStart.DistanceTo(new Point3d(0, -3, 0)) < 1e-9 && line[0].PointAtEnd.DistanceTo(new Point3d(10, -3, 0)) < 1e-9);
        }
    }
}
