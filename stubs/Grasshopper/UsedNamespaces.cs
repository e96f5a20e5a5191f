// Stand-in for the host's namespace Grasshopper.Kernel.Parameters: the plug-in names it in a using
// directive only, so it holds just one internal marker type.
namespace Grasshopper.Kernel.Parameters { internal static class NamespaceMarker { } }
