/*
 * Turns a set of picked curves and points into a flat profile drawing: a list of curves and points
 * in the XY plane. The caller fills Curves and Points, calls Initialize to sort them into named
 * roles, then calls BuildProfile. BuildProfile measures each section curve against the base curve.
 * It finds the arc length from the first section and a half-width. BuildOutline then lays these
 * out along the X axis from AnchorPoint. GetProfilePoint places the two profile points on the same
 * axis, so it relies on AnchorPoint having been set by BuildOutline first.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace CurveTools
{
    public class ProfileBuilder
    {
        private int _sectionCount;
        private Curve _baseCurve;
        private Curve _offsetCurve;
        private Curve _startCurve;
        private Curve _endCurve;
        private List<Curve> _sections;
        private Point3d _profileStart;
        private Point3d _profileEnd;
        private Point3d _anchorPoint;
        private Curve _bottomCurve;
        private Curve _topCurve;
        private Curve _closingLine;

        /// <summary>
        /// These four lists start empty rather than null, so Initialize can read the counts of
        /// Curves and Points before the caller has set them.
        /// </summary>
        private List<Curve> _curves = new List<Curve>();
        private List<Point3d> _points = new List<Point3d>();
        private List<Curve> _outlineCurves = new List<Curve>();
        private List<Point3d> _outlinePoints = new List<Point3d>();

        public ProfileBuilder()
        {
        }

        public ProfileBuilder(int sectionCount)
        {
            SectionCount = sectionCount;
        }

        public int SectionCount
        {
            get { return _sectionCount; }
            set { _sectionCount = value; }
        }

        public List<Curve> Curves
        {
            get { return _curves; }
            set { _curves = value; }
        }

        public List<Point3d> Points
        {
            get { return _points; }
            set { _points = value; }
        }

        public Curve BaseCurve
        {
            get { return _baseCurve; }
            private set { _baseCurve = value; }
        }

        public Curve OffsetCurve
        {
            get { return _offsetCurve; }
            private set { _offsetCurve = value; }
        }

        public Curve StartCurve
        {
            get { return _startCurve; }
            private set { _startCurve = value; }
        }

        public Curve EndCurve
        {
            get { return _endCurve; }
            private set { _endCurve = value; }
        }

        public List<Curve> Sections
        {
            get { return _sections; }
            private set { _sections = value; }
        }

        public Point3d ProfileStart
        {
            get { return _profileStart; }
            private set { _profileStart = value; }
        }

        public Point3d ProfileEnd
        {
            get { return _profileEnd; }
            private set { _profileEnd = value; }
        }

        public Point3d AnchorPoint
        {
            get { return _anchorPoint; }
            private set { _anchorPoint = value; }
        }

        public Curve BottomCurve
        {
            get { return _bottomCurve; }
            private set { _bottomCurve = value; }
        }

        public Curve TopCurve
        {
            get { return _topCurve; }
            private set { _topCurve = value; }
        }

        public Curve ClosingLine
        {
            get { return _closingLine; }
            private set { _closingLine = value; }
        }

        public List<Curve> OutlineCurves
        {
            get { return _outlineCurves; }
            private set { _outlineCurves = value; }
        }

        public List<Point3d> OutlinePoints
        {
            get { return _outlinePoints; }
            private set { _outlinePoints = value; }
        }

        public void Initialize()
        {// Separate the boundary and section curves
            // Needs four boundary curves plus SectionCount + 2 section curves. With SectionCount 3
            // that is at least 9 curves. If there are fewer, no roles are assigned and Sections
            // stays null, so BuildProfile would fail on Sections[0].
            if (Curves.Count >= 4 + SectionCount + 2)
            {
                BaseCurve = Curves[0];

                OffsetCurve = Curves[1];

                StartCurve = Curves[2];

                EndCurve = Curves[3];

                Sections = new List<Curve>(SectionCount);
                // Takes SectionCount + 2 entries starting at index 4, so the section list holds
                // two more curves than SectionCount. The first and last of these are the end
                // sections whose widths BuildProfile takes from StartCurve and EndCurve.
                for (int index = 4; index < 4 + SectionCount + 2; index++)
                {
                    Sections.Add(Curves[index]);
                }
            }
            if (Points.Count >= 2)
            {
                ProfileStart = Points[0];

                ProfileEnd = Points[1];
            }
        }

        public void BuildProfile()
        {// Calculate the profile points and curves.

            // Y distance by which the flattened outline is moved below the last base intersection
            // point, passed on to BuildOutline.
            double offset = 1500;
            List<Point3d> basePoints = new List<Point3d>();
            List<double> lengths = new List<double>();
            List<double> widths = new List<double>();

            Point3d startPoint = CurveHelpers.GetCurveIntersectionPoint(Sections[0].Extend(CurveEnd.Both, 10, CurveExtensionStyle.Line), BaseCurve);
            double startParameter;
            // startParameter marks the first section's crossing on the base curve. Every length is
            // measured from here, so the first section gets a length of about 0.
            BaseCurve.ClosestPoint(startPoint, out startParameter);
            for (int index = 0; index < Sections.Count; index++)
            {
                // Get the intersection points of the section curve with the base and offset curves
                Point3d basePoint = CurveHelpers.GetCurveIntersectionPoint(Sections[index].Extend(CurveEnd.Both, 10, CurveExtensionStyle.Line), BaseCurve);
                // Sections are extended by 500 at both ends to reach the offset curve, but only by
                // 10 to reach the base curve. This means the offset curve can lie farther from the
                // section's ends.
                Point3d offsetPoint = CurveHelpers.GetCurveIntersectionPoint(Sections[index].Extend(CurveEnd.Both, 500, CurveExtensionStyle.Line), OffsetCurve);

                // Get the width of each section
                if (index == 0)
                {
                    // The end sections take their width from the length of the start or end curve
                    // instead of measuring to the offset curve.
                    widths.Add(StartCurve.GetLength());
                }

                else if (index == Sections.Count - 1)
                {
                    widths.Add(EndCurve.GetLength());
                }

                else
                {
                    // Each inner width is the straight distance between the section's base and
                    // offset crossings. BuildOutline uses it as a half-width on each side of the
                    // center.
                    double distance = basePoint.DistanceTo(offsetPoint);
                    widths.Add(distance);
                }
                basePoints.Add(basePoint);
                // Get the length along the base curve from the start point to each intersection point.
                double parameter;
                BaseCurve.ClosestPoint(basePoint, out parameter);
                Interval domain = new Interval(startParameter, parameter);
                // Arc length along the base curve from the first section's crossing to this
                // section's crossing. This becomes the section's X distance back from the anchor.
                lengths.Add(BaseCurve.GetLength(domain));
            }
            // Get the profile points and then re-orient them.
            BuildOutline(offset, basePoints, lengths, widths);

            // Runs after BuildOutline because GetProfilePoint offsets from AnchorPoint. The two
            // points are appended after the outline data.
            Point3d firstPoint = GetProfilePoint(startParameter, ProfileStart);
            Point3d secondPoint = GetProfilePoint(startParameter, ProfileEnd);
            OutlinePoints.Add(firstPoint);
            OutlinePoints.Add(secondPoint);
        }

        private Point3d GetProfilePoint(double startParameter, Point3d point)
        {// Get the flattened position of a point measured along the base curve.

            Point3d result = default(Point3d);
            double parameter;
            BaseCurve.ClosestPoint(point, out parameter);
            Interval domain = new Interval(startParameter, parameter);
            double length = BaseCurve.GetLength(domain);

            // Moves the point back from the anchor along -X by its arc length, matching how
            // BuildOutline places section centers.
            result = AnchorPoint + new Point3d(-length, 0, 0);

            return result;
        }

        private void BuildOutline(double offset, List<Point3d> basePoints, List<double> lengths, List<double> widths)
        {// Get the profile points and re-orient them

            // All three lists get one entry per loop pass in BuildProfile, so the counts normally
            // match. If they don't, no outline is built and AnchorPoint is left unchanged.
            if (basePoints.Count == Sections.Count && lengths.Count == Sections.Count && widths.Count == Sections.Count)
            {
                // Example: with the last base point at (50,20,0) and an offset of 1500, corner is
                // (50,-1480,0).
                Point3d corner = basePoints[basePoints.Count - 1] + new Point3d(0, -offset, 0);
                List<Point3d> upperPoints = new List<Point3d>();
                List<Point3d> lowerPoints = new List<Point3d>();

                // Get the profile starting point
                double baseLength = BaseCurve.GetLength();
                // With a base length of 1000 the anchor is (1050,-1480,0). Section lengths 0, 400
                // and 900 then put the centers at x = 1050, 650 and 150.
                Point3d anchor = corner + new Point3d(baseLength, 0, 0);
                AnchorPoint = anchor;

                List<Point3d> centerPoints = new List<Point3d>();
                List<Curve> sectionLines = new List<Curve>();

                for (int index = 0; index < lengths.Count; index++)
                {
                    // Re-orient the section points and build the section lines.
                    Point3d center = anchor + new Point3d(-lengths[index], 0, 0);
                    centerPoints.Add(center);
                    // A width of 100 at center (650,-1480) gives top (650,-1380) and bottom
                    // (650,-1580), so each drawn section line is twice the width long.
                    Point3d top = center + new Point3d(0, widths[index], 0);
                    Point3d bottom = center + new Point3d(0, -widths[index], 0);
                    Curve sectionLine = new LineCurve(top, bottom);
                    sectionLines.Add(sectionLine);

                    upperPoints.Add(top);
                    lowerPoints.Add(bottom);
                }

                // Joins the first and last centers, so it runs along the flattened base curve
                // between the end sections.
                ClosingLine = new LineCurve(centerPoints[0], centerPoints[centerPoints.Count - 1]);
                // Get the upper and lower outline curves.
                TopCurve = Curve.CreateInterpolatedCurve(upperPoints, 3);
                BottomCurve = Curve.CreateInterpolatedCurve(lowerPoints, 3);
                // Replaces OutlineCurves with the new vertical section lines rather than adding to
                // it.
                OutlineCurves = sectionLines;
            }
        }
    }
}
