/*
 * Prints one invoice on a single page: every non-table layout item is drawn with its value read
 * from the invoice, and employeeName items show the operator name.
 */
using DRALETRA.Entity;
using System.Collections.Generic;
using System.Drawing;

namespace DRALETRA.Code.PrintManager
{
    /// <summary>
    /// 发票打印
    /// </summary>
    public class InvoicePrintManager : BasePrintManager
    {
        public InvoicePrintManager(List<UUreport> reportModer, UUInvoice invoice, string printName, PrinterSet printerSet, int printCount, string employeeName)
            : base(reportModer, printName, printCount)
        {
            Invoice = invoice;
            Printer = printerSet;
            EmployeeName = employeeName;
        }

        public UUInvoice Invoice { get; set; }

        public string EmployeeName { get; set; }

        protected override bool PrintPage(Graphics g, int page)
        {
            PrintItems(g, Invoice, EmployeeName);
            // Returning false ends the job after one page; extra copies come only from PrintCount.
            return false;
        }
    }
}
