/*
 * Holds one command from the web page. cmd names the action, and reqid and req_u_id identify the
 * request. The remaining fields carry print inputs: orders, ticket and report layouts, printer
 * settings, keyed string lists, invoices and the operator name.
 */
using System.Collections.Generic;

namespace DRALETRA.Entity
{
    /// <summary>
    /// 网页发来的命令
    /// </summary>
    public class UCICReaderCmd
    {
        public string cmd { get; set; }
        public string reqid { get; set; }
        public string req_u_id { get; set; }
        public List<string> data { get; set; }
        /// <summary>
        /// 身份证阅读器类型 0:无 1:sdtapi 2:新中新
        /// </summary>
        public string idcardType { get; set; }
        public List<UUOrder> printData { get; set; }
        /// <summary>
        /// 门票设置(URL编码的JSON)
        /// </summary>
        public string printmoder { get; set; }
        /// <summary>
        /// 打印机设置(JSON)
        /// </summary>
        public string printset { get; set; }
        public Dictionary<string, List<string>> reportData { get; set; }
        public Dictionary<string, List<string>> banjieData { get; set; }
        /// <summary>
        /// 回执单、发票的版式
        /// </summary>
        public List<UUreport> rprintmoder { get; set; }
        public string employeeName { get; set; }
        public List<UUInvoice> invoiceData { get; set; }
    }
}
