using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using CurveTools;
using Rhino;
using Rhino.Geometry;
using Start;
using Xunit;

namespace Tests
{
    public class SeamLayoutTests
    {
        private static readonly string Sail = "set s 231 sail " + string.Join(" ", Enumerable.Range(0, 326).Select(i => i == 288 ? "5" : "0"));

        // Six 100 x 100 panels, three columns by two rows; primary curves at x 100 and 300, secondary at 0
        // and 200, the valued seam y = 100 with the given offset.
        private static Host Bake(string valuedOffset, params string[] lines)
        {
            var host = new Host(TextWriter.Null);
            var panels = new List<string>();
            for (int r = 0; r < 2; r++)
                for (int c = 0; c < 3; c++)
                    panels.Add($"{(panels.Count == 0 ? "set" : "add")} b 017 brep {100 * c},{100 * r},0 {100 * c + 100},{100 * r},0 {100 * c + 100},{100 * r + 100},0 {100 * c},{100 * r + 100},0 {100 * c},{100 * r},0");
            host.Run(new[] { "component b BrepCurveComponent", "set b 013 bool true", "set b 015 number 1" }
                .Concat(panels)
                .Concat(new[] { "set b 021 polyline 100,0,0 100,200,0", "add b 021 polyline 300,0,0 300,200,0",
                    "set b 023 polyline 0,0,0 0,200,0", "add b 023 polyline 200,0,0 200,200,0",
                    "set b 025 polyline 0,100,0 300,100,0 472=" + valuedOffset, "set b 019 curve 20,20,0 150,60,0 280,20,0",
                    "set b 027 polyline 0,200,0 300,200,0", "set b 029 brep 400,0,0 420,0,0 420,20,0 400,20,0 400,0,0", "solve b",
                    "component s SeamLayoutComponent", Sail, "set s 410 entry 017/4960", "set s 418 text \"\"", "set s 396 polyline 0,100,0 100,100,0",
                    "set s 420 bool False False", "set s 416 bool False False False False False", "set s 431 number 40 0" })
                .Concat(new[] { "412", "414", "422", "424", "426", "429", "433" }.Select(b => $"set s {b} bool False"))
                .Concat(new[] { "solve s" }).Concat(lines));
            return host;
        }

        private static string[] Press(string button) => new[] { $"set s {button} bool True", "solve s", $"set s {button} bool False", "solve s" };

        private static string Panel(int i) => RhinoDoc.ActiveDoc.Strings.GetValue("017", "496" + i);

        private static Color ColorOf(int i) => RhinoDoc.ActiveDoc.Objects.FindId(Guid.Parse(Panel(i))).Attributes.ObjectColor;

        private static object Out(Host host, int index) => host.Components["s"].Params.Output[index].VolatileData.Single();

        [Fact]
        public void GroupsColourTheirPanelsRedoBakesTheLayoutAndClearResets()
        {
            Host host = Bake("0", Press("426").Concat(new[] { "set s 410 entry 017/4960 017/4961" }).Concat(Press("422"))
                .Concat(new[] { "set s 410 entry 017/4963 017/4964" }).Concat(Press("424")).ToArray());
            Assert.Equal(new object[] { "1440", "1441" }, new[] { Out(host, 0), Out(host, 1) });
            Assert.Equal(new[] { "#000442", "#000442", "DarkSlateGray", "#000451", "#000451" },
                Enumerable.Range(0, 5).Select(i => ColorOf(i).IsNamedColor ? ColorOf(i).Name : ColorTranslator.ToHtml(ColorOf(i))));

            int before = RhinoDoc.ActiveDoc.Objects.Count;
            host.Run(Press("414"));
            var baked = RhinoDoc.ActiveDoc.Objects.Skip(before).Select(o => (Curve)o.Geometry).ToList();
            Assert.Empty(host.Components["s"].RuntimeMessages);
            // the panel group's naked edges, laid out and then copied 15000 lower as outlines: 2 x 3 x 100 long
            Assert.Equal(6, baked.Count(c => c.PointAtStart.Y < -15000 && new[] { c.PointAtStart.X, c.PointAtEnd.X }.All(x => x % 100 == 0) && Math.Abs(c.GetLength() - 100) < 1e-6 && c is PolylineCurve));
            Assert.Contains(baked, c => c.PointAtStart.Y > -15000 && c.PointAtStart.Y < -6000);

            host.Run(Press("412"));
            Assert.Equal(new object[] { "0440", "0441" }, new[] { Out(host, 0), Out(host, 1) });
            Assert.All(new[] { 0, 1, 3, 4 }, i => Assert.Equal(Color.DarkSlateGray, ColorOf(i)));
        }

