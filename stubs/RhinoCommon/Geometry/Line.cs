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

        private static Vector3d Unit(Vector3d v) { v.Unitize(); return v; }

        public double Length { get { return From.DistanceTo(To); } set { To = From + UnitTangent * value; } }
        public Vector3d Direction => To - From;
        public Vector3d UnitTangent => Unit(To - From);
        public bool IsValid => From.IsValid && To.IsValid && From != To;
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

        public static bool operator ==(Line a, Line b) => a.From == b.From && a.To == b.To;
        public static bool operator !=(Line a, Line b) => !(a == b);
        public bool Equals(Line other) => this == other;
        public override bool Equals(object obj) => obj is Line l && this == l;
        public override int GetHashCode() => From.GetHashCode() ^ (To.GetHashCode() * 397);
        public override string ToString() => From + "," + To;
    }
}
