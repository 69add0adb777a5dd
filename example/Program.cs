/* The library's example: writes a small workbook to the path given as the argument through
 * MyExcel, then opens it again and prints each written cell's value and type.
 */

using MyLib_CSharp;
using System;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            string filePath = args[0];

            MyExcel excel = new MyExcel();
            excel.CreateNew(filePath);
            excel.SelectSheet("Report");

            // Header with a created style, two numbers and their sum below it.
            excel.SelectCell(1, 0);
            excel.SetCellValue("Amount");
            int headerStyle = excel.AddCellStyleByCreate(bCenter: true, fontSize: 12, IsBold: true);
            excel.SetCellStyle(headerStyle);
            excel.SelectCell(2, 0);
            excel.SetCellValue("10", 0);
            excel.SelectCell(3, 0);
            excel.SetCellValue("20", 0);
            excel.SelectCell(4, 0);
            excel.SetCellValue("SUM(A3:A4)", 2);

            // A second header with the first one's style.
            int copiedStyle = excel.AddCellStyleByCopy(1, 0);
            excel.SelectCell(1, 1);
            excel.SetCellValue("Note");
            excel.SetCellStyle(copiedStyle);

            // A title merged over two columns, with the header style's borders.
            excel.SelectCell(0, 0);
            excel.SetCellStyle(headerStyle);
            excel.SetRegionValue(1, 2, "Totals");

            excel.GroupRow(2, 3, false);
            excel.GroupColumn(1, 1, false);
            excel.CreateFreezePane(0, 2);

            excel.Save();
            excel.Close();

            excel.OpenExists(filePath);
            excel.SelectSheet("Report");
            int[,] cells = { { 0, 0 }, { 1, 0 }, { 1, 1 }, { 2, 0 }, { 3, 0 }, { 4, 0 } };
            for (int i = 0; i < cells.GetLength(0); i++)
            {
                string value = null;
                int cellType = -1;
                excel.SelectCell(cells[i, 0], cells[i, 1]);
                excel.GetCellValue(ref value, ref cellType);
                Console.WriteLine("row {0} col {1}: {2} (type {3})", cells[i, 0], cells[i, 1], value, cellType);
            }
            excel.Close();
        }
    }
}
