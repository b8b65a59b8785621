/*
 * Starts the main window once inside the test process, on its own STA thread, for every test class
 * in the App collection. Device files are kept in a temporary folder, which is named through an
 * environment variable. Test parallelization is turned off because these classes share one window,
 * its WebSocket address and the same device files.
 */
using DRALETRA.Platform;
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dlyjfp.Tests
{
    /// <summary>
    /// 在测试进程里像程序一样启动主窗口(数据库、WebSocket服务)，设备文件放在临时目录
    /// </summary>
    public class AppFixture
    {
        public static readonly string Devices = Path.Combine(Path.GetTempPath(), "dlyjfp-test-devices");

        /// <summary>
        /// Field initializers such as Url run before this body, so the address is read once, before
        /// any test prints.
        /// </summary>
        public AppFixture()
        {
            // The folder and the variable are set before the window is built, so they are in place
            // when it starts.
            Directory.CreateDirectory(Devices);
            Environment.SetEnvironmentVariable("DLYJFP_DEVICES", Devices);
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                FrmMain form = new FrmMain();
                form.Shown += (s, e) => shown.Set();
                Application.Run(form);
            });
            // WinForms needs an STA thread. Making it a background thread lets the test process
            // exit while the message loop still runs.
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            // Waits up to 60 seconds for Shown, so no test connects before the window is up.
            Assert.True(shown.WaitOne(60000), "主窗口没有显示");
        }

        /// <summary>
        /// 主窗口启动时读的地址(Mono 下打印过后测试线程再读 AppSettings 会是空的)
        /// </summary>
        public readonly string Url = ConfigurationManager.AppSettings["WebSocketUrl"] + ConfigurationManager.AppSettings["WebSocketPath"];

        public string Device(string name)
        {
            return Path.Combine(Devices, name);
        }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }
}
