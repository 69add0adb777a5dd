/* NPOI 封装
 *  1. 关闭Excel文件后，再访问所有类对象都会返回null.
 *  2. 某些函数执行之前，必需先创建文件和选择工作表，否则会抛异常.
 */

using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;

namespace MyLib_CSharp
{
    /// <summary>
    /// Wraps one NPOI XSSF workbook behind a cursor made of a current sheet and a current cell.
    /// Most methods act on that cursor, so a file must be opened or created, then a sheet chosen
    /// with SelectSheet, and, for cell operations, a cell chosen with SelectCell.
    /// </summary>
    public class MyExcel
    {
        /// <summary>
        /// Set by OpenExists or CreateNew and cleared by Close; while it is null, Save returns
        /// false.
        /// </summary>
        private IWorkbook m_workbook;
        /// <summary>
        /// Current sheet from SelectSheet; cell selection, style copying, merging, grouping and
        /// freeze panes all read it.
        /// </summary>
        private ISheet m_sheet;
        /// <summary>
        /// Current cell from SelectCell; SetCellStyle, SetCellValue, GetCellValue and
        /// SetRegionValue all act on it.
        /// </summary>
        private ICell m_cell;
        /// <summary>
        /// Each position in this list is the style index returned by the AddCellStyleBy methods and
        /// later passed to SetCellStyle.
        /// </summary>
        private List<ICellStyle> m_cellStyles = new List<ICellStyle>();
        /// <summary>
        /// Remembered from OpenExists or CreateNew so that Save can be called without a path.
        /// </summary>
        private string m_filePath;

        public MyExcel()
        {

        }

        /// <summary>
        /// Runs Close when an instance is collected without an explicit Close; the null check in
        /// Close makes the second call harmless.
        /// </summary>
        ~MyExcel()
        {
            Close();
        }

        /// <summary>
        /// 打开已存在的Excel文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>成功返回true</returns>
        public bool OpenExists( string filePath)
        {
            m_filePath = filePath;

            FileStream fs = null;
            try
            { 
                // FileMode.Open throws when the file does not exist, and the catch below turns
                // that into a false return.
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                if (fs == null)
                    return false;

                // XSSFWorkbook handles the .xlsx (Office Open XML) format.
                m_workbook = new XSSFWorkbook(fs);
            }
            catch(Exception e)
            {
                // A failed open drops any earlier workbook, so later calls cannot act on it.
                m_workbook = null;
            }

            // The catch does not return, so the stream is closed after both a successful and a
            // failed load.
            if (fs != null)
                fs.Close();

            return m_workbook != null;
        }


        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>成功返回true</returns>
        public bool CreateNew(string filePath)
        {
            // Only the path is remembered; nothing is written to disk until Save.
            m_filePath = filePath;

            // The new workbook starts with no sheets; SelectSheet adds one by name.
            m_workbook = new XSSFWorkbook();

            return m_workbook != null;
        }

        /// <summary>
        /// 关闭Workbook
        /// </summary>
        public void Close()
        {
            if (m_workbook != null)
            {
                m_workbook.Close();
                m_workbook = null;
                m_sheet = null;
                m_cell = null;
                // Clearing the list means that style indices handed out before Close no longer
                // refer to those styles.
                m_cellStyles.Clear();
            }
        }

        /// <summary>
        /// 保存Excel文件
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>成功返回true</returns>
        public bool Save(string filePath = null)
        {
            FileStream fileStream = null;

            // With no workbook open, the file is left as it is instead of being emptied.
            if (m_workbook == null)
                return false;

            try
            { 
                // A path passed here does not replace m_filePath. For example, after
                // OpenExists("a.xlsx"), Save("b.xlsx") writes b.xlsx, and a later Save() writes
                // back to a.xlsx.
                if(filePath != null)
                    fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                else
                    fileStream = new FileStream(m_filePath, FileMode.Create, FileAccess.Write);
                
                m_workbook.Write(fileStream);
            }
            catch(Exception e)
            {
                // The stream stays null if the FileStream constructor threw, so it is checked
                // before closing.
                if (fileStream != null)
                    fileStream.Close();
                return false;
            }

            if (fileStream == null)
                return false;

            fileStream.Close();

            return true;
        }

        /// <summary>
        /// 选择工作表
        /// </summary>
        /// <param name="sheetName">工作表名称</param>
        public void SelectSheet(string sheetName)
        {
            // This is a get-or-create lookup, so selecting a name that does not exist adds a new
            // sheet with that name.
            m_sheet = m_workbook.GetSheet(sheetName);
            if (m_sheet == null)
                m_sheet = m_workbook.CreateSheet(sheetName);

            // Makes Excel recompute formulas when it opens the file, so formulas written through
            // SetCellValue show current results.
            m_sheet.ForceFormulaRecalculation = true;
        }

