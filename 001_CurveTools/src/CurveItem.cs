/*
 * Wraps one Rhino curve with an anchor point, a set of state flags and the id of the document
 * object it was added as. Refresh turns the flags into a display colour, using a fixed priority
 * order. In most states it then adds the curve to the active Rhino document and stores the new
 * object's id in ObjectId. Move shifts the anchor and the held curve together in X and Y.
 */
using System;
using Grasshopper;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using System.Drawing;
using Rhino.DocObjects;

namespace CurveTools
    {
    public class CurveItem
        {
        // fields:
        private Curve line;
        private Point3d center;
        private bool is_Primary;
        private bool is_Start;
        private bool is_End;
        private bool is_Closed;

        //Private Guid
        private Guid referenceToCurve;

        private bool is_Marked;
        private bool is_Conflict;
        private bool is_Merged;

        private double start_Parameter;
        private double end_Parameter;

        private bool is_Flagged;
        private bool is_Invalid;
        private bool is_Valid;
        private bool is_Selected;

        public Curve Geometry
            {
            get { return line; }
            set { line = value; }
            }

        public Point3d Anchor
            {
            get { return center; }
            set { center = value; }
            }

        public bool IsPrimary
            {
            get { return is_Primary; }
            set { is_Primary = value; }
            }

        public bool IsStart
            {
            get { return is_Start; }
            set { is_Start = value; }
            }

        /// <summary>
        /// IsEnd and IsSelected are method pairs rather than properties: the overload with no
        /// arguments reads the flag and the bool overload sets it.
        /// </summary>
        public bool IsEnd() { return is_End; }
        public void IsEnd(bool value) { is_End = value; }

        public bool IsClosed
            {
            get { return is_Closed; }
            set { is_Closed = value; }
            }

        /// <summary>
        /// Refresh overwrites this with the id of the newly added object every time it adds the
        /// curve. It is left unchanged when Refresh adds nothing.
        /// </summary>
        public Guid ObjectId
            {
            get { return referenceToCurve; }
            set { referenceToCurve = value; }
            }

        /// <summary>
        /// The internal setters on IsMarked, IsConflict and IsMerged mean only code in this
        /// assembly can change these three flags, though anyone can read them.
        /// </summary>
        public bool IsMarked
            {
            get { return is_Marked; }
            internal set { is_Marked = value; }
            }
        public bool IsConflict
            {
            get { return is_Conflict; }
            internal set { is_Conflict = value; }
            }

        public bool IsMerged
            {
            get { return is_Merged; }
            internal set { is_Merged = value; }
            }


        public double StartParameter
            {
            get { return start_Parameter; }
            set { start_Parameter = value; }
            }
        public double EndParameter
            {
            get { return end_Parameter; }
            set { end_Parameter = value; }
            }

        public bool IsFlagged
            {
            get { return is_Flagged; }
            set { is_Flagged = value; }
            }

        public bool IsInvalid
            {
            get { return is_Invalid; }
            set { is_Invalid = value; }
            }

        public bool IsValid
            {
            get { return is_Valid; }
            set { is_Valid = value; }
            }

        public bool IsSelected() { return is_Selected; }
        public void IsSelected(bool value) { is_Selected = value; }

        /// <summary>
        /// Only the curve is stored. Every flag starts false, the anchor sits at the origin and
        /// ObjectId stays unset until Refresh adds the curve.
        /// </summary>
        public CurveItem(Curve line)
            {
            this.Geometry = line;
            }


        public void Refresh()
            {
            //Get Doc into which to bake in
            RhinoDoc activeDoc = RhinoDoc.ActiveDoc;

            //Define Attribute for Object Color

            Rhino.DocObjects.ObjectAttributes attr = new Rhino.DocObjects.ObjectAttributes();

            // This decides whether the curve is actually added to the document. Each branch of the
            // chain below sets it, so the chain's outcome is what counts.
            bool okToUpdateView = false;

            if (IsClosed || IsEnd())
                {
                attr.ObjectColor = Color.FromArgb(255, 0, 255, 0);
                okToUpdateView = true;
                }

            // The first true flag wins, in this order: Selected, Marked, Conflict, Merged,
            // Flagged, Invalid, Valid. For example, an item that is both Marked and Flagged takes
            // the Marked branch, so it turns white and is not added.
            if (IsSelected())
                {
                attr.ObjectColor = Color.FromArgb(255, 255, 255, 255);
                okToUpdateView = true;
                }
            else if (IsMarked)
                {
                attr.ObjectColor = Color.FromArgb(255, 255, 255, 255);
                // Marked and Conflict items are never added, so no object is created for them and
                // ObjectId keeps its previous value.
                okToUpdateView = false;

                }
            else if (IsConflict)
                {
                attr.ObjectColor = Color.FromArgb(255, 255, 0, 255);
                okToUpdateView = false;
                }
            else if (IsMerged)
                {
                // Merged is the only colour with alpha 222 rather than 255.
                attr.ObjectColor = Color.FromArgb(222, 0, 100, 255);
                okToUpdateView = true;
                }
            else if (IsFlagged)
                {
                attr.ObjectColor = Color.FromArgb(255, 255, 0, 0);
                okToUpdateView = true;
                }
            else if (IsInvalid)
                {
                attr.ObjectColor = Color.FromArgb(255, 255, 0, 0);
                okToUpdateView = true;
                }
            else if (IsValid)
                {
                attr.ObjectColor = Color.FromArgb(255, 0, 255, 0);
                okToUpdateView = true;

                }
            else
                {
                // An item with no flag set is still added, in green.
                attr.ObjectColor = Color.FromArgb(255, 0, 255, 0);
                okToUpdateView = true;
                }

            // The colour source is set to come from the object, so the document uses ObjectColor
            // instead of the layer colour.
            attr.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
            attr.WireDensity = -1;

            if (okToUpdateView)
                {

                //Add it to the document
                ObjectId = activeDoc.Objects.Add(Geometry, attr);

                //update display.
                activeDoc.Views.Redraw();
                }

            }

        //Moves the anchor point and the curve in the XY plane.
        public void Move(double x, double y)
            {
            // Z is never changed. For example, an anchor at (1,2,3) moved by (4,5) ends at
            // (5,7,3).
            Anchor = Anchor + new Vector3d(x, y, 0);
            // If there is no curve, only the anchor moves.
            if (Geometry != null)
                {
                Geometry.Translate(x, y, 0);
                }

            }

        }
    }
