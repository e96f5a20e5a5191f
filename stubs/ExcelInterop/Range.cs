// Stands in for the spreadsheet program's interop API (Microsoft.Office.Interop.Excel), written from the
// calls of UIAndProjectManagerComponent: a range of cells with its values, font, fill, borders and
// comments, and the enums used with it, handing on to ClosedXML.
using System;
using System.Globalization;
using ClosedXML.Excel;
using Color = System.Drawing.Color;
using ColorTranslator = System.Drawing.ColorTranslator;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlBordersIndex { xlEdgeLeft, xlEdgeTop, xlEdgeBottom, xlEdgeRight }
    public enum XlLineStyle { xlContinuous }
    public enum XlBorderWeight { xlMedium }

    /// <summary>A block of cells of one sheet. Value and Value2 give one cell's value (null when empty,
    /// double for a number, string for text) or, for a block, an object[,] indexed from 1. Setting a value
    /// raises the workbook's SheetChange.</summary>
    public partial class Range
    {
        internal readonly Worksheet Sheet;
        internal readonly IXLRange Xl;

        internal Range(Worksheet sheet, IXLRange xl)
        {
            Sheet = sheet;
            Xl = xl;
        }

        public Range Cells => this;

        /// <summary>[row, column] counted from 1 from this range's first cell; or [address or range,
        /// address or range or Type.Missing] for the block that spans both.</summary>
        public Range this[object Cell1, object Cell2]
        {
            get
            {
                if (Cell1 is int row && Cell2 is int column)
                {
                    IXLCell first = Xl.FirstCell();
                    return new Range(Sheet, Sheet.Xl.Cell(first.Address.RowNumber + row - 1, first.Address.ColumnNumber + column - 1).AsRange());
                }
                IXLRange from = Cell1 is Range r1 ? r1.Xl : Xl.Range((string)Cell1);
                if (Cell2 == null || Cell2 == Type.Missing) return new Range(Sheet, from);
                IXLRange to = Cell2 is Range r2 ? r2.Xl : Xl.Range((string)Cell2);
                return new Range(Sheet, Sheet.Xl.Range(from.FirstCell().Address, to.LastCell().Address));
            }
        }

        public dynamic Value { get => Read(false); set => Write(value); }
        public dynamic Value2 { get => Read(true); set => Write(value); }

        public Font Font => new Font(Xl);
        public Interior Interior => new Interior(Xl);
        public Borders Borders => new Borders(Xl);

        public void AddComment(string Text) => Xl.FirstCell().CreateComment().AddText(Text);

        private object Read(bool value2)
        {
            int rows = Xl.RowCount(), columns = Xl.ColumnCount();
            if (rows == 1 && columns == 1) return FromCell(Xl.FirstCell().Value, value2);
            object[,] values = (object[,])Array.CreateInstance(typeof(object), new[] { rows, columns }, new[] { 1, 1 });
            for (int r = 1; r <= rows; r++)
            {
                for (int c = 1; c <= columns; c++)
                {
                    values[r, c] = FromCell(Xl.Cell(r, c).Value, value2);
                }
            }
            return values;
        }

        private static object FromCell(XLCellValue value, bool value2)
        {
            switch (value.Type)
            {
                case XLDataType.Blank: return null;
                case XLDataType.Boolean: return value.GetBoolean();
                case XLDataType.Number: return value.GetNumber();
                case XLDataType.Text: return value.GetText();
                case XLDataType.DateTime: return value2 ? value.GetDateTime().ToOADate() : (object)value.GetDateTime();
                case XLDataType.TimeSpan: return value.GetTimeSpan().TotalDays;
                default: return value.ToString();
            }
        }

        /// <summary>Text that reads as a number is stored as a number, as when it is typed in.</summary>
        private void Write(object value)
        {
            XLCellValue cellValue;
            if (value is string text && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) cellValue = number;
            else if (value is int || value is float || value is decimal) cellValue = Convert.ToDouble(value);
            else cellValue = XLCellValue.FromObject(value);
            Xl.Cells(false).Value = cellValue;
            Sheet.Book.RaiseSheetChange(Sheet, this);
        }
    }

    public partial class Font
    {
        private readonly IXLRange xl;

        internal Font(IXLRange xl) { this.xl = xl; }

        public object Name { get => xl.FirstCell().Style.Font.FontName; set => xl.Style.Font.FontName = value.ToString(); }
        public object Size { get => xl.FirstCell().Style.Font.FontSize; set => xl.Style.Font.FontSize = Convert.ToDouble(value); }
    }

    /// <summary>The fill. Color is an OLE colour number (white where there is no fill); ColorIndex -4142
    /// removes the fill.</summary>
    public partial class Interior
    {
        private readonly IXLRange xl;

        internal Interior(IXLRange xl) { this.xl = xl; }

        public dynamic Color
        {
            get
            {
                IXLFill fill = xl.FirstCell().Style.Fill;
                bool plain = fill.PatternType == XLFillPatternValues.None || fill.BackgroundColor.ColorType == XLColorType.Theme;
                return (double)ColorTranslator.ToOle(plain ? System.Drawing.Color.White : fill.BackgroundColor.Color);
            }
            set => xl.Style.Fill.BackgroundColor = XLColor.FromColor(ColorTranslator.FromOle(Convert.ToInt32(value)));
        }

        public object ColorIndex
        {
            set => xl.Style.Fill.BackgroundColor = Convert.ToInt32(value) == -4142 ? XLColor.NoColor : XLColor.FromIndex(Convert.ToInt32(value));
        }
    }

    public partial class Borders
    {
        private readonly IXLRange xl;

        internal Borders(IXLRange xl) { this.xl = xl; }

        public Border this[XlBordersIndex Index] => new Border(xl, Index);
    }

    /// <summary>One outer edge of the range: a continuous line is thin until a weight is given (xlMedium,
    /// the one weight the component gives).</summary>
    public partial class Border
    {
        private readonly IXLRange xl;
        private readonly XlBordersIndex edge;

        internal Border(IXLRange xl, XlBordersIndex edge)
        {
            this.xl = xl;
            this.edge = edge;
        }

        public object LineStyle
        {
            set
            {
                if (Style == XLBorderStyleValues.None) Style = XLBorderStyleValues.Thin;
            }
        }

        public object Weight
        {
            set => Style = XLBorderStyleValues.Medium;
        }

        private XLBorderStyleValues Style
        {
            get
            {
                IXLBorder border = xl.FirstCell().Style.Border;
                switch (edge)
                {
                    case XlBordersIndex.xlEdgeLeft: return border.LeftBorder;
                    case XlBordersIndex.xlEdgeTop: return border.TopBorder;
                    case XlBordersIndex.xlEdgeBottom: return xl.LastCell().Style.Border.BottomBorder;
                    default: return xl.LastCell().Style.Border.RightBorder;
                }
            }
            set
            {
                switch (edge)
                {
                    case XlBordersIndex.xlEdgeLeft: xl.FirstColumn().Style.Border.LeftBorder = value; break;
                    case XlBordersIndex.xlEdgeTop: xl.FirstRow().Style.Border.TopBorder = value; break;
                    case XlBordersIndex.xlEdgeBottom: xl.LastRow().Style.Border.BottomBorder = value; break;
                    default: xl.LastColumn().Style.Border.RightBorder = value; break;
                }
            }
        }
    }
}
