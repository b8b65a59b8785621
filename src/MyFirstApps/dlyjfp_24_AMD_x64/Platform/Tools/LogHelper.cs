/*
 * Appends timestamped lines to log.txt in the program folder, creating the file when it is absent.
 */
using System;
using System.IO;

namespace DRALETRA.Platform.Tools
{
    /// <summary>
    /// 日志，写到程序目录下的log.txt
    /// </summary>
    public class LogHelper
    {
        private static readonly object locker = new object();

        public static void WriteLog(string info)
        {
            WriteLog(info, null);
        }

        public static void WriteLog(string info, Exception ex)
        {
            // The lock stops appends from concurrent threads in this process from interleaving. An
            // exception adds its full text, including the stack trace, after the message.
            lock (locker)
            {
                File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + info + (ex == null ? "" : " " + ex) + Environment.NewLine);
            }
        }
    }
}
