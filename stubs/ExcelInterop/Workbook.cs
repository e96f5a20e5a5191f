// Stands in for the spreadsheet program's interop API (Microsoft.Office.Interop.Excel), written from the
// calls of UIAndProjectManagerComponent: a workbook, its sheets and its SheetChange event, handing on to
// ClosedXML.
using System;
using ClosedXML.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public delegate void WorkbookEvents_SheetChangeEventHandler(object Sh, Range Target);

    public partial class Workbook
    {
        private readonly Workbooks owner;
        internal readonly XLWorkbook Xl;

        internal Workbook(Workbooks owner, string fullName)
        {
            this.owner = owner;
            FullName = fullName;
            Xl = new XLWorkbook(fullName);
            Sheets = new Sheets(this);
        }

        public string FullName { get; }
        public Sheets Sheets { get; }

        /// <summary>Raised when a cell's value is changed through this stand-in.</summary>
        public event WorkbookEvents_SheetChangeEventHandler SheetChange;

        public void Save() => Xl.Save();

        /// <summary>Saves first only when SaveChanges is true (to Filename if one is given).</summary>
        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            if (SaveChanges is bool save && save)
            {
                if (Filename is string name) Xl.SaveAs(name);
                else Xl.Save();
            }
            owner.OpenBooks.Remove(this);
            Xl.Dispose();
        }

        internal void RaiseSheetChange(Worksheet sheet, Range target) => SheetChange?.Invoke(sheet, target);
    }

    /// <summary>The workbook's sheets, by 1-based position or by name.</summary>
    public partial class Sheets
    {
        private readonly Workbook workbook;

        internal Sheets(Workbook workbook) { this.workbook = workbook; }

        public Worksheet this[object Index] => new Worksheet(workbook, Index is string name ? workbook.Xl.Worksheet(name) : workbook.Xl.Worksheet(Convert.ToInt32(Index)));
    }

    public partial interface _Worksheet
    {
        Range Range { get; }
        Range Cells { get; }
        Range UsedRange { get; }
    }

    /// <summary>A sheet. Range and Cells are the whole sheet, indexed as the real ones are.</summary>
    public partial class Worksheet : _Worksheet
    {
        internal readonly Workbook Book;
        internal readonly IXLWorksheet Xl;

        internal Worksheet(Workbook book, IXLWorksheet xl)
        {
            Book = book;
            Xl = xl;
        }

        public Range Range => new Range(this, Xl.AsRange());
        public Range Cells => Range;
        public Range UsedRange => new Range(this, Xl.RangeUsed() ?? Xl.Range("A1"));
    }
}