        [Fact]
        public void SliderOffsetsTheSelectedCurveByItsSailDataOffsetFirstSideRightSecondSideLeft()
        {
            var lines = new List<string> { "object seam polyline 0,300,0 300,300,0", "set s 418 id seam" };
            foreach (string sides in new[] { "True False", "False True" })
                lines.AddRange(new[] { "set s 420 bool " + sides, "set s 416 bool False True False False False", "solve s", "set s 416 bool False False False False False", "solve s" });
            Host host = Bake("0", lines.ToArray());
            var offsets = RhinoDoc.ActiveDoc.Objects.SkipWhile(o => o.Id != host.Objects["seam"]).Skip(1).Select(o => (Curve)o.Geometry).ToList();
            // slider 1 picks VerticalSeamOffset (5); right of the curve's direction (+X) is -Y
            Assert.Equal(new[] { 295.0, 305.0 }, offsets.Select(c => c.PointAtNormalizedLength(0.5).Y).Select(y => Math.Round(y, 6)));
            Assert.All(offsets, c => Assert.True(c.PointAtStart.X == 0 && c.PointAtEnd.X == 300 && c.PointAtStart.Y == c.PointAtEnd.Y));
        }

        [Fact]
        public void ClusterMakesAColouredGroupOfEachColumnBetweenPrimaryCurvesLeavingPanelGroupsOut()
        {
            Host host = Bake("0", Press("426").Concat(Press("422")).Concat(Press("429")).ToArray());
            Assert.Equal(new object[] { "1440", "2441" }, new[] { Out(host, 0), Out(host, 1) });
            Assert.Equal(new[] { "#000442", "#000452", "#000452", "#000451", "#000452", "#000452" },
                Enumerable.Range(0, 6).Select(i => ColorTranslator.ToHtml(ColorOf(i))));
        }

        [Fact]
        public void JoinSkipsASelectedIdThatIsNoCurveAndStillReplacesTheOthers()
        {
            // four crossing lines, an id of no object and a panel's id
            Host host = Bake("0", new[] { "object seam polyline 0,300,0 300,300,0", "object top polyline -10,320,0 310,320,0",
                "object left polyline 0,290,0 0,330,0", "object right polyline 300,290,0 300,330,0",
                "set s 418 id seam top left right 00000000-0000-0000-0000-000000000001", "add s 418 entry 017/4960",
                "set s 416 bool False False False False True", "solve s", "set s 416 bool False False False False False", "solve s" });
            Assert.Empty(host.Components["s"].RuntimeMessages);
            Assert.All(new[] { "seam", "top", "left", "right" }, n => Assert.Null(RhinoDoc.ActiveDoc.Objects.FindId(host.Objects[n])));
            Assert.NotNull(RhinoDoc.ActiveDoc.Objects.FindId(Guid.Parse(Panel(0))));
            var last = RhinoDoc.ActiveDoc.Objects.Last();
            Assert.Equal(Color.White, last.Attributes.ObjectColor);
            Assert.True(((Curve)last.Geometry).IsClosed);
            Assert.Equal(640, ((Curve)last.Geometry).GetLength(), 6);
        }

