/*
 * Reads one card through sdtapi.dll. It tries ports 1001 to 1016 until InitComm returns 1, then
 * authenticates the card and fills fixed-capacity buffers through ReadBaseInfos. On success it
 * beeps and raises ReadCardCompleted with the trimmed text. Each failed step raises OnError with
 * its own message and returns. Once a port is open, every return path calls CloseComm first.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace DRALETRA.WPFPlatform.Tools.IDCard
{
    public class IDCardReader : IIDCard
    {
        [DllImport("sdtapi.dll")]
        public static extern Int32 InitComm(Int32 iPort);

        [DllImport("sdtapi.dll")]
        public static extern Int32 CloseComm();

        [DllImport("sdtapi.dll")]
        public extern static int Authenticate();

        [DllImport("sdtapi.dll")]
        public static extern int ReadBaseInfos(StringBuilder Name, StringBuilder Gender, StringBuilder Folk,
                           StringBuilder BirthDay, StringBuilder Code,
                           StringBuilder Address, StringBuilder Agency,
                           StringBuilder ExpireStart, StringBuilder ExpireEnd);

        [DllImport("kernel32.dll")]
        public static extern Int32 Beep(Int32 dwFreq, Int32 dwDuration);

        [DllImport("sdtapi.dll")]
        public extern static int Routon_IC_FindCard();

        [DllImport("sdtapi.dll")]
        public extern static int Routon_IC_HL_ReadCardSN(StringBuilder SN);

        [DllImport("sdtapi.dll")]
        public extern static int HID_BeepLED(bool BeepON, bool LEDON, int duration);

        public event Action<ReadCardCompletedEventArgs> ReadCardCompleted;

        public event Action<string> OnError;

        public void ReadCard()
        {

            // These capacities are the writable buffer sizes handed to the native call. Shrinking
            // one limits how much text ReadBaseInfos can return for that field.
            StringBuilder Card_Name = new StringBuilder(31);
            StringBuilder Card_Gender = new StringBuilder(3);
            StringBuilder Card_Folk = new StringBuilder(10);
            StringBuilder Card_BirthDay = new StringBuilder(9);
            StringBuilder Card_Code = new StringBuilder(19);
            StringBuilder Card_Address = new StringBuilder(71);
            StringBuilder Card_Agency = new StringBuilder(31);
            StringBuilder Card_ExpireStart = new StringBuilder(9);
            StringBuilder Card_ExpireEnd = new StringBuilder(9);
            Int32 RetStatus = 0;
            Int32 i;
            // Ports are tried in ascending order, and the first one that returns 1 is kept open.
            // If none succeeds, RetStatus holds the result from port 1016.
            for (i = 1001; i <= 1016; i++)
            {
                RetStatus = InitComm(i);
                if (RetStatus == 1)
                {
                    break;
                }
            }
            // No port opened, so there is nothing to close before returning.
            if (RetStatus != 1)
            {
                if (OnError != null)
                {     //提示连接失败
                    OnError("阅读机具未连接");
                }
                return;
            }
            else


                RetStatus = Authenticate();
            // Because the else has no braces, Authenticate runs only in that branch. Any result
            // other than 1 counts as an authentication failure.
            if (RetStatus != 1)
            {

                {
                    if (OnError != null)
                    {
                        OnError("卡认证失败");
                    }
                    // The port opened in the loop is released before the error return.
                    CloseComm();
                    return;
                }
            }
            // Only a return of 0 counts as a read failure. Every other value goes on to the
            // success path.
            if (ReadBaseInfos(Card_Name, Card_Gender, Card_Folk, Card_BirthDay, Card_Code, Card_Address, Card_Agency, Card_ExpireStart, Card_ExpireEnd) == 0)
            {
                if (OnError != null)
                {
                    OnError("读卡错误");
                }
                CloseComm();
                return;
            }

            // A 2047 Hz tone for 200 ms signals a successful read.
            Beep(2047, 200);

            ReadCardCompletedEventArgs args = new ReadCardCompletedEventArgs();
            // Trim strips the padding that the fixed-size buffers can leave around the text.
            args.Code = Card_Code.ToString().Trim();
            args.Name = Card_Name.ToString().Trim();
            args.Gender = Card_Gender.ToString().Trim();
            args.Folk = Card_Folk.ToString().Trim();
            args.BirthDay = Card_BirthDay.ToString().Trim();
            args.Address = Card_Address.ToString().Trim();
            args.Agency = Card_Agency.ToString().Trim();
            args.ExpireStart = Card_ExpireStart.ToString().Trim();
            args.ExpireEnd = Card_ExpireEnd.ToString().Trim();
            // The path always points at photo.bmp in the current working directory. This method
            // never checks whether that file exists.
            args.PhotoPath = Environment.CurrentDirectory + "\\photo.bmp";
            // The port is closed before the event is raised. Handlers therefore run after the
            // device is released, on the thread that called ReadCard.
            CloseComm();
            if (this.ReadCardCompleted != null)
            {
                this.ReadCardCompleted(args);
            }
        }
    }
}
