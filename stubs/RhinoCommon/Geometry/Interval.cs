// Stand-in for the CAD program's geometry API (Interval), written from the plug-in's calls.
using System;
using System.Globalization;

namespace Rhino.Geometry
{
    public partial struct Interval : IEquatable<Interval>
    {
        public double T0 { get; set; }
        public double T1 { get; set; }

        public Interval(double t0, double t1) { T0 = t0; T1 = t1; }

        public double Length => T1 - T0;
        public double Min => Math.Min(T0, T1);
        public double Max => Math.Max(T0, T1);

        public double this[int i]
        {
            get { return i == 0 ? T0 : T1; }
            set { if (i == 0) T0 = value; else T1 = value; }
        }

        public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);

        public static bool operator ==(Interval a, Interval b) => a.T0 == b.T0 && a.T1 == b.T1;
        public static bool operator !=(Interval a, Interval b) => !(a == b);
        public bool Equals(Interval other) => this == other;
        public override bool Equals(object obj) => obj is Interval i && this == i;
        public override int GetHashCode() => T0.GetHashCode() ^ (T1.GetHashCode() * 397);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1}", T0, T1);
    }
}
