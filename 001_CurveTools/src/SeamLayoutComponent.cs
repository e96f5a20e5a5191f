/*
 * Grasshopper component that turns button inputs into at most one action per solution, and keeps
 * static lists of panel groups and colored groups whose Rhino objects it recolors in the active
 * document. Each solution first fills the two nine-color palettes, hides objects listed under four
 * document string sections and reads the inputs. ResolveAction then turns press and release edges
 * of the buttons into an action code. The actions add the selection as a group, clear all groups,
 * sort document panels into column or row groups by centroid position against seam curves, load or
 * join curves for a chosen offset, or build layouts and pieces from the stored groups and unfold
 * them. Because the groups, flags and palette indexes are static, they persist between solutions
 * and are shared by every instance of the component in the process.
 */
using App.Resources;
using Grasshopper.GUI;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using UIAndProjectManager;

namespace CurveTools
{
    /// <summary>
    /// Represents a Grasshopper component that groups sail panels along seams and lays them out.
    /// </summary>
    public class SeamLayoutComponent : GH_Component
    {
        /// <summary>
        /// Holds the unfolder from the last redo action; status 2 replaces it each time it runs.
        /// </summary>
        private static Unfolder unfolder;
        /// <summary>
        /// Batch created by status 3 when no rebuild is pending.
        /// </summary>
        private static CurveBatch curveBatch;

        /// <summary>
        /// Pressed flags: each is set when its button input is seen true and cleared when it is
        /// seen false again, so ResolveAction acts once on release instead of on every solution
        /// while the button stays true.
        /// </summary>
        static bool resetPressed = false;
        static bool redoPressed = false;
        static bool sliderActive = false;
        static bool subtractPressed = false;
        static bool groupPressed = false;
        static bool clusterPressed = false;
        static bool extractPressed = false;
        /// <summary>
        /// Groups built so far; being static, they survive between solutions until a reset (status
        /// 1) replaces them, or, for panel groups, an extract (status 6).
        /// </summary>
        static List<PanelGroup> panelGroups = new List<PanelGroup>();
        static List<ColoredGroup> coloredGroups = new List<ColoredGroup>();

        /// <summary>
        /// Offset picked by the last true slider in Get_Sliders; passed to CurveBatch.LoadCurves in
        /// status 3.
        /// </summary>
        static double sliderValue = 0;

        /// <summary>
        /// Set by Get_Sliders when slider index 4 is on, and cleared by status 3, which then joins
        /// curves instead of loading new ones.
        /// </summary>
        public static bool rebuildRequested = false;
        /// <summary>
        /// Restored to -3000 by the reset action.
        /// </summary>
        public static double baseY = -3000;
        public static Random randomPrimary = new Random();
        public static Random randomSecondary = new Random();
        /// <summary>
        /// Next palette positions for colored groups and panel groups; each runs 0..8 and then
        /// wraps, matching the nine colors CreateColors puts in each palette.
        /// </summary>
        public static int rowColorIndex = 0;
        public static int groupColorIndex = 0;
        /// <summary>
        /// Filled by CreateColors on the first solution only, since it adds colors only while a
        /// list is empty.
        /// </summary>
        public static List<Color> groupPalette = new List<Color>();
        public static List<Color> rowPalette = new List<Color>();

        /// <summary>
        /// Initializes a new instance of the <see cref="SeamLayoutComponent"/> class.
        /// </summary>
        public SeamLayoutComponent()
          : base(StringTable.GetCachedString408(), StringTable.GetCachedString408(), StringTable.GetCachedString409(), StringTable.GetCachedString011(), StringTable.GetCachedString012())
        {
        }

