/*
 * Holds one shared SQLite connection opened at startup and runs SQL on it. addMessage executes
 * statements and reports failure through its return value and the log, while GetMessage returns a
 * reader for queries.
 */
using System;
using System.Data.SQLite;

namespace DRALETRA.Platform.Tools
{
    /// <summary>
    /// SQLite数据库操作
    /// </summary>
    public class SQLiteClass
    {
        /// <summary>
        /// 程序的数据库连接，启动时打开
        /// </summary>
        public static SQLiteConnection SQLiteconn;

        /// <summary>
        /// 打开程序目录下的数据库，没有printData表时创建
        /// </summary>
        public static void Open(string dbFile)
        {
            SQLiteconn = new SQLiteConnection("Data Source=" + dbFile);
            SQLiteconn.Open();
            // "create table if not exists" makes repeated starts harmless; the autoincrement
            // UniqueId gives rows rising ids, which FrmMain uses for newest-first order.
            addMessage("create table if not exists printData(UniqueId integer primary key autoincrement, reqid text, taskState text, " +
                "retVal text, recTime text, printMsg text, documentID text, printName text)", SQLiteconn);
        }

        /// <summary>
        /// 执行增删改
        /// </summary>
        public static bool addMessage(string sql, SQLiteConnection conn)
        {
            try
            {
                using (SQLiteCommand command = new SQLiteCommand(sql, conn))
                {
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog("【SQLiteClass】执行失败: " + sql, ex);
                return false;
            }
        }

        /// <summary>
        /// 查询
        /// </summary>
        public static SQLiteDataReader GetMessage(string sql, SQLiteConnection conn)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, conn))
            {
                // The reader stays open on the connection; the caller must dispose it, as
                // RefreshGrid does.
                return command.ExecuteReader();
            }
        }
    }
}
