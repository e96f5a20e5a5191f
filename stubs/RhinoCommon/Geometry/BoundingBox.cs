// Stand-in for the CAD program's geometry API (BoundingBox), written from the plug-in's calls.
using System;
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public partial struct BoundingBox
    {
        public Point3d Min { get; set; }
        public Point3d Max { get; set; }

        public BoundingBox(Point3d min, Point3d max) { Min = min; Max = max; }

        public BoundingBox(IEnumerable<Point3d> points)
        {
            this = Empty;
            foreach (Point3d p in points)
                Union(p);
        }

        public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
        public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
        public Point3d Center => 0.5 * (Min + Max);
        public Vector3d Diagonal => Max - Min;

        public void Union(Point3d p)
        {
            if (!p.IsValid)
                return;
            if (!IsValid)
            {
                Min = p;
                Max = p;
                return;
            }
            Min = new Point3d(Math.Min(Min.X, p.X), Math.Min(Min.Y, p.Y), Math.Min(Min.Z, p.Z));
            Max = new Point3d(Math.Max(Max.X, p.X), Math.Max(Max.Y, p.Y), Math.Max(Max.Z, p.Z));
        }

        public Point3d PointAt(double tx, double ty, double tz) => new Point3d(Min.X + tx * (Max.X - Min.X), Min.Y + ty * (Max.Y - Min.Y), Min.Z + tz * (Max.Z - Min.Z));

        public Point3d ClosestPoint(Point3d p) => new Point3d(Math.Max(Min.X, Math.Min(Max.X, p.X)), Math.Max(Min.Y, Math.Min(Max.Y, p.Y)), Math.Max(Min.Z, Math.Min(Max.Z, p.Z)));

        public void Inflate(double amount)
        {
            if (!IsValid)
                return;
            Min -= new Vector3d(amount, amount, amount);
            Max += new Vector3d(amount, amount, amount);
        }

        public override string ToString() => Min + " - " + Max;
    }
}
