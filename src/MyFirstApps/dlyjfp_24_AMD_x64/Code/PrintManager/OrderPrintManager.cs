/*
 * Prints an order's ticket layout, repeating the same page once per ticket when tickets are issued
 * per person.
 */
using DRALETRA.Entity;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DRALETRA.Code.PrintManager
{
    /// <summary>
    /// 门票打印
    /// </summary>
    public class OrderPrintManager : BasePrintManager
    {
        /// <param name="ticket">门票版式</param>
        /// <param name="order">订单</param>
        /// <param name="ticketsPrintWay">出票方式 0:一单一票 1:一人一票</param>
        /// <param name="printName">打印机名称</param>
        /// <param name="printCount">打印份数</param>
        public OrderPrintManager(List<UUreport> ticket, UUOrder order, int ticketsPrintWay, string printName, int printCount)
            : base(ticket, printName, printCount)
        {
            Order = order;
            TicketsPrintWay = ticketsPrintWay;
        }

        public UUOrder Order { get; set; }

        public int TicketsPrintWay { get; set; }

        protected override bool PrintPage(Graphics g, int page)
        {
            PrintItems(g, Order, null);
            // In per-person mode the page count is the order's UUtnum, at least 1. For example,
            // UUtnum 3 prints pages 0, 1 and 2 and stops when page + 1 reaches 3. Any other mode
            // prints one page, and every page draws the same content.
            int tickets = TicketsPrintWay == 1 ? Math.Max(Order.UUtnum, 1) : 1;
            return page + 1 < tickets;
        }
    }
}
