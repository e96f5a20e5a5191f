// Stand-in for the CAD program's point list (Rhino.Collections.Point3dList), written from the plug-in's calls.
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.Collections
{
    public partial class Point3dList : List<Point3d>
    {
        public Point3dList() { }

        public int ClosestIndex(Point3d point)
        {
            int best = -1;
            double bd = double.MaxValue;
            for (int i = 0; i < Count; i++)
            {
                double d = this[i].DistanceToSquared(point);
                if (d < bd)
                {
                    bd = d;
                    best = i;
                }
            }
            return best;
        }
    }
}
