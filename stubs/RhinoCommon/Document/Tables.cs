// Stand-in for the CAD program's document API (object, string, layer and view tables), written from the plug-in's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    public partial class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        public int Count => objects.Count;

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            if (geometry == null)
                return Guid.Empty;
            var obj = new RhinoObject(Guid.NewGuid(), geometry.Duplicate(), (attributes ?? new ObjectAttributes()).Duplicate());
            objects.Add(obj);
            return obj.Id;
        }

        public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Point(point), attributes);

        public RhinoObject FindId(Guid id) => objects.Find(o => o.Id == id);

        public bool Hide(Guid objectId, bool ignoreLayerMode) => SetHidden(objectId, true);

        public bool Show(Guid objectId, bool ignoreLayerMode) => SetHidden(objectId, false);

        // Hidden objects are not deleted; callers show them first.
        public bool Delete(Guid objectId, bool quiet)
        {
            RhinoObject obj = FindId(objectId);
            return obj != null && !obj.IsHidden && objects.Remove(obj);
        }

        public bool ModifyAttributes(Guid objectId, ObjectAttributes newAttributes, bool quiet)
        {
            RhinoObject obj = FindId(objectId);
            if (obj == null || newAttributes == null)
                return false;
            obj.Attributes = newAttributes.Duplicate();
            return true;
        }

        public int UnselectAll()
        {
            int count = 0;
            foreach (RhinoObject obj in objects)
            {
                if (obj.IsSelected)
                {
                    obj.IsSelected = false;
                    count++;
                }
            }
            return count;
        }

        private bool SetHidden(Guid objectId, bool hidden)
        {
            RhinoObject obj = FindId(objectId);
            if (obj == null || obj.IsHidden == hidden)
                return false;
            obj.IsHidden = hidden;
            if (hidden)
                obj.IsSelected = false;
            return true;
        }

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Entries given as section and entry are kept under the key "section\entry".
    public partial class StringTable : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public int Count => keys.Count;

        public string SetString(string key, string value)
        {
            values.TryGetValue(key, out string old);
            if (!values.ContainsKey(key))
                keys.Add(key);
            values[key] = value;
            return old;
        }

        public string SetString(string section, string entry, string value) => SetString(Key(section, entry), value);

        public string GetValue(string key) => key != null && values.TryGetValue(key, out string v) ? v : null;

        public string GetValue(string section, string entry) => GetValue(Key(section, entry));

        public string[] GetEntryNames(string section)
        {
            string prefix = section + "\\";
            return keys.FindAll(k => k.StartsWith(prefix, StringComparison.Ordinal)).ConvertAll(k => k.Substring(prefix.Length)).ToArray();
        }

        public void Delete(string key)
        {
            if (values.Remove(key))
                keys.Remove(key);
        }

        public void Delete(string section, string entry) => Delete(Key(section, entry));

        private static string Key(string section, string entry) => section + "\\" + entry;

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            foreach (string k in keys)
                yield return new KeyValuePair<string, string>(k, values[k]);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class LayerTable
    {
        private readonly List<Layer> layers = new List<Layer>();

        public Layer FindName(string name) => layers.Find(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    // No views here, so a redraw has nothing to draw.
    public partial class ViewTable
    {
        public void Redraw() { }
    }
}
