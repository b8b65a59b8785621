/*
 * Pairs a card block number with that block's data as a string.
 */
namespace DRALETRA.Entity
{
    /// <summary>
    /// IC卡块信息
    /// </summary>
    public class BLOCKInfo
    {
        public int block { get; set; }
        public string data { get; set; }
    }
}
