/*
 * Reads back what the app printed, assuming the printer writes each job as a PDF under ~/PDF.
 * Texts notes which PDFs already exist, runs the print action, then polls for new ones and
 * extracts their text with pdftotext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace dlyjfp.Tests
{
    /// <summary>
    /// 打印机是CUPS的PDF打印机(cups-pdf)：每个打印任务是 ~/PDF 下的一个PDF，用pdftotext读回
    /// </summary>
    public static class Printed
    {
        private static readonly string Dir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

        /// <summary>
        /// 执行print，等它打出count个PDF，返回每个的文字(去掉空白)
        /// </summary>
        public static List<string> Texts(int count, Action print)
        {
            HashSet<string> before = new HashSet<string>(Pdfs());
            print();
            DateTime deadline = DateTime.Now.AddSeconds(60);
            List<string> texts = new List<string>();
            while (texts.Count < count && DateTime.Now < deadline)
            {
                Thread.Sleep(500);
                // Every 500 ms all new PDFs are read again. One that pdftotext cannot read yet,
                // such as a file still being written, gives null and is retried in the next round.
                texts = Pdfs().Where(f => !before.Contains(f)).Select(PdfText).Where(t => t != null).ToList();
            }
            // The extra wait lets a surplus job appear, so the count check catches too many PDFs
            // as well as too few after the 60-second deadline.
            Thread.Sleep(2000);
            Assert.Equal(count, Pdfs().Count(f => !before.Contains(f)));
            return texts;
        }

        private static string[] Pdfs()
        {
            // With no PDF folder yet, nothing counts as printed.
            return Directory.Exists(Dir) ? Directory.GetFiles(Dir, "*.pdf") : new string[0];
        }

        private static string PdfText(string file)
        {
            ProcessStartInfo info = new ProcessStartInfo("pdftotext", "-layout \"" + file + "\" -")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // All whitespace is removed, so table cells come out joined; e.g. 成人票, 2 and 80
                // become 成人票280.
                return process.ExitCode == 0 ? Regex.Replace(text, @"\s+", "") : null;
            }
        }
    }
}
