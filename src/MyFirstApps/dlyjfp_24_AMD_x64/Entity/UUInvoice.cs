/*
 * Invoice values that layout items reach by name through GetValue, ignoring case, so renaming a
 * property stops matching layouts from printing its value.
 */
namespace DRALETRA.Entity
{
    /// <summary>
    /// 电子发票
    /// </summary>
    public class UUInvoice
    {
        public string invoicecode { get; set; }
        public string invoiceno { get; set; }
        public string buyername { get; set; }
        public string goodsname { get; set; }
        /// <summary>
        /// 小写合计金额
        /// </summary>
        public string lowtotalfee { get; set; }
        public string invoicedate { get; set; }
    }
}
