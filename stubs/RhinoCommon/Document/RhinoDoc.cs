// Stand-in for the CAD program's document API (RhinoDoc, RhinoApp, document events), written from the plug-in's calls.
using System;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public partial class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<DocumentSaveEventArgs> BeginSaveDocument;
        public static event EventHandler<DocumentEventArgs> CloseDocument;

        public ObjectTable Objects { get; } = new ObjectTable();
        public StringTable Strings { get; } = new StringTable();
        public LayerTable Layers { get; } = new LayerTable();
        public ViewTable Views { get; } = new ViewTable();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";
    }

    public partial class DocumentEventArgs : EventArgs { }

    public partial class DocumentOpenEventArgs : DocumentEventArgs
    {
        public bool Merge { get; }
    }

    public partial class DocumentSaveEventArgs : DocumentEventArgs
    {
        public string FileName { get; }
    }

    public static partial class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);

        public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);
    }
}
