using System.IO;
using System.Linq;
using Rhino.Geometry;
using Xunit;

namespace Tests
{
    // SailPanelComponent on start/panels.def: SailComponent's samplers and unroll inputs wired in.
    public class PanelTests
    {
        [Fact]
        public void PlainRunLoftsOnePanelPerGapAndCutsEachByTheOutlineAndTheGuide()
        {
            string[] lines = File.ReadAllLines(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "panels.def"));
            var host = new Start.Host(TextWriter.Null);
            host.Run(lines.TakeWhile(l => !l.StartsWith("print p")));
            var outputs = host.Components["p"].Params.Output;
            // Head triangle, two gaps between the three battens, boom.
            Assert.Equal(4, outputs[0].VolatileData.Cast<Surface>().Count());
            var cut = outputs[1].VolatileData.Cast<Brep>().ToList();
            Assert.Equal(4, cut.Count);
            // The outline 20 inside the leech takes the leech side off: no piece reaches past it.
            Assert.All(cut, b => Assert.True(b.GetBoundingBox(true).Max.Y < 1650 - 0.35 * b.GetBoundingBox(true).Min.X));
            // The trim guide (y 4-5) cuts every panel, the head fan too, and the piece above it is kept.
            var trimmed = outputs[5].VolatileData.Cast<Brep>().ToList();
            Assert.Equal(4, trimmed.Count);
            Assert.All(trimmed, b => Assert.InRange(b.GetBoundingBox(true).Min.Y, 0, 10));
            // Profile: top, closing line, bottom, then one section line per batten and the two ends.
            Assert.Equal(3 + 5, outputs[22].VolatileData.Cast<Curve>().Count());
        }
    }
}
