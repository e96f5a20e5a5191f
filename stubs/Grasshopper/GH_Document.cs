// Stand-in for the host's document, canvas and editor (Grasshopper.Instances, GH_Document,
// GH_DocumentIO), and the wrapper for generic data (Grasshopper.Kernel.Types.GH_ObjectWrapper).
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace Grasshopper.Kernel.Types
{
    public class GH_ObjectWrapper
    {
        public object Value { get; set; }

        public GH_ObjectWrapper() { }

        public GH_ObjectWrapper(object value) { Value = value; }
    }
}

namespace Grasshopper.Kernel
{
    /// <summary>The components of one definition; a solution computes each of them in order.</summary>
    public class GH_Document
    {
        public readonly List<GH_Component> Objects = new List<GH_Component>();
        public string FilePath { get; set; }

        public void ExpireSolution()
        {
            foreach (GH_Component component in Objects) component.ExpireSolution(false);
        }

        /// <summary>The host runs the solution after the delay; here it runs at once, computing each expired component.</summary>
        public void ScheduleSolution(int delay)
        {
            foreach (GH_Component component in Objects)
                if (component.Expired) component.ComputeData();
        }
    }

    /// <summary>Writes the definition file: here the list of its components, one class name a line.</summary>
    public class GH_DocumentIO
    {
        private readonly GH_Document document;

        public GH_DocumentIO(GH_Document document) { this.document = document; }

        public bool Save()
        {
            if (document == null || string.IsNullOrEmpty(document.FilePath)) return false;
            List<string> lines = document.Objects.ConvertAll(component => component.GetType().FullName);
            File.WriteAllLines(document.FilePath, lines);
            return true;
        }
    }
}

namespace Grasshopper
{
    public class GH_Canvas
    {
        public GH_Document Document { get; set; } = new GH_Document();
    }

    public static class Instances
    {
        public static GH_Canvas ActiveCanvas { get; } = new GH_Canvas();

        private static Form documentEditor;

        /// <summary>The host's main window; made when first asked for, as Windows Forms needs a display.</summary>
        public static Form DocumentEditor => documentEditor ?? (documentEditor = new Form { Text = "Document editor" });
    }
}
