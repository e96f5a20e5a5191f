// Stand-in for the CAD program's document API (RhinoDoc, RhinoApp, document events), written from the plug-in's calls.
using System;
using System.IO;
using Rhino.DocObjects.Tables;

namespace Rhino
{
    public partial class RhinoDoc
    {
        public static RhinoDoc ActiveDoc { get; set; } = new RhinoDoc();

        public static event EventHandler<DocumentOpenEventArgs> EndOpenDocument;
        public static event EventHandler<DocumentSaveEventArgs> BeginSaveDocument;
        public static event EventHandler<DocumentSaveEventArgs> EndSaveDocument;
        public static event EventHandler<DocumentEventArgs> CloseDocument;

        public ObjectTable Objects { get; } = new ObjectTable();
        public StringTable Strings { get; } = new StringTable();
        public LayerTable Layers { get; } = new LayerTable();
        public ViewTable Views { get; } = new ViewTable();
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public string Name { get; set; } = "";
        public string Path { get; set; } = "";

        // Host side: a file was opened (or merged into this document).
        public void RaiseEndOpenDocument(string fileName, bool merge)
        {
            if (!merge)
                SetPath(fileName);
            EndOpenDocument?.Invoke(this, new DocumentOpenEventArgs(this, fileName, merge));
        }

        // Host side: the document is saved to fileName; Path still holds the old name during BeginSaveDocument.
        public void RaiseSaveDocument(string fileName)
        {
            BeginSaveDocument?.Invoke(this, new DocumentSaveEventArgs(this, fileName));
            if (!fileName.EndsWith(".tmp"))
                SetPath(fileName);
            EndSaveDocument?.Invoke(this, new DocumentSaveEventArgs(this, fileName));
        }

        public void RaiseCloseDocument()
        {
            CloseDocument?.Invoke(this, new DocumentEventArgs(this));
        }

        private void SetPath(string fileName)
        {
            Path = fileName ?? "";
            Name = System.IO.Path.GetFileName(Path);
        }
    }

    public partial class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(RhinoDoc document) { Document = document; }

        public RhinoDoc Document { get; }
    }

    public partial class DocumentOpenEventArgs : DocumentEventArgs
    {
        public DocumentOpenEventArgs(RhinoDoc document, string fileName, bool merge) : base(document)
        {
            FileName = fileName;
            Merge = merge;
        }

        public string FileName { get; }
        public bool Merge { get; }
    }

    public partial class DocumentSaveEventArgs : DocumentEventArgs
    {
        public DocumentSaveEventArgs(RhinoDoc document, string fileName) : base(document) { FileName = fileName; }

        public string FileName { get; }
    }

    public static partial class RhinoApp
    {
        public static void WriteLine(string message) => Console.WriteLine(message);

        public static void InvokeOnUiThread(Delegate method, params object[] args) => method.DynamicInvoke(args);
    }
}
