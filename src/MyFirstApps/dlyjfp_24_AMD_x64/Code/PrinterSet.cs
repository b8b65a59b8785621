namespace DRALETRA.Code
{
    /// <summary>
    /// 打印机设置
    /// </summary>
    public class PrinterSet
    {
        /// <summary>
        /// 打印机名称，为空时用默认打印机
        /// </summary>
        public string printName { get; set; }
    }
}
