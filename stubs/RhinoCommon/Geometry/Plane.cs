// Stand-in for the CAD program's geometry API (Plane), written from the plug-in's calls.

namespace Rhino.Geometry
{
    public partial struct Plane
    {
        public Point3d Origin { get; set; }
        public Vector3d XAxis { get; set; }
        public Vector3d YAxis { get; set; }
        public Vector3d ZAxis { get; set; }

        public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection)
        {
            Vector3d x = xDirection, z = Vector3d.CrossProduct(xDirection, yDirection);
            x.Unitize();
            z.Unitize();
            Vector3d y = Vector3d.CrossProduct(z, x);
            Origin = origin; XAxis = x; YAxis = y; ZAxis = z;
        }

        public Plane(Point3d origin, Vector3d normal)
        {
            Vector3d z = normal;
            z.Unitize();
            Vector3d x = new Vector3d();
            x.PerpendicularTo(z);
            x.Unitize();
            Origin = origin; ZAxis = z; XAxis = x; YAxis = Vector3d.CrossProduct(z, x);
        }

        public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };

        public Vector3d Normal => ZAxis;

        public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

        public bool ClosestParameter(Point3d point, out double s, out double t)
        {
            Vector3d d = point - Origin;
            s = d * XAxis;
            t = d * YAxis;
            return true;
        }

        public Point3d ClosestPoint(Point3d point)
        {
            ClosestParameter(point, out double s, out double t);
            return PointAt(s, t);
        }

        public double DistanceTo(Point3d point) => (point - Origin) * ZAxis;

        public override string ToString() => "Origin=" + Origin + " ZAxis=" + ZAxis;
    }
}