        [Fact]
        public void RedoLeavesOutAColouredGroupWhosePanelsAreGone()
        {
            // the group's panels are replaced by a new bake before Redo
            Host host = Bake("0", Press("426").Concat(Press("424")).Concat(new[] { "solve b" }).Concat(Press("414")).ToArray());
            Assert.Equal(new object[] { "0440", "1441" }, new[] { Out(host, 0), Out(host, 1) });
            Assert.Empty(host.Components["s"].RuntimeMessages);
        }

        [Fact]
        public void DividerOfAPieceWithoutItsInnerCurveFollowsItsBoundaryCurve()
        {
            Host host = Bake("0", new[] { "set b 023 polyline 0,0,0 0,200,0", "solve b" }.Concat(Press("414")).ToArray());
            Assert.Empty(host.Components["s"].RuntimeMessages);
            Curve divider = Assert.Single(Dividers());
            Assert.True(divider.PointAtStart.DistanceTo(new Point3d(100, 200, 0)) < 1e-6);
            Assert.True(divider.PointAtEnd.DistanceTo(new Point3d(100, 160, 0)) < 1e-6);
        }

        private static void DeleteStored(string section)
        {
            Guid id = Guid.Parse(RhinoDoc.ActiveDoc.Strings.GetValue(section, RhinoDoc.ActiveDoc.Strings.GetEntryNames(section)[0]));
            RhinoDoc.ActiveDoc.Objects.Show(id, true);
            Assert.True(RhinoDoc.ActiveDoc.Objects.Delete(id, true));
        }

        [Fact]
        public void SectionsSkipAStoredPrimaryCurveThatIsGone()
        {
            Bake("0");
            DeleteStored("021");
            var source = new SectionBuilder(new List<double> { 3, 5 });
            source.Load();
            Assert.Single(source.PrimaryCurves);
            Assert.Equal(2, source.SecondaryCurves.Count);
            Assert.Equal(3, source.AllCurves.Count);
        }

        [Fact]
        public void PanelLayoutAndPieceLoadsFailWhenAStoredGuideIsGone()
        {
            Bake("0");
            DeleteStored("019");
            var source = new SectionBuilder(new List<double> { 3, 5 });
            source.Load();
            Assert.False(new PanelLayout(null, source, new List<double> { 2 }).LoadObjects(new List<string> { Panel(0), Panel(1) }, Color.Blue));
            Assert.False(new PieceAssembler(source).LoadAll(new List<string> { Panel(0), Panel(1) }, Color.Red));
        }

        [Fact]
        public void SectionsGroupPanelsBetweenPrimaryCurvesAndDrawEachDistanceOnTheNextPieceOnly()
        {
            // pieces: column 1 (left of x 100) and columns 2-3 (left of x 300); ordered right to left,
            // distance 0 goes to columns 2-3 (skipped when 0), distance 1 to column 1
            Bake("0", new[] { "set s 431 number 0 40" }.Concat(Press("414")).ToArray());
            List<Curve> dividers = Dividers();
            Assert.Empty(dividers);
            Bake("0", new[] { "set s 431 number 40 0" }.Concat(Press("414")).ToArray());
            dividers = Dividers();
            Curve divider = Assert.Single(dividers);
            // from the top of column 1's edge nearest the midpoint of the two curves' upper ends, 40 downwards
            Assert.True(divider.PointAtStart.DistanceTo(new Point3d(100, 200, 0)) < 1e-6);
            Assert.True(divider.PointAtEnd.DistanceTo(new Point3d(100, 160, 0)) < 1e-6);
        }

        private static List<Curve> Dividers() => RhinoDoc.ActiveDoc.Strings.GetEntryNames("475")
            .Select(k => RhinoDoc.ActiveDoc.Objects.FindId(Guid.Parse(RhinoDoc.ActiveDoc.Strings.GetValue("475", k))))
            .Where(o => o != null).Select(o => (Curve)o.Geometry).ToList();

        private static double OffsetAt(IEnumerable<BrepProfile> profiles, double x, double y, out ValuedCurve item)
        {
            item = profiles.SelectMany(p => p.CurveItems()).Single(c => c.Curve().PointAtNormalizedLength(0.5).DistanceTo(new Point3d(x, y, 0)) < 1e-6);
            return item.Offset();
        }

