/*
 * Main window that lists print records from the local SQLite database and hosts the WebSocket
 * service. On load it opens the database file in the program folder and fills the grid. It then
 * starts a WebSocketServer on the configured URL, with UCICReaderSocket registered at the
 * configured path. FrmMainPrint exposes the shown window statically.
 */
using DRALETRA.Platform.ISocket;
using DRALETRA.Platform.Tools;
using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;
using WebSocketSharp.Server;

namespace DRALETRA.Platform
{
    /// <summary>
    /// 主窗口：打印记录
    /// </summary>
    public partial class FrmMain : Form
    {
        /// <summary>
        /// 显示的主窗口
        /// </summary>
        public static FrmMain FrmMainPrint;

        private WebSocketServer webSocketServer;

        public FrmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 启动：打开数据库，显示打印记录，启动WebSocket服务
        /// </summary>
        private void FrmMain_Load(object sender, EventArgs e)
        {
            FrmMainPrint = this;
            // This must come before RefreshGrid, which queries through SQLiteClass.SQLiteconn.
            SQLiteClass.Open(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dlyjfp.db"));
            RefreshGrid("");
            webSocketServer = new WebSocketServer(ConfigurationManager.AppSettings["WebSocketUrl"]);
            webSocketServer.AddWebSocketService<UCICReaderSocket>(ConfigurationManager.AppSettings["WebSocketPath"]);
            webSocketServer.Start();
            LogHelper.WriteLog("WebSocket服务已启动: " + ConfigurationManager.AppSettings["WebSocketUrl"] + ConfigurationManager.AppSettings["WebSocketPath"]);
        }

        /// <summary>
        /// 刷新打印记录，reqid为空时显示全部
        /// </summary>
        public void RefreshGrid(string reqid)
        {
            DataTable dataTable = new DataTable();
            // reqid is matched as a substring, and rows are listed newest first. Single quotes are
            // doubled so that a quote inside reqid stays part of the literal. reqid must not be
            // null, since Replace is called on it.
            using (SQLiteDataReader reader = SQLiteClass.GetMessage("select UniqueId,reqid,taskState,recTime,documentID,printName from printData where reqid like '%"
                + reqid.Replace("'", "''") + "%' order by UniqueId desc", SQLiteClass.SQLiteconn))
            {
                // Load reads every row before the using block disposes the reader.
                dataTable.Load(reader);
            }
            dgvPrintData.DataSource = dataTable;
            dgvPrintData.AutoResizeColumns();
        }

        /// <summary>
        /// 退出程序
        /// </summary>
        public void quit()
        {
            // Ends the process at once with exit code 0, without closing the form normally.
            Environment.Exit(0);
        }
    }
}
