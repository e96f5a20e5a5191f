using Grasshopper.Kernel;
using Rhino.Geometry;

namespace CurveTools
{
    /// <summary>
    /// Default instance has zero length and seam index zero; fields carry no range checks.
    /// </summary>
    public struct Spacing
    {
        public double Length;
        public int SeamIndex;
    }
}
