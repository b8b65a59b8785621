namespace DRALETRA.Entity
{
    /// <summary>
    /// 版式项：门票、回执单、发票上的一项
    /// </summary>
    public class UUreport
    {
        /// <summary>
        /// 字段名；表格为逗号分隔的字段名
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// text:固定文字 table:订单表格 其他:字段值
        /// </summary>
        public string type { get; set; }
        /// <summary>
        /// 字段前的文字或固定文字；表格为逗号分隔的列名
        /// </summary>
        public string text { get; set; }
        /// <summary>
        /// 位置(磅，1/72英寸)
        /// </summary>
        public float x { get; set; }
        public float y { get; set; }
        public float fontSize { get; set; }
    }
}
