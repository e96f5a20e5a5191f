/*
 * A Grasshopper component takes up to eight curve ids and resolves each one to a curve in the
 * active Rhino document. It outputs copies fitted onto paired start and end points: each copy is
 * scaled to the point distance, moved onto its start point and turned about world Z. SolveInstance
 * builds a nested AlignmentSolver on every solve, and its constructor reads all inputs.
 * SolveAlignment must then run before BuildLabels, because it fills the id list that BuildLabels
 * groups into labels. Found ids are also stored in the document's string table, so slots keep
 * their curves when inputs are disconnected, until the recalculate input clears them. Labels live
 * in static fields that the preview methods read to draw text and size the clipping box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using Rhino.Geometry;
using System.Drawing;
using Rhino;
using App.Resources;

namespace CurveTools
{
    public class AlignCurvesComponent : GH_Component
    {
        // Static Parameters

        public static List<LabelBuilder> TextLabels;
        /// <summary>
        /// Set false at the start of each SolveAlignment that runs and true only when the counts
        /// allow alignment. Like the label list above it, it is static, so every instance of this
        /// component shares it.
        /// </summary>
        public static bool ShowLabels;
        /// <summary>
        /// Rebuilt after every solve by AfterSolveInstance and returned by ClippingBox.
        /// </summary>
        private BoundingBox clippingBox;

        /// <summary>
        /// Replacing the static label list here also clears labels built by any other instance of
        /// this component.
        /// </summary>
        public AlignCurvesComponent()
          : base(StringTable.GetCachedString286(), StringTable.GetCachedString286(), StringTable.GetCachedString287(), StringTable.GetCachedString011(), StringTable.GetCachedString012())
        {
            TextLabels = new List<LabelBuilder>();
        }

        /// <summary>
        /// There are eight text items holding curve ids, one per slot, then a boolean list, the
        /// start and end point lists, and a boolean item that triggers recalculation.
        /// LoadUserInputs and SolveInstance fetch them by the same string table names, so those
        /// names must stay in step.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter(StringTable.GetCachedString288(), StringTable.GetCachedString288(), StringTable.GetCachedString289(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString290(), StringTable.GetCachedString290(), StringTable.GetCachedString289(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString291(), StringTable.GetCachedString291(), StringTable.GetCachedString289(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString292(), StringTable.GetCachedString292(), StringTable.GetCachedString289(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString293(), StringTable.GetCachedString293(), StringTable.GetCachedString289(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString294(), StringTable.GetCachedString294(), StringTable.GetCachedString295(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString296(), StringTable.GetCachedString296(), StringTable.GetCachedString289(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString297(), StringTable.GetCachedString297(), StringTable.GetCachedString289(), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.GetCachedString109(), StringTable.GetCachedString109(), StringTable.GetCachedString289(), GH_ParamAccess.list);
            // Start and end points pair with the found curves by position, so point i serves the
            // i-th curve that resolved.
            pManager.AddPointParameter(StringTable.GetCachedString105(), StringTable.GetCachedString105(), StringTable.GetCachedString298(), GH_ParamAccess.list);
            pManager.AddPointParameter(StringTable.GetCachedString299(), StringTable.GetCachedString299(), StringTable.GetCachedString298(), GH_ParamAccess.list);
            pManager.AddBooleanParameter(StringTable.GetCachedString300(), StringTable.GetCachedString300(), StringTable.GetCachedString301(), GH_ParamAccess.item);
        }

        /// <summary>
        /// There are a curve list, eight per-slot texts, a boolean and two status texts.
        /// SolveAlignment writes all of them by name, and only when both point inputs have data.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddCurveParameter(StringTable.GetCachedString302(), StringTable.GetCachedString302(), StringTable.GetCachedString303(), GH_ParamAccess.list);
            // Index 0 is the curve output just added, so its viewport preview is turned off.
            pManager.HideParameter(0);
            pManager.AddTextParameter(StringTable.GetCachedString304(), StringTable.GetCachedString304(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString305(), StringTable.GetCachedString305(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString306(), StringTable.GetCachedString306(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString307(), StringTable.GetCachedString307(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString308(), StringTable.GetCachedString308(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString309(), StringTable.GetCachedString309(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString310(), StringTable.GetCachedString310(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString311(), StringTable.GetCachedString311(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.GetCachedString312(), StringTable.GetCachedString312(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString313(), StringTable.GetCachedString313(), StringTable.GetCachedString303(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString314(), StringTable.GetCachedString314(), StringTable.GetCachedString303(), GH_ParamAccess.item);
        }


        /// <summary>
        /// On the recalculate branch no outputs are written. Stored ids are wiped, so later solves
        /// see only the slots that are still connected.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Main Data Access
            bool recalculateBool = false;

            // The constructor reads every input at once, so the solver must come from this solve's
            // data accessor.
            AlignmentSolver solver = new AlignmentSolver(DA, RhinoDoc.ActiveDoc);
            DA.GetData(StringTable.GetCachedString300(), ref recalculateBool);

            // Default State
            if (!recalculateBool)
            {
                // SolveAlignment fills the found id list that BuildLabels groups. When a point
                // input is missing it does nothing, the list stays empty, and BuildLabels then
                // clears the labels.
                solver.SolveAlignment();
                solver.BuildLabels();
            }

            // Recalculate State
            else
            {
                // Deselect all preview objects
                RhinoDoc.ActiveDoc.Objects.UnselectAll();

                // Clear the curve ids stored in the document
                solver.ResetStoredData();

                // Reset label list
                TextLabels = new List<LabelBuilder>();
            }
        }

        protected override void AfterSolveInstance()
        {
            // The box holds each shown label's anchor with its text height around it, so the
            // viewport does not clip away the drawn labels.
            clippingBox = BoundingBox.Empty;
            // With labels hidden the box stays empty.
            if (ShowLabels)
            {
                for (int i = 0; i < TextLabels.Count; i++)
                {
                    // Example: an anchor at (0,0,0) with text height 2 adds corners (-2,-2,-2) and
                    // (2,2,2) to the box.
                    Vector3d textSize = new Vector3d(TextLabels[i].TextHeight, TextLabels[i].TextHeight, TextLabels[i].TextHeight);
                    clippingBox.Union(TextLabels[i].AnchorPoint - textSize);
                    clippingBox.Union(TextLabels[i].AnchorPoint + textSize);
                }
            }
        }

        public override BoundingBox ClippingBox
        {
            get
            {
                return clippingBox;
            }
        }

        /// <summary>
        /// Each label is drawn as black 3D text of its own height, but only while ShowLabels is
        /// set.
        /// </summary>
        public override void DrawViewportMeshes(IGH_PreviewArgs args)
        {
            if (ShowLabels)
            {
                for (int i = 0; i < TextLabels.Count; i++)
                {
                    // Plane is a struct, so setting the origin on this copy leaves Plane.WorldXY
                    // itself unchanged.
                    Plane plane = Plane.WorldXY;
                    plane.Origin = TextLabels[i].AnchorPoint;
                    args.Display.Draw3dText(TextLabels[i].Label, Color.Black, plane, TextLabels[i].TextHeight, StringTable.GetCachedString315());
                }
            }

        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ImageResources.ResourceBitmap6();
            }
        }

        /// <summary>
        /// Grasshopper identifies this component type in saved definitions by this id, so the
        /// string table entry must not change.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid(StringTable.GetCachedString316()); }
        }

        /// <summary>
        /// A new solver is made on each solve. It holds the inputs read once in its constructor
        /// plus the results, and writes outputs through the same data accessor.
        /// </summary>
        public class AlignmentSolver
        {

            private RhinoDoc your_rhinoDoc;
            private IGH_DataAccess your_dataAccessor;

            // Data from Inputparam
            private string curveId01;
            private string curveId02;
            private string curveId03;
            private string curveId04;
            private string curveId05;
            private string curveId06;
            private string curveId07;
            private string curveId08;

            // Output texts
            private string name01;
            /// <summary>
            /// Each slot's output text is reset by ClearOutputValues and set to the found text when
            /// that slot resolves to a curve.
            /// </summary>
            private string name02;
            private string name03;
            private string name04;
            private string name05;
            private string name06;
            private string name07;
            private string name08;

            /// <summary>
            /// Set when either point list input has no data. SolveAlignment then skips all work, so
            /// no outputs are written on that solve.
            /// </summary>
            public bool HasMissingPoints;
            /// <summary>
            /// True only after alignment ran.
            /// </summary>
            public bool CountsMatch;

            /// <summary>
            /// Count of found ids minus one, passed unchanged to every label's BuildLabel.
            /// </summary>
            private int index;

            // Boolean from Booleanlist
            private List<bool> boolList = new List<bool>();

            // Coordinates from Pointlist
            private List<Point3d> pointStartList = new List<Point3d>();
            private List<Point3d> pointEndList = new List<Point3d>();

            // Curve ids collected from the inputs
            private List<string> guidStringList = new List<string>();

            /// <summary>
            /// Both texts keep their initial string-table value unless SolveAlignment runs.
            /// </summary>
            public string StatusMessage = StringTable.GetCachedString279();
            public string CountSummary = StringTable.GetCachedString279();

            /// <summary>
            /// Inputs are read here, so the accessor must belong to the solve in progress.
            /// </summary>
            public AlignmentSolver(IGH_DataAccess dataAccessor, RhinoDoc rhinoDoc)
            {
                your_rhinoDoc = rhinoDoc;
                your_dataAccessor = dataAccessor;
                // Load User Inputs
                LoadUserInputs();
            }

            /// <summary>
            /// A slot with no data becomes null, which ResolveCurve treats as absent and answers
            /// from the id stored in the document.
            /// </summary>
            private void LoadUserInputs()
            {
                if (!your_dataAccessor.GetData(StringTable.GetCachedString288(), ref curveId01))
                {
                    curveId01 = null;
                };

                if (!your_dataAccessor.GetData(StringTable.GetCachedString290(), ref curveId02))
                {
                    curveId02 = null;
                };

                if (!your_dataAccessor.GetData(StringTable.GetCachedString291(), ref curveId03))
                {
                    curveId03 = null;
                };

                if (!your_dataAccessor.GetData(StringTable.GetCachedString292(), ref curveId04))
                {
                    curveId04 = null;
                };

                if (!your_dataAccessor.GetData(StringTable.GetCachedString293(), ref curveId05))
                {
                    curveId05 = null;
                };

                if (!your_dataAccessor.GetData(StringTable.GetCachedString294(), ref curveId06))
                {
                    curveId06 = null;
                };

                if (!your_dataAccessor.GetData(StringTable.GetCachedString296(), ref curveId07))
                {
                    curveId07 = null;
                };

                if (!your_dataAccessor.GetData(StringTable.GetCachedString297(), ref curveId08))
                {
                    curveId08 = null;
                };

                your_dataAccessor.GetDataList(StringTable.GetCachedString109(), boolList);

                // Populates pointStartList with Input Data
                if (!your_dataAccessor.GetDataList(StringTable.GetCachedString105(), pointStartList))
                {
                    // Either point list lacking data flags the solver.
                    HasMissingPoints = true;
                };

                // Populates pointEndList with Input Data
                if (!your_dataAccessor.GetDataList(StringTable.GetCachedString299(), pointEndList))
                {
                    HasMissingPoints = true;
                };
            }

            /// <summary>
            /// Groups identical found ids into one label each, collecting every position where that
            /// id occurs. Example: found ids [b, a, b] sort to [a, b, b] with indices [1, 0, 2] or
            /// [1, 2, 0], giving label a with index 1 and label b with indices 0 and 2.
            /// </summary>
            public void BuildLabels()
            {
                // Read later by PositionAndBuildLabels.
                index = guidStringList.Count - 1;

                SortWithIndices(guidStringList, out List<string> sortedNames, out List<int> indices, null);

                // No curve resolved, so any earlier labels are dropped.
                if (sortedNames.Count == 0)
                {
                    AlignCurvesComponent.TextLabels = new List<LabelBuilder>();
                    return;
                }

                // The first group starts from the first sorted id, and its index is added on the
                // first loop pass.
                LabelBuilder label = new LabelBuilder(sortedNames[0]);
                AlignCurvesComponent.TextLabels = new List<LabelBuilder>();

                for (int i = 0; i < sortedNames.Count; i++)
                {
                    if (i != 0)
                    {
                        // After sorting, equal ids sit next to each other, so a repeat joins the
                        // open group.
                        if (sortedNames[i] == sortedNames[i - 1])
                        {
                            label.AddIndex(indices[i]);
                            // The open group is only added when the loop ends on it, because no
                            // later different id will close it.
                            if (i == sortedNames.Count - 1)
                            {
                                AlignCurvesComponent.TextLabels.Add(label);
                            }
                        }
                        else
                        {
                            LabelBuilder nextLabel = new LabelBuilder(sortedNames[i]);
                            nextLabel.AddIndex(indices[i]);
                            // A new id closes the previous group and adds it, then opens the next
                            // one.
                            AlignCurvesComponent.TextLabels.Add(label);
                            label = nextLabel;

                            if (i == sortedNames.Count - 1)
                            {
                                // When the last id starts its own group, that group is final too
                                // and is added here.
                                AlignCurvesComponent.TextLabels.Add(nextLabel);
                            }
                        }
                    }
                    else
                    {
                        label.AddIndex(indices[0]);
                        // A single id is also the last step, so its group is added here.
                        if (i == sortedNames.Count - 1)
                        {
                            AlignCurvesComponent.TextLabels.Add(label);
                        }
                    }
                }

                // Runs only when at least one group exists.
                PositionAndBuildLabels(AlignCurvesComponent.TextLabels);
            }

            /// <summary>
            /// Each label is placed from the document before its text is built, and all labels
            /// receive the same index.
            /// </summary>
            private void PositionAndBuildLabels(List<LabelBuilder> labels)
            {
                for (int i = 0; i < AlignCurvesComponent.TextLabels.Count; i++)
                {
                    AlignCurvesComponent.TextLabels[i].PositionFromDocument();
                    AlignCurvesComponent.TextLabels[i].BuildLabel(index);
                }
            }

            /// <summary>
            /// Resolves the slots, checks the counts against both point lists, aligns when they
            /// fit, then writes the curve, flag, status and per-slot outputs.
            /// </summary>
            public void SolveAlignment()
            {
                if (!HasMissingPoints)
                {
                    // Also resets the slot texts and the found id list.
                    List<Curve> inputCurves = CollectInputCurves();
                    List<Curve> alignedCurves = new List<Curve>();
                    // Hidden first, so labels only show when this solve aligns curves.
                    AlignCurvesComponent.ShowLabels = false;

                    // Labels are shown only when the curve and start point counts match and there are
                    // enough end points; otherwise an empty curve list goes to the output.
                    if (inputCurves.Count == pointStartList.Count && inputCurves.Count <= pointEndList.Count)
                    {
                        StatusMessage = StringTable.GetCachedString303();
                        alignedCurves = AlignCurves(inputCurves, pointStartList, pointEndList);
                        CountsMatch = true;
                        AlignCurvesComponent.ShowLabels = true;
                    }
                    else if (inputCurves.Count < pointStartList.Count)
                    {
                        CountsMatch = false;
                        StatusMessage = StringTable.GetCachedString507();
                    }
                    else if (inputCurves.Count > pointStartList.Count || inputCurves.Count > pointEndList.Count)
                    {
                        CountsMatch = false;
                        StatusMessage = StringTable.GetCachedString508();
                    }

                    // The found curve count is followed by a string-table suffix.
                    CountSummary = inputCurves.Count.ToString() + StringTable.GetCachedString510();

                    // Stays an empty list unless the alignment branch ran.
                    your_dataAccessor.SetDataList(StringTable.GetCachedString302(), alignedCurves);
                    your_dataAccessor.SetData(StringTable.GetCachedString312(), CountsMatch);
                    your_dataAccessor.SetData(StringTable.GetCachedString313(), StatusMessage);
                    your_dataAccessor.SetData(StringTable.GetCachedString314(), CountSummary);

                    // Slot texts come from CollectInputCurves and are written after the main
                    // outputs.
                    SetSlotOutputs();
                }
            }

            private void SetSlotOutputs()
            {
                your_dataAccessor.SetData(StringTable.GetCachedString304(), name01);
                your_dataAccessor.SetData(StringTable.GetCachedString305(), name02);
                your_dataAccessor.SetData(StringTable.GetCachedString306(), name03);
                your_dataAccessor.SetData(StringTable.GetCachedString307(), name04);
                your_dataAccessor.SetData(StringTable.GetCachedString308(), name05);
                your_dataAccessor.SetData(StringTable.GetCachedString309(), name06);
                your_dataAccessor.SetData(StringTable.GetCachedString310(), name07);
                your_dataAccessor.SetData(StringTable.GetCachedString311(), name08);
            }

            /// <summary>
            /// Slots are resolved in order one to eight, each under its own document key. Null
            /// curves are dropped, so the returned list and guidStringList match in length and
            /// order. Example: if only slots 1 and 3 resolve, curve 1 of the result comes from slot
            /// 3.
            /// </summary>
            private List<Curve> CollectInputCurves()
            {
                // Starting fresh on each call keeps earlier results from leaking into this solve.
                ClearOutputValues();
                guidStringList = new List<string>();
                List<Curve> inputCurves = new List<Curve>();

                inputCurves.Add(ResolveCurve(curveId01, StringTable.GetCachedString511(), out bool found01));
                if (found01)
                {
                    name01 = StringTable.GetCachedString512();
                }

                inputCurves.Add(ResolveCurve(curveId02, StringTable.GetCachedString513(), out bool found02));
                if (found02)
                {
                    name02 = StringTable.GetCachedString512();
                }

                inputCurves.Add(ResolveCurve(curveId03, StringTable.GetCachedString514(), out bool found03));
                if (found03)
                {
                    name03 = StringTable.GetCachedString512();
                }

                inputCurves.Add(ResolveCurve(curveId04, StringTable.GetCachedString515(), out bool found04));
                if (found04)
                {
                    name04 = StringTable.GetCachedString512();
                }

                inputCurves.Add(ResolveCurve(curveId05, StringTable.GetCachedString516(), out bool found05));
                if (found05)
                {
                    name05 = StringTable.GetCachedString512();
                }

                inputCurves.Add(ResolveCurve(curveId06, StringTable.GetCachedString517(), out bool found06));
                if (found06)
                {
                    name06 = StringTable.GetCachedString512();
                }

                inputCurves.Add(ResolveCurve(curveId07, StringTable.GetCachedString518(), out bool found07));
                if (found07)
                {
                    name07 = StringTable.GetCachedString512();
                }

                inputCurves.Add(ResolveCurve(curveId08, StringTable.GetCachedString519(), out bool found08));
                if (found08)
                {
                    name08 = StringTable.GetCachedString512();
                }

                // Order is kept, so positions still match the points.
                return RemoveNullCurves(inputCurves);
            }

            /// <summary>
            /// Each slot key is overwritten with the value that ResolveCurve treats as "no stored
            /// id", so disconnected slots come up empty afterwards. The keys must match those used
            /// in CollectInputCurves.
            /// </summary>
            public void ResetStoredData()
            {
                ClearOutputValues();
                ClearStoredString(StringTable.GetCachedString511());
                ClearStoredString(StringTable.GetCachedString513());
                ClearStoredString(StringTable.GetCachedString514());
                ClearStoredString(StringTable.GetCachedString515());
                ClearStoredString(StringTable.GetCachedString516());
                ClearStoredString(StringTable.GetCachedString517());
                ClearStoredString(StringTable.GetCachedString518());
                ClearStoredString(StringTable.GetCachedString519());
            }

            private void ClearOutputValues()
            {
                name01 = StringTable.GetCachedString279();
                name02 = StringTable.GetCachedString279();
                name03 = StringTable.GetCachedString279();
                name04 = StringTable.GetCachedString279();
                name05 = StringTable.GetCachedString279();
                name06 = StringTable.GetCachedString279();
                name07 = StringTable.GetCachedString279();
                name08 = StringTable.GetCachedString279();
            }

            /// <summary>
            /// Writes to the document's string table, which is kept with the document.
            /// </summary>
            private void ClearStoredString(string key)
            {
                your_rhinoDoc.Strings.SetString(key, StringTable.GetCachedString279());
            }

            /// <summary>
            /// found is true exactly when a curve is returned, and only then is the id appended to
            /// guidStringList, which keeps that list in step with the non-null curves.
            /// </summary>
            public Curve ResolveCurve(string curveId, string key, out bool found)
            {
                found = false;
                Curve curve = null;

                // A connected non-empty id wins over the stored one and, once it resolves to a
                // curve, overwrites it, so the document keeps the last good id given for each slot.
                if (curveId != null && curveId != StringTable.GetCachedString279())
                {
                    // The id must parse as a Guid and name an existing curve object; a bad id, a
                    // missing object or non-curve geometry leaves the slot empty and unstored.
                    curve = Guid.TryParse(curveId, out Guid curveGuid) ? your_rhinoDoc.Objects.FindId(curveGuid)?.Geometry as Curve : null;
                    if (curve != null)
                    {
                        // Remember the id in the document
                        your_rhinoDoc.Strings.SetString(key, curveId);
                        guidStringList.Add(curveId);
                        found = true;
                    }
                }
                else
                {
                    // Fall back to the id stored in the document
                    string storedId = your_rhinoDoc.Strings.GetValue(key);
                    // With no input, the id stored under this slot's key is used, so alignments
                    // persist across solves until a recalculate clears them.
                    // A stored curve that was deleted from the document leaves the slot empty.
                    if (storedId != null && storedId != StringTable.GetCachedString279())
                    {
                        curve = Guid.TryParse(storedId, out Guid storedGuid) ? your_rhinoDoc.Objects.FindId(storedGuid)?.Geometry as Curve : null;
                        if (curve != null)
                        {
                            guidStringList.Add(storedId);
                            found = true;
                        }
                    }
                }

                return curve;
            }

            /// <summary>
            /// Keeps the order of the non-null entries.
            /// </summary>
            private List<Curve> RemoveNullCurves(List<Curve> curves)
            {
                List<Curve> result = new List<Curve>();
                for (int i = 0; i < curves.Count; i++)
                {
                    if (curves[i] != null)
                    {
                        result.Add(curves[i]);
                    }
                }
                return result;
            }

            /// <summary>
            /// Returns one copy per curve. The input curves are never changed, because AlignCurve
            /// works on duplicates.
            /// </summary>
            public List<Curve> AlignCurves(List<Curve> curves, List<Point3d> startPoints, List<Point3d> endPoints)
            {
                List<Curve> alignedCurves = new List<Curve>();
                for (int i = 0; i < curves.Count; i++)
                {
                    // Curves pair with points by position after null removal, so curve i goes to
                    // the i-th point pair. The caller checks that both point lists cover the curves.
                    Curve alignedCurve = AlignCurve(curves[i], startPoints[i], endPoints[i]);
                    alignedCurves.Add(alignedCurve);
                }
                return alignedCurves;
            }

            /// <summary>
            /// Example: a chord (4,0,0) with target points (0,0,0) and (0,10,0) scales by 2.5,
            /// moves onto the origin and turns +90 degrees about Z. The cross product Z is 40,
            /// which is positive, so the turn is counterclockwise.
            /// </summary>
            public Curve AlignCurve(Curve curve, Point3d startPoint, Point3d endPoint)
            {
                // The rotation axis is world Z.
                Vector3d axis = new Vector3d(0d, 0d, 1d);
                // The copy is edited, so the curve in the document stays as it is.
                Curve duplicate = curve.DuplicateCurve();
                // The chord is taken before scaling. Uniform scaling and moving do not change its
                // direction, so it also serves for the rotation below.
                Vector3d curveDirection = duplicate.PointAtEnd - duplicate.PointAtStart;

                // Scale to the distance between the points
                Line targetLine = new Line(startPoint, endPoint);
                // Ratio of target length to curve chord length, e.g. a chord of 4 and points 10
                // apart give 2.5. A closed curve has a zero chord, so it keeps its size.
                double scaleFactor = curveDirection.IsTiny() ? 1.0 : targetLine.Length / curveDirection.Length;
                // Curve.Scale scales about the world origin and shifts the curve. The translation
                // is therefore measured from the scaled start afterwards.
                duplicate.Scale(scaleFactor);

                // Move the start onto the start point
                Vector3d translation = startPoint - duplicate.PointAtStart;
                duplicate.Translate(translation);

                // Rotate towards the end point
                Vector3d targetDirection = endPoint - startPoint;
                double angle = Vector3d.VectorAngle(curveDirection, targetDirection);
                // VectorAngle has no sign, so a target clockwise from the chord (negative Z of the
                // cross product) gets a negative angle and the copy turns clockwise about world Z.
                if (Vector3d.CrossProduct(curveDirection, targetDirection).Z < 0.0)
                {
                    angle = -angle;
                }
                // Skip the rotation when the angle between the original chord and the target
                // direction is small, so near-aligned copies only get scaled and moved; a closed
                // curve has no chord to turn, so it is only moved.
                if (!curveDirection.IsTiny() && Math.Abs(angle) > 0.08726003490401396)
                {
                    // The pivot is the start point, which the copy now starts on, so the start
                    // stays fixed while the rest turns.
                    duplicate.Rotate(angle, axis, startPoint);
                }

                return duplicate;
            }

            /// <summary>
            /// Sorts the ids while carrying along each id's original position. A null comparer
            /// means the default string comparer.
            /// </summary>
            private void SortWithIndices(List<string> guidStringList, out List<string> sortedNames, out List<int> indices, IComparer<string> comparer)
            {

                if (guidStringList == null)
                {
                    // A null list is rejected.
                    throw new ArgumentNullException(StringTable.GetCachedString520());
                }

                if (guidStringList.Count == 0)
                {
                    // An empty input gives two empty lists.
                    sortedNames = new List<string>();
                    indices = new List<int>();

                    return;
                }

                if (comparer == null)
                {
                    comparer = Comparer<string>.Default;
                }

                // Sort the names and carry their original indices along
                int[] guidIndexArray = Enumerable.Range(0, guidStringList.Count).ToArray();
                string[] sortedNamesArray = guidStringList.ToArray();


                // The index array is reordered alongside the keys. Array.Sort is not stable, so
                // equal ids may keep their indices in any order.
                Array.Sort(sortedNamesArray, guidIndexArray, comparer);
                sortedNames = sortedNamesArray.ToList();
                indices = guidIndexArray.ToList();
            }

        }
    }
}
