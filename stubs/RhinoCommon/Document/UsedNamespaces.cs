// Stand-in for the CAD program's namespaces Rhino.Input, Rhino.Input.Custom, Rhino.UI and Rhino.FileIO: the
// plug-in names them in using directives only, so each holds just one internal marker type.
namespace Rhino.Input { internal static class NamespaceMarker { } }
namespace Rhino.Input.Custom { internal static class NamespaceMarker { } }
namespace Rhino.UI { internal static class NamespaceMarker { } }
namespace Rhino.FileIO { internal static class NamespaceMarker { } }
