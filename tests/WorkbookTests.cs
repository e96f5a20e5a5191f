using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Rhino;
using UIAndProjectManager;
using Xunit;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace Tests
{
    // readFile is reached here behind RotManager, which stops at its first line under Mono.
    public class WorkbookTests
    {
        // Every cell of B3:O52 holds row * 100 + column (B3 = 302), beside the current layout's labels.
        private static string MakeWorkbook(bool olderLayout)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (var workbook = new XLWorkbook())
            {
                IXLWorksheet sheet = workbook.AddWorksheet("Sail");
                sheet.Cell("A1").Value = "old.3dm";
                for (int row = 3; row <= 52; row++)
                    for (int col = 2; col <= 15; col++)
                        sheet.Cell(row, col).Value = row * 100 + col;
                sheet.Cell("C25").Value = "x";
                foreach (string cell in new[] { "L37", "O37", "O23", "L48", "L49", "L50", "L51", "A52" })
                    sheet.Cell(cell).Value = "label";
                if (olderLayout)
                {
                    sheet.Range("O23:O34").Clear();
                    sheet.Range("O39:O47").Clear();
                    sheet.Cell("O37").Clear();
                    sheet.Cell("L37").Clear();
                    sheet.Cell("A52").Clear();
                    sheet.Cell("L39").Value = "old";
                }
                workbook.SaveAs(path);
            }
            return path;
        }

        private static List<double> Column(int col, params int[] rows) => rows.Select(row => (double)(row * 100 + col)).ToList();

        private static List<double> Read(string path, out SailData sail)
        {
            RhinoDoc.ActiveDoc.Name = "sail.3dm";
            RhinoDoc.ActiveDoc.Strings.SetString("SailProperties", "UnrolledSurfaceArea", "12.5");
            var app = new Application();
            List<double> numbers = new UIAndProjectManagerComponent().readFile(path, null, app);
            app.Workbooks.Open(path).Save();
            app.Quit();
            sail = new SailData(numbers);
            return numbers;
        }

        [Fact]
        public void ReadFileReadsTheCurrentLayoutIntoSailData()
        {
            string path = MakeWorkbook(false);
            List<double> numbers = Read(path, out SailData sail);

            Assert.Equal(326, numbers.Count);
            Assert.Equal(0, numbers[24]);
            Assert.Equal(302, sail.LuffRotation);
            Assert.Equal(3406, sail.BoomCutout);
            Assert.Equal(3407, sail.BoomHeight);
            Assert.Equal(Column(8, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33), sail.BendSock);
            Assert.Equal(Column(11, 24, 25, 26, 27, 28, 29, 30, 31, 33, 34), sail.SeamCurveAttributes);
            Assert.Equal(Column(12, 24, 25, 26, 27, 28, 29, 30, 31, 33, 34), sail.SeamCurveCuttingYN);
            for (int k = 0; k < 10; k++)
            {
                Assert.Equal(Column(2 + k, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47), sail.VerticalSeams[k]);
                Assert.Equal(5002 + k, sail.SeamStartTangents[k]);
                Assert.Equal(5102 + k, sail.SeamEndTangents[k]);
                Assert.Equal(5202 + k, sail.SeamOffsets[k]);
            }
            Assert.Equal(10, sail.VerticalSeams.Count);
            Assert.Equal(Column(13, 39, 40, 41, 42, 43, 44, 45, 46), sail.ProfileRotations);
            Assert.Equal(Column(14, 39, 40, 41, 42, 43, 44, 45, 46), sail.ProfileTwists);
            Assert.Equal(new[] { 4813.0, 4913, 5013, 5113 }, new[] { sail.BattenSeamOffset, sail.VerticalSeamOffset, sail.OptionalOffset1, sail.OptionalOffset2 });
            Assert.Equal(Column(12, 38, 39, 40, 41, 42, 43, 44, 45, 46), sail.LuffEdgeFlatteners);
            Assert.Equal(Column(15, 38, 39, 40, 41, 42, 43, 44, 45, 46), sail.LEPanelWidths);
            Assert.Equal(Column(15, 25, 26, 27, 28, 29, 30), sail.LeachBattenLengths);

            using (var workbook = new XLWorkbook(path))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                Assert.Equal("sail.3dm", sheet.Cell("A1").GetText());
                Assert.Equal(12.5, sheet.Cell("B2").GetDouble());
                Assert.Equal(XLColor.Red.Color.ToArgb(), sheet.Cell("C25").Style.Fill.BackgroundColor.Color.ToArgb());
                Assert.Equal(XLFillPatternValues.None, sheet.Cell("B25").Style.Fill.PatternType);
            }
        }

        [Fact]
        public void ReadFileBringsAnOlderWorkbookUpToTheCurrentLayout()
        {
            string path = MakeWorkbook(true);
            Read(path, out SailData sail);

            Assert.Equal(Enumerable.Repeat(0.0, 9), sail.LuffEdgeFlatteners);
            Assert.Equal(Enumerable.Repeat(20.0, 9), sail.LEPanelWidths);
            Assert.Equal(Enumerable.Repeat(20.0, 6), sail.LeachBattenLengths);
            using (var workbook = new XLWorkbook(path))
            {
                IXLWorksheet sheet = workbook.Worksheet(1);
                Assert.Equal("Seam allowance", sheet.Cell("A52").GetText());
                Assert.Equal("Luff edge flattener", sheet.Cell("L37").GetText());
                Assert.True(sheet.Cell("L37").HasComment);
                Assert.Equal("LE panel Width", sheet.Cell("O37").GetText());
                Assert.Equal("Leach batten length", sheet.Cell("O23").GetText());
                Assert.Equal(XLBorderStyleValues.Medium, sheet.Cell("O23").Style.Border.TopBorder);
            }
        }
    }
}
