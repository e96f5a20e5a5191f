/*
 * Grasshopper component that, when its boolean input is true, bakes its brep and curve inputs into
 * the active Rhino document and replaces whatever it baked there before. SolveInstance builds a
 * DrawingContext. Its constructor reads every input, and its Draw runs the replace steps in a
 * fixed order and then redraws the views. Each replace step reads the object ids stored in a
 * document string section, deletes those objects, adds the new non-null geometry with fixed
 * colours, and records the new ids in that same section. The document string table is thus the
 * state shared between solves: after a step completes, its section names the objects that step
 * added.
 */
using App.Resources;
using Grasshopper.Kernel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CurveTools
{
    public class BrepCurveComponent: GH_Component
    {
        public BrepCurveComponent() : base(StringTable.GetCachedString009(), StringTable.GetCachedString009(), StringTable.GetCachedString010(), StringTable.GetCachedString011(), StringTable.GetCachedString012())
        {
        }
        public static bool IsReady = false;

        /// <summary>
        /// Registers nine inputs in this order: a boolean, a number, a brep list, five curve lists
        /// and a second brep list. SolveInstance and GetData fetch them by the same table entries
        /// used here as parameter names, so a renamed entry must match in both places.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddBooleanParameter(StringTable.GetCachedString013(), StringTable.GetCachedString013(), StringTable.GetCachedString014(), GH_ParamAccess.item);
            p.AddNumberParameter(StringTable.GetCachedString015(), StringTable.GetCachedString015(), StringTable.GetCachedString016(), GH_ParamAccess.item);
            p.AddBrepParameter(StringTable.GetCachedString017(), StringTable.GetCachedString017(), StringTable.GetCachedString018(), GH_ParamAccess.list);
            p.AddCurveParameter(StringTable.GetCachedString019(), StringTable.GetCachedString019(), StringTable.GetCachedString020(), GH_ParamAccess.list);
            p.AddCurveParameter(StringTable.GetCachedString021(), StringTable.GetCachedString021(), StringTable.GetCachedString022(), GH_ParamAccess.list);
            p.AddCurveParameter(StringTable.GetCachedString023(), StringTable.GetCachedString023(), StringTable.GetCachedString024(), GH_ParamAccess.list);
            p.AddCurveParameter(StringTable.GetCachedString025(), StringTable.GetCachedString025(), StringTable.GetCachedString026(), GH_ParamAccess.list);
            p.AddCurveParameter(StringTable.GetCachedString027(), StringTable.GetCachedString027(), StringTable.GetCachedString028(), GH_ParamAccess.list);
            p.AddBrepParameter(StringTable.GetCachedString029(), StringTable.GetCachedString029(), StringTable.GetCachedString030(), GH_ParamAccess.list);
        }

        /// <summary>
        /// No outputs are registered; the component's only effect is on the Rhino document.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
        }

        /// <summary>
        /// When the boolean input is false or has no data, run stays false and the document is left
        /// untouched. Otherwise a fresh DrawingContext rereads all inputs and rebakes everything.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess da)
        {
            bool run = false;

            da.GetData(StringTable.GetCachedString013(), ref run);
            if (run)
            {
                DrawingContext engine = new DrawingContext(da);
                engine.Draw();
            }
        }
        protected override Bitmap Icon => null;

        /// <summary>gets the unique ID for this component. Do not change this ID after release.</summary>
        public override Guid ComponentGuid => new Guid(StringTable.GetCachedString031());
        /// <summary>
        /// Holds one solve's inputs, plus the table strings that name document sections (strX) and
        /// key prefixes (strXKey); each replace call pairs one section with one prefix.
        /// </summary>
        public class DrawingContext
        {
            IGH_DataAccess da;

            /// <summary>
            /// Number input, rounded and written to the document by AddBreps.
            /// </summary>
            double levels;
            List<Brep> orgBrep = new List<Brep>();
            /// <summary>
            /// Filled from the first curve input (table entry 019) and baked visible under the max1
            /// section.
            /// </summary>
            List<Curve> levelCurves = new List<Curve>();
            /// <summary>
            /// Filled from the fourth curve input (entry 025); besides feeding intendedLength,
            /// AddMinCurves bakes it hidden under the min section.
            /// </summary>
            List<Curve> max1Curves = new List<Curve>();
            List<Curve> max2Curves = new List<Curve>();
            List<Curve> max3Curves = new List<Curve>();
            List<double> intendedLength = new List<double>();
            /// <summary>
            /// Filled from the fifth curve input (entry 027) and baked hidden under the index
            /// section.
            /// </summary>
            List<Curve> minCurves = new List<Curve>();
            List<Brep> supportBreps = new List<Brep>();

            /// <summary>
            /// Captured once when the context is built; the replace methods add, hide, show and
            /// delete objects through it, while SaveGuidsToDocument and DeleteDocString fetch
            /// RhinoDoc.ActiveDoc again.
            /// </summary>
            RhinoDoc doc = RhinoDoc.ActiveDoc;

            string strBase = StringTable.GetCachedString017();
            string strLevel = StringTable.GetCachedString496();
            string strMax1 = StringTable.GetCachedString019();
            string strMax1Key = StringTable.GetCachedString497();
            string strMax2 = StringTable.GetCachedString021();
            string strMax2Key = StringTable.GetCachedString498();
            /// <summary>
            /// Shares its key prefix with strMax2Key, so the max2 and max3 sets write keys with the
            /// same prefix under different sections.
            /// </summary>
            string strMax3 = StringTable.GetCachedString023();
            string strMax3Key = StringTable.GetCachedString498();
            string strMin = StringTable.GetCachedString380();
            string strMinKey = StringTable.GetCachedString499();
            string strIndex = StringTable.GetCachedString027();
            string strIndexKey = StringTable.GetCachedString500();
            public string cutterLayer = StringTable.GetCachedString501();
            public string cutterLayerKey = StringTable.GetCachedString502();
            /// <summary>
            /// Reads all inputs first, then parses a user string on each non-null max1 curve into
            /// intendedLength.
            /// </summary>
            public DrawingContext(IGH_DataAccess da)
            {
                this.da = da;

                GetData();
                // Every non-null max1 curve must carry that user string in a form double.Parse
                // accepts under the current culture; a missing value or bad text throws and aborts
                // the whole solve. Null curves are skipped, as ReplaceHiddenCurves skips them.
                for (int i = 0; i < this.max1Curves.Count; i++)
                {
                    if (max1Curves[i] != null)
                    {
                        intendedLength.Add(double.Parse(max1Curves[i].GetUserString(StringTable.GetCachedString472())));
                    }
                }
            }

            /// <summary>
            /// Each list is filled by parameter name; an input without data leaves its list empty,
            /// so the matching replace step only deletes the earlier objects and clears its
            /// section.
            /// </summary>
            private void GetData()
            {
                da.GetData(StringTable.GetCachedString015(), ref levels);

                da.GetDataList(StringTable.GetCachedString017(), orgBrep);

                da.GetDataList(StringTable.GetCachedString019(), levelCurves);
                da.GetDataList(StringTable.GetCachedString021(), max2Curves);
                da.GetDataList(StringTable.GetCachedString023(), max3Curves);
                da.GetDataList(StringTable.GetCachedString025(), max1Curves);
                da.GetDataList(StringTable.GetCachedString027(), minCurves);
                da.GetDataList(StringTable.GetCachedString029(), supportBreps);
            }

            /// <summary>
            /// Steps run one section at a time, and the views are redrawn once at the end rather
            /// than after each step. Any path that does not throw returns true.
            /// </summary>
            public bool Draw()
            {
                AddBreps();
                AddLevelCurves();
                AddMax2Curves();
                AddMinCurves();
                SetSupport();
                doc.Views.Redraw();
                return true;
            }
            /// <summary>
            /// Support breps go to the cutter section and key, with colours alternating by index in
            /// ReplaceBrepsAlternating.
            /// </summary>
            private void SetSupport()
            {
                int wireDensity = -1;
                Color color = Color.OrangeRed;
                ReplaceBrepsAlternating(wireDensity, color, this.cutterLayer, this.cutterLayerKey, this.supportBreps);
            }

            private void AddBreps()
            {
                int wireDensity = -1;
                Color color = Color.DarkSlateGray;
                ReplaceBreps(wireDensity, color, this.strBase, this.strLevel, this.orgBrep);
                //roundup to 3 decimal
                this.levels = Math.Round(levels, 3);
                doc.Strings.SetString(StringTable.GetCachedString503(), StringTable.GetCachedString504(), levels.ToString());
            }
            private void AddLevelCurves()
            {
                int wireDensity = -1;
                Color color = Color.FromArgb(255, 0, 255, 0);
                // Visible green curves; the colour is fully opaque pure green.
                ReplaceCurves(wireDensity, color, this.strMax1, this.strMax1Key, this.levelCurves);
            }
            private void AddMax2Curves()
            {
                int wireDensity = -1;
                Color color = Color.Black;
                // Both sets share colour and key prefix but use separate sections, so each set's
                // earlier objects are found and deleted independently.
                ReplaceHiddenCurves(wireDensity, color, this.strMax2, this.strMax2Key, this.max2Curves);
                ReplaceHiddenCurves(wireDensity, color, this.strMax3, this.strMax3Key, this.max3Curves);
            }
            private void AddMinCurves()
            {
                int wireDensity = -1;
                Color color = Color.Black;
                // max1Curves is baked here hidden under the min section, separately from the
                // visible levelCurves set.
                ReplaceHiddenCurves(wireDensity, color, this.strMin, this.strMinKey, this.max1Curves);
                ReplaceHiddenCurves(wireDensity, color, this.strIndex, this.strIndexKey, this.minCurves);
            }
            /// <summary>
            /// Replaces the curves recorded under section stringLocation: deletes the old ids, adds the
            /// non-null curves hidden, then rewrites the id keys.
            /// </summary>
            private void ReplaceHiddenCurves(int wireDensity, Color color, string stringLocation, string stringName, List<Curve> listCurve)
            {
                ObjectAttributes atts = new ObjectAttributes();
                atts.ObjectColor = color;
                atts.WireDensity = wireDensity;
                // ColorFromObject makes ObjectColor take effect instead of the layer colour.
                atts.ColorSource = ObjectColorSource.ColorFromObject;

                // Ids saved by the previous solve for this section; deleting them first keeps
                // repeated solves from piling up copies.
                List<Guid> guids = CurveHelpers.LoadGuidsFromDocument(stringLocation, doc);
                if (guids.Count > 0)
                {
                    DeleteRhinoItem(guids);
                }
                // The list is rebuilt from only the added ids. For example, input [c0, null, c2]
                // saves two ids under prefix+"0" and prefix+"1", so key numbers need not match
                // input indices.
                guids = new List<Guid>();
                for (int i = 0; i < listCurve.Count; i++)
                {
                    Curve c = listCurve[i];
                    if (c != null)
                    {
                        Guid gm = doc.Objects.Add(c, atts);
                        // Curves placed by this overload start hidden; DeleteRhinoItem shows them again
                        // before deleting.
                        doc.Objects.Hide(gm, true);
                        guids.Add(gm);
                    }
                }
                // SaveGuidsToDocument clears the section before writing, so keys left over from a
                // longer earlier list do not survive.
                SaveGuidsToDocument(guids, stringLocation, stringName);
            }
            private void ReplaceBreps(int wireDensity, Color color, string stringLocation, string stringName, List<Brep> Breps)
            {
                ObjectAttributes atts = new ObjectAttributes();
                atts.ObjectColor = color;
                atts.WireDensity = wireDensity;
                atts.ColorSource = ObjectColorSource.ColorFromObject;
                List<Guid> guids = CurveHelpers.LoadGuidsFromDocument(stringLocation, doc);
                if (guids.Count > 0)
                {
                    DeleteRhinoItem(guids);
                }
                guids = new List<Guid>();
                for (int i = 0; i < Breps.Count; i++)
                {
                    Brep b = Breps[i];
                    if (b != null)
                    {
                        Guid gm = doc.Objects.Add(b, atts);
                        guids.Add(gm);
                    }
                }
                // Same key scheme as the curve methods; null breps are skipped and do not take a
                // key number.
                SaveGuidsToDocument(guids, stringLocation, stringName);
            }
            /// <summary>
            /// Like ReplaceBreps, but even indices take the given colour and odd indices light
            /// blue, e.g. index 0 orange-red, 1 light blue, 2 orange-red.
            /// </summary>
            private void ReplaceBrepsAlternating(int wireDensity, Color color, string stringLocation, string stringName, List<Brep> Breps)
            {
                ObjectAttributes atts = new ObjectAttributes();
                atts.ObjectColor = color;
                Color color2 = Color.LightBlue;
                atts.WireDensity = wireDensity;
                atts.ColorSource = ObjectColorSource.ColorFromObject;
                List<Guid> guids = CurveHelpers.LoadGuidsFromDocument(stringLocation, doc);
                if (guids.Count > 0)
                {
                    DeleteRhinoItem(guids);
                }
                guids = new List<Guid>();
                for (int i = 0; i < Breps.Count; i++)
                {
                    // The colour is picked by input index before the null check, so nulls still
                    // use up a slot. For example, [b0, null, b2] gives b0 and b2 both the given
                    // colour.
                    if (i % 2 == 0)
                    {
                        // atts is reused across iterations, and both branches set the colour on
                        // every pass, so no colour carries over from the previous brep.
                        atts.ObjectColor = color;
                    }
                    else
                    {
                        atts.ObjectColor = color2;
                    }
                    Brep b = Breps[i];
                    if (b != null)
                    {
                        Guid gm = doc.Objects.Add(b, atts);
                        guids.Add(gm);
                    }
                }
                SaveGuidsToDocument(guids, stringLocation, stringName);
            }
            /// <summary>
            /// Same replace cycle as ReplaceHiddenCurves, except the new curves are left visible.
            /// </summary>
            private void ReplaceCurves(int wireDensity, Color color, string stringLocation, string stringName, List<Curve> crvs)
            {
                ObjectAttributes atts = new ObjectAttributes();
                atts.ObjectColor = color;
                atts.WireDensity = wireDensity;
                atts.ColorSource = ObjectColorSource.ColorFromObject;

                List<Guid> guids = CurveHelpers.LoadGuidsFromDocument(stringLocation, doc);
                if (guids.Count > 0)
                {
                    DeleteRhinoItem(guids);
                }
                guids = new List<Guid>();
                for (int i = 0; i < crvs.Count; i++)
                {
                    Curve c = crvs[i];
                    if (c != null)
                    {
                        Guid gm = doc.Objects.Add(c, atts);
                        guids.Add(gm);
                    }
                }
                SaveGuidsToDocument(guids, stringLocation, stringName);
            }
            private void DeleteRhinoItem(List<Guid> guids)
            {
                // Each stored id is shown and then deleted in turn; the same routine serves
                // visible and hidden sets.
                for (int i = 0; i < guids.Count; i++)
                {
                    // Showing before deleting handles objects that ReplaceHiddenCurves added hidden.
                    doc.Objects.Show(guids[i], true);
                    doc.Objects.Delete(guids[i], true);
                }
            }
            /// <summary>
            /// Clears the section, then writes one entry per id with key stringName + index. For
            /// example, three ids give prefix0, prefix1 and prefix2, and an empty list leaves the
            /// section empty.
            /// </summary>
            public void SaveGuidsToDocument(List<Guid> guids, string stringLocation, string stringName)
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                DeleteDocString(stringLocation);
                if (guids.Count > 0)
                {
                    for (int i = 0; i < guids.Count; i++)
                    {
                        string key = (stringName + i.ToString());
                        doc.Strings.SetString(stringLocation, key, guids[i].ToString());
                    }
                }
            }

            /// <summary>
            /// Removes every entry of the section without filtering by prefix. If two sets ever
            /// shared a section, saving one would erase the other's keys.
            /// </summary>
            private void DeleteDocString(string stringLocation)
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                string[] keys = doc.Strings.GetEntryNames(stringLocation);
                if (keys.Length > 0)
                {
                    for (int i = 0; i < keys.Length; i++)
                    {
                        doc.Strings.Delete(stringLocation, keys[i]);
                    }
                }
            }
        }
    }
}
