// Stand-in for the CAD program's math helpers (Rhino.RhinoMath), written from the plug-in's calls.
using System;

namespace Rhino
{
    public static partial class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385e-8;

        public static bool IsValidDouble(double x) => x != UnsetValue && !double.IsNaN(x) && !double.IsInfinity(x);
        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static double ToDegrees(double radians) => radians * 180.0 / Math.PI;
        public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;
        public static bool EpsilonEquals(double a, double b, double epsilon) => Math.Abs(a - b) <= epsilon;
    }
}
