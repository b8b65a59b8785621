/*
 * Reads a card through RdCard.dll's single entry point UCommand1, whose first argument is a
 * command byte. InitCom sends 0x41, CloseCom sends 0x42, and ReadCard(int) sends 0x43 and then
 * 0x44. Only a return of 62171 is treated as success. The parameterless ReadCard tries ports 1001
 * to 1016, reads on the first port that InitCom accepts, then closes it. After a successful read,
 * the text fields come line by line from wz.txt, or from awx.txt if wz.txt is missing.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

namespace DRALETRA.WPFPlatform.Tools.IDCard
{
    public class RdCardReader : IIDCard
    {
        #region 动态库函数

        /// <summary>
        /// Every call here passes parg1 as 8811. All calls except the 0x44 step also pass the same
        /// four-byte array.
        /// </summary>
        [DllImport("RdCard.dll", EntryPoint = "UCommand1")]
        static extern Int32 UCommand1(ref Byte pCmd, ref Int32 parg0, ref Int32 parg1, byte[] parg2);

        [DllImport("kernel32.dll")]
        static extern Int32 Beep(Int32 dwFreq, Int32 dwDuration);
        #endregion

        public event Action<ReadCardCompletedEventArgs> ReadCardCompleted;

        public event Action<string> OnError;

        /// <summary>
        /// 读取身份证
        /// </summary>
        public void ReadCard()
        {
            //遍历端口，从1001到1016
            int port = 0;
            bool initResult = false;
            // The first port that InitCom accepts is used. If none accepts, port stays 0, but the
            // method returns before port is used.
            for (int i = 1001; i <= 1016; i++)
            {
                initResult = this.InitCom(i);

                if (initResult)
                {
                    port = i;
                    break;
                }
            }

            if (!initResult)
            {
                if (this.OnError != null)
                {     //提示连接失败
                    OnError("阅读机具未连接");
                }
                return;
            }

            // ReadCard(int) reports its own outcome through the events and catches exceptions
            // thrown inside it. CloseCom therefore still runs afterwards, and its result is
            // ignored.
            this.ReadCard(port);
            this.CloseCom(port);


        }
        /// <summary>
        /// 连接机具
        /// </summary>
        /// <param name="nPort"></param>
        /// <returns></returns>
        public bool InitCom(int nPort)
        {
            // Any exception from the native call is swallowed and reported as false, for example
            // when RdCard.dll cannot be loaded. The caller then sees the same message as when no
            // reader is connected.
            try
            {
                Byte pCmd = 0x41;
                Int32 parg0 = nPort;
                Int32 parg1 = 8811;
                byte[] parg2 = { 0x02, 0x27, 0x00, 0x00 };
                Int32 rc = UCommand1(ref pCmd, ref parg0, ref parg1, parg2);
                // Any return other than 62171 counts as failure, and the actual code is not passed
                // on.
                if (rc == 62171)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// 关闭机具
        /// </summary>
        /// <param name="nPort"></param>
        /// <returns></returns>
        public bool CloseCom(int nPort)
        {
            try
            {
                Byte pCmd = 0x42;
                Int32 parg0 = nPort;
                Int32 parg1 = 8811;
                byte[] parg2 = { 0x02, 0x27, 0x00, 0x00 };
                Int32 rc = UCommand1(ref pCmd, ref parg0, ref parg1, parg2);
                if (rc == 62171)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// 读取身份证
        /// </summary>
        /// <param name="nPort"></param>
        public void ReadCard(int nPort)
        {
            try
            {
                Byte pCmd = 0x43;
                Int32 parg0 = nPort;
                Int32 parg1 = 8811;
                byte[] parg2 = { 0x02, 0x27, 0x00, 0x00 };
                Int32 rc = UCommand1(ref pCmd, ref parg0, ref parg1, parg2);
                // If the 0x43 step fails, the user is asked to place the card on the reader. Only
                // the 0x44 step distinguishes the -5 code from other failures.
                if (rc == 62171)
                {
                    pCmd = 0x44;
                    parg0 = nPort;
                    parg1 = 8811;
                    // The argument is the directory from Common.GetCurrentDirectory plus "\a",
                    // with an explicit null terminator for the native string. ASCII encoding turns
                    // any non-ASCII character in the path into '?'.
                    byte[] path = Encoding.ASCII.GetBytes(DRALETRA.Platform.Tools.Common.GetCurrentDirectory() + "\\a\0");
                    rc = UCommand1(ref pCmd, ref parg0, ref parg1, path);
                    if (rc == 62171)
                    {
                        // A 2047 Hz tone for 200 ms marks a successful read, as in the sdtapi
                        // reader.
                        Beep(2047, 200);
                        ReadCardCompletedEventArgs  args = new ReadCardCompletedEventArgs();

                        // wz.txt is preferred. The fallback awx.txt is not checked, so if neither
                        // file exists, StreamReader throws FileNotFoundException, and the catch
                        // below reports it through OnError.
                        var textPath = Environment.CurrentDirectory + @"\wz.txt";
                        if (!System.IO.File.Exists(textPath))
                        {
                            textPath = Environment.CurrentDirectory + @"\awx.txt";
                        }
                        // Encoding.Default reads with the system's default code page. Lines are
                        // read in a fixed order, and ReadLine returns null past the end of the
                        // file, so a short file leaves the later fields null.
                        using (StreamReader sr = new StreamReader(textPath, Encoding.Default))//创建流化读取对象对象
                        {
                            args.Name = sr.ReadLine();//姓名
                            args.Gender = sr.ReadLine();//性别
                            args.Folk = sr.ReadLine();//民族
                            args.BirthDay = sr.ReadLine();//生日
                            args.Address = sr.ReadLine();//家庭地址
                            args.Code = sr.ReadLine();//身份证
                            // The seventh line goes into Department rather than Agency.
                            // ExpireStart, ExpireEnd and PhotoPath are left null by this reader.
                            args.Department = sr.ReadLine();//签发机关
                        }
                        if (this.ReadCardCompleted != null)
                        {
                            this.ReadCardCompleted(args);
                        }
                    }
                    else if (rc == -5)
                    {
                        if (this.OnError != null)
                        {
                            OnError("返回值：" + rc + "软件未授权!");
                        }
                    }
                    else
                    {
                        if (this.OnError != null)
                        {
                            OnError("返回值：" + rc + "读身份证不成功");
                        }
                    }
                }
                else
                {
                    if (this.OnError != null)
                    {
                        OnError("请将身份证放置感应区，谢谢合作");
                    }
                }
            }
            catch (Exception ex)
            {
                if (this.OnError != null)
                {
                    OnError("读身份证失败,原因是:" + ex.Message);
                }
            }
        }
        /// <summary>
        /// 图片转二进数制
        /// </summary>
        /// <param name="selectPictureFile"></param>
        /// <returns></returns>
        private static byte[] ImageToByteArray(string selectPictureFile)
        {
            // Loads the image file, re-encodes it as JPEG into a memory stream and returns the
            // bytes. Loading an unreadable or missing file throws before any stream is created.
            Image image = new Bitmap(selectPictureFile);
            MemoryStream stream = new MemoryStream();
            image.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
            byte[] data = stream.ToArray();
            stream.Close();
            stream.Dispose();
            image.Dispose();
            return data;
        }
    }
}
