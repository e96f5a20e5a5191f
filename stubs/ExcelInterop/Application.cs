// Stands in for the spreadsheet program's interop API (Microsoft.Office.Interop.Excel), written from the
// calls of UIAndProjectManagerComponent: the application and its open workbooks, handing on to ClosedXML.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The spreadsheet program: its open workbooks. It has no window, so Hwnd is 0.</summary>
    public partial class Application
    {
        public Workbooks Workbooks { get; } = new Workbooks();
        public bool Visible { get; set; }
        public int Hwnd => 0;

        /// <summary>Closes every open workbook without saving.</summary>
        public void Quit()
        {
            foreach (Workbook workbook in new List<Workbook>(Workbooks.OpenBooks))
            {
                workbook.Close(false, Type.Missing, Type.Missing);
            }
        }
    }

    public partial class Workbooks : IEnumerable
    {
        internal readonly List<Workbook> OpenBooks = new List<Workbook>();

        public int Count => OpenBooks.Count;

        /// <summary>Opens the .xlsx file, or returns the workbook if it is open already. The other
        /// arguments of the real call are accepted and not used.</summary>
        public Workbook Open(string Filename, params object[] options)
        {
            string fullName = Path.GetFullPath(Filename);
            Workbook workbook = OpenBooks.Find(w => w.FullName == fullName);
            if (workbook == null)
            {
                workbook = new Workbook(this, fullName);
                OpenBooks.Add(workbook);
            }
            return workbook;
        }

        public IEnumerator GetEnumerator() => OpenBooks.GetEnumerator();
    }
}
