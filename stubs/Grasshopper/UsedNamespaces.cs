// Stand-in for the host's namespaces Grasshopper.GUI, Grasshopper.Kernel.Attributes and
// Grasshopper.Kernel.Parameters: the plug-in names them in using directives only, so each holds
// just one internal marker type.
namespace Grasshopper.GUI { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Attributes { internal static class NamespaceMarker { } }
namespace Grasshopper.Kernel.Parameters { internal static class NamespaceMarker { } }
