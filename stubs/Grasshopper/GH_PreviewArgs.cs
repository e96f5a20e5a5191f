// Stand-in for the host's viewport preview arguments (Grasshopper.Kernel.IGH_PreviewArgs): the
// display records what a component draws, so the host can print it.
using Rhino.Display;

namespace Grasshopper.Kernel
{
    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public DisplayPipeline Display { get; } = new DisplayPipeline();
    }
}
