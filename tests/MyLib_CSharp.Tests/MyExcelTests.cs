/*
 * Tests MyExcel through its public calls and checks the saved files by reading them back, either
 * through MyExcel or directly with NPOI's XSSFWorkbook. Each test builds a workbook in its own
 * temporary folder with sheet "S" selected. It writes through the select-then-act pattern
 * (SelectCell before SetCellValue, GetCellValue, SetCellStyle or SetRegionValue), then saves,
 * closes and asserts on values, styles, merges, outlines and panes. The type codes the tests rely
 * on are 0 for a number, 1 for text and 2 for a formula; a formula is stored and read back as
 * written, without an equals sign.
 */
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.IO;
using Xunit;

namespace MyLib_CSharp.Tests
{
    public class MyExcelTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets a fresh folder and
        /// same-named files in different tests do not collide.
        /// </summary>
        private string m_dir = Directory.CreateTempSubdirectory("MyExcelTests").FullName;

        public void Dispose()
        {
            // The recursive delete removes every workbook the test wrote, and xUnit calls Dispose
            // whether the test passed or failed.
            Directory.Delete(m_dir, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(m_dir, name);
        }

        // A new workbook at name with sheet "S" selected.
        private MyExcel CreateWithSheet(string name)
        {
            MyExcel excel = new MyExcel();
            excel.CreateNew(PathOf(name));
            excel.SelectSheet("S");
            return excel;
        }

        /// <summary>
        /// cellType defaults to 1, the text code, so a plain Write stores a string.
        /// </summary>
        private static void Write(MyExcel excel, int iRow, int iCol, string value, int cellType = 1)
        {
            excel.SelectCell(iRow, iCol);
            excel.SetCellValue(value, cellType);
        }

        private static string Read(MyExcel excel, int iRow, int iCol, out int cellType)
        {
            // Starting from null and -1 means a GetCellValue that sets nothing shows up in the
            // assertions instead of passing by chance.
            string value = null;
            cellType = -1;
            excel.SelectCell(iRow, iCol);
            excel.GetCellValue(ref value, ref cellType);
            return value;
        }

        private ISheet SavedSheet(string name)
        {
            // The stream can be closed before the sheet is used because XSSFWorkbook reads the
            // whole package in its constructor; GetSheet yields null if "S" is missing.
            using (FileStream fs = File.OpenRead(PathOf(name)))
            {
                return new XSSFWorkbook(fs).GetSheet("S");
            }
        }

        [Fact]
        public void WritesSavesReopensAndEditsInPlace()
        {
            MyExcel excel = CreateWithSheet("a.xlsx");
            Write(excel, 0, 0, "text");
            Write(excel, 0, 1, "42", 0);
            Write(excel, 0, 2, "B1*2", 2);
            Assert.True(excel.Save());
            excel.Close();
            // A second Close on an instance that is already closed must not throw.
            excel.Close();

            Assert.True(excel.OpenExists(PathOf("a.xlsx")));
            excel.SelectSheet("S");
            int cellType;
            Assert.Equal("text", Read(excel, 0, 0, out cellType));
            Assert.Equal(1, cellType);
            Assert.Equal("42", Read(excel, 0, 1, out cellType));
            Assert.Equal(0, cellType);
            Assert.Equal("B1*2", Read(excel, 0, 2, out cellType));
            Assert.Equal(2, cellType);

            // After reopening, an edit followed by a parameterless Save writes back to the opened
            // path, which the third open confirms.
            Write(excel, 0, 0, "edited");
            Assert.True(excel.Save());
            excel.Close();

            Assert.True(excel.OpenExists(PathOf("a.xlsx")));
            excel.SelectSheet("S");
            Assert.Equal("edited", Read(excel, 0, 0, out cellType));
            excel.Close();
        }

        [Fact]
        public void OpenExistsFailsOnMissingFileAndOnNonWorkbook()
        {
            File.WriteAllText(PathOf("plain.xlsx"), "not a workbook");

            Assert.False(new MyExcel().OpenExists(PathOf("missing.xlsx")));
            Assert.False(new MyExcel().OpenExists(PathOf("plain.xlsx")));
            // An instance that already holds a workbook still reports false for a file that is not
            // a workbook.
            Assert.False(CreateWithSheet("earlier.xlsx").OpenExists(PathOf("plain.xlsx")));
        }

        [Fact]
        public void SaveWritesToOtherPathAndFailsWhereFolderIsMissing()
        {
            MyExcel excel = CreateWithSheet("own.xlsx");
            Write(excel, 0, 0, "copy");

            Assert.True(excel.Save(PathOf("other.xlsx")));
            // Saving to another path writes only that file, and CreateNew alone has put nothing at
            // the instance's own path.
            Assert.False(File.Exists(PathOf("own.xlsx")));
            Assert.Equal("copy", SavedSheet("other.xlsx").GetRow(0).GetCell(0).StringCellValue);

            Assert.False(excel.Save(Path.Combine(m_dir, "no-such-folder", "x.xlsx")));
            excel.Close();
            // After Close there is no workbook, so Save returns false and creates no file.
            Assert.False(excel.Save());
            Assert.False(File.Exists(PathOf("own.xlsx")));
        }

        [Fact]
        public void SelectSheetReturnsToExistingSheetAndAddsMissingOne()
        {
            MyExcel excel = CreateWithSheet("sheets.xlsx");
            Write(excel, 0, 0, "kept");
            // Selecting "T" adds a second sheet, and selecting "S" again returns to the existing
            // sheet with its data intact instead of adding another.
            excel.SelectSheet("T");
            excel.SelectSheet("S");
            int cellType;
            Assert.Equal("kept", Read(excel, 0, 0, out cellType));
            excel.Save();
            excel.Close();

            ISheet sheet = SavedSheet("sheets.xlsx");
            Assert.Equal(2, sheet.Workbook.NumberOfSheets);
            Assert.Equal("T", sheet.Workbook.GetSheetName(1));
            // The saved sheet is flagged so that its formulas are recalculated when the file is
            // opened.
            Assert.True(sheet.ForceFormulaRecalculation);
        }

        [Fact]
        public void CreatedStyleIsAppliedAndCopiedStyleIsShared()
        {
            MyExcel excel = CreateWithSheet("styles.xlsx");
            excel.SelectCell(0, 0);
            int created = excel.AddCellStyleByCreate(HSSFColor.Red.Index, HSSFColor.Yellow.Index,
                HSSFColor.Blue.Index, true, "Arial", 11, true);
            excel.SetCellStyle(created);
            int copied = excel.AddCellStyleByCopy(0, 0);
            excel.SelectCell(2, 3);
            excel.SetCellStyle(copied);
            // Copying from a position with no cell returns -1: row 5 does not exist, and row 0 has
            // no cell in column 7.
            Assert.Equal(-1, excel.AddCellStyleByCopy(5, 0));
            Assert.Equal(-1, excel.AddCellStyleByCopy(0, 7));
            excel.Save();
            excel.Close();

            ISheet sheet = SavedSheet("styles.xlsx");
            ICellStyle style = sheet.GetRow(0).GetCell(0).CellStyle;
            IFont font = style.GetFont(sheet.Workbook);
            Assert.Equal("Arial", font.FontName);
            Assert.Equal(11, font.FontHeightInPoints);
            Assert.True(font.IsBold);
            Assert.Equal(HSSFColor.Red.Index, font.Color);
            Assert.Equal(FillPattern.SolidForeground, style.FillPattern);
            Assert.Equal(HSSFColor.Yellow.Index, style.FillForegroundColor);
            Assert.Equal(BorderStyle.Thin, style.BorderTop);
            Assert.Equal(BorderStyle.Thin, style.BorderBottom);
            Assert.Equal(BorderStyle.Thin, style.BorderLeft);
            Assert.Equal(BorderStyle.Thin, style.BorderRight);
            Assert.Equal(HSSFColor.Blue.Index, style.TopBorderColor);
            Assert.Equal(HSSFColor.Blue.Index, style.RightBorderColor);
            Assert.Equal(HorizontalAlignment.Center, style.Alignment);
            Assert.Equal(VerticalAlignment.Center, style.VerticalAlignment);
            // The cell styled from the copy has the same style index as the source, so the copy
            // reuses that style instead of adding an equal one.
            Assert.Equal(style.Index, sheet.GetRow(2).GetCell(3).CellStyle.Index);
        }

        [Fact]
        public void NumberFromTextThatIsNoNumberThrows()
        {
            MyExcel excel = CreateWithSheet("n.xlsx");
            excel.SelectCell(0, 0);
            Assert.Throws<FormatException>(() => excel.SetCellValue("ten", 0));
            excel.Close();
        }

        [Fact]
        public void RegionIsMergedFromSelectedCellWithItsBorders()
        {
            MyExcel excel = CreateWithSheet("region.xlsx");
            excel.SelectCell(2, 1);
            // Only the border color is given, yet the assertions below show thin borders, so the
            // other defaults still draw them.
            excel.SetCellStyle(excel.AddCellStyleByCreate(borderColorIndex: HSSFColor.Green.Index));
            excel.SetRegionValue(3, 2, "title");
            excel.Save();
            excel.Close();

            ISheet sheet = SavedSheet("region.xlsx");
            Assert.Equal(1, sheet.NumMergedRegions);
            // From the selected cell B3 (row 2, col 1), 3 rows and 2 columns span rows 2 to 4 and
            // columns 1 to 2, which is B3:C5; the value lands in the top-left cell.
            Assert.Equal("B3:C5", sheet.GetMergedRegion(0).FormatAsString());
            Assert.Equal("title", sheet.GetRow(2).GetCell(1).StringCellValue);
            // C5 is the bottom-right corner, so its bottom and right borders show that the
            // selected cell's style was carried to the merged area's outer edges.
            ICellStyle corner = sheet.GetRow(4).GetCell(2).CellStyle;
            Assert.Equal(BorderStyle.Thin, corner.BorderBottom);
            Assert.Equal(BorderStyle.Thin, corner.BorderRight);
            Assert.Equal(HSSFColor.Green.Index, corner.BottomBorderColor);
            Assert.Equal(HSSFColor.Green.Index, corner.RightBorderColor);
        }

        [Fact]
        public void GroupsRowsCollapsedAndColumnsShown()
        {
            MyExcel excel = CreateWithSheet("group.xlsx");
            // One cell per row on the diagonal makes rows 0 to 5 exist, so GetRow below does not
            // return null.
            for (int i = 0; i < 6; i++)
                Write(excel, i, i, "x");
            excel.GroupRow(1, 3, true);
            excel.GroupColumn(2, 4, false);
            excel.Save();
            excel.Close();

            ISheet sheet = SavedSheet("group.xlsx");
            // The collapsed grouping sets outline level 1 and zero height on rows 1 to 3, while
            // row 4, just past the group, stays visible.
            for (int i = 1; i <= 3; i++)
            {
                Assert.Equal(1, sheet.GetRow(i).OutlineLevel);
                Assert.True(sheet.GetRow(i).ZeroHeight);
            }
            Assert.False(sheet.GetRow(4).ZeroHeight);
            // With collapse false, columns 2 to 4 get outline level 1 but stay shown.
            for (int i = 2; i <= 4; i++)
            {
                Assert.Equal(1, sheet.GetColumnOutlineLevel(i));
                Assert.False(sheet.IsColumnHidden(i));
            }
        }

        [Fact]
        public void FreezePaneKeepsColumnsAndRows()
        {
            MyExcel excel = CreateWithSheet("pane.xlsx");
            excel.CreateFreezePane(1, 2);
            excel.Save();
            excel.Close();

            PaneInformation pane = SavedSheet("pane.xlsx").PaneInformation;
            // The first argument is the count of frozen columns and the second the count of frozen
            // rows: (1, 2) splits after column A and after row 2.
            Assert.True(pane.IsFreezePane());
            Assert.Equal(1, pane.VerticalSplitPosition);
            Assert.Equal(2, pane.HorizontalSplitPosition);
        }
    }
}
