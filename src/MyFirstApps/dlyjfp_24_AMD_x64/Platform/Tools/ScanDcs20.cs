/*
 * Wraps the native DCS20.dll scan and stop functions for a barcode scanner.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DRALETRA.Platform.Tools
{
    /// <summary>
    /// DCS20扫码器
    /// </summary>
    public class ScanDcs20
    {
        [DllImport("DCS20.dll")]
        static extern int DCS20_Scan(int seconds, StringBuilder code, int size);

        [DllImport("DCS20.dll")]
        static extern int DCS20_Stop();

        /// <summary>
        /// 扫码，等待s秒，返回扫到的码，失败返回""
        /// </summary>
        public static string ScanData(int s)
        {
            StringBuilder code = new StringBuilder(1024);
            // The buffer's capacity, 1024, is passed as its size. A nonzero native result yields
            // an empty string instead of whatever the buffer holds.
            return DCS20_Scan(s, code, code.Capacity) == 0 ? code.ToString() : "";
        }

        /// <summary>
        /// 停止扫码
        /// </summary>
        public static void closeScan()
        {
            DCS20_Stop();
        }
    }
}
