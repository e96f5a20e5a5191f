using System;
using System.Drawing;
using App.Resources;
using Grasshopper.Kernel;

namespace CurveTools
{
    /// <summary>
    /// Contains metadata about the Grasshopper plugin
    /// </summary>
    public class PluginAssemblyInfo : GH_AssemblyInfo
    {
        /// <summary>
        /// Gets the name of the plugin to display in the General tab
        /// </summary>
        public override string Name => StringTable.GetCachedString317();

        /// <summary>
        /// Gets the icon to display in the General tab
        /// </summary>
        public override Bitmap Icon => null;

        /// <summary>
        /// Gets a brief description of the plugin to display in the General tab
        /// </summary>
        public override string Description => StringTable.GetCachedString279();

        /// <summary>
        /// Gets a GUID for the plugin for saving/loading purposes
        /// </summary>
        public override Guid Id => new Guid(StringTable.GetCachedString318());

        /// <summary>
        /// Gets the Author/Company to display in the General tab
        /// </summary>
        public override string AuthorName => StringTable.GetCachedString279();

        /// <summary>
        /// Gets the contact information to display in the General tab
        /// </summary>
        public override string AuthorContact => StringTable.GetCachedString279();
    }

    /// <summary>
    /// Represents a Grasshopper component
    /// </summary>
    public class PluginComponent : GH_Component
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginComponent"/> class.
        /// Pass in all the meta information for initializing the GH_Component instance 
        /// which becomes the component that users see in the GH ribbon/library.
        /// </summary>
        public PluginComponent() : base(StringTable.GetCachedString319(), StringTable.GetCachedString320(), StringTable.GetCachedString150(), StringTable.GetCachedString011(), StringTable.GetCachedString012())
        {
        }

        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager manager)
        {
        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager manager)
        {
        }

        /// <summary>
        /// Solves the component.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
        }

        /// <summary>
        /// The Icon property controls the little picture that represents the component in the GH canvas.
        /// </summary>
        protected override System.Drawing.Bitmap Icon => null;

        /// <summary>
        /// This method returns the unique GUID for the component so do NOT change it.
        /// <para>IF YOU CHANGE THIS GUID ALL OTHER INSTANCES OF THIS COMPONENT WILL NO LONGER SOLVE AS EXPECTED.</para>
        /// </summary>
        public override Guid ComponentGuid => new Guid(StringTable.GetCachedString321());
    }
}
