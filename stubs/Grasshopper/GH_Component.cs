// Stand-in for the visual-programming host's component API (Grasshopper.Kernel): only the members
// that the plug-in calls. A component registers its parameters in its base constructor; the host
// (here the start program or a test) sets input data or wires sources, then calls ComputeData.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list }

    public enum GH_RuntimeMessageLevel { Warning, Error }

    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => null;
        public virtual Bitmap Icon => null;
        public virtual string Description => null;
        public virtual Guid Id => Guid.Empty;
        public virtual string AuthorName => null;
        public virtual string AuthorContact => null;
    }

    /// <summary>An input or output of a component: its names, kind, access, data and wired sources.</summary>
    public class GH_Param
    {
        public string Name, NickName, Description, Kind;
        public GH_ParamAccess Access;
        public bool Optional, Hidden;
        public readonly List<object> VolatileData = new List<object>();
        public readonly List<GH_Param> Sources = new List<GH_Param>();

        public GH_Param(string name, string nickName, string description, string kind, GH_ParamAccess access)
        {
            Name = name; NickName = nickName; Description = description; Kind = kind; Access = access;
        }

        public void AddSource(GH_Param source) => Sources.Add(source);
    }

    public class GH_ComponentParamServer
    {
        public readonly List<GH_Param> Input = new List<GH_Param>();
        public readonly List<GH_Param> Output = new List<GH_Param>();
    }

    public abstract class GH_Component
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public string SubCategory { get; set; }
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public bool Expired { get; private set; }

        protected GH_Component()
        {
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        protected GH_Component(string name, string nickname, string description, string category, string subCategory) : this()
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
        }

        public abstract Guid ComponentGuid { get; }
        protected virtual Bitmap Icon => null;
        public virtual BoundingBox ClippingBox => BoundingBox.Empty;

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void AfterSolveInstance() { }
        public virtual void DrawViewportMeshes(IGH_PreviewArgs args) { }

        public static double DocumentTolerance() => Rhino.RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));

        public IList<KeyValuePair<GH_RuntimeMessageLevel, string>> RuntimeMessages => messages;

        public virtual void ExpireSolution(bool recompute)
        {
            Expired = true;
            if (recompute) ComputeData();
        }

        /// <summary>
        /// Collects each input's data from its wired sources, skips the solve with a warning when a
        /// required input has none, and turns an exception in SolveInstance into an error message.
        /// </summary>
        public void ComputeData()
        {
            Expired = false;
            messages.Clear();
            foreach (GH_Param output in Params.Output) output.VolatileData.Clear();
            foreach (GH_Param input in Params.Input)
            {
                if (input.Sources.Count == 0) continue;
                input.VolatileData.Clear();
                foreach (GH_Param source in input.Sources) input.VolatileData.AddRange(source.VolatileData);
            }
            foreach (GH_Param input in Params.Input)
            {
                if (!input.Optional && input.VolatileData.Count == 0)
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + input.NickName + " failed to collect data");
                    return;
                }
            }
            try
            {
                SolveInstance(new GH_DataAccess(this));
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, ex.Message);
            }
            AfterSolveInstance();
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<GH_Param> list) : base(list) { }
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<GH_Param> list) : base(list) { }
        }
    }

    public abstract class GH_ParamManager
    {
        private readonly List<GH_Param> list;

        protected GH_ParamManager(List<GH_Param> list) { this.list = list; }

        private int Add(string name, string nickName, string description, string kind, GH_ParamAccess access)
        {
            list.Add(new GH_Param(name, nickName, description, kind, access));
            return list.Count - 1;
        }

        public int AddBooleanParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Boolean", access);
        public int AddNumberParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Number", access);
        public int AddIntegerParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Integer", access);
        public int AddTextParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Text", access);
        public int AddPointParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Point", access);
        public int AddVectorParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Vector", access);
        public int AddCurveParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Curve", access);
        public int AddLineParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Line", access);
        public int AddCircleParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Circle", access);
        public int AddBrepParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Brep", access);
        public int AddGenericParameter(string name, string nickName, string description, GH_ParamAccess access) => Add(name, nickName, description, "Generic", access);

        public void HideParameter(int index) => list[index].Hidden = true;
    }
}