        /// <summary>
        /// 选择单元格
        /// </summary>
        /// <param name="iRow">从0开始计数</param>
        /// <param name="iCol">从0开始计数</param>
        public void SelectCell(int iRow, int iCol)
        {
            // The row and the cell are created when missing, so selecting a cell, even just to
            // read it, adds an empty cell to the sheet.
            IRow row = m_sheet.GetRow(iRow);
            if (row == null)
                row = m_sheet.CreateRow(iRow);

            m_cell = row.GetCell(iCol);
            if (m_cell == null)
                m_cell = row.CreateCell(iCol);
        }

        /// <summary>
        /// 设置单元格样式
        /// </summary>
        /// <param name="styleIdx">通过AddCellStyleByCreate创建的样式索引</param>
        public void SetCellStyle(int styleIdx)
        {
            // The index must be one returned by an AddCellStyleBy method since the last Close. A
            // -1 from a failed copy, or any other out-of-range index, makes the List indexer
            // throw.
            m_cell.CellStyle = m_cellStyles[styleIdx];
        }
               
        /// <summary>
        /// 拷贝现有单元格的样式
        /// </summary>
        /// <param name="iRow">从0开始计数</param>
        /// <param name="iCol">从0开始计数</param>
        /// <returns>成功返回样式的索引</returns>
        public int AddCellStyleByCopy(int iRow, int iCol)
        {
            // Unlike SelectCell, nothing is created here; a missing row or cell gives -1.
            IRow row = m_sheet.GetRow(iRow);
            if (row == null)
                return -1;

            ICell cell = row.GetCell(iCol);
            if (cell == null)
                return -1;

            // No new style is added to the workbook; the list only records the style the cell
            // already uses.
            ICellStyle cellStyle = cell.CellStyle;
            m_cellStyles.Add(cellStyle);

            // The new entry is last in the list, so the third style registered returns index 2.
            return m_cellStyles.Count - 1;
        }

        /// <summary>
        /// 创建单元格样式
        /// </summary>
        /// <param name="fgColorIndex">前景色索引</param>
        /// <param name="bgColorIndex">背景色索引</param>
        /// <param name="borderColorIndex">边框颜色索引</param>
        /// <param name="bCenter">文字是否居中对齐</param>
        /// <param name="fontName">字体名称</param>
        /// <param name="fontSize">字号</param>
        /// <param name="IsBold">是否加粗</param>
        /// <returns>成功返回样式的索引</returns>
        public int AddCellStyleByCreate(
            short fgColorIndex = HSSFColor.Black.Index,
            short bgColorIndex = HSSFColor.White.Index,
            short borderColorIndex = HSSFColor.Grey25Percent.Index,
            bool bCenter = false,
            string fontName = "宋体",
            int fontSize = 16,
            bool IsBold = false)
        {
            // Each call adds a new style and a new font to the workbook, even when the arguments
            // repeat an earlier call.
            ICellStyle cellStyle = m_workbook.CreateCellStyle();

            if (bCenter)
            {
                cellStyle.VerticalAlignment = VerticalAlignment.Center;
                cellStyle.Alignment = HorizontalAlignment.Center;
            }

            // With a SolidForeground pattern, the fill's foreground colour paints the cell, so
            // bgColorIndex goes here; fgColorIndex is used as the font colour further down.
            cellStyle.FillForegroundColor = bgColorIndex;
            cellStyle.FillPattern = FillPattern.SolidForeground;

            // All four borders get the same thin line in borderColorIndex.
            cellStyle.BorderRight = BorderStyle.Thin;
            cellStyle.RightBorderColor = borderColorIndex;
            cellStyle.BorderBottom = BorderStyle.Thin;
            cellStyle.BottomBorderColor = borderColorIndex;
            cellStyle.BorderLeft = BorderStyle.Thin;
            cellStyle.LeftBorderColor = borderColorIndex;
            cellStyle.BorderTop = BorderStyle.Thin;
            cellStyle.TopBorderColor = borderColorIndex;

            IFont font = m_workbook.CreateFont();
            font.FontName = fontName;
            font.IsBold = IsBold;
            font.FontHeightInPoints = fontSize;
            font.Color = fgColorIndex;
            cellStyle.SetFont(font);

            m_cellStyles.Add(cellStyle);
            return m_cellStyles.Count - 1;
        }
                
