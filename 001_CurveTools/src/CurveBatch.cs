using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System.Drawing;
using Rhino.DocObjects;

namespace CurveTools
    {
    /// <summary>
    /// Holds a list of curve items and the offset curves built from document objects, and adds
    /// those curves to the active Rhino document.
    /// </summary>
    public class CurveBatch
        {
        private List<CurveItem> edges = new List<CurveItem>();
        private List<string> ids = new List<string>();
        private List<bool> flags = new List<bool>();
        private double offset;
        private List<Curve> crvs = new List<Curve>();

        public List<CurveItem> Items
            {
            get { return edges; }
            set { edges = value; }
            }

        public List<string> Ids
            {
            get { return ids; }
            set { ids = value; }
            }
        public List<bool> Flags
            {
            get { return flags; }
            set { flags = value; }
            }

        public double Offset
            {
            get { return offset; }
            set { offset = value; }
            }



        public List<Curve> Curves
            {
            get { return crvs; }
            set { crvs = value; }
            }

        public CurveBatch(List<CurveItem> edgeList)
            {
            this.Items = edgeList;
            }

        public CurveBatch()
            {

            }

        /// <summary>
        /// Rebuilds Curves from scratch on every call. Only directions[0] and directions[1] are
        /// read, so the list needs at least two entries; they choose the positive and negative side
        /// for every id alike.
        /// </summary>
        public void LoadCurves(List<string> objRef, List<bool> directions, double distance)
            {
            this.Curves = new List<Curve>();
            for (int m = 0; m < objRef.Count; m++)
                {
                //I have to get these curves from rhino onject directly via their GUIDs.
                Curve c = FindCurve(objRef[m]);
                // Ids that fail to parse, are not found, or do not hold a curve give null and are
                // skipped, so Curves can be shorter than objRef.
                if (c != null)
                    {
                    List<Curve> offset = OffsetCurve(c, directions[0], directions[1], distance);
                    Curves.AddRange(offset);
                    }

                }
            }

        /// <summary>
        /// Returns null on any failure, since every exception from the lookup or the cast is
        /// swallowed.
        /// </summary>
        private Curve FindCurve(string id)
            {

            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
            Curve c = null;
            try
                {
                c = (Curve)activeDoc.Objects.FindId(Guid.Parse(id)).Geometry;
                }
            catch
                {

                }
            return c;
            }

        /// <summary>
        /// Returns offsets to one side, both sides or neither; with both flags false the list is
        /// empty. The input curve is changed in place before offsetting.
        /// </summary>
        public List<Curve> OffsetCurve(Curve c, bool positive, bool negative, double distance)
            {
            List<Curve> JointOffset = new List<Curve>();
            // Short segments are removed from the caller's curve itself, not from a copy.
            c.RemoveShortSegments(1.000);
            if (positive)
                {
                //Positive Region
                List<Curve> offsets;
                UnrollApi.OffsetCurves(c, out offsets, 0.01, distance);
                JointOffset.AddRange(offsets);
                }
            if (negative)
                {
                //negative:
                List<Curve> negativeOffset;
                // The negative side is the same offset call with distance negated, so distance = 5 gives
                // offsets at +5 and -5.
                UnrollApi.OffsetCurves(c, out negativeOffset, 0.01, -distance);
                JointOffset.AddRange(negativeOffset);
                }

            return JointOffset;
            }

        /// <summary>
        /// Adds every curve in Curves as a white object with object-sourced colour, then redraws
        /// once after the loop.
        /// </summary>
        public void AddToDocument()
            {
            //Get Doc into which to bake in
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;

            //Define Attribute for Object Color

            ObjectAttributes attr = new Rhino.DocObjects.ObjectAttributes();
            attr.ObjectColor = Color.FromArgb(255, 255, 255, 255);
            attr.ColorSource = ObjectColorSource.ColorFromObject;
            attr.WireDensity = -1;

            //For each curve in curve array 
            //add it to the Doc
            for (int i = 0; i < Curves.Count; i++)
                {

                activeDoc.Objects.Add(Curves[i], attr);
                }

            activeDoc.Views.Redraw();

            }

        public void ReplaceWithJoined( List<string> objRef)
            {
            //For the Curves/Points deleted:
            //1. Copy line into a list of curves.
            //2. Join them to remove unnecessary joints.
            //3. Bake/Display the list of curves as white lines.

            //LOOP:

            List<Curve> temporaryCurves = new List<Curve>();
            for (int i = 0; i < objRef.Count; i++)
                {
                //1. Copy line into a list of curves.

                Curve copyCurve = FindCurve(objRef[i]);

                // A copy is taken before the delete below, so the geometry survives the object's
                // removal. An id that is not found or holds no curve gives null and is skipped,
                // as in LoadCurves, so its object is not deleted.
                if (copyCurve == null)
                    {
                    continue;
                    }
                temporaryCurves.Add(copyCurve.DuplicateCurve());

                //2. Delete the objects
                RhinoDoc.ActiveDoc.Objects.Delete(Guid.Parse(objRef[i]), true);

                }
            //2. Join the curves to remove unncecessary joints.
            List<Curve> boundaryMadeCurves = CurveHelpers.ProcessCurves(temporaryCurves, 400, false);
            List<Curve> temporaryCurves2 = new List<Curve>();

            // Joining runs only with two or more curves; a single curve or an empty list is passed
            // on as it is.
            if (boundaryMadeCurves.Count > 1)
                {
                // The joined result can hold fewer curves than went in when ends lie within 0.2 of
                // each other.
                temporaryCurves2.AddRange(Curve.JoinCurves(boundaryMadeCurves, joinTolerance: 0.200));
                }
            else
                {
                temporaryCurves2 = boundaryMadeCurves;
                }

            //3. Display/Bake as white curves.


            CurveHelpers.AddCurves
                (
                 Color.White,
                 temporaryCurves2
                );

            }
        }
    }
