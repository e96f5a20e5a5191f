// Stand-in for the CAD program's geometry API (GeometryBase, Point), written from the plug-in's calls.
using System.Collections.Generic;

namespace Rhino.Geometry
{
    public abstract partial class GeometryBase
    {
        private Dictionary<string, string> userStrings = new Dictionary<string, string>();

        // Every point that defines the object; transforms and bounding boxes work on these.
        protected abstract IEnumerable<Point3d> DefiningPoints();
        protected abstract void TransformPoints(Transform xform);
        protected virtual void CopyDeep() { }

        public virtual bool IsValid => true;

        public virtual GeometryBase Duplicate()
        {
            var g = (GeometryBase)MemberwiseClone();
            g.userStrings = new Dictionary<string, string>(userStrings);
            g.CopyDeep();
            return g;
        }

        public virtual bool Transform(Transform xform)
        {
            TransformPoints(xform);
            return true;
        }

        public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
        public bool Translate(double x, double y, double z) => Transform(Geometry.Transform.Translation(x, y, z));
        public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) => Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
        public bool Scale(double scaleFactor) => Transform(Geometry.Transform.Scale(Point3d.Origin, scaleFactor));

        public BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(DefiningPoints());

        public bool SetUserString(string key, string value)
        {
            if (key == null)
                return false;
            if (value == null)
                userStrings.Remove(key);
            else
                userStrings[key] = value;
            return true;
        }

        public string GetUserString(string key) => key != null && userStrings.TryGetValue(key, out string v) ? v : null;
    }

    public partial class Point : GeometryBase
    {
        public Point(Point3d location) { Location = location; }

        public Point3d Location { get; set; }
        public override bool IsValid => Location.IsValid;

        protected override IEnumerable<Point3d> DefiningPoints() { yield return Location; }
        protected override void TransformPoints(Transform xform) { Location = xform * Location; }
    }
}
