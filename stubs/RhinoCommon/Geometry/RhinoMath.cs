// Stand-in for the CAD program's math helpers (Rhino.RhinoMath), written from the plug-in's calls.

namespace Rhino
{
    public static partial class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;

        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
    }
}
