/*
 * Builds flat panel outlines from a set of guide curves and points inside a Grasshopper component.
 * Each solve creates a fresh PanelSolver that reads every input. It extrudes and lofts surfaces
 * between consecutive sampler curves and cuts them with a vertical wall built from an outline
 * curve and a trim guide. It then pulls guide and user curves onto each cut panel, unrolls each
 * panel flat, chains the flat panels edge to edge, trims their leading edges and splits them along
 * seam curves. A retry loop shrinks the surface extension by 50 until every surface yields exactly
 * one panel. Static fields on the component carry the height, the button state and several result
 * lists from one solve to the next, and across all instances of the component.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using App.Resources;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using UIAndProjectManager;

namespace CurveTools
{
    /// <summary>
    /// A Grasshopper component that holds no geometry of its own between solves except through the
    /// static fields at the bottom of the class. All geometry work happens in the nested
    /// PanelSolver.
    /// </summary>
    public class SailPanelComponent : GH_Component
    {
        /// <summary>
        /// Replaced at the start of every SolveInstance, so nothing stored in a solver survives to
        /// the next solve. SetOutputs reads whatever this instance computed, which is empty lists
        /// when no run happened.
        /// </summary>
        private PanelSolver solver;

        /// <summary>
        /// The base constructor takes name, nickname, description, category and subcategory in that
        /// order. The same string serves as both name and nickname.
        /// </summary>
        public SailPanelComponent() : base(StringTable.GetCachedString320(), StringTable.GetCachedString320(), StringTable.GetCachedString150(), StringTable.GetCachedString011(), StringTable.GetCachedString012())
        {
        }

        /// <summary>
        /// Registers 18 inputs. The solver later reads them by name through the same StringTable
        /// getters, so a name changed here must be changed at every GetData call that uses it. Item
        /// inputs feed single fields, and list inputs fill the solver's lists.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Each item is cast to CurveSampler in ReadInputs, and a wrapper holding any other
            // type throws at that cast. Order matters: the first sampler is extruded to the apex
            // in ExtrudeLuff, each neighbouring pair is lofted, and the last is lofted with the
            // boom line. At least two are needed when the curve switch is on.
            pManager.AddGenericParameter(StringTable.GetCachedString271(), StringTable.GetCachedString271(), StringTable.GetCachedString322(), GH_ParamAccess.list);
            // The first point is the apex base for ExtrudeLuff, the centre for luff attach circles
            // and the origin for LayoutPanels. The last point is the boom end for LoftBoom and the
            // centre for boom attach circles.
            pManager.AddPointParameter(StringTable.GetCachedString323(), StringTable.GetCachedString323(), StringTable.GetCachedString324(), GH_ParamAccess.list);
            // Read into useCurves. When false, the extrude, loft, split, solve and trim steps
            // return without building geometry.
            pManager.AddBooleanParameter(StringTable.GetCachedString325(), StringTable.GetCachedString325(), StringTable.GetCachedString326(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString131(), StringTable.GetCachedString131(), StringTable.GetCachedString327(), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.GetCachedString265(), StringTable.GetCachedString265(), StringTable.GetCachedString328(), GH_ParamAccess.item);
            // Items are cast to UnrollInput. Each entry becomes one guide curve, matched to
            // sampler entries by its list position.
            pManager.AddGenericParameter(StringTable.GetCachedString273(), StringTable.GetCachedString273(), StringTable.GetCachedString329(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString102(), StringTable.GetCachedString102(), StringTable.GetCachedString330(), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.GetCachedString331(), StringTable.GetCachedString331(), StringTable.GetCachedString332(), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.GetCachedString333(), StringTable.GetCachedString333(), StringTable.GetCachedString334(), GH_ParamAccess.list);
            // This button input is read twice: once in SolveInstance for edge detection and once
            // more in ReadInputs.
            pManager.AddBooleanParameter(StringTable.GetCachedString335(), StringTable.GetCachedString335(), StringTable.GetCachedString336(), GH_ParamAccess.item);
            pManager.AddBooleanParameter(StringTable.GetCachedString337(), StringTable.GetCachedString337(), StringTable.GetCachedString338(), GH_ParamAccess.item);
            // Read only when user lines are present. AddUserLines indexes it by user line position
            // without a bounds check, so it needs at least as many entries as the user line input.
            pManager.AddBooleanParameter(StringTable.GetCachedString339(), StringTable.GetCachedString339(), StringTable.GetCachedString340(), GH_ParamAccess.list);
            // Section flags select which batten lengths and leading-edge depths are kept, and
            // their true count sizes the profile builder.
            pManager.AddBooleanParameter(StringTable.GetCachedString109(), StringTable.GetCachedString109(), StringTable.GetCachedString341(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString342(), StringTable.GetCachedString342(), StringTable.GetCachedString343(), GH_ParamAccess.list);
            pManager.AddPointParameter(StringTable.GetCachedString344(), StringTable.GetCachedString344(), StringTable.GetCachedString345(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString346(), StringTable.GetCachedString346(), StringTable.GetCachedString347(), GH_ParamAccess.list);
            pManager.AddIntegerParameter(StringTable.GetCachedString348(), StringTable.GetCachedString348(), StringTable.GetCachedString349(), GH_ParamAccess.list);
            pManager.AddGenericParameter(StringTable.GetCachedString231(), StringTable.GetCachedString231(), StringTable.GetCachedString350(), GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers 29 outputs, most as lists. SetOutputs fills them by name, and SolveInstance
        /// writes the boolean output separately.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBrepParameter(StringTable.GetCachedString351(), StringTable.GetCachedString351(), StringTable.GetCachedString352(), GH_ParamAccess.list);
            pManager.AddBrepParameter(StringTable.GetCachedString353(), StringTable.GetCachedString353(), StringTable.GetCachedString354(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString355(), StringTable.GetCachedString355(), StringTable.GetCachedString356(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString357(), StringTable.GetCachedString357(), StringTable.GetCachedString358(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString359(), StringTable.GetCachedString359(), StringTable.GetCachedString360(), GH_ParamAccess.list);
            pManager.AddBrepParameter(StringTable.GetCachedString361(), StringTable.GetCachedString361(), StringTable.GetCachedString362(), GH_ParamAccess.list);
            pManager.AddBrepParameter(StringTable.GetCachedString363(), StringTable.GetCachedString364(), StringTable.GetCachedString365(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString366(), StringTable.GetCachedString366(), StringTable.GetCachedString367(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString368(), StringTable.GetCachedString368(), StringTable.GetCachedString369(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString370(), StringTable.GetCachedString370(), StringTable.GetCachedString371(), GH_ParamAccess.item);
            pManager.AddPointParameter(StringTable.GetCachedString372(), StringTable.GetCachedString372(), StringTable.GetCachedString373(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString374(), StringTable.GetCachedString374(), StringTable.GetCachedString375(), GH_ParamAccess.item);
            pManager.AddBrepParameter(StringTable.GetCachedString376(), StringTable.GetCachedString376(), StringTable.GetCachedString377(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString378(), StringTable.GetCachedString378(), StringTable.GetCachedString379(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString380(), StringTable.GetCachedString380(), StringTable.GetCachedString367(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString381(), StringTable.GetCachedString381(), StringTable.GetCachedString367(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString021(), StringTable.GetCachedString021(), StringTable.GetCachedString382(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString023(), StringTable.GetCachedString023(), StringTable.GetCachedString383(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString384(), StringTable.GetCachedString384(), StringTable.GetCachedString385(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString386(), StringTable.GetCachedString386(), StringTable.GetCachedString387(), GH_ParamAccess.list);
            // Boolean output written directly by SolveInstance, not by SetOutputs.
            pManager.AddBooleanParameter(StringTable.GetCachedString388(), StringTable.GetCachedString388(), StringTable.GetCachedString389(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString390(), StringTable.GetCachedString390(), StringTable.GetCachedString391(), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.GetCachedString392(), StringTable.GetCachedString392(), StringTable.GetCachedString393(), GH_ParamAccess.list);
            pManager.AddPointParameter(StringTable.GetCachedString394(), StringTable.GetCachedString394(), StringTable.GetCachedString395(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString396(), StringTable.GetCachedString396(), StringTable.GetCachedString397(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString398(), StringTable.GetCachedString398(), StringTable.GetCachedString399(), GH_ParamAccess.list);
            pManager.AddCurveParameter(StringTable.GetCachedString400(), StringTable.GetCachedString400(), StringTable.GetCachedString401(), GH_ParamAccess.list);
            pManager.AddNumberParameter(StringTable.GetCachedString402(), StringTable.GetCachedString402(), StringTable.GetCachedString403(), GH_ParamAccess.item);
            pManager.AddCurveParameter(StringTable.GetCachedString404(), StringTable.GetCachedString404(), StringTable.GetCachedString405(), GH_ParamAccess.list);
        }

        /// <summary>
        /// Reads the button, applies the height floor, builds a new solver from the inputs, runs it
        /// according to the button transition, then publishes results. A press runs nothing, a
        /// release runs the full pipeline with trimming and unrolling, and a steady button runs
        /// only up to neighbour assignment.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int buttonAction = 0;
            bool reload_button = false;
            DA.GetData(StringTable.GetCachedString335(), ref reload_button);
            // The edge is detected against the static earlier_reload_button, so one run happens
            // per transition rather than per solve while the button is held.
            buttonAction = ButtonIn(reload_button);
            // The static flag keeps the handler from being attached again on later solves. Once
            // attached, every document open resets CurrentHeight to its default.
            if (!openHandlerAdded)
            {
                RhinoDoc.EndOpenDocument += ResetHeightOnOpen;
                openHandlerAdded = true;
            }
            // This overwrites the static field's initial 51 on every solve, so the floor is 1. A
            // height left at 0 by a failed retry loop is raised to 1 here.
            MinHeight = 1.0;
            if (CurrentHeight < MinHeight)
            {
                CurrentHeight = MinHeight;
            }
            // The constructor reads all inputs, so even a press, which runs nothing, replaces the
            // previous solver. The outputs then show that solver's empty lists.
            solver = new PanelSolver(DA);
            if (buttonAction == 1)
            {
                RunSolver(true);
            }
            else if (buttonAction == 2)
            {
                RunSolver(false);
            }
            // The boolean output is written as false first, then written again as true only for
            // the release transition.
            DA.SetData(StringTable.GetCachedString388(), false);
            SetOutputs(DA);
            if (buttonAction == 1)
            {
                DA.SetData(StringTable.GetCachedString388(), true);
            }
        }

        /// <summary>
        /// 実行ボタンの状態変化
        /// OFF→ON 0
        /// ON→OFF 1
        /// その他 2
        /// </summary>
        /// <param name="reload_button"></param>
        /// <returns></returns>
        private int ButtonIn(bool reload_button)
        {
            // earlier_reload_button is static, so every instance of this component shares one
            // button history. Traces: previous false and now true returns 0, previous true and now
            // false returns 1, and equal states return 2 after storing the current state.
            if (reload_button && !earlier_reload_button)
            {
                earlier_reload_button = true;
                return 0;
            }
            else if (!reload_button && earlier_reload_button)
            {
                earlier_reload_button = false;
                return 1;
            }
            else
            {
                earlier_reload_button = reload_button;
                return 2;
            }
        }

        /// <summary>
        /// Publishes solver lists together with component-level static lists. The static lists are
        /// filled by BuildBreps, TrimPanels and ExtractEdges, and keep their last values when those
        /// steps do not run.
        /// </summary>
        private void SetOutputs(IGH_DataAccess DA)
        {
            DA.SetDataList(StringTable.GetCachedString361(), solver.panelBreps);
            DA.SetDataList(StringTable.GetCachedString351(), solver.panelSurfaces);
            DA.SetDataList(StringTable.GetCachedString353(), solver.cutBreps);
            DA.SetData(StringTable.GetCachedString374(), solver.totalAreaSquare);
            // flatBrepList and the seam and outer lists are rebuilt only in BuildBreps, which runs
            // only on a release. A steady-state run therefore outputs the flat pieces from the
            // last release.
            DA.SetDataList(StringTable.GetCachedString376(), flatBrepList);
            DA.SetData(StringTable.GetCachedString370(), flatArea);
            DA.SetDataList(StringTable.GetCachedString380(), seamcurve_list);
            DA.SetDataList(StringTable.GetCachedString381(), outer);
            DA.SetDataList(StringTable.GetCachedString378(), solver.MovingCurves);
            DA.SetDataList(StringTable.GetCachedString372(), solver.AttachPoints);
            DA.SetDataList(StringTable.GetCachedString357(), solver.ExtendedCurves);
            DA.SetDataList(StringTable.GetCachedString359(), solver.panelCurves);
            DA.SetDataList(StringTable.GetCachedString368(), solver.FixedCurves);
            DA.SetDataList(StringTable.GetCachedString366(), solver.PanelEdgeCurves);
            DA.SetDataList(StringTable.GetCachedString363(), solver.FlatBreps);
            DA.SetDataList(StringTable.GetCachedString021(), seamEdge_list);
            DA.SetDataList(StringTable.GetCachedString023(), upperEdge_list);
            DA.SetDataList(StringTable.GetCachedString384(), outerCurve_list);
            DA.SetDataList(StringTable.GetCachedString386(), luffEdge_list);
            DA.SetDataList(StringTable.GetCachedString392(), solver.ProfileCurves);
            DA.SetDataList(StringTable.GetCachedString394(), solver.ProfilePoints);
            DA.SetDataList(StringTable.GetCachedString396(), solver.SeamOutlines);
            DA.SetDataList(StringTable.GetCachedString398(), solver.Break1Curves);
            DA.SetDataList(StringTable.GetCachedString400(), solver.Break2Curves);
            DA.SetDataList(StringTable.GetCachedString402(), solver.ActiveBattenLengths);
            DA.SetDataList(StringTable.GetCachedString404(), solver.BoomCurves);
            // Starts from a fixed prefix and appends each error followed by a separator. With
            // errors e1 and e2 the text is prefix, e1, separator, e2, separator, and with no
            // errors only the prefix remains.
            string message = StringTable.GetCachedString279();
            for (int i = 0; i < solver.errorMessages.Count; i++)
            {
                message = message + solver.errorMessages[i] + StringTable.GetCachedString280();
            }
            DA.SetData(StringTable.GetCachedString390(), message);
        }

        /// <summary>
        /// Retries surface building at shrinking heights until every surface splits into one valid
        /// panel. It then runs the later pipeline steps only if a split succeeded, and trimPanels
        /// adds unrolling, seam splitting and the unfolder.
        /// </summary>
        private void RunSolver(bool trimPanels)
        {
            bool isSplit = false;
            // CurrentHeight is the extension length of the lofted surfaces. Starting at 250 with
            // floor 1, failed attempts try 250, 200, 150, 100 and 50, then stop at 0. A height
            // already at 1 skips the loop, so isSplit stays false.
            while (!isSplit && CurrentHeight > MinHeight)
            {
                // Clears the previous attempt's surfaces and pieces so counts start at zero. The
                // call order then fixes surface indices: the luff extrusion is surface 0, the seam
                // lofts follow, and the boom loft is last, which AttachEnds and BuildBoomCurves
                // rely on.
                solver.ResetOutputs();
                solver.seamLength = CurrentHeight;
                solver.ExtrudeLuff();
                solver.LoftSeams();
                solver.LoftBoom();
                isSplit = solver.SplitPanels();
                if (!isSplit)
                {
                    // A successful height is not restored afterwards, so the next solve starts
                    // from the smaller value kept in the static CurrentHeight.
                    CurrentHeight -= 50.0;
                }
            }
            // Runs whether or not the split succeeded. It uses only the leading-edge inputs and
            // section flags, not the lofted surfaces.
            solver.BuildPanels();
            if (isSplit)
            {
                // Boom curves read cutBreps, so they are built before Solve replaces
                // panelBuilders. Solve then pulls guides onto the panels, AssignNeighbours sets
                // Lead and Spine for UnrollPanel, and TrimPanels produces the flat pieces
                // BuildBreps and TryBuildSolver use.
                solver.BuildBoomCurves();
                solver.Solve();
                solver.AssignNeighbours();
                if (trimPanels)
                {
                    solver.TrimPanels();
                    solver.BuildBreps();
                    solver.TryBuildSolver();
                }
                // Warns when at least one guide end found no point on the luff or boom surface in
                // AttachEnds.
                if (!solver.endsAttached && solver.useCurves)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, StringTable.GetCachedString406());
                }
            }
            else
            {
                // After a failed loop the height returns to 250, so the next solve retries the
                // whole sequence from the top.
                CurrentHeight = DefaultHeight;
            }
        }

        /// <summary>
        /// Attached to RhinoDoc.EndOpenDocument in SolveInstance. It resets the shared height for
        /// every opened document.
        /// </summary>
        private void ResetHeightOnOpen(object sender, DocumentOpenEventArgs e)
        {
            CurrentHeight = DefaultHeight;
        }

        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return ImageResources.ResourceBitmap7();
            }
        }

        /// <summary>
        /// Parsed from a stored string on each access. Grasshopper matches saved components by this
        /// id, so the string must stay constant.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid(StringTable.GetCachedString407());
            }
        }

        /// <summary>
        /// These statics are shared by all instances of the component and persist across solves.
        /// The nested solver writes the geometry lists directly.
        /// </summary>
        public static double DefaultHeight = 250;
        public static double MinHeight = 51;
        /// <summary>
        /// Starts at DefaultHeight. It keeps the last height that produced a full split, or 0 after
        /// a failed loop until SolveInstance raises it to the floor.
        /// </summary>
        public static double CurrentHeight = DefaultHeight;
        public static bool openHandlerAdded = false;
        /// <summary>
        /// Sum of flat panel areas, written by TrimPanels after dividing by 1,000,000.
        /// </summary>
        private static double flatArea = 0;
        /// <summary>
        /// Flat pieces after seam splitting, rebuilt by BuildBreps.
        /// </summary>
        private static List<Brep> flatBrepList = new List<Brep>();
        /// <summary>
        /// Seam trims and outer copies from divisionToSeamAndOuter. The outer list below receives
        /// unflagged side curves.
        /// </summary>
        private static List<Curve> seamcurve_list = new List<Curve>();
        private static List<Curve> outerCurve_list = new List<Curve>();
        private static List<Curve> outer = new List<Curve>();
        /// <summary>
        /// Edge lists rebuilt by ExtractEdges: upper edges, seam edges and leading edges of each
        /// flat panel.
        /// </summary>
        private static List<Curve> upperEdge_list = new List<Curve>();
        private static List<Curve> seamEdge_list = new List<Curve>();
        private static List<Curve> luffEdge_list = new List<Curve>();
        private static bool earlier_reload_button = false;

        /// <summary>
        /// Runs the geometry pipeline for one solve. The constructor reads inputs, and RunSolver
        /// calls the public steps in a fixed order, each relying on lists filled by the earlier
        /// ones. panelSurfaces, cutBreps, panelBreps and panelBuilders stay index-aligned, one
        /// entry per panel.
        /// </summary>
        public class PanelSolver
        {
            private IGH_DataAccess dataAccess;
            private Point3d userStartPoint;
            private Point3d boomEndPoint;
            private Point3d luffApex;
            private Curve sailShape;
            /// <summary>
            /// Vertical wall built by BuildCutter from the outline curve. Every panel surface is
            /// split by it.
            /// </summary>
            private Surface cutterSurface;
            private bool hasAnchor;
            public bool reloadButton;
            private bool hasUserLines;
            private bool rebuildLoft;
            private double boomCutout;
            private double boomHeight;
            public bool useCurves;
            public Curve luffCurve;
            /// <summary>
            /// Panel area after guide trimming, divided by 1,000,000, so a model area of 2,500,000
            /// reports as 2.5.
            /// </summary>
            public double totalAreaSquare;
            /// <summary>
            /// Result of AttachEnds. It is false when any requested start or end point found no
            /// hit.
            /// </summary>
            public bool endsAttached;

            public Curve TrimGuide { get; set; }
            public List<Curve> UserLines { get; set; } = new List<Curve>();
            public List<bool> UserLineMovable { get; set; } = new List<bool>();
            public List<double> UserLineTensions { get; set; } = new List<double>();
            public List<int> UserLineTypes { get; set; } = new List<int>();
            public List<Curve> FixedCurves { get; set; } = new List<Curve>();
            public List<Point3d> AttachPoints { get; set; } = new List<Point3d>();
            public List<Curve> MovingCurves { get; set; } = new List<Curve>();
            public List<Curve> ExtendedCurves { get; set; } = new List<Curve>();
            public List<Curve> PanelEdgeCurves { get; set; } = new List<Curve>();
            public List<Brep> FlatBreps { get; set; } = new List<Brep>();
            /// <summary>
            /// The first list from the sail data, or empty. TryBuildSolver treats any nonzero value
            /// as a request to unfold.
            /// </summary>
            private List<double> VerticalSeams { get; set; } = new List<double>();
            public List<Curve> LeadingEdgeCurves { get; set; } = new List<Curve>();
            public List<Point3d> LeadingEdgePoints { get; set; } = new List<Point3d>();
            public List<Curve> ProfileCurves { get; private set; } = new List<Curve>();
            public List<Point3d> ProfilePoints { get; private set; } = new List<Point3d>();
            public List<Curve> SeamOutlines { get; private set; } = new List<Curve>();
            public List<Curve> Break1Curves { get; set; } = new List<Curve>();
            public List<Curve> Break2Curves { get; set; } = new List<Curve>();
            public List<double> PanelWidths { get; private set; } = new List<double>();
            public List<double> BattenLengths { get; set; } = new List<double>();
            public List<double> ActiveBattenLengths { get; set; } = new List<double>();
            public List<Curve> BoomCurves { get; private set; } = new List<Curve>();

            /// <summary>
            /// Filled from the generic input in order. Index i and i+1 bound the loft that becomes
            /// panel surface i+1.
            /// </summary>
            private List<CurveSampler> samplers = new List<CurveSampler>();
            private List<Point3d> startPoints = new List<Point3d>();
            /// <summary>
            /// Overwritten with CurrentHeight before each attempt. It sets how far the seam lofts,
            /// boom loft and luff extrusion are extended.
            /// </summary>
            public double seamLength = 250;
            /// <summary>
            /// North extension of the luff extrusion, independent of the retry height.
            /// </summary>
            public double luffExtension = 5000;
            /// <summary>
            /// Extra non-smooth north extension added after the smooth seamLength extension on each
            /// seam loft.
            /// </summary>
            private double seamOverhang = 350;
            private List<double> seamStartTangents = new List<double>();
            private List<double> seamEndTangents = new List<double>();
            private List<UnrollInput> unrollInputs = new List<UnrollInput>();
            public List<Curve> panelCurves = new List<Curve>();
            /// <summary>
            /// Default lengthening applied to flagged seam curves whose guide flag is false.
            /// </summary>
            private double seamExtension = 2;
            /// <summary>
            /// Section flags from the input. They select batten lengths, leading-edge depths, the
            /// profile section count and the unfolder mask.
            /// </summary>
            private List<bool> sectionFlags = new List<bool>();
            private List<double> bendSock = new List<double>();
            public List<Brep> panelBreps = new List<Brep>();
            public List<Surface> panelSurfaces = new List<Surface>();
            public List<Brep> cutBreps = new List<Brep>();
            public List<Curve> outlineCurves = new List<Curve>();
            /// <summary>
            /// One entry per cut panel, in the same order as cutBreps and panelBreps. Boundaries
            /// and the flag lists inside each entry are filled in parallel.
            /// </summary>
            public List<BrepPatch> panelBuilders = new List<BrepPatch>();
            private List<double> luffDepths = new List<double>();
            private List<double> luffFlatteners = new List<double>();
            public List<string> errorMessages = new List<string>();
            public List<string> warningMessages = new List<string>();
            /// <summary>
            /// The value of 180 divided by pi, used to turn degrees into radians by division.
            /// </summary>
            public double radiansToDegrees = 57.2957795131;

            /// <summary>
            /// ReadInputs must run first, because both collectors filter lists that it fills: the
            /// section flags, leading-edge depths and batten lengths.
            /// </summary>
            public PanelSolver(IGH_DataAccess dataAccess)
            {
                this.dataAccess = dataAccess;
                ReadInputs();
                CollectLuffFlatteners();
                CollectActiveBattens();
            }

            /// <summary>
            /// Keeps the batten lengths whose section flag is true. For example, flags true, false,
            /// true with lengths 400, 500, 600 give 400 and 600. If there are fewer flags than
            /// lengths, nothing is kept.
            /// </summary>
            private void CollectActiveBattens()
            {
                if (sectionFlags.Count >= BattenLengths.Count)
                {
                    for (int i = 0; i < BattenLengths.Count; i++)
                    {
                        if (sectionFlags[i])
                        {
                            ActiveBattenLengths.Add(BattenLengths[i]);
                        }
                    }
                }
            }

            /// <summary>
            /// Fills solver state from the sail data helper and the component inputs. Null generic
            /// wrappers are skipped, and the shape and user-line inputs are read only when the
            /// curve switch is on. It always returns true.
            /// </summary>
            public bool ReadInputs()
            {
                SailData sailData = CurveHelpers.GetSailData(dataAccess);
                dataAccess.GetData(StringTable.GetCachedString325(), ref useCurves);
                List<GH_ObjectWrapper> samplerWrappers = new List<GH_ObjectWrapper>();
                dataAccess.GetDataList(StringTable.GetCachedString271(), samplerWrappers);
                for (int i = 0; i < samplerWrappers.Count; i++)
                {
                    if (samplerWrappers[i] != null)
                    {
                        // A wrapper holding a value that is not a CurveSampler throws
                        // InvalidCastException here and aborts the solve.
                        CurveSampler sampler = (CurveSampler)samplerWrappers[i].Value;
                        samplers.Add(sampler);
                    }
                }
                List<GH_ObjectWrapper> inputWrappers = new List<GH_ObjectWrapper>();
                dataAccess.GetDataList(StringTable.GetCachedString273(), inputWrappers);
                for (int i = 0; i < inputWrappers.Count; i++)
                {
                    if (inputWrappers[i] != null)
                    {
                        UnrollInput input = (UnrollInput)inputWrappers[i].Value;
                        unrollInputs.Add(input);
                    }
                }
                // BuildCutter extends sailShape, so the later split step needs this input whenever
                // the curve switch is on.
                if (useCurves)
                {
                    dataAccess.GetData(StringTable.GetCachedString265(), ref sailShape);
                }
                dataAccess.GetData(StringTable.GetCachedString131(), ref userStartPoint);
                dataAccess.GetDataList(StringTable.GetCachedString323(), startPoints);
                seamStartTangents = sailData.SeamStartTangents;
                seamEndTangents = sailData.SeamEndTangents;
                dataAccess.GetData(StringTable.GetCachedString102(), ref luffCurve);
                Curve trimGuide = null;
                dataAccess.GetData(StringTable.GetCachedString331(), ref trimGuide);
                TrimGuide = trimGuide;
                if (useCurves)
                {
                    dataAccess.GetDataList(StringTable.GetCachedString333(), UserLines);
                }
                // Derived after the conditional read, so it is false whenever the curve switch is
                // off.
                hasUserLines = UserLines.Count != 0;
                dataAccess.GetData(StringTable.GetCachedString335(), ref reloadButton);
                dataAccess.GetData(StringTable.GetCachedString337(), ref rebuildLoft);
                if (hasUserLines)
                {
                    dataAccess.GetDataList(StringTable.GetCachedString339(), UserLineMovable);
                }
                List<double> verticalSeams = new List<double>();
                // Only the first of the vertical seam lists is used. An empty outer list leaves an
                // empty list.
                if (sailData.VerticalSeams.Count > 0)
                {
                    verticalSeams = sailData.VerticalSeams[0];
                }
                VerticalSeams = verticalSeams;
                dataAccess.GetDataList(StringTable.GetCachedString109(), sectionFlags);
                bendSock = sailData.BendSock;
                boomHeight = sailData.BoomHeight;
                boomCutout = sailData.BoomCutout;
                luffDepths = sailData.LuffEdgeFlatteners;
                dataAccess.GetDataList(StringTable.GetCachedString342(), LeadingEdgeCurves);
                dataAccess.GetDataList(StringTable.GetCachedString344(), LeadingEdgePoints);
                dataAccess.GetDataList(StringTable.GetCachedString346(), UserLineTensions);
                dataAccess.GetDataList(StringTable.GetCachedString348(), UserLineTypes);
                PanelWidths = sailData.LEPanelWidths;
                BattenLengths = sailData.LeachBattenLengths;
                return true;
            }

            /// <summary>
            /// Counts the true section flags, builds the leading-edge profile from the edge curves
            /// and points, and publishes top, closing line, bottom and outline curves in that
            /// order. Outline points are appended to ProfilePoints.
            /// </summary>
            public void BuildPanels()
            {
                int sectionCount = 0;
                for (int i = 0; i < sectionFlags.Count; i++)
                {
                    if (sectionFlags[i])
                    {
                        sectionCount++;
                    }
                }
                ProfileBuilder profile = new ProfileBuilder(sectionCount);
                profile.Curves = LeadingEdgeCurves;
                profile.Points = LeadingEdgePoints;
                profile.Initialize();
                profile.BuildProfile();
                ProfileCurves = new List<Curve>();
                ProfileCurves.Add(profile.TopCurve);
                ProfileCurves.Add(profile.ClosingLine);
                ProfileCurves.Add(profile.BottomCurve);
                ProfileCurves.AddRange(profile.OutlineCurves);
                ProfilePoints.AddRange(profile.OutlinePoints);
            }

            /// <summary>
            /// Prepends true so the first depth is always kept. The other flags then select the
            /// rest. For example, flags false, true with depths 10, 20, 30 give 10 and 30. The
            /// counts must match after the insert, otherwise no depths are kept.
            /// </summary>
            private void CollectLuffFlatteners()
            {
                List<bool> flags = new List<bool>(sectionFlags);
                flags.Insert(0, true);
                if (flags.Count == luffDepths.Count)
                {
                    for (int i = 0; i < luffDepths.Count; i++)
                    {
                        if (flags[i])
                        {
                            luffFlatteners.Add(luffDepths[i]);
                        }
                    }
                }
            }

            /// <summary>
            /// Clears everything the retry loop rebuilds so panel counts from a failed height do
            /// not carry into the next attempt.
            /// </summary>
            public void ResetOutputs()
            {
                luffApex = default(Point3d);
                panelSurfaces = new List<Surface>();
                boomEndPoint = default(Point3d);
                cutBreps = new List<Brep>();
                cutterSurface = null;
                totalAreaSquare = 0;
                panelBreps = new List<Brep>();
            }

            /// <summary>
            /// For each panel, sorts boundaries into seam trims and outer curves, then cuts the
            /// flat brep along the trims. It falls back to an area filter and then an overlap-aware
            /// cutter when the plain split misbehaves. Panels with no trims are kept whole.
            /// </summary>
            public bool BuildBreps()
            {
                flatBrepList = new List<Brep>();
                seamcurve_list = new List<Curve>();
                outerCurve_list = new List<Curve>();
                outer = new List<Curve>();
                for (int i = 0; i < panelBuilders.Count; i++)
                {
                    for (int j = 0; j < panelBuilders[i].Boundaries.Count; j++)
                    {
                        // Adds to the panel's Trims, so this loop must finish before the Trims
                        // count is tested below.
                        divisionToSeamAndOuter(i, j, seamcurve_list, outerCurve_list);
                    }

                    if (panelBuilders[i].Trims.Count == 0)
                    {
                        flatBrepList.Add(panelBuilders[i].SecondBrep);
                    }
                    else
                    {
                        // One vertical wall per trim, reaching from 10 below to 10 above the
                        // trim's height.
                        List<Brep> extrudedPanelBreps = createUnitePanelGuide(i);
                        if (extrudedPanelBreps.Count > 0)
                        {
                            Brep[] bs = panelBuilders[i].SecondBrep.Split(extrudedPanelBreps, 0.01);
                            // A clean cut by n crossing trims gives n + 1 pieces, for example 3
                            // pieces for 2 trims. Any other count triggers a recount with finer
                            // tolerance that drops slivers.
                            if (extrudedPanelBreps.Count + 1 != bs.Length)
                            {
                                //不正な時
                                List<Brep> blist = extractionByAreas(panelBuilders[i].SecondBrep, extrudedPanelBreps);
                                bs = new Brep[blist.Count];
                                for (int z = 0; z < blist.Count; z++)
                                {
                                    bs[z] = blist[z];
                                }
                            }

                            // An empty result, from both the split and the area filter, switches
                            // to cutters built from joined curves.
                            if (bs.Length != 0)
                            {
                                foreach (Brep b in bs)
                                {
                                    flatBrepList.Add(b);
                                }
                            }
                            else
                            {
                                //重なってる
                                extrudedPanelBreps = createOverlapPanelGuide(i);

                                Brep[] overlapedBreps = panelBuilders[i].SecondBrep.Split(extrudedPanelBreps, 0.01);
                                if (overlapedBreps.Length != 0)
                                {
                                    foreach (Brep b in overlapedBreps)
                                    {
                                        flatBrepList.Add(b);
                                    }
                                }
                                else
                                {
                                    // When even the joined cutters split nothing, the flat panel
                                    // is kept whole.
                                    flatBrepList.Add(panelBuilders[i].SecondBrep);
                                }
                            }
                        }
                        else
                        {
                            flatBrepList.Add(panelBuilders[i].SecondBrep);
                        }
                    }
                }
                return true;
            }

            /// <summary>
            /// Splits again at tolerance 0.001 and keeps only pieces with area above 1, so tiny
            /// slivers from the first split are discarded.
            /// </summary>
            private List<Brep> extractionByAreas(Brep obj, List<Brep> blist)
            {
                Brep[] bs = obj.Split(blist, 0.001);
                List<Brep> newblist = new List<Brep>();
                for (int i = 0; i < bs.Length; i++)
                {
                    if (bs[i].GetArea() > 1)
                    {
                        newblist.Add(bs[i]);
                    }
                }

                return newblist;
            }

            /// <summary>
            /// Each wall is a duplicate trim moved down 10 and extruded 20 along world Z, so it
            /// straddles the flat panel.
            /// </summary>
            private List<Brep> createUnitePanelGuide(int brepIndex)
            {
                List<Brep> bbs = new List<Brep>();
                for (int i = 0; i < panelBuilders[brepIndex].Trims.Count; i++)
                {
                    Curve c = panelBuilders[brepIndex].Trims[i].DuplicateCurve();
                    c.Translate(0, 0, -10);
                    Surface extrudedSrf = Surface.CreateExtrusion(c, new Vector3d(0, 0, 20));
                    bbs.Add(extrudedSrf.ToBrep());
                }

                return bbs;
            }

            /// <summary>
            /// Trims with neither end on the projected panel get their own walls. The remaining
            /// trims are merged with those trims and the panel edges through the curve helper, then
            /// joined. Each joined curve, lengthened by 1 when open, becomes another wall.
            /// </summary>
            private List<Brep> createOverlapPanelGuide(int brepIndex)
            {
                List<Curve> middle = new List<Curve>();
                List<Curve> dupicateLe = new List<Curve>();
                List<Brep> bbs = new List<Brep>();
                for (int i = 0; i < panelBuilders[brepIndex].Trims.Count; i++)
                {
                    Curve c = panelBuilders[brepIndex].Trims[i].DuplicateCurve();
                    // True only when neither trim end lies on the flattened panel, so such a trim
                    // spans the panel from side to side.
                    if (curveIntersectWithBrepEdges(c, panelBuilders[brepIndex].SecondBrep))
                    {
                        dupicateLe.Add(c.DuplicateCurve());
                        c.Translate(0, 0, -10);
                        Surface extrudedSrf = Surface.CreateExtrusion(c, new Vector3d(0, 0, 20));
                        bbs.Add(extrudedSrf.ToBrep());
                    }
                    else
                    {
                        middle.Add(c);
                    }
                }

                List<Curve> unionCrvs = extractionJointCurves(brepIndex, dupicateLe);
                // Joined output may hold fewer curves than the inputs when pieces connect end to
                // end.
                List<Curve> joinedCrvs = new List<Curve>(Curve.JoinCurves(CurveHelpers.ExtractUniqueCurves(middle, unionCrvs)));
                if (joinedCrvs.Count > 0)
                {
                    for (int i = 0; i < joinedCrvs.Count; i++)
                    {
                        if (!joinedCrvs[i].IsClosed)
                        {
                            joinedCrvs[i] = joinedCrvs[i].Extend(CurveEnd.Both, 1, CurveExtensionStyle.Line);
                        }

                        joinedCrvs[i].Translate(0, 0, -10);
                        Surface extrudedSrf = Surface.CreateExtrusion(joinedCrvs[i], new Vector3d(0, 0, 20));
                        bbs.Add(extrudedSrf.ToBrep());
                    }
                }

                return bbs;
            }

            /// <summary>
            /// Returns the given curves followed by every edge of the panel's flat brep, as
            /// candidates for the joining step.
            /// </summary>
            private List<Curve> extractionJointCurves(int brepIndex, List<Curve> le)
            {
                List<Curve> crvs = new List<Curve>();
                crvs.AddRange(le);
                BrepEdgeList edgeList = panelBuilders[brepIndex].SecondBrep.Edges;
                crvs.AddRange(edgeList);
                return crvs;
            }

            /// <summary>
            /// Projects a copy of the brep and both curve ends onto world XY. An end counts as on
            /// the brep when its closest point is within 0.001. Returns true only when the brep has
            /// faces and neither end lies on it.
            /// </summary>
            private bool curveIntersectWithBrepEdges(Curve c, Brep brep)
            {
                Point3d s = c.PointAtStart;
                Point3d e = c.PointAtEnd;
                Brep dup = brep.DuplicateBrep();
                Transform planarTransform = Rhino.Geometry.Transform.PlanarProjection(Plane.WorldXY);
                Point3d ss = planarTransform * s;
                Point3d ee = planarTransform * e;
                dup.Transform(planarTransform);
                if (dup.Faces.Count > 0)
                {
                    bool isStartPointInside = false;
                    Point3d closSt = dup.ClosestPoint(ss);
                    if (closSt.DistanceTo(ss) < 0.001)
                    {
                        isStartPointInside = true;
                    }

                    bool isEndPointInside = false;
                    if (dup.ClosestPoint(ee).DistanceTo(ee) < 0.001)
                    {
                        isEndPointInside = true;
                    }

                    if (isStartPointInside || isEndPointInside)
                    {
                        return false;
                    }

                    return true;
                }

                return false;
            }

            /// <summary>
            /// Sorts one boundary by its seam flag. Flagged boundaries become trims and seam
            /// curves, lengthened by 2, or by 500 when their flag from GetGuideFlags is set. They also
            /// become outer curves lengthened by 2, and both carry the weight and reversed flag as
            /// user strings. Unflagged boundaries go to outer unchanged.
            /// </summary>
            private void divisionToSeamAndOuter(int index, int i, List<Curve> seamCurves, List<Curve> outerCurves)
            {
                double outerExtension = 2;
                double guideExtension = 500;

                // The seam flag comes from the guide's Reversed value for pulled guides and from
                // the movable flag for user lines.
                if (panelBuilders[index].SeamFlags[i])
                {
                    if (i < panelBuilders[index].SideCurves.Count)
                    {
                        Curve c1 = panelBuilders[index].SideCurves[i].Extend(CurveEnd.Both, seamExtension, CurveExtensionStyle.Line);
                        // Guide flags are true for pulled guide curves and false for user lines.
                        // Pulled guides are lengthened by 500 at each end, user lines by 2.
                        if (panelBuilders[index].GetGuideFlags()[i])
                        {
                            c1 = panelBuilders[index].SideCurves[i].Extend(CurveEnd.Both, guideExtension, CurveExtensionStyle.Line);
                        }

                        // The outer copy is always lengthened by 2, whatever the guide flag.
                        Curve c2 = panelBuilders[index].SideCurves[i].Extend(CurveEnd.Both, outerExtension, CurveExtensionStyle.Line);
                        panelBuilders[index].Trims.Add(c1);
                        seamCurves.Add(c1);
                        c1.SetUserString(StringTable.GetCachedString472(), panelBuilders[index].GetWeights()[i].ToString());
                        c1.SetUserString(StringTable.GetCachedString473(), panelBuilders[index].ReversedFlags[i].ToString());
                        c2.SetUserString(StringTable.GetCachedString472(), panelBuilders[index].GetWeights()[i].ToString());
                        c2.SetUserString(StringTable.GetCachedString473(), panelBuilders[index].ReversedFlags[i].ToString());
                        outerCurves.Add(c2);
                    }
                }
                else
                {
                    if (i < panelBuilders[index].SideCurves.Count)
                    {
                        outer.Add(panelBuilders[index].SideCurves[i]);
                    }
                }

                // Index i counts boundaries while SideCurves comes from unrolling. The bound check
                // keeps an index past the side curves from throwing.
                if (i < panelBuilders[index].SideCurves.Count)
                {
                    // The Extend value of a pulled guide is stored as the reversed flag, so side
                    // curves from extending guides become caps. User lines never do, because their
                    // flag is false.
                    if (panelBuilders[index].ReversedFlags[i])
                    {
                        panelBuilders[index].CapCurves.Add(panelBuilders[index].SideCurves[i]);
                    }

                    if (panelBuilders[index].ClosedFlags[i])
                    {
                        panelBuilders[index].Profiles.Add(panelBuilders[index].SideCurves[i]);
                    }
                }
            }

            /// <summary>
            /// Lofts each neighbouring sampler pair, in the order i + 1 then i, and extends the
            /// result. Four samplers give three seam surfaces. At least two samplers are required,
            /// because the first two slots are filled before the loop.
            /// </summary>
            public bool LoftSeams()
            {
                if (useCurves)
                {
                    List<Curve> loftCurves = new List<Curve>();
                    loftCurves.Add(samplers[1].Curve);
                    loftCurves.Add(samplers[0].Curve);
                    for (int i = 0; i < samplers.Count - 1; i++)
                    {
                        loftCurves[0] = samplers[i + 1].Curve;
                        loftCurves[1] = samplers[i].Curve;
                        Brep[] lofts;
                        Surface surface;
                        if (!rebuildLoft)
                        {
                            List<Brep> loftBreps;
                            UnrollApi.LoftCurves(loftCurves, out loftBreps);
                            lofts = loftBreps.ToArray();
                        }
                        else
                        {
                            lofts = Brep.CreateFromLoftRebuild(loftCurves, Point3d.Unset, Point3d.Unset, LoftType.Normal, false, 100);
                        }
                        surface = null;
                        // When the loft returns several breps, the first surface of the last one
                        // is used.
                        foreach (Brep loft in lofts)
                        {
                            surface = loft.Surfaces[0];
                        }
                        // With seamLength 250, both ends are extended by 250 smoothly, and the
                        // north end gets another 350 of straight overhang.
                        surface = surface.Extend(IsoStatus.North, seamLength, true);
                        surface = surface.Extend(IsoStatus.South, seamLength, true);
                        surface = surface.Extend(IsoStatus.North, seamOverhang, false);
                        panelSurfaces.Add(surface);
                    }
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Lofts the last sampler with a straight line from the last start point to the user
            /// start point, making the final panel surface.
            /// </summary>
            public bool LoftBoom()
            {
                if (useCurves)
                {
                    boomEndPoint = startPoints[startPoints.Count - 1];
                    LineCurve boomLine = new LineCurve(boomEndPoint, userStartPoint);
                    List<Curve> loftCurves = new List<Curve>();
                    loftCurves.Add(boomLine);
                    loftCurves.Add(samplers[samplers.Count - 1].Curve);
                    Brep[] lofts;
                    if (!rebuildLoft)
                    {
                        lofts = Brep.CreateFromLoft(loftCurves, Point3d.Unset, Point3d.Unset, LoftType.Normal, false);
                    }
                    else
                    {
                        lofts = Brep.CreateFromLoftRebuild(loftCurves, Point3d.Unset, Point3d.Unset, LoftType.Normal, false, 100);
                    }
                    Surface surface = null;
                    foreach (Brep loft in lofts)
                    {
                        surface = loft.Surfaces[0];
                    }
                    // With seamLength 250, the north end gets 500 smooth plus 1250 straight, and
                    // the south end 250 smooth.
                    surface = surface.Extend(IsoStatus.North, seamLength * 2, true);
                    surface = surface.Extend(IsoStatus.North, seamLength * 5, false);
                    surface = surface.Extend(IsoStatus.South, seamLength, true);
                    panelSurfaces.Add(surface);
                }
                return true;
            }

            /// <summary>
            /// Extrudes the first sampler to a point near the first start point, making panel
            /// surface 0, then extends it 5000 north and seamLength south.
            /// </summary>
            public bool ExtrudeLuff()
            {
                if (useCurves)
                {
                    luffApex = startPoints[0];
                    // Adding a Point3d adds coordinates, so the apex sits 1 unit along +X and 1
                    // along −Y from the start point.
                    luffApex += new Point3d(1, -1, 0);
                    Curve luff;
                    if (!rebuildLoft)
                    {
                        luff = samplers[0].Curve;
                    }
                    else
                    {
                        // Rebuilt to 100 control points at degree 5, preserving end tangents.
                        luff = samplers[0].Curve.Rebuild(100, 5, true);
                    }
                    Surface surface = Surface.CreateExtrusionToPoint(luff, luffApex);
                    surface = surface.Extend(IsoStatus.North, luffExtension, false);
                    surface = surface.Extend(IsoStatus.South, seamLength, false);
                    panelSurfaces.Add(surface);
                }
                return true;
            }

            /// <summary>
            /// Cuts every surface with the outline wall, keeps the first valid piece, then trims
            /// those pieces with the guide. It succeeds only when each surface ends up as exactly
            /// one panel.
            /// </summary>
            public bool SplitPanels()
            {
                if (useCurves)
                {
                    BuildCutter();
                    for (int i = 0; i < panelSurfaces.Count; i++)
                    {
                        // Surfaces that produce no piece, or an invalid first piece, are skipped,
                        // so cutBreps can hold fewer entries than panelSurfaces.
                        Brep[] pieces = panelSurfaces[i].ToBrep().Split(cutterSurface.ToBrep(), 0.05);
                        if (pieces.Length > 0 && pieces[0].IsValid)
                        {
                            pieces[0].Repair(0.05);
                            cutBreps.Add(pieces[0]);
                        }
                    }
                    TrimPanelsByGuide();
                }
                // With the switch off, both lists are empty and the check passes at once. With it
                // on, equality proves that every surface produced one cut piece and one trimmed
                // panel.
                return panelBreps.Count == panelSurfaces.Count;
            }

            /// <summary>
            /// Splits each cut piece with a wall raised on the trim guide pulled onto it. It keeps
            /// the single piece, or else the piece reaching highest in Y, and sums their areas.
            /// </summary>
            private void TrimPanelsByGuide()
            {
                Vector3d normal = new Vector3d(0, 0, 1);
                Curve guide = TrimGuide.Extend(CurveEnd.Both, 200, CurveExtensionStyle.Smooth);
                Plane plane;
                if (guide.TryGetPlane(out plane))
                {
                    // A planar guide supplies its plane normal as the wall direction. Otherwise
                    // the wall runs along world Z.
                    normal = plane.Normal;
                }
                totalAreaSquare = 0;
                for (int i = 0; i < cutBreps.Count; i++)
                {
                    Brep panel = cutBreps[i].DuplicateBrep();
                    // Each pass lengthens the guide again, so panel i is cut with a guide extended
                    // by 200 times (i + 2) at each end.
                    guide = guide.Extend(CurveEnd.Both, 200, CurveExtensionStyle.Smooth);
                    Curve[] pulled = guide.PullToBrepFace(panel.Faces[0], 0.1);
                    Brep cutter = new Brep();
                    if (pulled.Length > 0)
                    {
                        Curve first = pulled[0];
                        // Moving the pulled curve back by 100 and extruding 200 centres the wall
                        // on the guide.
                        first.Translate(-normal * 100);
                        cutter = Surface.CreateExtrusion(first, normal * 200).ToBrep();
                    }
                    Brep[] pieces = panel.Split(cutter, 0.05);
                    if (pieces.Length == 0)
                    {
                        // The guide does not cut across the panel, so the panel is kept whole.
                        pieces = new Brep[] { panel };
                    }
                    List<Brep> validPieces = new List<Brep>();
                    for (int j = 0; j < pieces.Length; j++)
                    {
                        if (pieces[j] != null)
                        {
                            validPieces.Add(pieces[j]);
                        }
                    }
                    if (validPieces.Count == 1 && validPieces[0].IsValid)
                    {
                        panelBreps.Add(validPieces[0]);
                        totalAreaSquare += validPieces[0].GetArea();
                    }
                    else
                    {
                        // Picks the piece with the greatest bounding-box maximum Y. Ties keep the
                        // earlier piece, and index 0 is used if no piece exceeds −10000.
                        double maxY = -10000;
                        int topIndex = 0;
                        for (int j = 0; j < validPieces.Count; j++)
                        {
                            double y = validPieces[j].GetBoundingBox(true).Max.Y;
                            if (y > maxY)
                            {
                                topIndex = j;
                                maxY = y;
                            }
                        }
                        if (validPieces.Count >= topIndex + 1 && validPieces[topIndex].IsValid)
                        {
                            Brep top = validPieces[topIndex].DuplicateBrep();
                            top.Repair(0.001);
                            top.CullUnusedTrims();
                            panelBreps.Add(top);
                            top.Compact();
                            top.CullUnusedVertices();
                            totalAreaSquare += validPieces[topIndex].GetArea();
                        }
                    }
                }
                // Scales the summed area by one millionth. For example, 1,200,000 becomes 1.2.
                totalAreaSquare /= 1000000;
            }

            /// <summary>
            /// Lengthens the outline by 250 at both ends with straight segments, lowers it 400 and
            /// extrudes it 2000 up, so the wall spans from 400 below to 1600 above the curve.
            /// </summary>
            public void BuildCutter()
            {
                Curve shape = sailShape.Extend(CurveEnd.Both, 250, CurveExtensionStyle.Line);
                shape.Translate(0, 0, -400);
                cutterSurface = Surface.CreateExtrusion(shape, new Vector3d(0, 0, 2000));
            }

            /// <summary>
            /// The order matters: section points are collected, end hits are added to those points,
            /// curves are built from the points, the curves are pulled onto panels to create
            /// panelBuilders, and user lines are then added to those builders.
            /// </summary>
            public bool Solve()
            {
                if (useCurves)
                {
                    FindAnchor();
                    CollectSectionPoints();
                    endsAttached = AttachEnds();
                    BuildUserCurves();
                    PullCurvesToPanels();
                    Thread.Sleep(10);
                    if (hasUserLines)
                    {
                        AddUserLines();
                    }
                }
                return true;
            }

            /// <summary>
            /// Finds the sampler with the most entries, keeping the first on ties. The flag becomes
            /// true if any sampler that raised the running maximum has an anchor, and it stays true
            /// afterwards.
            /// </summary>
            private bool FindAnchor()
            {
                int maxCount = 0;
                bool anchored = false;
                for (int i = 0; i < samplers.Count; i++)
                {
                    if (samplers[i].Entries.Count > maxCount)
                    {
                        maxCount = samplers[i].Entries.Count;
                        if (samplers[i].HasAnchor)
                        {
                            anchored = true;
                        }
                    }
                }
                hasAnchor = anchored;
                return anchored;
            }

            /// <summary>
            /// Groups every sampler entry by its Count into the matching input. Points are
            /// added in sampler order, then entry order, and earlier points are cleared.
            /// </summary>
            private void CollectSectionPoints()
            {
                // Every input's list is replaced, so an input whose index matches no entry ends
                // with zero points and is later skipped by BuildUserCurves.
                for (int i = 0; i < unrollInputs.Count; i++)
                {
                    unrollInputs[i].Points = new List<Point3d>();
                    for (int j = 0; j < samplers.Count; j++)
                    {
                        for (int k = 0; k < samplers[j].Entries.Count; k++)
                        {
                            if (samplers[j].Entries[k].SeamIndex == i)
                            {
                                // Each entry's Length is an arc length along its sampler curve.
                                Point3d point = samplers[j].Curve.PointAtLength(samplers[j].Entries[k].Length);
                                unrollInputs[i].Points.Add(point);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// For planar inputs, finds where a circle around the first start point meets the luff
            /// surface and puts that hit first in the point list. For inputs keeping ends, does the
            /// same against the boom surface with the last start point and appends the hit. Surface
            /// 0 and the last surface are used because of the loft order in RunSolver.
            /// </summary>
            private bool AttachEnds()
            {
                bool attached = true;
                Surface boomSurface = panelSurfaces[panelSurfaces.Count - 1];
                Surface luffSurface = panelSurfaces[0];
                AttachPoints = new List<Point3d>();
                for (int i = 0; i < unrollInputs.Count; i++)
                {
                    if (unrollInputs[i].IsPlanar)
                    {
                        unrollInputs[i].StartPoint = unrollInputs[i].SourceCurve.PointAtStart;
                        Point3d startHit = FindAttachPoint(luffSurface, unrollInputs[i].StartPoint, startPoints[0]);
                        // The source point is added even when no hit is found, so AttachPoints
                        // holds a source and hit pair only for successful attachments.
                        AttachPoints.Add(unrollInputs[i].StartPoint);
                        // X equal to −10000 is the miss marker returned by FindAttachPoint.
                        if (startHit.X == -10000)
                        {
                            attached = false;
                        }
                        else
                        {
                            AttachPoints.Add(startHit);
                            unrollInputs[i].Points.Insert(0, startHit);
                        }
                    }
                    if (unrollInputs[i].KeepEnds)
                    {
                        unrollInputs[i].EndPoint = unrollInputs[i].SourceCurve.PointAtEnd;
                        AttachPoints.Add(unrollInputs[i].EndPoint);
                        Point3d endHit = FindAttachPoint(boomSurface, unrollInputs[i].EndPoint, startPoints[startPoints.Count - 1]);
                        if (endHit.X == -10000)
                        {
                            attached = false;
                        }
                        else
                        {
                            AttachPoints.Add(endHit);
                            unrollInputs[i].Points.Add(endHit);
                        }
                    }
                }
                return attached;
            }

            /// <summary>
            /// Sweeps a circle through the point around the centre, in the plane that contains
            /// their horizontal direction. For centre (0,0,0) and point (100,0,0), the normal
            /// becomes (0,100,0) and the circle of radius 100 lies in the XZ plane. The first
            /// curve-surface hit is returned.
            /// </summary>
            private Point3d FindAttachPoint(Surface surface, Point3d point, Point3d center)
            {
                double radius = center.DistanceTo(point);
                Vector3d normal = point - center;
                normal.Rotate(Math.PI / 2, new Vector3d(0, 0, 1));
                Plane plane = new Plane(center, normal);
                Circle circle = new Circle(plane, center, radius);
                Curve circleCurve = circle.ToNurbsCurve();
                Point3d hit = default(Point3d);
                try
                {
                    // Uses 1 for both intersection and overlap tolerance. A null result, an empty
                    // result or a thrown exception all return the miss marker.
                    CurveIntersections intersections = Intersection.CurveSurface(circleCurve, surface, 1, 1);
                    if (intersections == null)
                    {
                        return new Point3d(-10000, 0, 0);
                    }
                    if (intersections.Count == 0)
                    {
                        return new Point3d(-10000, 0, 0);
                    }
                    hit = intersections[0].PointA;
                }
                catch
                {
                    return new Point3d(-10000, 0, 0);
                }
                return hit;
            }

            /// <summary>
            /// Builds and lengthens a guide curve for every input with at least two points. Inputs
            /// with fewer points keep whatever GuideCurve they had.
            /// </summary>
            private void BuildUserCurves()
            {
                ExtendedCurves = new List<Curve>();
                for (int i = 0; i < unrollInputs.Count; i++)
                {
                    int count = unrollInputs[i].Points.Count;
                    if (count >= 2)
                    {
                        BuildCurve(i, count);
                        ExtendCurve(i);
                        ExtendedCurves.Add(unrollInputs[i].GuideCurve);
                    }
                }
            }

            /// <summary>
            /// Picks the curve form from the point count and settings. −1000 marks an unset angle
            /// or division. Two points with both angles give a tangent-controlled curve, two points
            /// otherwise a line, Divisions 1 a polyline, and anything else an interpolated curve.
            /// </summary>
            private void BuildCurve(int index, int count)
            {
                UnrollInput input = unrollInputs[index];
                Curve curve;
                if (count == 2 && input.StartParameter != -1000 && input.EndParameter != -1000)
                {
                    curve = CreateTangentCurve(input.StartParameter, input.EndParameter, input.Points[0], input.Points[1]);
                }
                else if (count == 2)
                {
                    curve = new LineCurve(input.Points[0], input.Points[1]);
                }
                else if (input.Divisions == 1)
                {
                    curve = new PolylineCurve(input.Points);
                }
                else
                {
                    // A missing or too-small division count is replaced by 5 and written back into
                    // the input, so later steps see 5.
                    if (input.Divisions == -1000 || input.Divisions < 3)
                    {
                        input.Divisions = 5;
                    }
                    Vector3d startTangent = input.Points[1] - input.Points[0];
                    Vector3d endTangent = input.Points[count - 1] - input.Points[count - 2];
                    startTangent.Z = 0;
                    endTangent.Z = 0;
                    // The two angle terms cancel the segment's own direction. For any horizontal
                    // direction, the rotated tangent points along −X turned by the parameter in
                    // degrees. For example, 90 gives (0,−1), the same convention as
                    // CreateTangentCurve.
                    double startAngle = -Math.Atan2(startTangent.Y, -startTangent.X);
                    double endAngle = -Math.Atan2(endTangent.Y, -endTangent.X);
                    startTangent.Rotate(input.StartParameter * Math.PI / 180 - startAngle, new Vector3d(0, 0, 1));
                    endTangent.Rotate(input.EndParameter * Math.PI / 180 - endAngle, new Vector3d(0, 0, 1));
                    if (input.StartParameter != -1000 && input.EndParameter != -1000)
                    {
                        curve = Curve.CreateInterpolatedCurve(input.Points, 3, CurveKnotStyle.Chord, startTangent, endTangent);
                    }
                    else
                    {
                        // Divisions is passed as the curve degree here.
                        curve = Curve.CreateInterpolatedCurve(input.Points, input.Divisions, CurveKnotStyle.Chord);
                    }
                }
                input.TargetCurve = curve;
            }

            /// <summary>
            /// Both tangents start along −X and turn counterclockwise about Z by their angle in
            /// degrees, so 0 points along −X and 90 along −Y. If interpolation fails, a straight
            /// line is returned.
            /// </summary>
            private Curve CreateTangentCurve(double startAngle, double endAngle, Point3d start, Point3d end)
            {
                List<Point3d> points = new List<Point3d>();
                points.Add(start);
                points.Add(end);
                Vector3d startTangent = new Vector3d(-1, 0, 0);
                Vector3d endTangent = new Vector3d(-1, 0, 0);
                Vector3d axis = new Vector3d(0, 0, 1);
                startTangent.Rotate(startAngle * Math.PI / 180, axis);
                endTangent.Rotate(endAngle * Math.PI / 180, axis);
                Curve curve = Curve.CreateInterpolatedCurve(points, 3, CurveKnotStyle.Chord, startTangent, endTangent);
                if (curve == null)
                {
                    curve = new LineCurve(new Line(start, end));
                }
                return curve;
            }

            /// <summary>
            /// Copies the target curve and lengthens it by 1500 at the ends that AttachEnds
            /// connected: the end for inputs keeping ends, and the start for planar inputs.
            /// Polylines are lengthened with straight segments.
            /// </summary>
            private void ExtendCurve(int index)
            {
                if (unrollInputs[index].TargetCurve != null)
                {
                    unrollInputs[index].GuideCurve = unrollInputs[index].TargetCurve.DuplicateCurve();
                    CurveExtensionStyle style;
                    if (unrollInputs[index].Divisions == 1)
                    {
                        style = CurveExtensionStyle.Line;
                    }
                    else
                    {
                        style = CurveExtensionStyle.Smooth;
                    }
                    if (unrollInputs[index].KeepEnds)
                    {
                        unrollInputs[index].GuideCurve = unrollInputs[index].GuideCurve.Extend(CurveEnd.End, 1500, style);
                    }
                    if (unrollInputs[index].IsPlanar)
                    {
                        unrollInputs[index].GuideCurve = unrollInputs[index].GuideCurve.Extend(CurveEnd.Start, 1500, style);
                    }
                }
            }

            /// <summary>
            /// Creates one builder per cut panel and pulls every guide onto that panel's face. It
            /// records each piece longer than 1 as a boundary with its flags, and reports a missing
            /// guide once per panel.
            /// </summary>
            private List<Curve> PullCurvesToPanels()
            {
                panelCurves = new List<Curve>();
                double modelTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                panelBuilders = new List<BrepPatch>();
                for (int index = 0; index < cutBreps.Count; index++)
                {
                    BrepPatch br_instance = new BrepPatch();
                    // Indexing panelBreps by the cutBreps position relies on a successful split,
                    // which leaves both lists with one entry per surface.
                    br_instance.FirstBrep = panelBreps[index];
                    panelBuilders.Add(br_instance);
                    for (int i = 0; i < unrollInputs.Count; i++)
                    {
                        Curve guide = unrollInputs[i].GuideCurve;
                        if (guide != null)
                        {
                            Curve[] pulled = guide.PullToBrepFace(panelBreps[index].Faces[0], modelTolerance);
                            bool reversed = unrollInputs[i].Reversed;
                            bool trim = unrollInputs[i].Trim;
                            bool extend = unrollInputs[i].Extend;
                            double tolerance = unrollInputs[i].Tolerance;
                            foreach (Curve c in pulled)
                            {
                                Curve cc;
                                // Pieces on the first panel lose 1 unit at their start and pieces
                                // on the last panel lose 1 unit at their end. A single panel
                                // counts as the first.
                                if (index == 0)
                                {
                                    cc = c.Trim(CurveEnd.Start, 1);
                                }
                                else if (index == cutBreps.Count - 1)
                                {
                                    cc = c.Trim(CurveEnd.End, 1);
                                }
                                else
                                {
                                    cc = c;
                                }
                                // Nothing is left of a piece of length 1 or less after the trim.
                                if (cc == null)
                                {
                                    continue;
                                }

                                // Reversed pieces longer than 1 go to MovingCurves, and all others
                                // go to panelCurves regardless of length.
                                if (reversed)
                                {
                                    if (cc.GetLength() > 1)
                                    {
                                        MovingCurves.Add(cc);
                                    }
                                }
                                else
                                {
                                    panelCurves.Add(cc);
                                }

                                // The six lists on a builder grow together, one entry per
                                // boundary. divisionToSeamAndOuter and TrimPanels index them by
                                // the same position.
                                if (cc.GetLength() > 1)
                                {
                                    panelBuilders[index].Boundaries.Add(cc);
                                    panelBuilders[index].SeamFlags.Add(reversed);
                                    panelBuilders[index].GetWeights().Add(tolerance);
                                    panelBuilders[index].GetGuideFlags().Add(true);
                                    panelBuilders[index].ClosedFlags.Add(trim);
                                    panelBuilders[index].ReversedFlags.Add(extend);
                                }
                            }
                        }
                        else
                        {
                            // Repeated for every panel, so a missing guide with three panels adds
                            // three messages.
                            errorMessages.Add(StringTable.GetCachedString521() + i.ToString() + StringTable.GetCachedString522());
                        }
                    }
                }
                return panelCurves;
            }

            /// <summary>
            /// Intersects a tall wall over each user line with every panel and adds each resulting
            /// curve longer than 0.5 as a boundary. Movable curves are sorted by line type, and the
            /// rest go to FixedCurves.
            /// </summary>
            private void AddUserLines()
            {
                if (UserLines == null)
                {
                    return;
                }
                if (UserLines.Count == 0)
                {
                    return;
                }

                for (int brepIndex = 0; brepIndex < panelBuilders.Count; brepIndex++)
                {
                    Brep tempBrep = panelBuilders[brepIndex].FirstBrep;
                    for (int i = 0; i < UserLines.Count; i++)
                    {
                        Curve dup = UserLines[i].DuplicateCurve();
                        dup.Translate(0, 0, -1000);
                        // The wall rises from 1000 below to 2000 above the line, so panels within
                        // that band are crossed.
                        Brep srf = Surface.CreateExtrusion(dup, new Vector3d(0, 0, 3000)).ToBrep();
                        double modelTolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
                        Curve[] curveDs;
                        Point3d[] pointDs;
                        Intersection.BrepBrep(tempBrep, srf, modelTolerance, out curveDs, out pointDs);
                        double tension = 5;
                        int lineType = 0;
                        // Missing tensions default to 5 and missing types default to 0.
                        if (i < UserLineTensions.Count)
                        {
                            tension = UserLineTensions[i];
                        }

                        if (i < UserLineTypes.Count)
                        {
                            lineType = UserLineTypes[i];
                        }
                        foreach (Curve c in curveDs)
                        {
                            if (c.GetLength() > 0.5)
                            {
                                panelBuilders[brepIndex].Boundaries.Add(c);
                                panelBuilders[brepIndex].SeamFlags.Add(UserLineMovable[i]);
                                panelBuilders[brepIndex].GetWeights().Add(tension);
                                panelBuilders[brepIndex].GetGuideFlags().Add(false);
                                panelBuilders[brepIndex].ClosedFlags.Add(false);
                                panelBuilders[brepIndex].ReversedFlags.Add(false);
                                // Movable lines of type 1, 2 and 3 go to MovingCurves,
                                // Break1Curves and Break2Curves. Any other type is kept only as a
                                // boundary.
                                if (UserLineMovable[i])
                                {
                                    if (lineType == 1)
                                    {
                                        MovingCurves.Add(c);
                                    }
                                    else if (lineType == 2)
                                    {
                                        Break1Curves.Add(c);
                                    }
                                    else if (lineType == 3)
                                    {
                                        Break2Curves.Add(c);
                                    }
                                }
                                else
                                {
                                    FixedCurves.Add(c);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Sets which seam curves border each panel. Panel 0 has only a lead and is marked
            /// first, the last panel has only a spine and is marked last, and middle panels
            /// have both. This assumes there is at least one more sampler than the highest panel
            /// index used as a lead.
            /// </summary>
            public void AssignNeighbours()
            {
                // With three panels, panel 0 gets lead sampler 0, panel 1 lead 1 and spine 0, and
                // panel 2 spine 1. A single panel is marked first and never last.
                for (int brepIndex = 0; brepIndex < panelBuilders.Count; brepIndex++)
                {
                    if (brepIndex == 0)
                    {
                        panelBuilders[0].Lead = samplers[brepIndex].Curve;
                        panelBuilders[0].IsFirst = true;
                    }
                    else if (brepIndex == panelBuilders.Count - 1)
                    {
                        panelBuilders[brepIndex].Spine = samplers[brepIndex - 1].Curve;
                        panelBuilders[brepIndex].IsLast = true;
                    }
                    else
                    {
                        panelBuilders[brepIndex].Lead = samplers[brepIndex].Curve;
                        panelBuilders[brepIndex].Spine = samplers[brepIndex - 1].Curve;
                    }
                }
            }

            /// <summary>
            /// Re-pulls each boundary onto its panel and unrolls each panel. It then chains the
            /// flat panels, extracts their edges, trims leading edges by depth and sums the flat
            /// area.
            /// </summary>
            public bool TrimPanels()
            {
                if (useCurves)
                {
                    for (int brepIndex = 0; brepIndex < panelBuilders.Count; brepIndex++)
                    {
                        for (int i = 0; i < panelBuilders[brepIndex].Boundaries.Count; i++)
                        {
                            if (panelBuilders[brepIndex].Boundaries[i] != null)
                            {
                                // Only the first pulled piece replaces the boundary. A boundary
                                // that pulls to nothing is kept unchanged.
                                Curve[] c = panelBuilders[brepIndex].Boundaries[i].PullToBrepFace(
                                        panelBuilders[brepIndex].FirstBrep.Faces[0],
                                        RhinoDoc.ActiveDoc.ModelAbsoluteTolerance
                                );
                                if (c.Length != 0)
                                {
                                    panelBuilders[brepIndex].Boundaries[i] = c[0];
                                }
                            }
                            else
                            {
                                panelBuilders[brepIndex].Boundaries.RemoveAt(i);
                            }
                        }
                        // UnrollPanel reads Lead and Spine, so AssignNeighbours must have run
                        // before this step.
                        UnrollPanel(brepIndex);
                    }

                    // LayoutPanels needs the corners set by every UnrollPanel call. ExtractEdges
                    // fills Sections, Edges and the luff edge, which the outline loop and
                    // ApplyLuffFlatteners then read.
                    LayoutPanels();
                    ExtractEdges();
                    for (int i = 0; i < panelBuilders.Count; i++)
                    {
                        SeamOutlines.AddRange(panelBuilders[i].Sections);
                        SeamOutlines.AddRange(panelBuilders[i].Edges);
                    }

                    ApplyLuffFlatteners();
                    flatArea = 0;
                    for (int i = 0; i < panelBuilders.Count; i++)
                    {
                        flatArea += panelBuilders[i].SecondBrep.GetArea();
                        FlatBreps.Add(panelBuilders[i].SecondBrep);
                        foreach (Curve c in panelBuilders[i].SideCurves)
                        {
                            PanelEdgeCurves.Add(c);
                        }
                    }

                    // The same one-millionth scaling as the guide-trimmed area.
                    flatArea /= 1000000;
                }
                return true;
            }

            /// <summary>
            /// Applies one depth per panel when the counts match. A depth of 100 trims along the
            /// straight chord of the leading edge, and 0 leaves the panel alone. Values in between
            /// trim along a curve that bows part of the way from the chord toward the edge. Each
            /// trim keeps the largest piece.
            /// </summary>
            private void ApplyLuffFlatteners()
            {
                if (panelBuilders.Count == luffFlatteners.Count)
                {
                    for (int i = 0; i < panelBuilders.Count; i++)
                    {
                        Curve trimCurve = null;
                        if (panelBuilders[i].GetLuffEdge() != null)
                        {
                            double depth = luffFlatteners[i];
                            Curve edge = panelBuilders[i].GetLuffEdge();
                            Point3d start = edge.PointAtStart;
                            Point3d end = edge.PointAtEnd;
                            Curve chord = new LineCurve(start, end);
                            // Only exactly 100 takes this path. Values above 100 are clamped below
                            // and end up on the three-point curve.
                            if (depth == 100)
                            {
                                trimCurve = chord;
                                trimCurve = trimCurve.Extend(CurveEnd.Both, 100, CurveExtensionStyle.Line);
                                Brep trimmed = SplitKeepLargest(panelBuilders[i].SecondBrep.DuplicateBrep(), trimCurve);
                                panelBuilders[i].SecondBrep = trimmed;
                            }
                            else if (depth != 0)
                            {
                                if (depth > 100)
                                {
                                    depth = 100;
                                }
                                else if (depth < 0)
                                {
                                    depth = 0;
                                }
                                // After the inversion, depth 25 becomes 75. If the edge lies 40
                                // from the chord midpoint, the control point sits 30 from the
                                // chord. A depth clamped to 100 becomes 0 and puts the control
                                // point on the chord.
                                depth = 100 - depth;
                                Point3d mid = start + (end - start) / 2;
                                Vector3d normal = end - start;
                                normal.Rotate(Math.PI / 2, new Vector3d(0, 0, 1));
                                // Casts a ray perpendicular to the chord in XY. A Z of −100000
                                // marks a miss, and the opposite direction is then tried.
                                Point3d hit = CurveHelpers.IntersectCurveWithRay(edge, mid, normal, 1);
                                if (hit.Z == -100000)
                                {
                                    hit = CurveHelpers.IntersectCurveWithRay(edge, mid, normal, -1);
                                }
                                Vector3d offset = hit - mid;
                                offset *= depth / 100;
                                Point3d control = mid + offset;
                                trimCurve = Curve.CreateInterpolatedCurve(new List<Point3d>() { start, control, end }, 3);
                                trimCurve = trimCurve.Extend(CurveEnd.Both, 100, CurveExtensionStyle.Line);
                                Brep trimmed = SplitKeepLargest(panelBuilders[i].SecondBrep.DuplicateBrep(), trimCurve);
                                panelBuilders[i].SecondBrep = trimmed;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Lengthens the curve a further 500, raises a wall from 10 below to 3990 above,
            /// splits, and returns the piece with the largest area. The input brep is returned
            /// unchanged when the split gives no pieces.
            /// </summary>
            public Brep SplitKeepLargest(Brep brep, Curve curve)
            {
                Brep result = null;
                Curve extended = curve.DuplicateCurve().Extend(CurveEnd.Both, 500, CurveExtensionStyle.Line);
                extended.Translate(0, 0, -10);
                Brep cutter = Surface.CreateExtrusion(extended, new Vector3d(0, 0, 4000)).ToBrep();
                Brep[] pieces = brep.Split(cutter, 0.001);
                double maxArea = double.MinValue;
                int largest = 0;
                if (pieces.Length != 0)
                {
                    for (int i = 0; i < pieces.Length; i++)
                    {
                        double area = pieces[i].GetArea();
                        if (area > maxArea)
                        {
                            maxArea = area;
                            largest = i;
                        }
                    }
                    result = pieces[largest];
                }
                else
                {
                    result = brep;
                }
                return result;
            }

            private void UnrollPanel(int index)
            {
                BrepPatch patch = panelBuilders[index];
                List<Point3d> corners = new List<Point3d>();
                // The corner order here decides the mapping below. Spine start and end become
                // CornerA and CornerB, and Lead start and end become CornerC and CornerD. The first
                // panel has only C and D, and the last panel only A and B.
                if (!patch.IsFirst && !patch.IsLast)
                {
                    corners.Add(patch.Spine.PointAtStart);
                    corners.Add(patch.Spine.PointAtEnd);
                    corners.Add(patch.Lead.PointAtStart);
                    corners.Add(patch.Lead.PointAtEnd);
                }
                else if (patch.IsFirst)
                {
                    corners.Add(patch.Lead.PointAtStart);
                    corners.Add(patch.Lead.PointAtEnd);
                }
                else if (patch.IsLast)
                {
                    corners.Add(patch.Spine.PointAtStart);
                    corners.Add(patch.Spine.PointAtEnd);
                }

                List<Curve> unrolledCurves;
                Brep unrolled;
                List<Point3d> unrolledCorners;
                for (int i = 0; i < corners.Count; i++)
                {
                    Point3d corner = corners[i];
                    // A corner farther than 0.001 from the panel is replaced by the vertex nearest
                    // to its closest point on the panel, so the unroller receives corners that lie
                    // on vertices.
                    Point3d closest = patch.FirstBrep.ClosestPoint(corner);
                    if (closest.DistanceTo(corner) > 0.001)
                    {
                        double minDistance = double.MaxValue;
                        Point3d nearest = closest;
                        for (int v = 0; v < patch.FirstBrep.Vertices.Count; v++)
                        {
                            Point3d location = patch.FirstBrep.Vertices[v].Location;
                            double distance = closest.DistanceTo(location);
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                nearest = location;
                            }
                        }
                        corners[i] = nearest;
                    }
                }

                // The unroller flattens the panel with its boundaries and corners, returning
                // flattened curves, the flat brep and the flattened corners in the same order as
                // the input corners.
                UnrollApi.UnrollSurfaceAIO(patch.FirstBrep, patch.Boundaries, corners, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out unrolledCurves, out unrolled, out unrolledCorners);
                // Edges meeting at a vertex shared by exactly two edges are joined at tolerance
                // 0.1 before compaction.
                for (int v = 0; v < unrolled.Vertices.Count; v++)
                {
                    if (unrolled.Vertices[v].EdgeIndices().Length == 2)
                    {
                        unrolled.JoinEdges(unrolled.Vertices[v].EdgeIndices()[0], unrolled.Vertices[v].EdgeIndices()[1], 0.1, false);
                    }
                }
                unrolled.Compact();
                patch.SecondBrep = unrolled;
                // When the counts differ, only curves longer than 0.5 become side curves, so
                // indices no longer line up with Boundaries.
                if (patch.Boundaries.Count != unrolledCurves.Count)
                {
                    foreach (Curve c in unrolledCurves)
                    {
                        if (c.ToNurbsCurve().GetLength() > 0.5)
                        {
                            patch.SideCurves.Add(c);
                        }
                    }
                }
                else
                {
                    foreach (Curve c in unrolledCurves)
                    {
                        patch.SideCurves.Add(c);
                    }
                }

                if (!patch.IsFirst && !patch.IsLast)
                {
                    if (unrolledCorners.Count >= 4)
                    {
                        patch.CornerA = unrolledCorners[0];
                        patch.CornerB = unrolledCorners[1];
                        patch.CornerC = unrolledCorners[2];
                        patch.CornerD = unrolledCorners[3];
                    }
                }
                else if (patch.IsFirst)
                {
                    if (unrolledCorners.Count >= 2)
                    {
                        patch.CornerC = unrolledCorners[0];
                        patch.CornerD = unrolledCorners[1];
                    }
                }
                else if (patch.IsLast && unrolledCorners.Count >= 2)
                {
                    patch.CornerA = unrolledCorners[0];
                    patch.CornerB = unrolledCorners[1];
                }
            }

            /// <summary>
            /// Places the flat panels in a chain. Panel 0 is moved so corner C sits at the origin,
            /// turned about C, then shifted by the first start point lowered 8000 in Y. Each later
            /// panel is shifted so its corner A meets the previous panel's corner C and then turned
            /// about A. The corners are read after every move, so Translate and Rotate must update
            /// them.
            /// </summary>
            private void LayoutPanels()
            {
                Point3d startPoint = startPoints[0] + new Point3d(0, -8000, 0);
                double angle = 0;
                double deviation = 0;
                double nextAngle = 0;
                double shiftX = 0;
                double shiftY = 0;
                // deviation is 0, so arg_main is 0 and mainVect is +X.
                double arg_main = -deviation * panelBuilders.Count / 2 + 0;
                Vector3d mainVect = new Vector3d(Math.Cos(arg_main / radiansToDegrees), Math.Sin(arg_main / radiansToDegrees), 0);
                // The angle from +X to panel 0's C-to-D edge, in radians. A C-to-D edge pointing
                // along +Y gives π/2. At least one panel must exist here.
                double firstAngle = calculationForAngles(mainVect, panelBuilders[0].CornerD - panelBuilders[0].CornerC);

                for (int index = 0; index < panelBuilders.Count; index++)
                {
                    if (index == 0)
                    {
                        panelBuilders[0].Translate(
                                -panelBuilders[index].CornerC.X,
                                -panelBuilders[index].CornerC.Y
                        );
                        panelBuilders[0].Rotate(
                                firstAngle,
                                panelBuilders[0].CornerC
                        );
                    }

                    panelBuilders[index].Translate(
                            startPoint.X,
                            startPoint.Y
                    );
                    if (index != 0)
                    {
                        panelBuilders[index].Rotate(
                                nextAngle,
                                panelBuilders[index].CornerA
                        );
                    }

                    if (index != panelBuilders.Count - 1)
                    {
                        Point3d cornerC = panelBuilders[index].CornerC;
                        Point3d cornerD = panelBuilders[index].CornerD;
                        Point3d nextCornerA = panelBuilders[index + 1].CornerA;
                        Point3d nextCornerB = panelBuilders[index + 1].CornerB;
                        // Computed after the current panel has been placed, so the shift moves the
                        // next panel's A onto this panel's C.
                        shiftX = cornerC.X - nextCornerA.X;
                        shiftY = cornerC.Y - nextCornerA.Y;
                        startPoint = new Point3d(shiftX, shiftY, 0);
                        Vector3d edgeCD = cornerD - cornerC;
                        Vector3d nextEdgeAB = nextCornerB - nextCornerA;
                        // If C-to-D points at 30 degrees and the next A-to-B at 50 degrees, angle
                        // is about 0.349 and nextAngle about −0.349 radians.
                        angle = calculationForAngles(edgeCD, nextEdgeAB);
                        nextAngle = deviation / radiansToDegrees - angle;
                    }
                }

                AlignPanels();
            }

            /// <summary>
            /// Turns the whole chain about panel 0's corner C by the angle from the chain direction
            /// to +X. The chain runs from the last panel's corner A to the first panel's corner C.
            /// </summary>
            private void AlignPanels()
            {
                if (panelBuilders.Count <= 0)
                {
                    return;
                }
                Point3d s = panelBuilders[0].CornerC;
                Point3d e = panelBuilders[panelBuilders.Count - 1].CornerA;
                Vector3d chain = s - e;
                chain.Unitize();
                Vector3d xAxis = new Vector3d(1, 0, 0);
                // The result equals minus the chain's own angle. A chain pointing along +Y gives
                // −π/2.
                double chainAngle = calculationForAngles(chain, xAxis);
                for (int index = 0; index < panelBuilders.Count; index++)
                {
                    panelBuilders[index].Rotate(chainAngle, panelBuilders[0].CornerC);
                }
            }

            /// <summary>
            /// Rebuilds the three static edge lists and stores each panel's seam, upper and leading
            /// edges on the panel itself. ApplyLuffFlatteners later reads the leading edge.
            /// </summary>
            private void ExtractEdges()
            {
                seamEdge_list = new List<Curve>();
                upperEdge_list = new List<Curve>();
                luffEdge_list = new List<Curve>();
                for (int i = 0; i < panelBuilders.Count; i++)
                {
                    FindPanelEdges(
                            panelBuilders[i],
                            out Curve seamCurve,
                            out Curve upperEdge,
                            out Curve luffEdge
                    );

                    if (seamCurve != null)
                    {
                        seamEdge_list.Add(seamCurve);
                        panelBuilders[i].Sections.Add(seamCurve);
                    }

                    if (upperEdge != null)
                    {
                        upperEdge_list.Add(upperEdge);
                        panelBuilders[i].Edges.Add(upperEdge);
                    }

                    if (luffEdge != null)
                    {
                        luffEdge_list.Add(luffEdge);
                        panelBuilders[i].SetLuffEdge(luffEdge.DuplicateCurve());
                    }
                }
            }

            /// <summary>
            /// The first panel has only upper corners, so no seam edge. The last panel has only
            /// lower corners, so no upper edge. Other panels need all four matched vertices.
            /// </summary>
            private void FindPanelEdges(
                    BrepPatch br_instance,
                    out Curve seamCurve,
                    out Curve upperEdge,
                    out Curve luffEdge
            )
            {
                // Vertices come back in corner order C, D, A, B, or C, D for the first panel and
                // A, B for the last. So start_1 and end_1 are C and D, start_2 and end_2 are A and
                // B, and the leading edge is the edge joining A and C.
                List<BrepVertex> useVertexList_t = GetVertex(br_instance, br_instance.SecondBrep.Vertices);

                BrepVertex start_1 = null;
                BrepVertex end_1 = null;
                BrepVertex start_2 = null;
                BrepVertex end_2 = null;
                if (br_instance.IsFirst && useVertexList_t.Count >= 2)
                {
                    start_1 = useVertexList_t[0];
                    end_1 = useVertexList_t[1];
                }
                else if (br_instance.IsLast && useVertexList_t.Count >= 2)
                {
                    start_2 = useVertexList_t[0];
                    end_2 = useVertexList_t[1];
                }
                else if (useVertexList_t.Count >= 4)
                {
                    start_1 = useVertexList_t[0];
                    end_1 = useVertexList_t[1];
                    start_2 = useVertexList_t[2];
                    end_2 = useVertexList_t[3];
                }

                int RLUpper = -1;
                if (br_instance.IsLast)
                {
                    upperEdge = null;
                }
                else
                {
                    // The upper edge is the edge shared by the C and D vertices. RLUpper receives
                    // its position in C's edge list.
                    upperEdge = findSharedEdge(br_instance, start_1, end_1, out RLUpper);
                }

                int RLLower = -1;
                if (br_instance.IsFirst)
                {
                    seamCurve = null;
                }
                else
                {
                    // The seam edge is the edge shared by the A and B vertices. RLLower receives
                    // its position in A's edge list.
                    seamCurve = findSharedEdge(br_instance, start_2, end_2, out RLLower);
                }

                luffEdge = cutOutJoinCurve(br_instance, start_1, start_2, RLUpper, RLLower);
            }

            /// <summary>
            /// For each corner, takes the flat brep vertex nearest to it by a full scan. Two
            /// corners can map to the same vertex, and a brep with no vertices yields an empty
            /// list.
            /// </summary>
            private List<BrepVertex> GetVertex(BrepPatch br_instance, BrepVertexList vertices_t)
            {
                List<BrepVertex> temp_t = new List<BrepVertex>();
                List<Point3d> point = new List<Point3d>();
                if (br_instance.IsFirst)
                {
                    point.Add(br_instance.CornerC);
                    point.Add(br_instance.CornerD);
                }
                else if (br_instance.IsLast)
                {
                    point.Add(br_instance.CornerA);
                    point.Add(br_instance.CornerB);
                }
                else
                {
                    point.Add(br_instance.CornerC);
                    point.Add(br_instance.CornerD);
                    point.Add(br_instance.CornerA);
                    point.Add(br_instance.CornerB);
                }
                for (int j = 0; j < point.Count; j++)
                {
                    double minLength = double.MaxValue;
                    int nearest = -1;
                    for (int i = 0; i < vertices_t.Count; i++)
                    {
                        double distance = point[j].DistanceTo(vertices_t[i].Location);
                        if (distance < minLength)
                        {
                            minLength = distance;
                            nearest = i;
                        }
                    }

                    if (nearest != -1)
                    {
                        temp_t.Add(vertices_t[nearest]);
                    }
                }

                return temp_t;
            }

            /// <summary>
            /// For the first and last panels, picks the other edge at the start vertex. The loop
            /// leaves the last index that differs from the shared one, which for a two-edge vertex
            /// is the single other edge. For a full panel, the edge shared by the two start
            /// vertices is used.
            /// </summary>
            private Curve cutOutJoinCurve(BrepPatch br_instance,
                    BrepVertex start_1,
                    BrepVertex start_2,
                    int RLUpper,
                    int RLLower)
            {
                Curve joinCurve = null;
                if (br_instance.IsLast)
                {
                    if (RLLower != -1)
                    {
                        int edgeIndex = 0;
                        // The loop compares positions within the vertex's edge list, not edge
                        // indices, matching the position findSharedEdge reports.
                        for (int i = 0; i < start_2.EdgeIndices().Length; i++)
                        {
                            if (i != RLLower)
                            {
                                edgeIndex = i;
                            }
                        }
                        joinCurve = br_instance.SecondBrep.Edges[start_2.EdgeIndices()[edgeIndex]];
                        br_instance.SetLuffEdgeIndex(edgeIndex);
                    }
                }
                else if (br_instance.IsFirst)
                {
                    if (RLUpper != -1)
                    {
                        int edgeIndex = 0;
                        for (int i = 0; i < start_1.EdgeIndices().Length; i++)
                        {
                            if (i != RLUpper)
                            {
                                edgeIndex = i;
                            }
                        }
                        joinCurve = br_instance.SecondBrep.Edges[start_1.EdgeIndices()[edgeIndex]];
                        br_instance.SetLuffEdgeIndex(edgeIndex);
                    }
                }
                else
                {
                    int edgeIndex;
                    // For a middle panel, the leading edge is the edge shared by A and C. The
                    // stored index is its position in A's edge list.
                    joinCurve = findSharedEdge(br_instance, start_2, start_1, out edgeIndex);
                    br_instance.SetLuffEdgeIndex(edgeIndex);
                }

                return joinCurve?.DuplicateCurve();
            }

            /// <summary>
            /// Runs the unfolder only when flat panels exist, some vertical seam value is nonzero,
            /// and some input both extends and has as many points as input 0. It always returns
            /// true.
            /// </summary>
            public bool TryBuildSolver()
            {
                SheetUnfolder unfolder = new SheetUnfolder();
                bool hasVerticalSeams = false;
                bool hasExtendedLine;
                for (int i = 0; i < VerticalSeams.Count; i++)
                {
                    if (VerticalSeams[i] != 0)
                    {
                        hasVerticalSeams = true;
                    }
                }
                hasExtendedLine = false;
                if (hasVerticalSeams)
                {
                    for (int i = 0; i < unrollInputs.Count; i++)
                    {
                        if (unrollInputs[i].Extend && unrollInputs[i].Points.Count == unrollInputs[0].Points.Count)
                        {
                            hasExtendedLine = true;
                        }
                    }
                }
                if (FlatBreps.Count > 0 && hasVerticalSeams && hasExtendedLine)
                {
                    unfolder.BendRules = unrollInputs;
                    unfolder.SetParts(panelBuilders);
                    unfolder.SetAngles(VerticalSeams);
                    unfolder.SetSelectionMask(sectionFlags);
                    unfolder.SetSourceValues(bendSock);
                    unfolder.SetDiameter(boomCutout);
                    unfolder.SetSpacing(boomHeight);
                    unfolder.SetFlangeWidths(PanelWidths);
                    unfolder.Unfold();
                }
                return true;
            }

            /// <summary>
            /// Returns the edge whose index appears in both vertices' lists, keeping the last
            /// match. searchIndex is its position in the start vertex's list. For example, start
            /// edges 4, 7, 9 and end edges 9, 2 give edge 9 with searchIndex 2. A null vertex gives
            /// null and −1.
            /// </summary>
            private static Curve findSharedEdge(BrepPatch br_instance,
                    BrepVertex start,
                    BrepVertex end,
                    out int searchIndex)
            {
                searchIndex = -1;
                Curve edge = null;
                if (start != null && end != null)
                {
                    for (int i = 0; i < start.EdgeIndices().Length; i++)
                    {
                        for (int ii = 0; ii < end.EdgeIndices().Length; ii++)
                        {
                            if (end.EdgeIndices()[ii] == start.EdgeIndices()[i])
                            {
                                edge = br_instance.SecondBrep.Edges[start.EdgeIndices()[i]];
                                searchIndex = i;
                            }
                        }
                    }
                }

                return edge;
            }

            /// <summary>
            /// Returns the second vector's angle minus the first's, in radians, without wrapping.
            /// For example, (1,0) then (0,1) gives π/2, while 170 degrees then −170 degrees gives
            /// −340 degrees rather than 20.
            /// </summary>
            private double calculationForAngles(Vector3d first, Vector3d second)
            {
                Vector3d firstUnit = first;
                Vector3d secondUnit = second;
                firstUnit.Unitize();
                secondUnit.Unitize();
                double firstAngle = Math.Atan2(firstUnit.Y, firstUnit.X);
                return Math.Atan2(secondUnit.Y, secondUnit.X) - firstAngle;
            }

            /// <summary>
            /// Builds one line per active batten with positive length between samplers i and i + 1.
            /// The line starts midway between their ends and runs along their averaged end-to-start
            /// direction, turned to face non-positive Y. It is snapped and pulled onto cut panel i
            /// + 1, the loft between those two samplers.
            /// </summary>
            public List<Curve> BuildBoomCurves()
            {
                List<Curve> boomCurves = new List<Curve>();
                List<double> lengths = ActiveBattenLengths;
                // At most one curve per sampler pair. Skipped lengths leave no entry, so lengths
                // 300, 0, 450 give two curves and positions no longer match battens.
                for (int count = Math.Min(lengths.Count, samplers.Count - 1), i = 0; i < count; i++)
                {
                    double length = lengths[i];
                    if (!(length <= 0))
                    {
                        Point3d end = samplers[i].Curve.PointAtEnd;
                        Point3d nextEnd = samplers[i + 1].Curve.PointAtEnd;
                        Vector3d direction1 = samplers[i].Curve.PointAtStart - end;
                        Vector3d direction2 = samplers[i + 1].Curve.PointAtStart - nextEnd;
                        Vector3d direction = (direction1 + direction2) / 2;
                        direction.Unitize();
                        // Reversing only when Y is positive makes every boom line point toward
                        // negative Y or sideways.
                        if (direction.Y > 0)
                        {
                            direction.Reverse();
                        }
                        Point3d root = (end + nextEnd) / 2;
                        // Cut panel i + 1 is the loft between samplers i and i + 1, because
                        // surface 0 is the luff extrusion. Root and tip are snapped to its closest
                        // points when it exists.
                        if (i + 1 < cutBreps.Count)
                        {
                            root = cutBreps[i + 1].ClosestPoint(root);
                        }
                        Point3d tip = root + direction * length;
                        if (i + 1 < cutBreps.Count)
                        {
                            tip = cutBreps[i + 1].ClosestPoint(tip);
                        }
                        LineCurve line = new LineCurve(root, tip);
                        Curve boomCurve = line;
                        if (i + 1 < cutBreps.Count && cutBreps[i + 1].Faces.Count > 0)
                        {
                            BrepFace face = cutBreps[i + 1].Faces[0];
                            Curve[] pulled = line.PullToBrepFace(face, 0.1);
                            if (pulled.Length != 0 && pulled[0] != null)
                            {
                                boomCurve = pulled[0];
                            }
                        }
                        boomCurves.Add(boomCurve);
                    }
                }
                BoomCurves = boomCurves;
                return boomCurves;
            }
        }
    }
}
