/*
 * Drives layout-based printing shared by tickets, receipts and invoices. Run opens a print
 * document on the chosen printer. For each page it switches to point units, records the page width
 * and asks the subclass's PrintPage whether another page follows. Subclasses draw with PrintItems,
 * which places each layout item at its x,y, and with PrintTable, which turns orders into a table;
 * both read object values by name through GetValue. PageWidth is set only inside the page handler,
 * so PrintTable must be called while a page is printing.
 */
using DRALETRA.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;

namespace DRALETRA.Code.PrintManager
{
    /// <summary>
    /// 按版式打印的公共部分：门票、回执单、发票
    /// </summary>
    public abstract class BasePrintManager
    {
        protected BasePrintManager(List<UUreport> reportModer, string printName, int printCount)
        {
            // A null layout becomes an empty list, so PrintItems can iterate without a null check.
            ReportModer = reportModer ?? new List<UUreport>();
            PrintName = printName;
            PrintCount = printCount;
        }

        /// <summary>
        /// 版式
        /// </summary>
        public List<UUreport> ReportModer { get; set; }

        /// <summary>
        /// 打印机名称，Printer未指定打印机时使用
        /// </summary>
        public string PrintName { get; set; }

        /// <summary>
        /// 打印份数，0为打印机默认
        /// </summary>
        public int PrintCount { get; set; }

        /// <summary>
        /// Optional printer setting; when its printName is non-empty, Run uses it instead of
        /// PrintName.
        /// </summary>
        public PrinterSet Printer { get; set; }

        /// <summary>
        /// 纸宽(磅)
        /// </summary>
        protected float PageWidth;

        /// <summary>
        /// 打印
        /// </summary>
        public void Run()
        {
            int page = 0;
            // page is captured by the handler and counts from 0 across all PrintPage events of
            // this one job.
            using (PrintDocument pd = PrintTableHelper.CreateDocument(Printer != null && !string.IsNullOrEmpty(Printer.printName) ? Printer.printName : PrintName))
            {
                // Zero or negative counts leave the printer's default copy count untouched.
                if (PrintCount > 0)
                {
                    pd.PrinterSettings.Copies = (short)PrintCount;
                }
                pd.PrintPage += (sender, e) =>
                {
                    e.Graphics.PageUnit = GraphicsUnit.Point;
                    // Example: an A4 page 827 hundredths of an inch wide gives 827 × 0.72 ≈ 595
                    // points, the same unit the layout coordinates use once PageUnit is set.
                    PageWidth = e.PageBounds.Width * 0.72f;//PageBounds是1/100英寸
                    // The post-increment hands 0 to the first page, 1 to the second, and so on;
                    // printing continues while PrintPage returns true.
                    e.HasMorePages = PrintPage(e.Graphics, page++);
                };
                pd.Print();
            }
        }

        /// <summary>
        /// 打印一页，返回是否还有下一页
        /// </summary>
        protected abstract bool PrintPage(Graphics g, int page);

        /// <summary>
        /// 打印版式项：固定文字或文字加字段值，表格项跳过；位于表格下方的项下移offset
        /// </summary>
        protected void PrintItems(Graphics g, object source, string employeeName, float tableY = float.MaxValue, float offset = 0)
        {
            foreach (UUreport item in ReportModer)
            {
                // Null items and table items are skipped; tables are drawn separately by
                // PrintTable.
                if (item == null || item.type == "table")
                {
                    continue;
                }
                // For a field item the printed text is the prefix followed by the value. An item
                // named employeeName takes the passed operator name instead of a property, and a
                // null name there leaves only the prefix.
                string text = item.type == "text" ? item.text : item.text + ("employeeName".Equals(item.name) ? employeeName : GetValue(source, item.name));
                using (Font font = new Font(PrintTableHelper.FontName, item.fontSize > 0 ? item.fontSize : 10))
                {
                    // Only items strictly below tableY move down by offset; with the default
                    // float.MaxValue nothing moves.
                    g.DrawString(text, font, Brushes.Black, item.x, item.y > tableY ? item.y + offset : item.y);
                }
            }
        }

        /// <summary>
        /// 把订单打印成表格，返回表格的高度
        /// </summary>
        protected float PrintTable(Graphics g, UUreport item, List<UUOrder> orders)
        {
            // Field names and headings are parallel comma-separated lists; a missing or empty
            // heading falls back to the field name.
            string[] names = (item.name ?? "").Split(',');
            string[] heads = (item.text ?? "").Split(',');
            DataTable dataTable = new DataTable();
            for (int i = 0; i < names.Length; i++)
            {
                // DataTable column names must be unique, so two equal headings make Columns.Add
                // throw.
                dataTable.Columns.Add(i < heads.Length && heads[i] != "" ? heads[i] : names[i]);
            }
            foreach (UUOrder order in orders)
            {
                DataRow dataRow = dataTable.NewRow();
                for (int i = 0; i < names.Length; i++)
                {
                    dataRow[i] = GetValue(order, names[i]);
                }
                dataTable.Rows.Add(dataRow);
            }
            int rowIndex = 0;
            using (Font font = new Font(PrintTableHelper.FontName, item.fontSize > 0 ? item.fontSize : 9))
            {
                // The table spans the page width less a margin of item.x on each side.
                float width = PageWidth - item.x * 2;
                // With bottom at float.MaxValue every row fits in one call, so the difference is
                // the full table height, header included. Callers use it as the shift for items
                // below the table.
                return PrintTableHelper.DrawTable(g, font, dataTable, ref rowIndex, item.x, item.y, width, float.MaxValue) - item.y;
            }
        }

        /// <summary>
        /// 取对象的字段值
        /// </summary>
        protected static string GetValue(object source, string name)
        {
            if (source == null || string.IsNullOrEmpty(name))
            {
                return "";
            }
            // Lookup is by public instance property, ignoring case, after trimming. For example, "
            // buyerName" matches buyername. Unknown names and null values yield an empty string.
            PropertyInfo property = source.GetType().GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            object value = property == null ? null : property.GetValue(source, null);
            return value == null ? "" : Convert.ToString(value);
        }
    }
}
