using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Grasshopper.Kernel;
using Rhino;
using Rhino.Geometry;
using CurveTools;
using Start;
using Xunit;

namespace Tests
{
    // Each test bakes into a fresh RhinoDoc.ActiveDoc, so this class runs alone, after the parallel ones.
    public class BakeTests
    {
        private static readonly string[] Inputs =
        {
            "component b BrepCurveComponent", "set b 013 bool true", "set b 015 number 3.14159",
            "set b 017 brep 0,0,0 10,0,0 10,10,0 0,10,0 0,0,0",
            "set b 029 brep 0,0,1 4,0,1 4,4,1 0,4,1 0,0,1", "add b 029 brep 5,0,1 9,0,1 9,4,1 5,4,1 5,0,1",
            "set b 019 curve 0,0,2 5,1,2 10,0,2", "add b 019 curve 0,0,4 5,1,4 10,0,4",
            "set b 021 curve 0,2,0 5,3,0 10,2,0", "set b 023 curve 0,4,0 5,5,0 10,4,0",
            "set b 025 curve 0,6,0 5,7,0 10,6,0 472=12.5", "set b 027 curve 0,10,0 5,11,0 10,10,0",
        };

        // section, entry, colour, hidden, brep: what each input's object gets.
        private static readonly (string, string, Color, bool, bool)[] Baked =
        {
            ("017", "4960", Color.DarkSlateGray, false, true), ("019", "4970", Color.Lime, false, false),
            ("019", "4971", Color.Lime, false, false), ("021", "4980", Color.Black, true, false),
            ("023", "4980", Color.Black, true, false), ("380", "4990", Color.Black, true, false),
            ("027", "5000", Color.Black, true, false), ("501", "5020", Color.OrangeRed, false, true),
            ("501", "5021", Color.LightBlue, false, true),
        };

        private static RhinoDoc Doc => RhinoDoc.ActiveDoc;

        private static Host Solve(params string[] more)
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var host = new Host(TextWriter.Null);
            host.Run(Inputs.Concat(more));
            return host;
        }

        private static string Snapshot() => string.Join(";", Doc.Objects.Select(o => o.Id + "/" + o.IsHidden))
            + "|" + string.Join(";", Doc.Strings.Select(s => s.Key + "=" + s.Value));

        [Fact]
        public void RunBakesEachGroupWithItsColourAndVisibilityAndASecondRunReplacesIt()
        {
            Host host = Solve("solve b");
            Assert.Empty(host.Components["b"].RuntimeMessages);
            var firstIds = Doc.Objects.Select(o => o.Id).ToList();
            for (int run = 0; run < 2; run++)
            {
                Assert.Equal(Baked.Length, Doc.Objects.Count);
                foreach (var (section, entry, colour, hidden, brep) in Baked)
                {
                    var obj = Doc.Objects.FindId(Guid.Parse(Doc.Strings.GetValue(section, entry)));
                    Assert.Equal(colour.ToArgb(), obj.Attributes.ObjectColor.ToArgb());
                    Assert.Equal(hidden, obj.IsHidden);
                    Assert.Equal(brep, obj.Geometry is Brep);
                    Assert.Equal(run == 1, !firstIds.Contains(obj.Id));
                }
                Assert.Equal("12.5", Doc.Objects.FindId(Guid.Parse(Doc.Strings.GetValue("380", "4990"))).Geometry.GetUserString("472"));
                Assert.Equal("3.142", Doc.Strings.GetValue("503", "504"));
                host.Run(new[] { "solve b" });
            }
        }

        [Fact]
        public void RunFalseLeavesTheDocumentAsItWas()
        {
            Host host = Solve("solve b");
            string before = Snapshot();
            host.Run(new[] { "set b 013 bool false", "solve b" });
            Assert.Empty(host.Components["b"].RuntimeMessages);
            Assert.Equal(before, Snapshot());
        }

        [Theory]
        [InlineData("")]
        [InlineData(" 472=long")]
        public void A025CurveWithoutANumberIn472AbortsTheRunBeforeAnythingIsBaked(string userString)
        {
            Host host = Solve("add b 025 curve 0,8,0 5,9,0 10,8,0" + userString, "solve b");
            Assert.Contains(host.Components["b"].RuntimeMessages, m => m.Key == GH_RuntimeMessageLevel.Error);
            Assert.Equal(0, Doc.Objects.Count);
            Assert.Equal(0, Doc.Strings.Count);
        }

        // The host hands on a null item of a list input as null: a null 025 curve is skipped like the others.
        [Fact]
        public void ANull025CurveIsSkippedAndTheOtherIsBaked()
        {
            RhinoDoc.ActiveDoc = new RhinoDoc();
            var curve = new PolylineCurve(new[] { new Point3d(0, 6, 0), new Point3d(10, 6, 0) });
            curve.SetUserString("472", "12.5");
            new BrepCurveComponent.DrawingContext(new NullAfter025Curve(curve)).Draw();
            Assert.Equal("12.5", Doc.Objects.FindId(Guid.Parse(Doc.Strings.GetValue("380", "4990"))).Geometry.GetUserString("472"));
            Assert.Equal(1, Doc.Objects.Count);
        }

        private class NullAfter025Curve : IGH_DataAccess
        {
            private readonly Curve curve;
            public NullAfter025Curve(Curve curve) { this.curve = curve; }
            public bool GetData<T>(int index, ref T destination) => false;
            public bool GetData<T>(string name, ref T destination) => false;
            public bool GetDataList<T>(int index, List<T> list) => false;
            public bool GetDataList<T>(string name, List<T> list)
            {
                if (name == "025") list.AddRange(new[] { (T)(object)curve, default(T) });
                return name == "025";
            }
            public bool SetData(int index, object data) => false;
            public bool SetData(string name, object data) => false;
            public bool SetDataList(int index, IEnumerable data) => false;
            public bool SetDataList(string name, IEnumerable data) => false;
        }

        [Fact]
        public void ARerunClearsLeftoverEntriesAndSkipsBadOrDeletedIds()
        {
            Host host = Solve("solve b");
            var old019 = Doc.Strings.GetEntryNames("019").Select(e => Guid.Parse(Doc.Strings.GetValue("019", e))).ToList();
            Guid old021 = Guid.Parse(Doc.Strings.GetValue("021", "4980"));
            Doc.Objects.Show(old021, true);
            Doc.Objects.Delete(old021, true);
            Doc.Strings.SetString("019", "x", "not an id");
            host.Run(new[] { "set b 019 curve 0,0,2 5,1,2 10,0,2", "solve b" });

            Assert.Empty(host.Components["b"].RuntimeMessages);
            Assert.Equal(new[] { "4970" }, Doc.Strings.GetEntryNames("019"));
            Assert.All(old019, id => Assert.Null(Doc.Objects.FindId(id)));
            Assert.NotNull(Doc.Objects.FindId(Guid.Parse(Doc.Strings.GetValue("021", "4980"))));
            Assert.Equal(Baked.Length - 1, Doc.Objects.Count);
        }
    }
}
