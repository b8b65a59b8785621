/*
 * Prints a DataTable as a paged report and supplies helpers used by the layout printers.
 * CreateDocument selects the printer, and DrawTable draws a header row plus as many data rows as
 * fit, advancing a row cursor. Print calls DrawTable once per page and carries rowIndex between
 * pages, so each page resumes where the last one stopped. The footer and print time are added
 * after the final row.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;

namespace DRALETRA.Code
{
    /// <summary>
    /// 表格打印
    /// </summary>
    public class PrintTableHelper
    {
        public const string FontName = "宋体";

        /// <summary>
        /// 打印机名称，为空时用默认打印机
        /// </summary>
        public string PrintName { get; set; }

        /// <summary>
        /// 是否打印打印时间
        /// </summary>
        public bool EnablePrintTime { get; set; }

        /// <summary>
        /// 打印表格：标题、表头、数据、页脚
        /// </summary>
        public void Print(DataTable dataTable, string title, string footer)
        {
            // Shared by every PrintPage call of this job; it is the only state carried from page
            // to page.
            int rowIndex = 0;
            using (PrintDocument pd = CreateDocument(PrintName))
            using (Font titleFont = new Font(FontName, 14, FontStyle.Bold))
            using (Font font = new Font(FontName, 9))
            {
                pd.PrintPage += (sender, e) =>
                {
                    Graphics g = e.Graphics;
                    g.PageUnit = GraphicsUnit.Point;
                    // The left margin is 30 points and 60 points are kept back across and below.
                    // For example, a page 850 hundredths of an inch wide gives 612 − 60 = 552
                    // points of table width.
                    float left = 30, width = e.PageBounds.Width * 0.72f - 60, bottom = e.PageBounds.Height * 0.72f - 60;//PageBounds是1/100英寸
                    float y = 30;
                    // The title appears only while no data row has been printed yet, normally just
                    // on the first page.
                    if (rowIndex == 0)
                    {
                        SizeF size = g.MeasureString(title, titleFont);
                        g.DrawString(title, titleFont, Brushes.Black, left + (width - size.Width) / 2, y);
                        y += size.Height + 10;
                    }
                    y = DrawTable(g, font, dataTable, ref rowIndex, left, y, width, bottom);
                    // Rows remain, so the footer waits for the page that prints the last row.
                    if (rowIndex < dataTable.Rows.Count)
                    {
                        e.HasMorePages = true;
                        return;
                    }
                    y += 10;
                    if (!string.IsNullOrEmpty(footer))
                    {
                        g.DrawString(footer, font, Brushes.Black, left, y);
                        y += font.GetHeight(g) + 2;
                    }
                    if (EnablePrintTime)
                    {
                        g.DrawString("打印时间：" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), font, Brushes.Black, left, y);
                    }
                };
                pd.Print();
            }
        }

        /// <summary>
        /// 不弹进度框的打印文档，打印机名称为空时用默认打印机
        /// </summary>
        public static PrintDocument CreateDocument(string printName)
        {
            PrintDocument pd = new PrintDocument();
            pd.PrintController = new StandardPrintController();
            if (!string.IsNullOrEmpty(printName))
            {
                pd.PrinterSettings.PrinterName = printName;
            }
            return pd;
        }

        /// <summary>
        /// 画表格：表头和从rowIndex起能放下的行，返回表格下边的位置(磅)
        /// </summary>
        public static float DrawTable(Graphics g, Font font, DataTable dataTable, ref int rowIndex, float x, float y, float width, float bottom)
        {
            // Using at least 1 avoids dividing by zero when the table has no columns.
            int columns = Math.Max(dataTable.Columns.Count, 1);
            // Each row is the font's line height plus 6 points of padding, and the columns share
            // the width equally.
            float cellWidth = width / columns, rowHeight = font.GetHeight(g) + 6;
            // Row −1 is the header and is always drawn, even past bottom; data rows follow while
            // one more row fits. Example: with rowHeight 18, y 30 and bottom 100, the header goes
            // at 30 and rows at 48 and 66. It stops because 84 + 18 > 100, returning 84 with
            // rowIndex advanced by 2.
            for (int row = -1; row == -1 || (rowIndex < dataTable.Rows.Count && y + rowHeight <= bottom); row++)
            {
                for (int i = 0; i < dataTable.Columns.Count; i++)
                {
                    string text = row == -1 ? dataTable.Columns[i].ColumnName : dataTable.Rows[rowIndex][i].ToString();
                    g.DrawRectangle(Pens.Black, x + i * cellWidth, y, cellWidth, rowHeight);
                    // Text is laid out inside the cell, inset 2 points from the sides and 3 from
                    // the top.
                    g.DrawString(text, font, Brushes.Black, new RectangleF(x + i * cellWidth + 2, y + 3, cellWidth - 4, rowHeight - 3));
                }
                if (row != -1)
                {
                    // Only data rows move the caller's cursor, so every call repeats the header.
                    rowIndex++;
                }
                y += rowHeight;
            }
            return y;
        }
    }
}
