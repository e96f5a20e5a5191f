// Stand-in for the CAD program's document API (object attributes, document objects, layers), written from the plug-in's calls.
using System;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum ObjectColorSource
    {
        ColorFromLayer,
        ColorFromObject
    }

    public partial class ObjectAttributes
    {
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
        public int WireDensity { get; set; } = 1;
        public int LayerIndex { get; set; }

        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public partial class RhinoObject
    {
        public RhinoObject(Guid id, GeometryBase geometry, ObjectAttributes attributes)
        {
            Id = id;
            this.geometry = geometry;
            Attributes = attributes;
        }

        public Guid Id { get; }
        private readonly GeometryBase geometry;

        // Changing the geometry handed out leaves the object in the document as it is.
        public GeometryBase Geometry => geometry.Duplicate();
        public ObjectAttributes Attributes { get; set; }
        public bool IsHidden { get; set; }
        public bool IsSelected { get; set; }

        public override string ToString()
        {
            string state = IsHidden ? " hidden" : "";
            return $"{Id} {Geometry.GetType().Name} layer {Attributes.LayerIndex} colour {ColorTranslator.ToHtml(Attributes.ObjectColor)}{state}";
        }
    }

    public partial class Layer
    {
        public string Name { get; set; }
        public int Index { get; set; } = -1;
    }
}
