/*
 * Carries a validity flag, translation vector, angle and center point together.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace CurveTools
{
    public struct PoseSample
    {
        /// <summary>
        /// False in a default instance.
        /// </summary>
        public bool IsValid;
        public Vector3d Translation;
        public double Angle;
        public Point3d Center;
    }
}
