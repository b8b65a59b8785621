/*
 * Wraps the card reader's native library for a card of 64 blocks of 16 bytes in 16 sectors. Open
 * starts the reader, ICReaderRequest finds a card and gives its number, and the block methods read
 * or write one block, passing the key type and key straight through. Each method passes on the
 * native result, where 0 means success. The blocks list holds block 0 and every fourth block from
 * 3 to 63, the ones a caller stepping through the card has to skip.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace DRALETRA.Platform.Tools
{
    /// <summary>
    /// 国和IC卡读写器(Mifare 1K)
    /// </summary>
    public class UCICReader
    {
        /// <summary>
        /// 不存数据的块：0块(厂商块)和每个扇区的控制块
        /// </summary>
        public static List<int> blocks = new List<int> { 0, 3, 7, 11, 15, 19, 23, 27, 31, 35, 39, 43, 47, 51, 55, 59, 63 };

        [DllImport("GuoHe_ICReader.dll")]
        static extern int GuoHe_ICReader_Open();

        [DllImport("GuoHe_ICReader.dll")]
        static extern int GuoHe_ICReader_Request(StringBuilder cardNo);

        [DllImport("GuoHe_ICReader.dll", EntryPoint = "GuoHe_ICReader_Beep")]
        public static extern int Beep(int times, int onTime, int offTime);

        [DllImport("GuoHe_ICReader.dll", EntryPoint = "GuoHe_ICReader_ReadBlock")]
        static extern int ReadBlock(int block, byte keyType, byte[] key, StringBuilder data);

        [DllImport("GuoHe_ICReader.dll", EntryPoint = "GuoHe_ICReader_WriteBlock")]
        static extern int WriteBlock(int block, byte keyType, byte[] key, byte[] data);

        /// <summary>
        /// 读块，data追加块里的文字，成功返回0
        /// </summary>
        public static int GuoHe_ICReader_ReadBlock(int block, byte keyType, byte[] key, StringBuilder data)
        {
            // Capacity of 64 characters is the room handed to the native call for one block's
            // text.
            StringBuilder text = new StringBuilder(64);//一块16字节的文字
            int v = ReadBlock(block, keyType, key, text);
            // Appended rather than assigned, so several reads can build one string across blocks.
            data.Append(text.ToString());
            return v;
        }

        /// <summary>
        /// 写块，data补0或截到16字节，成功返回0
        /// </summary>
        public static int GuoHe_ICReader_WriteBlock(int block, byte keyType, byte[] key, byte[] data)
        {
            byte[] block16 = new byte[16];
            // Shorter data leaves the rest of the 16 bytes zero and longer data is cut at 16, e.g.
            // the 6 bytes of ABC123 are followed by 10 zero bytes; a null data array throws before
            // the native call.
            Array.Copy(data, block16, Math.Min(data.Length, 16));
            return WriteBlock(block, keyType, key, block16);
        }

        /// <summary>
        /// 打开读写器，成功返回0
        /// </summary>
        public static int Open()
        {
            return GuoHe_ICReader_Open();
        }

        /// <summary>
        /// 寻卡，返回卡号，无卡返回null
        /// </summary>
        public static string ICReaderRequest()
        {
            StringBuilder cardNo = new StringBuilder(32);
            // A non-zero result, such as no card on the reader, gives null instead of whatever the
            // buffer holds.
            return GuoHe_ICReader_Request(cardNo) == 0 ? cardNo.ToString() : null;
        }
    }
}
