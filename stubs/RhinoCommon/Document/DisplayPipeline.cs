// Stand-in for the CAD program's display API (DisplayPipeline): records what is drawn, so that a host can print it.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public partial class DisplayPipeline
    {
        public List<DrawnText> Texts { get; } = new List<DrawnText>();

        public void Draw3dText(string text, Color color, Plane textPlane, double height, string fontface)
        {
            Texts.Add(new DrawnText(text, color, textPlane.Origin, height));
        }
    }

    public partial class DrawnText
    {
        public DrawnText(string text, Color color, Point3d origin, double height)
        {
            Text = text;
            Color = color;
            Origin = origin;
            Height = height;
        }

        public string Text { get; }
        public Color Color { get; }
        public Point3d Origin { get; }
        public double Height { get; }

        public override string ToString() => $"text \"{Text}\" at {Origin} height {Height} colour {ColorTranslator.ToHtml(Color)}";
    }
}
