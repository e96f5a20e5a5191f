/*
 * Holds the Breps, points, curves and per-item flag lists that describe one patch, and moves part
 * of that geometry in the XY plane. Translate and Rotate change things in place: the second Brep,
 * the side curves, the two caps and the four corners. FirstBrep, the point lists and the other
 * curve lists keep their coordinates. The get/set pairs hand out the private fields by reference.
 */
using System.Collections.Generic;
using Rhino;
using Rhino.Geometry;

namespace CurveTools
{
  public class BrepPatch
  {
    // Brep
    public Brep FirstBrep, SecondBrep;

    // Points
    public List<Point3d> AnchorPoints = new List<Point3d>();
    public Point3d Origin, Start, Center, Offset, CornerA, CornerB, CornerC, CornerD;

    // Curves
    public List<Curve> Boundaries = new List<Curve>(), Guides = new List<Curve>();
    public Curve Spine, Lead, StartCap, EndCap;
    public List<Point3d> EndPoints = new List<Point3d>();
    public List<Curve> SideCurves = new List<Curve>(), CapCurves = new List<Curve>(), Profiles = new List<Curve>();
    public List<Curve> Sections = new List<Curve>(), Edges = new List<Curve>();

    public List<bool> SeamFlags = new List<bool>();
    private List<bool> guideFlags = new List<bool>();
    private int luffEdgeIndex;
    private Curve luffEdge;
    private List<double> weights = new List<double>();
    public List<bool> ClosedFlags = new List<bool>();
    public List<bool> ReversedFlags = new List<bool>();

    public List<Curve> Trims = new List<Curve>();
    public bool IsFirst, IsLast;

    /// <summary>
    /// Shifts by (x, y, 0), so Z never changes. SecondBrep and every SideCurves entry must be
    /// non-null, while a null StartCap or EndCap is skipped.
    /// </summary>
    public void Translate(double x, double y)
    {
      SecondBrep.Translate(x, y, 0);
      for (int i = 0; i < SideCurves.Count; i++)
      {
        SideCurves[i].Translate(x, y, 0);
      }
      if (StartCap != null)
        StartCap.Translate(x, y, 0);
      if (EndCap != null)
        EndCap.Translate(x, y, 0);

      // Corners are value types, so each one is replaced by its sum with the offset. For example,
      // Translate(2, -1) turns a corner at (0, 0, 0) into (2, -1, 0).
      CornerA += new Point3d(x, y, 0);
      CornerB += new Point3d(x, y, 0);
      CornerC += new Point3d(x, y, 0);
      CornerD += new Point3d(x, y, 0);
    }

    /// <summary>
    /// Turns the same items as Translate about the vertical axis through centre. RhinoCommon takes
    /// the angle in radians, counterclockwise seen from +Z.
    /// </summary>
    public void Rotate(double angle, Point3d centre)
    {
      SecondBrep.Rotate(angle, new Vector3d(0, 0, 1), centre);
      for (int i = 0; i < SideCurves.Count; i++)
      {
        SideCurves[i].Rotate(angle, new Vector3d(0, 0, 1), centre);
      }
      if (StartCap != null)
        StartCap.Rotate(angle, new Vector3d(0, 0, 1), centre);
      if (EndCap != null)
        EndCap.Rotate(angle, new Vector3d(0, 0, 1), centre);

      // The corners can't be rotated in place, so the same rotation is built as a matrix and
      // applied to each one. With angle π/2 about the origin, (1, 0, 0) becomes (0, 1, 0).
      Transform transformation = Transform.Rotation(angle, new Vector3d(0, 0, 1), centre);
      CornerC = transformation * CornerC;
      CornerA = transformation * CornerA;
      CornerD = transformation * CornerD;
      CornerB = transformation * CornerB;
    }

    /// <summary>
    /// Returns the stored list itself, so any change the caller makes to it shows up in this patch.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public List<bool> GetGuideFlags()
    {
      return guideFlags;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public void SetGuideFlags(List<bool> value)
    {
      guideFlags = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public int GetLuffEdgeIndex()
    {
      return luffEdgeIndex;
    }
    /// <summary>
    /// The setter is internal, so only code in this assembly can change the index, while any caller
    /// can read it.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal void SetLuffEdgeIndex(int value)
    {
      luffEdgeIndex = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public Curve GetLuffEdge()
    {
      return luffEdge;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public void SetLuffEdge(Curve value)
    {
      luffEdge = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public List<double> GetWeights()
    {
      return weights;
    }
    /// <summary>
    /// Stores the given reference rather than copying the items, so the list stays shared with the
    /// caller.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public void SetWeights(List<double> value)
    {
      weights = value;
    }
  }
}
