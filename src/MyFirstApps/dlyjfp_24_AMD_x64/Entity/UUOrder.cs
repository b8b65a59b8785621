namespace DRALETRA.Entity
{
    /// <summary>
    /// 订单
    /// </summary>
    public class UUOrder
    {
        /// <summary>
        /// 订单号
        /// </summary>
        public string UUordernum { get; set; }
        /// <summary>
        /// 景区名称
        /// </summary>
        public string UUltitle { get; set; }
        /// <summary>
        /// 门票名称
        /// </summary>
        public string UUttitle { get; set; }
        /// <summary>
        /// 门票数量
        /// </summary>
        public int UUtnum { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public string UUtprice { get; set; }
        /// <summary>
        /// 游玩日期
        /// </summary>
        public string UUplaytime { get; set; }
        /// <summary>
        /// 取票人
        /// </summary>
        public string UUordername { get; set; }
    }
}
