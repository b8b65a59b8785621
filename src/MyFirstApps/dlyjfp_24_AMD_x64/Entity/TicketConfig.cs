using System.Collections.Generic;

namespace DRALETRA.Entity
{
    /// <summary>
    /// 门票设置
    /// </summary>
    public class TicketConfig
    {
        /// <summary>
        /// 门票版式
        /// </summary>
        public List<UUreport> Ticket { get; set; }
        /// <summary>
        /// 出票方式 0:一单一票 1:一人一票
        /// </summary>
        public int TicketsPrintWay { get; set; }
        public string PrintName { get; set; }
    }
}
