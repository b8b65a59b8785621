/*
 * Reads one card through SynIDCardAPI.dll. Syn_FindReader returns a port, with 0 meaning no
 * reader. The code then opens that port, sets the RF byte limit, finds and selects the card, and
 * calls Syn_ReadMsg to fill an IDCardData struct. The struct's fields are trimmed and copied into
 * ReadCardCompletedEventArgs for ReadCardCompleted. For Syn_OpenPort, Syn_SetMaxRFByte and
 * Syn_ReadMsg, 0 means success and any other value sends a step-specific message to OnError. After
 * a reader is found, every exit path closes the port.
 */
using System;
using System.Runtime.InteropServices;

namespace DRALETRA.WPFPlatform.Tools.IDCard
{
    public class IDXZXCardReader : IIDCard
    {
        /// <summary>
        /// Holds the port from Syn_FindReader for the current ReadCard call. Each call overwrites
        /// it, and the open, setup, read and close calls all use it.
        /// </summary>
        private int m_iPort;

        /// <summary>
        /// The library path names an xzxcard subfolder rather than a bare DLL name, so the DLL has
        /// to sit in that folder.
        /// </summary>
        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_GetCOMBaud(int iPort, ref UInt32 puiBaudRate);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetCOMBaud(int iPort, UInt32 uiCurrBaud, UInt32 uiSetBaud);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_OpenPort(int iPort);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ClosePort(int iPort);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetMaxRFByte(Int32 iPort, byte ucByte, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ResetSAM(Int32 iPort, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_GetSAMStatus(Int32 iPort, Int32 iIfOpen);

        /// <summary>
        /// Each ref byte parameter in these declarations receives the first element of a
        /// caller-owned byte array. The native code writes through that address, so the caller must
        /// size the array.
        /// </summary>
        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_GetSAMID(Int32 iPort, ref byte pucSAMID, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_GetSAMIDToStr(Int32 iPort, ref byte pcSAMID, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_StartFindIDCard(Int32 iPort, ref byte pucIIN, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SelectIDCard(Int32 iPort, ref byte pucSN, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ReadBaseMsg(Int32 iPort, ref byte pucCHMsg, ref UInt32 puiCHMsgLen, ref byte pucPHMsg, ref UInt32 puiPHMsgLen, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ReadBaseMsgToFile(Int32 iPort, ref byte pcCHMsgFileName, ref UInt32 puiCHMsgFileLen, ref byte pcPHMsgFileName, ref UInt32 puiPHMsgFileLen, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ReadBaseFPMsg(Int32 iPort, ref byte pucCHMsg, ref UInt32 puiCHMsgLen, ref byte pucPHMsg, ref UInt32 puiPHMsgLen, ref byte pucFPMsg, ref UInt32 puiFPMsgLen, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ReadBaseFPMsgToFile(Int32 iPort, ref byte pcCHMsgFileName, ref UInt32 puiCHMsgFileLen, ref byte pcPHMsgFileName, ref UInt32 puiPHMsgFileLen, ref byte pcFPMsgFileName, ref UInt32 puiFPMsgFileLen, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ReadNewAppMsg(Int32 iPort, ref byte pucAppMsg, ref UInt32 puiAppMsgLen, Int32 iIfOpen);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_GetBmp(Int32 iPort, ref byte Wlt_File);

        /// <summary>
        /// Marshalled with the default sequential layout and ANSI charset. Each ByValTStr field
        /// becomes an inline character array of SizeConst bytes. The sizes total 547 bytes
        /// (32+6+20+18+72+38+32+18+18+38+255), and their order and sizes must match what
        /// Syn_ReadMsg writes.
        /// </summary>
        public struct IDCardData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string Name;            //姓名
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
            public string Sex;             //性别
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
            public string Nation;          //民族
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string Born;            //出生日期
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 72)]
            public string Address;         //地址

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 38)]
            public string IDCardNo;        //身份证号
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string GrantDept;       //发证机关
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string UserLifeBegin;   //有效开始日期
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 18)]
            public string UserLifeEnd;     //有效截至日期

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 38)]
            public string reserved;        //保留区
            /// <summary>
            /// Syn_ReadMsg may fill PhotoFileName, but ReadCard copies only the nine text fields
            /// above it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
            public string PhotoFileName;   //照片路径

        }

        /// <summary>
        /// The struct is passed by reference, so its fields are copied into a native buffer before
        /// the call and back into mIDCardData afterwards.
        /// </summary>
        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ReadMsg(Int32 iPortID, Int32 iIfOpen, ref IDCardData pIDCardData);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_ReadFPMsg(Int32 iPortID, Int32 iIfOpen, ref IDCardData pIDCardData, ref byte cFPhotoname);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_FindReader();

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_FindUSBReader();

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetPhotoPath(Int32 iOption, ref byte cPhotoPath);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetPhotoType(Int32 iType);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetPhotoName(Int32 iType);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetSexType(Int32 iType);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetNationType(Int32 iType);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetBornType(Int32 iType);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetUserLifeBType(Int32 iType);

        [DllImport("xzxcard\\SynIDCardAPI.dll", CharSet = CharSet.Ansi)]
        public static extern Int32 Syn_SetUserLifeEType(Int32 iType, Int32 iOption);

        public event Action<ReadCardCompletedEventArgs> ReadCardCompleted;

        public event Action<string> OnError;

        public void ReadCard()
        {
            // These start empty and are assigned only after Syn_ReadMsg succeeds. Every failure
            // path returns before they are read.
            String Card_Name = "";
            String Card_Gender = "";
            String Card_Folk = "";
            String Card_BirthDay = "";
            String Card_Code = "";
            String Card_Address = "";
            String Card_Agency = "";
            String Card_ExpireStart = "";
            String Card_ExpireEnd = "";
            Int32 port;
            // A return of 0 is treated as no reader. Any other value is used as the port for all
            // later calls.
            port = Syn_FindReader();
            int st;

            // These are output buffers for the find and select calls. Passing ref element 0 hands
            // the native code the address of the array's first byte. The code never inspects their
            // contents afterwards.
            byte[] cardcode = new byte[4];
            byte[] cardpassword = new byte[8];

            m_iPort = port;
            // Returning here skips Syn_ClosePort, because no port has been opened yet.
            if (port == 0)
            {
                if (this.OnError != null)
                {     //提示连接失败
                    OnError("阅读机具未连接");
                }
                return;
            }
            st = Syn_OpenPort(m_iPort);     //打开端口
            IDCardData mIDCardData = new IDCardData();      //实例
            //安全性文字信息读取
            if (st == 0)   //st=0 端口打开成功
            {
                // 60 is passed as the byte value, and every call in this method passes 0 as its
                // last argument.
                st = Syn_SetMaxRFByte(m_iPort, 60, 0);                    //身份证设置的兼容大数据模式
                if (st == 0)
                {
                    // The results of finding and selecting the card are ignored. A missing card
                    // surfaces only as a non-zero return from Syn_ReadMsg and the message that
                    // follows it.
                    Syn_StartFindIDCard(m_iPort, ref cardcode[0], 0);   //寻卡
                    Syn_SelectIDCard(m_iPort, ref cardpassword[0], 0);  //选卡
                    // Zero means mIDCardData now holds the card text. Any other value leaves the
                    // Card_ strings empty and takes the error branch.
                    if (Syn_ReadMsg(m_iPort, 0, ref mIDCardData) == 0)  //=0成功
                    {

                        Card_Name = mIDCardData.Name;                          //姓名
                        Card_Gender = mIDCardData.Sex;                           //性别
                        Card_Folk = mIDCardData.Nation;                          //民族
                        Card_BirthDay = mIDCardData.Born;                          //生日
                        Card_Address = mIDCardData.Address;                           //住址  
                        Card_Code = mIDCardData.IDCardNo;                     //身份证
                        Card_Agency = mIDCardData.GrantDept;                        //签发机关
                        Card_ExpireStart = mIDCardData.UserLifeBegin;                //有效开始日期
                        Card_ExpireEnd = mIDCardData.UserLifeEnd;                   //有效结束日期
                    }
                    else
                    {
                        if (this.OnError != null)
                        {
                            OnError("取身份证信息错误");
                        }

                        // The port is closed before the error return so the next polling pass can
                        // open it again.
                        Syn_ClosePort(m_iPort);

                        return;
                    }
                }
                else
                {
                    if (this.OnError != null)
                    {
                        OnError("设置大数据模式失败");
                    }
                    Syn_ClosePort(m_iPort);
                    return;
                }
            }
            else
            {
                if (this.OnError != null)
                {
                    OnError("打开端口失败");
                }
                // Syn_ClosePort is called here even though Syn_OpenPort did not report success.
                Syn_ClosePort(m_iPort);   //端口关闭
                return;

            }

            ReadCardCompletedEventArgs args = new ReadCardCompletedEventArgs();
            // Trim removes padding left in the fixed-length struct fields.
            args.Code = Card_Code.Trim();
            args.Name = Card_Name.Trim();
            args.Gender = Card_Gender.Trim();
            args.Folk = Card_Folk.Trim();
            args.BirthDay = Card_BirthDay.Trim();
            args.Address = Card_Address.Trim();
            args.Agency = Card_Agency.Trim();
            args.ExpireStart = Card_ExpireStart.Trim();
            args.ExpireEnd = Card_ExpireEnd.Trim();
            // Always points at photo.bmp in the current directory. Nothing in this method asks the
            // library to write that file.
            args.PhotoPath = Environment.CurrentDirectory + @"\photo.bmp";
            // The port is closed before handlers run, so a slow handler does not hold the device.
            Syn_ClosePort(m_iPort);
            if (this.ReadCardCompleted != null)
            {
                this.ReadCardCompleted(args);
            }
            return;
        }
    }
}
