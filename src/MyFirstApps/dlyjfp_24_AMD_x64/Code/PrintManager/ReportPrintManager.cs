/*
 * Prints one receipt per order: the page matches the shared receipt, but field values come from
 * the given order while any table still lists all orders.
 */
using DRALETRA.Entity;
using System.Collections.Generic;

namespace DRALETRA.Code.PrintManager
{
    /// <summary>
    /// 回执单打印：一单一张
    /// </summary>
    public class ReportPrintManager : ReportPrintGManager
    {
        /// <param name="orderReport">本张回执单的订单</param>
        public ReportPrintManager(List<UUreport> reportModer, UUOrder orderReport, List<UUOrder> orders, string printName, PrinterSet printerSet, int printCount, bool isTable, string employeeName)
            : base(reportModer, orders, printName, printerSet, printCount, isTable, employeeName)
        {
            // Runs after the base constructor and replaces its first-order choice.
            Order = orderReport;
        }
    }
}
