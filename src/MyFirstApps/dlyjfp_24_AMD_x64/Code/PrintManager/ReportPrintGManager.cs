/*
 * Prints a receipt on one page, taking field values from a single order. When IsTable is set, it
 * also lists all orders in a table described by the first layout item. Items placed below the
 * table's y are pushed down by the table's height so they follow it.
 */
using DRALETRA.Entity;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DRALETRA.Code.PrintManager
{
    /// <summary>
    /// 回执单打印：所有订单打一张
    /// </summary>
    public class ReportPrintGManager : BasePrintManager
    {
        /// <param name="reportModer">版式，isTable时第一项为表格</param>
        /// <param name="orders">订单</param>
        /// <param name="printName">打印机名称</param>
        /// <param name="printerSet">打印机设置</param>
        /// <param name="printCount">打印份数</param>
        /// <param name="isTable">是否有表格</param>
        /// <param name="employeeName">操作员</param>
        public ReportPrintGManager(List<UUreport> reportModer, List<UUOrder> orders, string printName, PrinterSet printerSet, int printCount, bool isTable, string employeeName)
            : base(reportModer, printName, printCount)
        {
            Orders = orders ?? new List<UUOrder>();
            // Field values come from the first order; with no orders this is null, and GetValue
            // then prints empty strings.
            Order = Orders.FirstOrDefault();
            Printer = printerSet;
            IsTable = isTable;
            EmployeeName = employeeName;
        }

        /// <summary>
        /// 字段取值的订单
        /// </summary>
        public UUOrder Order { get; set; }

        /// <summary>
        /// 表格里的订单
        /// </summary>
        public List<UUOrder> Orders { get; set; }

        public bool IsTable { get; set; }

        public string EmployeeName { get; set; }

        protected override bool PrintPage(Graphics g, int page)
        {
            if (IsTable)
            {
                // IsTable requires the first layout item to be the table and the list to be
                // non-empty.
                UUreport table = ReportModer[0];
                // Arguments are evaluated left to right, so the table is drawn before the other
                // items, and its returned height becomes the offset for items below table.y.
                PrintItems(g, Order, EmployeeName, table.y, PrintTable(g, table, Orders));
            }
            else
            {
                PrintItems(g, Order, EmployeeName);
            }
            return false;
        }
    }
}
