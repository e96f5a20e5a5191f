// Stand-in for the host's data access (Grasshopper.Kernel.IGH_DataAccess): reads a component's
// input data and sets its outputs, by index or by name, converting as the host does for the kinds
// the plug-in uses (numbers, wrapped objects, lines and circles as curves).
using System;
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetData<T>(string name, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataList<T>(string name, List<T> list);
        bool SetData(int index, object data);
        bool SetData(string name, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataList(string name, IEnumerable data);
    }

    public class GH_DataAccess : IGH_DataAccess
    {
        private readonly GH_Component component;

        public GH_DataAccess(GH_Component component) { this.component = component; }

        private GH_Param Find(List<GH_Param> list, string name)
        {
            GH_Param param = list.Find(p => p.Name == name) ?? list.Find(p => p.NickName == name);
            if (param == null) throw new ArgumentException("No parameter named " + name + " on " + component.Name);
            return param;
        }

        private static bool TryConvert<T>(object value, out T result)
        {
            result = default;
            if (value is GH_ObjectWrapper wrapper && typeof(T) != typeof(GH_ObjectWrapper)) value = wrapper.Value;
            if (value is T direct) { result = direct; return true; }
            object converted = null;
            if (typeof(T) == typeof(GH_ObjectWrapper)) converted = new GH_ObjectWrapper(value);
            else if (value is Line line && typeof(T) == typeof(Curve)) converted = new LineCurve(line);
            else if (value is Circle circle && typeof(T) == typeof(Curve)) converted = circle.ToNurbsCurve();
            else if (value is Point3d point && typeof(T) == typeof(Vector3d)) converted = new Vector3d(point);
            else if (value is Vector3d vector && typeof(T) == typeof(Point3d)) converted = new Point3d(vector);
            else if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)))
            {
                try { converted = Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture); }
                catch (Exception) { return false; }
            }
            if (converted == null) return false;
            result = (T)converted;
            return true;
        }

        private bool Get<T>(GH_Param param, ref T destination)
        {
            if (param.VolatileData.Count == 0) return false;
            if (!TryConvert(param.VolatileData[0], out T value)) return false;
            destination = value;
            return true;
        }

        private bool GetList<T>(GH_Param param, List<T> list)
        {
            if (param.VolatileData.Count == 0) return false;
            foreach (object item in param.VolatileData)
            {
                if (!TryConvert(item, out T value)) return false;
                list.Add(value);
            }
            return true;
        }

        public bool GetData<T>(int index, ref T destination) => Get(component.Params.Input[index], ref destination);
        public bool GetData<T>(string name, ref T destination) => Get(Find(component.Params.Input, name), ref destination);
        public bool GetDataList<T>(int index, List<T> list) => GetList(component.Params.Input[index], list);
        public bool GetDataList<T>(string name, List<T> list) => GetList(Find(component.Params.Input, name), list);

        private static bool Set(GH_Param param, IEnumerable data)
        {
            param.VolatileData.Clear();
            if (data != null) foreach (object item in data) param.VolatileData.Add(item);
            return true;
        }

        public bool SetData(int index, object data) => Set(component.Params.Output[index], new[] { data });
        public bool SetData(string name, object data) => Set(Find(component.Params.Output, name), new[] { data });
        public bool SetDataList(int index, IEnumerable data) => Set(component.Params.Output[index], data);
        public bool SetDataList(string name, IEnumerable data) => Set(Find(component.Params.Output, name), data);
    }
}