        /// <summary>
        /// 设置单元格的值和类型
        /// </summary>
        /// <param name="value">单元格的值</param>
        /// <param name="cellType">单元格类型：0数字，1字符串，2公式</param>
        public void SetCellValue(string value, int cellType = (int)CellType.String)
        {
            // cellType is compared with NPOI CellType codes. Any value other than Formula or
            // Numeric, including Boolean or Blank, stores the text as a string.
            if(cellType == (int)CellType.Formula)
            {
                m_cell.SetCellFormula(value);
            }else if (cellType == (int)CellType.Numeric)
            {
                // double.Parse uses the current culture and throws FormatException on text that is
                // not a number.
                double numValue = double.Parse(value);
                m_cell.SetCellValue(numValue);
            }
            else
            {
                m_cell.SetCellValue(value);
            }
        }

        /// <summary>
        /// 获取单元格的值和类型
        /// </summary>
        /// <param name="value">单元格的值</param>
        /// <param name="cellType">单元格类型：0数字，1字符串，2公式，5错误值（由公式返回的错误导致</param>
        public void GetCellValue(ref string value, ref int cellType)
        {
            value = m_cell.ToString();
            // The NPOI enum code is returned as an int, so codes the summary does not list, such
            // as blank cells, can also come back.
            cellType = (int)m_cell.CellType;            
        }

        /// <summary>
        /// 合并选择的单元格区域并设置其值
        /// </summary>
        /// <param name="rowSpan">从1开始计数</param>
        /// <param name="colSpan">从1开始计数</param>
        /// <param name="value">单元格的值</param>
        public void SetRegionValue(int rowSpan, int colSpan, string value)
        {
            // The style is read before merging, and its border settings are applied to every edge
            // of the merged area, because a merged region otherwise shows only the top-left cell's
            // borders.
            ICellStyle savedCellStyle= m_cell.CellStyle;
            m_cell.SetCellValue(value);
            // The spans count the current cell itself. For example, cell (2,1) with rowSpan 2 and
            // colSpan 3 covers rows 2 to 3 and columns 1 to 3, and spans of 1 and 1 give a single
            // cell.
            CellRangeAddress region = new CellRangeAddress(m_cell.RowIndex, m_cell.RowIndex + rowSpan - 1, m_cell.ColumnIndex, m_cell.ColumnIndex + colSpan - 1);
            RegionUtil.SetBorderTop(savedCellStyle.BorderTop, region, m_sheet);
            RegionUtil.SetTopBorderColor(savedCellStyle.TopBorderColor, region, m_sheet);
            RegionUtil.SetBorderLeft(savedCellStyle.BorderLeft, region, m_sheet);
            RegionUtil.SetLeftBorderColor(savedCellStyle.LeftBorderColor, region, m_sheet);
            RegionUtil.SetBorderRight(savedCellStyle.BorderRight, region, m_sheet);
            RegionUtil.SetRightBorderColor(savedCellStyle.RightBorderColor, region, m_sheet);
            RegionUtil.SetBorderBottom(savedCellStyle.BorderBottom, region, m_sheet);
            RegionUtil.SetBottomBorderColor(savedCellStyle.BottomBorderColor, region, m_sheet);
            m_sheet.AddMergedRegion(region);
        }


        /// <summary>
        /// 分组隐藏行
        /// </summary>
        /// <param name="fromRow">从0开始计数</param>
        /// <param name="toRow">从0开始计数</param>
        /// <param name="bCollapsed">默认折叠起来吗</param>
        public void GroupRow(int fromRow, int toRow, bool bCollapsed)
        {
            m_sheet.GroupRow(fromRow, toRow);
            // The collapsed state is set through the group's first row after the outline group
            // exists.
            m_sheet.SetRowGroupCollapsed(fromRow, bCollapsed);
        }

        /// <summary>
        /// 分组隐藏列
        /// </summary>
        /// <param name="fromCol">从0开始计数</param>
        /// <param name="toCol">从0开始计数</param>
        /// <param name="bCollapsed">默认折叠起来吗</param>
        public void GroupColumn(int fromCol, int toCol, bool bCollapsed)
        {
            m_sheet.GroupColumn(fromCol, toCol);
            // The collapsed state is set through the group's first column after the outline group
            // exists.
            m_sheet.SetColumnGroupCollapsed(fromCol, bCollapsed);
        }

        /// <summary>
        /// 预置窗口可见区域
        /// </summary>
        /// <param name="colSplit">从1开始计数</param>
        /// <param name="rowSplit">从1开始计数</param>
        public void CreateFreezePane(int colSplit, int rowSplit)
        {
            // Columns come first and rows second here: (1, 2) freezes column A and the top two
            // rows.
            m_sheet.CreateFreezePane(colSplit, rowSplit);
        }

    }
}