        /// <summary>
        /// Registers input parameters for the component.
        /// </summary>
        /// <param name="pManager">The input parameter manager.</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // SolveInstance reads each input by the same table string given here as its name, so a
            // renamed parameter must be renamed there too. This list of object id strings is read
            // into brepIds.
            pManager.AddTextParameter(StringTable.GetCachedString410(), StringTable.GetCachedString410(), StringTable.GetCachedString411(), GH_ParamAccess.list);
            // Read into reset; its release clears all groups (status 1).
            pManager.AddBooleanParameter(StringTable.GetCachedString412(), StringTable.GetCachedString412(), StringTable.GetCachedString413(), GH_ParamAccess.item);
            // Read into redo; its release builds layouts and pieces and unfolds them (status 2).
            pManager.AddBooleanParameter(StringTable.GetCachedString414(), StringTable.GetCachedString414(), StringTable.GetCachedString415(), GH_ParamAccess.item);
            // Slider flags; Get_Sliders uses the position of the last true entry to pick an
            // offset.
            pManager.AddBooleanParameter(StringTable.GetCachedString416(), StringTable.GetCachedString416(), StringTable.GetCachedString417(), GH_ParamAccess.list);
            // Curve id strings used by the slider action (status 3).
            pManager.AddTextParameter(StringTable.GetCachedString418(), StringTable.GetCachedString418(), StringTable.GetCachedString419(), GH_ParamAccess.list);
            // Direction flags passed with the curve ids to CurveBatch.LoadCurves.
            pManager.AddBooleanParameter(StringTable.GetCachedString420(), StringTable.GetCachedString420(), StringTable.GetCachedString421(), GH_ParamAccess.list);
            // Read into subtract; its release stores the selection as a panel group (status 0).
            pManager.AddBooleanParameter(StringTable.GetCachedString422(), StringTable.GetCachedString422(), StringTable.GetCachedString423(), GH_ParamAccess.item);
            // Read into group; its release stores the selection as a colored group (status 4).
            pManager.AddBooleanParameter(StringTable.GetCachedString424(), StringTable.GetCachedString424(), StringTable.GetCachedString425(), GH_ParamAccess.item);
            // Read into clear; while it is true and no other button edge is seen, ResolveAction
            // returns the reset code on every solution.
            pManager.AddBooleanParameter(StringTable.GetCachedString426(), StringTable.GetCachedString426(), StringTable.GetCachedString427(), GH_ParamAccess.item);
            // Curves copied into each new panel group.
            pManager.AddCurveParameter(StringTable.GetCachedString396(), StringTable.GetCachedString396(), StringTable.GetCachedString428(), GH_ParamAccess.list);
            // Read into cluster; its release rebuilds the colored groups (status 5).
            pManager.AddBooleanParameter(StringTable.GetCachedString429(), StringTable.GetCachedString429(), StringTable.GetCachedString430(), GH_ParamAccess.item);
            // Distances passed to SectionBuilder.BuildSections on redo.
            pManager.AddNumberParameter(StringTable.GetCachedString431(), StringTable.GetCachedString431(), StringTable.GetCachedString432(), GH_ParamAccess.list);
            // Read into extract; its release rebuilds the panel groups row by row (status 6).
            pManager.AddBooleanParameter(StringTable.GetCachedString433(), StringTable.GetCachedString433(), StringTable.GetCachedString434(), GH_ParamAccess.item);
            pManager.AddGenericParameter(StringTable.GetCachedString231(), StringTable.GetCachedString231(), StringTable.GetCachedString435(), GH_ParamAccess.item);
        }