        [Fact]
        public void PieceEdgesTakeTheToleranceOnSeamCurvesTheValuedOffsetOnValuedCurvesAndJoin()
        {
            Bake("7");
            var source = new SectionBuilder(new List<double> { 3, 5 });
            source.Load();
            var piece = new PieceAssembler(source);
            piece.PrimaryOffset(3);
            piece.LoadAll(new List<string> { Panel(0), Panel(1) }, Color.Red);
            piece.Build();
            Assert.Equal(Color.Red, ColorOf(0));
            Assert.Equal(3, OffsetAt(piece.Pieces(), 0, 50, out _));
            Assert.Equal(3, OffsetAt(piece.Pieces(), 200, 50, out _));
            Assert.Equal(7, OffsetAt(piece.Pieces(), 50, 100, out ValuedCurve valued));
            Assert.True(valued.IsPaired && valued.IsFlagged());
            Assert.Equal(0, OffsetAt(piece.Pieces(), 150, 0, out _));
            Brep joined = Assert.Single(piece.JoinedBreps);
            Assert.Equal(20000, piece.Area(), 6);
            Assert.True(piece.Origin().DistanceTo(new Point3d(100, 50, 0)) < 1e-6);
        }

        [Fact]
        public void PanelLayoutGivesSideEdgesTheSpacingHidesInnerSeamsAndKeepsValuedOffsets()
        {
            Bake("7");
            var source = new SectionBuilder(new List<double> { 3, 5 });
            source.Load();
            var layout = new PanelLayout(null, source, new List<double> { 2 });
            Assert.True(layout.LoadObjects(new List<string> { Panel(0), Panel(1) }, Color.Blue));
            layout.Build();
            Assert.Equal(2, OffsetAt(layout.GetPieces(), 0, 50, out ValuedCurve side));
            Assert.True(side.IsSelected && side.IsFlagged());
            OffsetAt(layout.GetPieces(), 200, 50, out ValuedCurve inner);
            Assert.True(inner.IsHidden && !inner.IsFlagged());
            Assert.Equal(7, OffsetAt(layout.GetPieces(), 150, 100, out _));
            Assert.Equal(0, OffsetAt(layout.GetPieces(), 150, 0, out _));
            Assert.Single(layout.JoinedBreps);
            Assert.Equal(20000, layout.GetArea(), 6);
        }

        // Rotate turns a piece's seam segments, trim curves and extra curves with its body, as Translate moves them.
        [Fact]
        public void RotatingAPieceTurnsItsSegmentsTrimCurvesAndExtraCurvesWithIt()
        {
            var square = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(100, 0, 0), new Point3d(100, 100, 0), new Point3d(0, 100, 0), new Point3d(0, 0, 0) });
            var piece = new BrepProfile(Brep.CreatePlanarBreps(square, 0.001)[0]);
            piece.Segments.Add(new CurveItem(new LineCurve(new Point3d(0, 0, 0), new Point3d(100, 0, 0))) { Anchor = new Point3d(50, 0, 0) });
            piece.TrimCurves.Add(new LineCurve(new Point3d(0, 1, 0), new Point3d(100, 1, 0)));
            piece.ExtraCurves.Add(new LineCurve(new Point3d(0, -1, 0), new Point3d(100, -1, 0)));
            piece.Rotate(Math.PI / 2, Point3d.Origin);
            // A quarter turn about the origin: the bottom edge now runs up the y axis.
            Assert.True(piece.Segments[0].Geometry.PointAtEnd.DistanceTo(new Point3d(0, 100, 0)) < 1e-9);
            Assert.True(piece.Segments[0].Anchor.DistanceTo(new Point3d(0, 50, 0)) < 1e-9);
            Assert.True(piece.TrimCurves[0].PointAtEnd.DistanceTo(new Point3d(-1, 100, 0)) < 1e-9);
            Assert.True(piece.ExtraCurves[0].PointAtEnd.DistanceTo(new Point3d(1, 100, 0)) < 1e-9);
        }
    }
}
