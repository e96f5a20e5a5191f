// Stand-in for the CAD program's geometry API (Line), written from the plug-in's calls.
using System;

namespace Rhino.Geometry
{
    public partial struct Line : IEquatable<Line>
    {
        public Point3d From { get; set; }
        public Point3d To { get; set; }

        public Line(Point3d from, Point3d to) { From = from; To = to; }
        public Line(Point3d start, Vector3d span) : this(start, start + span) { }
        public Line(Point3d start, Vector3d direction, double length) : this(start, start + Unit(direction) * length) { }
        public Line(double x0, double y0, double z0, double x1, double y1, double z1) : this(new Point3d(x0, y0, z0), new Point3d(x1, y1, z1)) { }

        private static Vector3d Unit(Vector3d v) { v.Unitize(); return v; }

        public double Length { get { return From.DistanceTo(To); } set { To = From + UnitTangent * value; } }
        public Vector3d Direction => To - From;
        public Vector3d UnitTangent => Unit(To - From);
        public bool IsValid => From.IsValid && To.IsValid && From != To;
        public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });
        public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);

        public Point3d PointAt(double t) => From + (To - From) * t;

        public double ClosestParameter(Point3d point)
        {
            Vector3d d = To - From;
            double l2 = d.SquareLength;
            return l2 <= 0 ? 0 : ((point - From) * d) / l2;
        }

        public Point3d ClosestPoint(Point3d point, bool limitToFiniteSegment)
        {
            double t = ClosestParameter(point);
            if (limitToFiniteSegment)
                t = Math.Max(0, Math.Min(1, t));
            return PointAt(t);
        }

        public double DistanceTo(Point3d point, bool limitToFiniteSegment) => point.DistanceTo(ClosestPoint(point, limitToFiniteSegment));
        public double MinimumDistanceTo(Point3d point) => DistanceTo(point, true);

        public bool Extend(double startLength, double endLength)
        {
            Vector3d u = UnitTangent;
            if (u.IsZero)
                return false;
            Point3d a = From - u * startLength, b = To + u * endLength;
            From = a;
            To = b;
            return true;
        }

        public void Flip() { Point3d t = From; From = To; To = t; }
        public bool Transform(Transform xform) { From = xform * From; To = xform * To; return true; }
        public NurbsCurve ToNurbsCurve() => new NurbsCurve(new[] { From, To });

        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public bool Equals(Line other) => this == other;
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 397);
        public override string ToString() => From + "," + To;
    }
}
