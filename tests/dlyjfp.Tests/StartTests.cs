/*
 * Runs the built program under mono as a separate process and connects to the WebSocket address in
 * the program's own config file. It checks the replies to empty, null, failing and broken
 * messages, and then the quit command must end the process. This class is not in the App
 * collection and uses no fixture.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace dlyjfp.Tests
{
    /// <summary>
    /// 像用户一样启动程序(mono dlyjfp.exe)，连它配置的地址
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void StartAnswersMessagesAndQuitEndsProgram()
        {
            // Five levels up from the test output folder, then down to the program's Debug build.
            string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../../src/MyFirstApps/dlyjfp_24_AMD_x64/bin/Debug/net48/dlyjfp.exe"));
            KeyValueConfigurationCollection settings = ConfigurationManager.OpenExeConfiguration(exe).AppSettings.Settings;
            string url = settings["WebSocketUrl"].Value + settings["WebSocketPath"].Value;
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetTempPath() };
            using (Process program = Process.Start(info))
            {
                try
                {
                    Client client = null;
                    DateTime deadline = DateTime.Now.AddSeconds(60);
                    // Connecting is retried every 500 ms while the program starts. Once 60 seconds
                    // pass or the program exits, the filter stops matching and the exception fails
                    // the test.
                    while (client == null)
                    {
                        try
                        {
                            client = new Client(url);
                        }
                        catch (Exception) when (DateTime.Now < deadline && !program.HasExited)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    using (client)
                    {
                        // An empty message gives 201 with its message, and the JSON literal null
                        // gives 202.
                        var empty = client.Ask("");
                        Assert.Equal(201, (int)empty["code"]);
                        Assert.Equal("消息为空", (string)empty["msg"]);

                        Assert.Equal(202, (int)client.Ask("null")["code"]);

                        // readblock with no data fails inside the handler. It gives 500 with a
                        // message starting 系统错误:, and the reqid is still echoed.
                        var failed = client.Ask(new { cmd = "readblock", reqid = "r500", req_u_id = "u1" });
                        Assert.Equal(500, (int)failed["code"]);
                        Assert.StartsWith("系统错误:", (string)failed["msg"]);
                        Assert.Equal("r500", (string)failed["reqid"]);

                        // Text that is not JSON also gives 500.
                        Assert.Equal(500, (int)client.Ask("{not json")["code"]);

                        client.Send(new { cmd = "quit" });
                        Assert.True(program.WaitForExit(30000), "quit 后程序没有退出");
                    }
                }
                finally
                {
                    // Kills the program if it is still running, so a failed test leaves no process
                    // behind.
                    if (!program.HasExited)
                    {
                        program.Kill();
                    }
                }
            }
        }
    }
}
