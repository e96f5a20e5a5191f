/*
 * Builds a label string and an anchor point for one curve object in the active Rhino document.
 * PositionFromDocument places AnchorPoint DropDistance units below the curve's start point in
 * negative Y. BuildLabel joins one formatted piece per stored index.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using App.Resources;

namespace CurveTools
{
    public class LabelBuilder
    {
        public string ObjectGuid;

        public List<int> Indices;

        public Point3d AnchorPoint;

        public string Label;

        private int currentIndex;

        /// <summary>
        /// Not used by any code in this class.
        /// AlignCurvesComponent draws the label text at this height.
        /// </summary>
        public int TextHeight = 40;

        public int DropDistance = 80;

        public LabelBuilder(string objectGuid)
        {
            ObjectGuid = objectGuid;
            Indices = new List<int>();
            AnchorPoint = new Point3d();
        }

        public void AddIndex(int index)
        {
            Indices.Add(index);
        }

        public void PositionFromDocument()
        {
            GeometryBase geometry;
            // Guid.Parse throws on a malformed id, and the cast on the next line requires the
            // object's geometry to be a curve.
            geometry = Rhino.RhinoDoc.ActiveDoc.Objects.FindId(Guid.Parse(ObjectGuid)).Geometry;
            var startPoint = ((Curve)geometry).PointAtStart;
            Point3d dropOffset;
            dropOffset = new Point3d(0, -DropDistance, 0);
            AnchorPoint = startPoint + dropOffset;
        }

        public void BuildLabel(int index)
        {
            // FormatIndex reads currentIndex, so it must be set before the loop.
            currentIndex = index;
            Label = StringTable.GetCachedString279();
            for (int i = 0; i < Indices.Count; i++)
            {
                string part;
                part = FormatIndex(Indices[i]);
                Label = Label + part;
                // A separator follows the second and fourth pieces. For example, five indices give
                // p0 p1 sep p2 p3 sep p4.
                if (i == 1)
                {
                    Label = Label + StringTable.GetCachedString280();
                }
                if (i == 3)
                {
                    Label = Label + StringTable.GetCachedString280();
                }
            }
        }

        private string FormatIndex(int index)
        {
            if (index == currentIndex)
            {
                return StringTable.GetCachedString281();
            }
            // This check comes before the zero case, so with currentIndex 1, index 0 is formatted
            // as the previous index.
            if (index == currentIndex - 1)
            {
                return StringTable.GetCachedString282();
            }
            if (index == 0)
            {
                return StringTable.GetCachedString283();
            }
            // Other indices are shown 1-based, so index 4 appears as 5 between the two strings.
            return StringTable.GetCachedString284() + (index + 1).ToString() + StringTable.GetCachedString285();
        }
    }
}