        /// <summary>
        /// Registers output parameters for the component.
        /// </summary>
        /// <param name="pManager">The output parameter manager.</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Both outputs are set at the end of every solution, even when no action ran. Each is
            // a group count followed by a table string.
            pManager.AddTextParameter(StringTable.GetCachedString436(), StringTable.GetCachedString436(), StringTable.GetCachedString437(), GH_ParamAccess.item);
            pManager.AddTextParameter(StringTable.GetCachedString438(), StringTable.GetCachedString438(), StringTable.GetCachedString439(), GH_ParamAccess.item);
        }

        /// <summary>
        /// Solves the component instance by processing inputs and generating outputs.
        /// </summary>
        /// <param name="DA">The data access interface.</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // The palettes must exist before any branch indexes groupPalette or rowPalette.
            CreateColors();
            // Runs on every solution, so objects listed in those document sections are hidden
            // again after any change.
            HideStoredLayers();
            // The four offsets below come from the sail data, not from an input.
            SailData sl = CurveHelpers.GetSailData(DA);

            List<string> brepIds = new List<string>();
            DA.GetDataList<string>(StringTable.GetCachedString410(), brepIds);
            bool reset = false;
            DA.GetData(StringTable.GetCachedString412(), ref reset);
            bool redo = false;
            DA.GetData(StringTable.GetCachedString414(), ref redo);
            List<bool> sliders = new List<bool>();
            DA.GetDataList<bool>(StringTable.GetCachedString416(), sliders);
            List<double> offsetValues = new List<double>();
            // Order matters: index 0 is the primary offset handed to PieceAssembler.PrimaryOffset,
            // and Get_Sliders maps slider position i to offsetValues[i].
            offsetValues.Add(sl.BattenSeamOffset);
            offsetValues.Add(sl.VerticalSeamOffset);
            offsetValues.Add(sl.OptionalOffset1);
            offsetValues.Add(sl.OptionalOffset2);
            List<double> dividerDistances = new List<double>();
            DA.GetDataList<double>(StringTable.GetCachedString431(), dividerDistances);
            List<string> curveIds = new List<string>();
            DA.GetDataList<string>(StringTable.GetCachedString418(), curveIds);
            List<bool> directions = new List<bool>();
            DA.GetDataList<bool>(StringTable.GetCachedString420(), directions);
            bool subtract = false;
            DA.GetData(StringTable.GetCachedString422(), ref subtract);
            bool group = false;
            DA.GetData(StringTable.GetCachedString424(), ref group);
            bool cluster = false;
            DA.GetData(StringTable.GetCachedString429(), ref cluster);
            bool extract = false;
            DA.GetData(StringTable.GetCachedString433(), ref extract);
            bool clear = false;
            DA.GetData(StringTable.GetCachedString426(), ref clear);
            List<Curve> groupCurves = new List<Curve>();
            DA.GetDataList<Curve>(StringTable.GetCachedString396(), groupCurves);
            // At most one branch runs per solution. Code 100 matches none of them, so only the
            // outputs are updated.
            int status = ResolveAction(reset, redo, sliders, subtract, offsetValues, group, clear, cluster, extract);

            if (status == 0)
            {
                // An empty selection adds nothing and does not advance the color.
                if (brepIds.Count > 0)
                {
                    PanelGroup gc = new PanelGroup();
                    gc.Ids = new List<string>(brepIds);
                    gc.Curves = new List<Curve>(groupCurves);
                    gc.Color = groupPalette[groupColorIndex];
                    // Recolors the selected objects in the document to the group color.
                    Set_Color(brepIds, gc.Color);
                    // Indexes 0..8 cover the nine palette colors; after index 8 the next group
                    // starts at 0 again.
                    if (groupColorIndex < 8)
                    {
                        groupColorIndex++;
                    }
                    else
                    {
                        groupColorIndex = 0;
                    }
                    panelGroups.Add(gc);
                }
            }
            else if (status == 1)
            {
                // Must run before the lists are replaced, because it reads the ids of the old
                // groups to gray them.
                GrayOutGroups();
                panelGroups = new List<PanelGroup>();
                coloredGroups = new List<ColoredGroup>();
                baseY = -3000;
                groupColorIndex = 0;
                rowColorIndex = 0;
            }
            else if (status == 2)
            {
                // Load and BuildSections must come before the layouts and pieces, which both use
                // this builder.
                SectionBuilder builder = new SectionBuilder(offsetValues);
                builder.Load();
                builder.BuildSections(dividerDistances);

                // Layouts come from the panel groups and pieces from the colored groups; a group
                // that fails to load or build is left out.
                List<PanelLayout> layouts = BuildPanelLayouts(DA, builder, offsetValues);
                List<PieceAssembler> pieces = BuildPieces(DA, builder, offsetValues);

                unfolder = new Unfolder(layouts, pieces, offsetValues);
                unfolder.Build();

                // Each unfolded result is refreshed only after the whole build has finished.
                for (int j = 0; j < unfolder.Result.Count; j++)
                {
                    unfolder.Result[j].Refresh();
                }

                for (int j = 0; j < unfolder.Outlines.Count; j++)
                {
                    // Outlines are shifted 15000 units in negative Y before their refresh.
                    unfolder.Outlines[j].Move(0, -15000);
                    unfolder.Outlines[j].Refresh();
                }
            }
            else if (status == 3)
            {
                // rebuildRequested comes from Get_Sliders, set when slider index 4 was on.
                if (!rebuildRequested)
                {
                    // Old groups are grayed, but the group lists are kept.
                    GrayOutGroups();

                    curveBatch = new CurveBatch();
                    curveBatch.LoadCurves(curveIds, directions, sliderValue);
                    curveBatch.AddToDocument();
                }
                else
                {
                    // Cleared first, so the next slider release loads curves again unless index 4
                    // is on again.
                    rebuildRequested = false;
                    CurveBatch batch = new CurveBatch();
                    batch.ReplaceWithJoined(curveIds);
                }
            }
            else if (status == 4)
            {
                // Colored groups take their colors from the row palette, not the group palette.
                AddColoredGroup(brepIds);
            }
            else if (status == 5)
            {
                // Only the colored groups are rebuilt. The panel groups stay, and their panels are
                // left out of clustering by UngroupedPanels.
                groupColorIndex = 0;
                rowColorIndex = 0;

                coloredGroups = new List<ColoredGroup>();
                RhinoDoc doc = RhinoDoc.ActiveDoc;

                // Ids stored in the document under that table string.
                List<Guid> _lstguid_Extrudable_Allbrep_Inner = CurveHelpers.LoadGuidsFromDocument(StringTable.GetCachedString017(), doc);
                List<Guid> _lstguid_AllHBrep_Result = UngroupedPanels(panelGroups, _lstguid_Extrudable_Allbrep_Inner);

                SectionBuilder builder = new SectionBuilder(offsetValues);
                builder.Load();

                // Copies are needed because Sort_By_Xs sorts the lists it receives in place; this
                // way the builder's lists keep their order. The curve objects themselves are
                // shared.
                List<Curve> primaryCurves = new List<Curve>(builder.PrimaryCurves);
                List<Curve> secondaryCurves = new List<Curve>(builder.SecondaryCurves);

                // Each column from Sort_By_Xs becomes one colored group with the next row color.
                foreach (List<string> column in Sort_By_Xs(_lstguid_AllHBrep_Result, primaryCurves, secondaryCurves, doc))
                {
                    AddColoredGroup(column);
                }
            }
            else if (status == 6)
            {
                // Old panel groups are dropped without graying, and only the group color index
                // restarts.
                groupColorIndex = 0;
                panelGroups = new List<PanelGroup>();
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                List<Guid> _lstguid_Extrudable_Allbrep_Inner = CurveHelpers.LoadGuidsFromDocument(StringTable.GetCachedString017(), doc);
                SectionBuilder builder = new SectionBuilder(offsetValues);
                builder.Load();
                // Keeps only panels lying below their nearest side curve.
                List<Guid> sidePanelIds = Sort_By_Side(_lstguid_Extrudable_Allbrep_Inner, builder.MarkedCurves, builder.SecondaryCurves, doc);

                //sort by X into columns, then read them back row by row.
                List<List<string>> rows = Sort_By_Ys(sidePanelIds, builder.AllCurves, doc, out _);

                // Each row becomes one panel group with the next group color; rows come back
                // already filtered to two or more panels.
                for (int i = 0; i < rows.Count; i++)
                {
                    // Every row group gets the same curve list, groupCurves.
                    AddPanelGroup(rows[i], groupCurves);
                }
            }

            DA.SetData(StringTable.GetCachedString436(), panelGroups.Count.ToString() + StringTable.GetCachedString440());
            DA.SetData(StringTable.GetCachedString438(), coloredGroups.Count.ToString() + StringTable.GetCachedString441());
        }

        /// <summary>
        /// Recolors every object of both group kinds dark slate gray. Ids that do not parse, or
        /// whose attributes cannot be modified, are skipped by the catch.
        /// </summary>
        private static void GrayOutGroups()
        {
            var myHideRecordColor = System.Drawing.Color.DarkSlateGray;
            var myObjectAttributes = new Rhino.DocObjects.ObjectAttributes();
            myObjectAttributes.ObjectColor = myHideRecordColor;
            myObjectAttributes.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
            myObjectAttributes.WireDensity = -1;

            RhinoDoc doc = RhinoDoc.ActiveDoc;

            // Panel groups first, then colored groups; an id in both is simply grayed twice.
            foreach (PanelGroup g in panelGroups)
            {
                foreach (var guid in g.Ids)
                {
                    try
                    {
                        Guid _OldObjId = Guid.Parse(guid);

                        doc.Objects.ModifyAttributes(_OldObjId, myObjectAttributes, true);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }

            foreach (ColoredGroup g in coloredGroups)
            {
                foreach (var guid in g.Ids)
                {
                    try
                    {
                        Guid _OldObjId = Guid.Parse(guid);
                        doc.Objects.ModifyAttributes(_OldObjId, myObjectAttributes, true);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Gives every listed object the color as its object color, skipping bad ids the same way
        /// GrayOutGroups does.
        /// </summary>
        private static void Set_Color(List<string> ids, Color color)
        {
            var myObjectAttributes = new Rhino.DocObjects.ObjectAttributes();
            myObjectAttributes.ObjectColor = color;
            // ColorFromObject makes Rhino show ObjectColor instead of the layer color.
            myObjectAttributes.ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject;
            myObjectAttributes.WireDensity = -1;

            RhinoDoc doc = RhinoDoc.ActiveDoc;

            foreach (var guid in ids)
            {
                try
                {
                    Guid _OldObjId = Guid.Parse(guid);
                    doc.Objects.ModifyAttributes(_OldObjId, myObjectAttributes, true);
                }
                catch
                {
                    continue;
                }
            }
        }

        /// <summary>
        /// Hides each object whose id is stored as a value under four document string sections; the
        /// entry names serve only to look up those values. Every value must parse as a GUID, since
        /// Guid.Parse has no catch here.
        /// </summary>
        public static void HideStoredLayers()
        {
            RhinoDoc doc = RhinoDoc.ActiveDoc;
            string _LayerGuid_str = StringTable.GetCachedString380();
            List<string> _LayerGuid_str_list1 = new List<string>(doc.Strings.GetEntryNames(_LayerGuid_str));


            for (int i2 = 0; i2 < _LayerGuid_str_list1.Count; i2++)
            {
                string id = doc.Strings.GetValue(_LayerGuid_str, _LayerGuid_str_list1[i2]);
                doc.Objects.Hide(Guid.Parse(id), true);
            }

            // Same pass for the second section, reusing the two locals.
            _LayerGuid_str = StringTable.GetCachedString027();
            _LayerGuid_str_list1 = new List<string>(doc.Strings.GetEntryNames(_LayerGuid_str));

            for (int i2 = 0; i2 < _LayerGuid_str_list1.Count; i2++)
            {
                string id = doc.Strings.GetValue(_LayerGuid_str, _LayerGuid_str_list1[i2]);
                doc.Objects.Hide(Guid.Parse(id), true);
            }

            _LayerGuid_str = StringTable.GetCachedString021();
            _LayerGuid_str_list1 = new List<string>(doc.Strings.GetEntryNames(_LayerGuid_str));

            for (int i2 = 0; i2 < _LayerGuid_str_list1.Count; i2++)
            {
                string id = doc.Strings.GetValue(_LayerGuid_str, _LayerGuid_str_list1[i2]);
                doc.Objects.Hide(Guid.Parse(id), true);
            }

            _LayerGuid_str = StringTable.GetCachedString023();
            _LayerGuid_str_list1 = new List<string>(doc.Strings.GetEntryNames(_LayerGuid_str));

            for (int i2 = 0; i2 < _LayerGuid_str_list1.Count; i2++)
            {
                string id = doc.Strings.GetValue(_LayerGuid_str, _LayerGuid_str_list1[i2]);
                doc.Objects.Hide(Guid.Parse(id), true);
            }
        }

        /// <summary>
        /// Creates the color lists for the panel groups and the colored groups.
        /// </summary>
        private static void CreateColors()
        {
            // 检查颜色数组是否已经创建.
            if (groupPalette.Count == 0)
            {
                // Nine colors, positions 0..8, matching the wrap after index 8 in AddPanelGroup
                // and in status 0.
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString442()));
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString443()));
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString444()));
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString445()));
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString446()));
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString447()));
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString448()));
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString449()));
                groupPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString450()));
            }

            // 检查颜色数组是否已经创建.
            if (rowPalette.Count == 0)
            {
                // Nine colors for colored groups, used by AddColoredGroup with the same wrap after
                // index 8.
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString451()));
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString452()));
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString453()));
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString454()));
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString455()));
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString456()));
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString457()));
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString458()));
                rowPalette.Add(ColorTranslator.FromHtml(StringTable.GetCachedString459()));
            }
        }

        /// <summary>
        /// Determines the status based on input parameters.
        /// </summary>
        /// <param name="reset">A boolean indicating whether to reset.</param>
        /// <param name="redo">A boolean indicating whether to redo.</param>
        /// <param name="sliders">A list of boolean sliders.</param>
        /// <param name="subtract">A boolean indicating whether to add the selection as a panel group.</param>
        /// <param name="lstNumber4Slider">A list of numbers for sliders.</param>
        /// <param name="group">A boolean indicating whether to group the selection by color.</param>
        /// <param name="clear">A boolean that keeps the component in the reset state.</param>
        /// <param name="cluster">A boolean indicating whether to cluster the remaining panels.</param>
        /// <param name="extract">A boolean indicating whether to extract the panel rows.</param>
        /// <returns>An integer representing the status.</returns>
        public int ResolveAction(bool reset, bool redo, List<bool> sliders, bool subtract, List<double> lstNumber4Slider, bool group, bool clear, bool cluster, bool extract)
        {
            // Called before any check, so sliderValue and rebuildRequested are updated on every
            // solution, including those that return 100.
            var isSliders = Get_Sliders(sliders, lstNumber4Slider);

            //Turn off the button status every time.
            if ((!subtract) && subtractPressed)
            {
                subtractPressed = false;
                return 0;
            }
            if ((!reset) && resetPressed)
            {
                resetPressed = false;
                return 1;
            }
            if ((!redo) && redoPressed)
            {
                redoPressed = false;
                return 2;
            }
            if ((!isSliders) && sliderActive)
            {
                sliderActive = false;
                return 3;
            }
            if ((!group) && groupPressed)
            {
                groupPressed = false;
                return 4;
            }
            // The group press is checked before the cluster and extract releases. If group turns
            // true in the same solution that cluster turns false, group wins and the cluster
            // action waits for the following solution.
            if (group && !groupPressed)
            {
                groupPressed = true;
                return 100;
            }

            if ((!cluster) && clusterPressed)
            {
                clusterPressed = false;
                return 5;
            }
            if (cluster && !clusterPressed)
            {
                clusterPressed = true;
                return 100;
            }

            if ((!extract) && extractPressed)
            {
                extractPressed = false;
                return 6;
            }
            if (extract && !extractPressed)
            {
                extractPressed = true;
                return 100;
            }

            // A press only records its flag and returns 100; nothing runs until the release.
            if (reset && !resetPressed)
            {
                resetPressed = true;
                return 100;
            }

            if (redo && !redoPressed)
            {
                redoPressed = true;
                return 100;
            }

            if (isSliders && !sliderActive)
            {
                sliderActive = true;
                return 100;
            }

            if (subtract && !subtractPressed)
            {
                subtractPressed = true;
                return 100;
            }

            // Checked only after all edges, so any press or release takes precedence over clear.
            if (clear)
            {
                return 1;
            }
            //reset all status.
            redoPressed = false;
            // Reached when there is no edge and clear is off. All flags are cleared, including
            // that of a button still held true, so a held button alternates between this path and
            // its press path on later solutions.
            resetPressed = false;
            sliderActive = false;
            subtractPressed = false;
            groupPressed = false;
            clusterPressed = false;
            extractPressed = false;

            return 100;
        }

        /// <summary>
        /// Processes sliders based on button status and calculates slider values.
        /// </summary>
        /// <param name="sliders">List of sliders.</param>
        /// <param name="lstNumber4Slider">List of numbers for sliders.</param>
        /// <returns>True if any slider is processed, false otherwise.</returns>
        private bool Get_Sliders(List<bool> sliders, List<double> lstNumber4Slider)
        {
            // The last true entry wins: for sliders [false, true, true] the index is 2, and
            // sliderValue becomes lstNumber4Slider[2].
            bool result = false;
            int index = 0;

            for (int i = 0; i < sliders.Count; i++)
            {
                if (sliders[i])
                {
                    index = i;
                    result = true;
                }
            }

            if (result)
            {
                // With the four offsets passed from SolveInstance, an index of 4 or more leaves
                // sliderValue as it was.
                if (lstNumber4Slider.Count > index)
                    sliderValue = lstNumber4Slider[index];

                // Index 4 instead flags a rebuild, which status 3 consumes by joining the curves.
                if (index == 4)
                {
                    rebuildRequested = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the given objects as a new panel group.
        /// </summary>
        /// <param name="ids">The object ids of the group.</param>
        /// <param name="curves">The curves of the group.</param>
        private static void AddPanelGroup(List<string> ids, List<Curve> curves)
        {
            // Same steps as status 0 in SolveInstance. Empty ids add nothing and leave the color
            // index as it is.
            if (ids.Count > 0)
            {
                PanelGroup result = new PanelGroup();

                // The lists are copied, so later changes to the caller's lists do not reach the
                // group; the curve objects are shared.
                result.Ids = new List<string>(ids);
                result.Curves = new List<Curve>(curves);
                result.Color = groupPalette[groupColorIndex];

                Set_Color(ids, result.Color);

                //move on to the next color and wrap back to index 0 after the last one.
                //记录当前颜色的一个移动下标.
                if (groupColorIndex < 8)
                {
                    groupColorIndex++;
                }
                else
                {
                    groupColorIndex = 0;
                }

                panelGroups.Add(result);
            }
        }

        /// <summary>
        /// Adds the given objects as a new colored group.
        /// </summary>
        /// <param name="ids">The object ids of the group.</param>
        private static void AddColoredGroup(List<string> ids)
        {
            // Empty ids add nothing and do not advance rowColorIndex.
            if (ids.Count > 0)
            {
                ColoredGroup result = new ColoredGroup();
                result.Ids = new List<string>(ids);
                result.Color = rowPalette[rowColorIndex];
                Set_Color(ids, result.Color);

                //move on to the next color and wrap back to index 0 after the last one.
                if (rowColorIndex < 8)
                {
                    rowColorIndex++;
                }
                else
                {
                    rowColorIndex = 0;
                }

                coloredGroups.Add(result);
            }
        }

        /// <summary>
        /// Returns the ids of lst, in their original order, that belong to no panel group. Group
        /// ids that fail to parse are ignored.
        /// </summary>
        private List<Guid> UngroupedPanels(List<PanelGroup> groups, List<Guid> lst)
        {
            HashSet<Guid> hiddenIds = new HashSet<Guid>();

            foreach (PanelGroup group in groups)
            {
                foreach (var item in group.Ids)
                {
                    Guid tGuid;
                    if (Guid.TryParse(item, out tGuid))
                    {
                        hiddenIds.Add(tGuid);
                    }
                }
            }

            return lst.Where(guid => !(hiddenIds.Contains(guid))).ToList();
        }

        /// <summary>
        /// Builds one layout per panel group, each with the same DA, builder and offsets. A group
        /// whose LoadObjects returns false is skipped and never built.
        /// </summary>
        private static List<PanelLayout> BuildPanelLayouts(IGH_DataAccess DA, SectionBuilder builder, List<double> offsetValues)
        {
            List<PanelLayout> layouts = new List<PanelLayout>();
            foreach (PanelGroup group in panelGroups)
            {
                PanelLayout layout = new PanelLayout(DA, builder, offsetValues);
                if (layout.LoadObjects(group.Ids, group.Color))
                {
                    layout.Build();
                    layouts.Add(layout);
                }
            }
            return layouts;
        }

        /// <summary>
        /// Each piece gets offsetValues[0] as its primary offset before loading. Because &amp;&amp;
        /// short-circuits, Build runs only when LoadAll succeeds.
        /// </summary>
        private static List<PieceAssembler> BuildPieces(IGH_DataAccess DA, SectionBuilder builder, List<double> offsetValues)
        {
            List<PieceAssembler> pieces = new List<PieceAssembler>();
            foreach (ColoredGroup group in coloredGroups)
            {
                PieceAssembler piece = new PieceAssembler(builder);
                piece.PrimaryOffset(offsetValues[0]);
                if (piece.LoadAll(group.Ids, group.Color) && piece.Build())
                {
                    pieces.Add(piece);
                }
            }
            return pieces;
        }

        /// <summary>
        /// Splits panels into columns by centroid X against the primary curves, sorted by midpoint
        /// X. Column i takes panels left of curve i that no earlier column has taken, and the extra
        /// last column takes the rest. Example: with curve midpoints at X 100 and 200, a centroid
        /// at X 150 whose closest point on the second curve is at X 210 goes to column 1, and a
        /// centroid at X 250 goes to the last column.
        /// </summary>
        public List<List<string>> Sort_By_Xs(List<Guid> lstguid, List<Curve> Sort_Side_Primary, List<Curve> Sort_Side_Secondary, Rhino.RhinoDoc doc)
        {
            List<List<string>> lstMajorContainer = new List<List<string>>();
            //Sort by X
            Sort_Side_Primary.Sort((a, b) => a.PointAtNormalizedLength(0.5).X.CompareTo(b.PointAtNormalizedLength(0.5).X));
            // The caller's secondary list is also reordered in place.
            Sort_Side_Secondary.Sort((a, b) => a.PointAtNormalizedLength(0.5).X.CompareTo(b.PointAtNormalizedLength(0.5).X));

            // Extract values and sort them ascending
            List<double> curveMidX = Sort_Side_Primary.Select(c => c.PointAtNormalizedLength(0.5).X).OrderBy(v => v).ToList();

            //build one container more than there are curves
            for (int i = 0; i < Sort_Side_Primary.Count + 1; i++)
            {
                lstMajorContainer.Add(new List<string>());
            }

            if (lstMajorContainer.Count - 1 == curveMidX.Count)
            {
                //We need to avoid for the brep to be repeatly add into.
                List<Guid> assigned = new List<Guid>();

                for (int i = 0; i < lstMajorContainer.Count - 1; i++)
                {
                    double limitX = curveMidX[i];

                    for (int j = 0; j < lstguid.Count; j++)
                    {
                        if (doc.Objects.FindId(lstguid[j]) is Rhino.DocObjects.RhinoObject obj)
                        {
                            if (obj.Geometry is Brep b)
                            {
                                Point3d centroid = AreaMassProperties.Compute(b).Centroid;
                                double centroidX = centroid.X;

                                // Both tests must pass: the centroid lies left of the curve
                                // midpoint and also left of the closest point on the curve, so the
                                // curve's shape near the panel counts, not only its midpoint.
                                if (centroidX < limitX)
                                {
                                    Curve curve = Sort_Side_Primary[i];

                                    curve.ClosestPoint(centroid, out double t);
                                    Point3d closest = curve.PointAt(t);
                                    if (centroidX < closest.X)
                                    {
                                        // Once assigned, a panel stays in the earliest column it
                                        // qualified for.
                                        if (!assigned.Contains(lstguid[j]))
                                        {
                                            //add it into;
                                            lstMajorContainer[i].Add(lstguid[j].ToString());
                                        }
                                        assigned.Add(lstguid[j]);
                                    }
                                }
                            }
                        }
                    }
                }

                // Panels left unassigned go to the last column. Any id still found in the document
                // is added here, whether or not its geometry is a Brep.
                for (int i = 0; i < lstguid.Count; i++)
                {
                    //从总的列表剔除以后剩下的排到最后一个container里面
                    if (!assigned.Contains(lstguid[i]))
                    {
                        if (doc.Objects.FindId(lstguid[i]) is Rhino.DocObjects.RhinoObject obj)
                        {
                            lstMajorContainer[lstMajorContainer.Count - 1].Add(lstguid[i].ToString());
                        }
                    }
                }
            }


            // Empty columns are dropped, so column positions no longer match curve indexes.
            lstMajorContainer = lstMajorContainer.Where(nextEle => nextEle.Count > 0).ToList();

            return lstMajorContainer;
        }

        /// <summary>
        /// Keeps panels whose centroid has a smaller Y than the midpoint of the side curve nearest
        /// in X. Marked curves are used when any exist, otherwise secondary ones; with neither, the
        /// result is empty. Example: side midpoints (0, 500) and (1000, 800) with a centroid at
        /// (900, 600): the second curve is nearest (X distance 100), and 600 &lt; 800 keeps the
        /// panel.
        /// </summary>
        private List<Guid> Sort_By_Side(List<Guid> lstguid, List<Curve> Sort_Side_Marked, List<Curve> Sort_Side_Secondary, Rhino.RhinoDoc doc)
        {
            List<Guid> lstResult = new List<Guid>();
            List<Curve> sideCurves = Sort_Side_Marked.Count > 0 ? Sort_Side_Marked : Sort_Side_Secondary;
            if (sideCurves.Count == 0)
            {
                return lstResult;
            }

            foreach (Guid nextAB in lstguid)
            {
                Rhino.DocObjects.RhinoObject obj = doc.Objects.FindId(nextAB);
                if (obj != null && obj.Geometry is Brep b)
                {
                    AreaMassProperties amp = AreaMassProperties.Compute(b);
                    // Panels with no area mass properties are left out.
                    if (amp != null)
                    {
                        double x = amp.Centroid.X;
                        double y = amp.Centroid.Y;

                        //the side curve whose middle is nearest in X.
                        Curve nearest = null;
                        double nearestDistance = double.MaxValue;
                        foreach (Curve side in sideCurves)
                        {
                            double distance = Math.Abs(side.PointAtNormalizedLength(0.5).X - x);
                            // The strict comparison keeps the first curve when two are equally
                            // near.
                            if (distance < nearestDistance)
                            {
                                nearestDistance = distance;
                                nearest = side;
                            }
                        }

                        if (nearest != null)
                        {
                            double sideY = nearest.PointAtNormalizedLength(0.5).Y;
                            if (y < sideY)
                            {
                                lstResult.Add(nextAB);
                            }
                        }
                    }
                }
            }

            return lstResult;
        }

        /// <summary>
        /// Splits panels into columns at merged boundary X values and sorts each column by
        /// ascending centroid Y. Row r then collects the r-th panel of every column long enough.
        /// columnsBeforeSort receives copies of the non-empty columns in their unsorted order.
        /// </summary>
        private List<List<string>> Sort_By_Ys(List<Guid> lstguid,
                                      List<Curve> Sort_Side_All,
                                      Rhino.RhinoDoc doc,
                                      out List<List<string>> columnsBeforeSort)
        {
            // Each boundary is the X of a curve's lower end, meaning the end with smaller Y; when
            // both ends have equal Y, the end point is used. Boundaries within this margin of the
            // last kept one are merged into it.
            const double margin = 50;

            //X of the lower end of each curve.
            List<double> sortedXs = Sort_Side_All.Select(c => c.PointAtStart.Y < c.PointAtEnd.Y ? c.PointAtStart.X : c.PointAtEnd.X).OrderBy(v => v).ToList();

            //merge the boundaries that lie closer than the margin.
            List<double> boundaries = new List<double>();
            // Each X is compared with the last kept boundary, not with its neighbor. Example: 100,
            // 140, 180 yields 100 and 180, since 140 is within 50 of 100 while 180 is 80 away.
            foreach (double x in sortedXs)
            {
                if (boundaries.Count == 0 || Math.Abs(x - boundaries.Last()) > margin)
                {
                    boundaries.Add(x);
                }
            }

            List<List<string>> columns = new List<List<string>>();
            for (int i = 0; i < boundaries.Count + 1; i++)
            {
                columns.Add(new List<string>());
            }

            foreach (Guid nextAB in lstguid)
            {
                if (doc.Objects.FindId(nextAB).Geometry is Brep b)
                {
                    double x = AreaMassProperties.Compute(b).Centroid.X;

                    // A panel takes the first boundary greater than its centroid X, or the extra
                    // last column if none is. Example with boundaries 100 and 180: X 50 goes to
                    // column 0, X 150 to column 1, X 200 to column 2.
                    int regionIndex = boundaries.Count;
                    for (int k = 0; k < boundaries.Count; k++)
                    {
                        if (x < boundaries[k])
                        {
                            regionIndex = k;
                            break;
                        }
                    }

                    columns[regionIndex].Add(nextAB.ToString());
                }
            }

            // Empty columns are removed before the copy and the sort.
            columns = columns.Where(nextEle => nextEle.Count > 0).ToList();
            columnsBeforeSort = columns.Select(nextlstRes => new List<string>(nextlstRes)).ToList();

            System.Comparison<string> byCentroidY = CompareByCentroidY(doc);
            foreach (List<string> column in columns)
            {
                column.Sort(byCentroidY);
            }

            // The number of rows equals the length of the longest column; it is 0 when there are
            // no columns.
            int maxRows = columns.Count == 0 ? 0 : columns.Max(column => column.Count);

            //read the columns back row by row.
            List<List<string>> rows = new List<List<string>>();
            for (int r = 0; r < maxRows; r++)
            {
                List<string> row = new List<string>();
                foreach (List<string> column in columns)
                {
                    if (r < column.Count)
                    {
                        row.Add(column[r]);
                    }
                }
                // Rows with fewer than two panels are dropped. Example: columns of sizes 3 and 1
                // give row 0 with two panels and rows 1 and 2 with one each, so only row 0 is
                // returned.
                if (row.Count >= 2)
                {
                    rows.Add(row);
                }
            }

            return rows;
        }

        /// <summary>
        /// Each comparison looks up both objects and computes their area centroids afresh, so
        /// sorting n panels computes centroids on the order of n log n times.
        /// </summary>
        private System.Comparison<string> CompareByCentroidY(Rhino.RhinoDoc RD)
        {
            return (A, B) =>
            {
                Brep ba = RD.Objects.FindId(Guid.Parse(A)).Geometry as Brep;
                Brep bb = RD.Objects.FindId(Guid.Parse(B)).Geometry as Brep;
                double q = AreaMassProperties.Compute(ba).Centroid.Y;
                double r = AreaMassProperties.Compute(bb).Centroid.Y;
                return q.CompareTo(r);
            };
        }

        /// <summary>
        /// No icon bitmap is supplied.
        /// </summary>
        protected override System.Drawing.Bitmap Icon
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Parsed from a table string on every get; Grasshopper uses this id to identify the
        /// component type.
        /// </summary>
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid(StringTable.GetCachedString460());
            }
        }

        /// <summary>
        /// Ids and Curves start empty; the constructor leaves Segments null.
        /// </summary>
        private class PanelGroup
        {
            public List<string> Ids { get; set; }
            public List<Curve> Curves { get; set; }
            public List<ValuedCurve> Segments { get; set; }
            public Color Color { get; set; }

            public PanelGroup()
            {
                Ids = new List<string>();
                Curves = new List<Curve>();
            }
        }

        /// <summary>
        /// Holds only object ids and a color, with no curves, unlike PanelGroup.
        /// </summary>
        private class ColoredGroup
        {
            public List<string> Ids { get; set; }
            public Color Color { get; set; }

            public ColoredGroup()
            {
                Ids = new List<string>();
            }
        }
    }
}
