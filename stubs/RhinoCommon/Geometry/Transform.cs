// Stand-in for the CAD program's geometry API (Transform, a 4x4 matrix), written from the plug-in's calls.
using System;

namespace Rhino.Geometry
{
    public partial struct Transform
    {
        private double[,] m;

        private double[,] M => m ?? (m = new double[4, 4] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } });

        public Transform(double diagonal)
        {
            m = new double[4, 4];
            for (int i = 0; i < 4; i++)
                m[i, i] = diagonal;
        }

        public static Transform Translation(Vector3d motion) => Translation(motion.X, motion.Y, motion.Z);

        public static Transform Translation(double dx, double dy, double dz)
        {
            var t = new Transform(1.0);
            t.m[0, 3] = dx; t.m[1, 3] = dy; t.m[2, 3] = dz;
            return t;
        }

        public static Transform Rotation(double angle, Vector3d axis, Point3d center)
        {
            // A zero axis gives no rotation (the identity), as Vector3d.Rotate leaves the vector as it is.
            if (!axis.Unitize())
                return new Transform(1.0);
            double c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c, x = axis.X, y = axis.Y, z = axis.Z;
            var r = new Transform(1.0);
            r.m[0, 0] = t * x * x + c; r.m[0, 1] = t * x * y - s * z; r.m[0, 2] = t * x * z + s * y;
            r.m[1, 0] = t * x * y + s * z; r.m[1, 1] = t * y * y + c; r.m[1, 2] = t * y * z - s * x;
            r.m[2, 0] = t * x * z - s * y; r.m[2, 1] = t * y * z + s * x; r.m[2, 2] = t * z * z + c;
            return Translation(center.X, center.Y, center.Z) * r * Translation(-center.X, -center.Y, -center.Z);
        }

        public static Transform Rotation(double sinAngle, double cosAngle, Vector3d axis, Point3d center) => Rotation(Math.Atan2(sinAngle, cosAngle), axis, center);

        public static Transform Scale(Point3d anchor, double factor)
        {
            var s = new Transform(1.0);
            for (int i = 0; i < 3; i++)
            {
                s.m[i, i] = factor;
                s.m[i, 3] = anchor[i] * (1 - factor);
            }
            return s;
        }

        public static Transform PlanarProjection(Plane plane)
        {
            var p = new Transform(1.0);
            Vector3d n = plane.ZAxis;
            n.Unitize();
            double d = (Vector3d)plane.Origin * n;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                    p.m[i, j] = (i == j ? 1 : 0) - n[i] * n[j];
                p.m[i, 3] = d * n[i];
            }
            return p;
        }

        public static Transform operator *(Transform a, Transform b)
        {
            var r = new Transform(0.0);
            double[,] am = a.M, bm = b.M;
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r.m[i, j] += am[i, k] * bm[k, j];
            return r;
        }

        public static Point3d operator *(Transform t, Point3d p)
        {
            double[,] a = t.M;
            double w = a[3, 0] * p.X + a[3, 1] * p.Y + a[3, 2] * p.Z + a[3, 3];
            if (w == 0)
                w = 1;
            return new Point3d((a[0, 0] * p.X + a[0, 1] * p.Y + a[0, 2] * p.Z + a[0, 3]) / w,
                               (a[1, 0] * p.X + a[1, 1] * p.Y + a[1, 2] * p.Z + a[1, 3]) / w,
                               (a[2, 0] * p.X + a[2, 1] * p.Y + a[2, 2] * p.Z + a[2, 3]) / w);
        }
    }
}
