// Stand-in for the CAD program's geometry API (points and vectors), written from the plug-in's calls.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public partial struct Point3d : IEquatable<Point3d>, IComparable<Point3d>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Point3d(Point3d p) : this(p.X, p.Y, p.Z) { }
        public Point3d(Vector3d v) : this(v.X, v.Y, v.Z) { }

        // The coordinate of an unset point or vector (and the angle of a zero vector).
        internal const double UnsetValue = double.MinValue;

        internal static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);

        public static Point3d Origin => new Point3d(0, 0, 0);
        public static Point3d Unset => new Point3d(UnsetValue, UnsetValue, UnsetValue);
        public bool IsValid => IsValidDouble(X) && IsValidDouble(Y) && IsValidDouble(Z);

        public double this[int i]
        {
            get { return i == 0 ? X : i == 1 ? Y : Z; }
            set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; }
        }

        public double DistanceTo(Point3d other) => (this - other).Length;
        public double DistanceToSquared(Point3d other) => (this - other).SquareLength;

        public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Point3d operator *(Point3d a, double t) => new Point3d(a.X * t, a.Y * t, a.Z * t);
        public static Point3d operator *(double t, Point3d a) => new Point3d(a.X * t, a.Y * t, a.Z * t);
        public static Point3d operator /(Point3d a, double t) => new Point3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);

        public int CompareTo(Point3d other) => X != other.X ? X.CompareTo(other.X) : Y != other.Y ? Y.CompareTo(other.Y) : Z.CompareTo(other.Z);
        public bool Equals(Point3d other) => this == other;
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }

    public partial struct Vector3d : IEquatable<Vector3d>
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public Vector3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
        public Vector3d(Point3d p) : this(p.X, p.Y, p.Z) { }

        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        public static Vector3d YAxis => new Vector3d(0, 1, 0);
        public static Vector3d ZAxis => new Vector3d(0, 0, 1);
        public static Vector3d Zero => new Vector3d(0, 0, 0);
        public static Vector3d Unset => new Vector3d(Point3d.UnsetValue, Point3d.UnsetValue, Point3d.UnsetValue);

        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double SquareLength => X * X + Y * Y + Z * Z;
        public bool IsValid => Point3d.IsValidDouble(X) && Point3d.IsValidDouble(Y) && Point3d.IsValidDouble(Z);
        public bool IsZero => X == 0 && Y == 0 && Z == 0;
        public bool IsTiny(double tolerance = 1e-12) => Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;

        public double this[int i]
        {
            get { return i == 0 ? X : i == 1 ? Y : Z; }
            set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; }
        }

        public bool Unitize()
        {
            double l = Length;
            if (l <= 0 || !IsValid)
                return false;
            X /= l; Y /= l; Z /= l;
            return true;
        }

        public bool Reverse()
        {
            X = -X; Y = -Y; Z = -Z;
            return true;
        }

        // Rotation by angle (radians) about an axis through the origin (Rodrigues).
        public bool Rotate(double angle, Vector3d axis)
        {
            if (!axis.Unitize())
                return false;
            double c = Math.Cos(angle), s = Math.Sin(angle);
            Vector3d v = this;
            this = v * c + CrossProduct(axis, v) * s + axis * ((axis * v) * (1 - c));
            return true;
        }

        public int IsParallelTo(Vector3d other, double angleTolerance)
        {
            double la = Length, lb = other.Length;
            if (la <= 0 || lb <= 0)
                return 0;
            double cos = (this * other) / (la * lb), ct = Math.Cos(angleTolerance);
            return cos >= ct ? 1 : cos <= -ct ? -1 : 0;
        }

        public bool PerpendicularTo(Vector3d other)
        {
            Vector3d p = Math.Abs(other.X) <= Math.Abs(other.Z) && Math.Abs(other.Y) <= Math.Abs(other.Z) ? new Vector3d(0, other.Z, -other.Y) : new Vector3d(other.Y, -other.X, 0);
            this = p;
            return !p.IsZero;
        }

        public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

        // Angle in [0, pi] between two vectors.
        public static double VectorAngle(Vector3d a, Vector3d b)
        {
            double la = a.Length, lb = b.Length;
            if (la <= 0 || lb <= 0)
                return Point3d.UnsetValue;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, (a * b) / (la * lb))));
        }

        // Angle in [0, 2pi) from a to b, measured counter-clockwise about the plane's normal.
        public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
        {
            double ax = a * plane.XAxis, ay = a * plane.YAxis, bx = b * plane.XAxis, by = b * plane.YAxis;
            if ((ax == 0 && ay == 0) || (bx == 0 && by == 0))
                return Point3d.UnsetValue;
            double ang = Math.Atan2(by, bx) - Math.Atan2(ay, ax);
            while (ang < 0) ang += 2 * Math.PI;
            while (ang >= 2 * Math.PI) ang -= 2 * Math.PI;
            return ang;
        }

        public static double VectorAngle(Vector3d a, Vector3d b, Vector3d normal) => VectorAngle(a, b, new Plane(Point3d.Origin, normal));

        public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
        public static Vector3d operator *(Vector3d a, double t) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static Vector3d operator *(double t, Vector3d a) => new Vector3d(a.X * t, a.Y * t, a.Z * t);
        public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        public static Vector3d operator /(Vector3d a, double t) => new Vector3d(a.X / t, a.Y / t, a.Z / t);
        public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
        public static explicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);

        public bool Equals(Vector3d other) => this == other;
        public override bool Equals(object obj) => obj is Vector3d v && this == v;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
    }
}
