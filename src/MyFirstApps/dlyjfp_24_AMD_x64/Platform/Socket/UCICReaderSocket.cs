/*
 * Serves a WebSocket endpoint that takes JSON commands and drives local devices: an IC card
 * reader, an ID card reader, printers, a POS payment terminal and a scanner. OnMessage decodes
 * each frame into a UCICReaderCmd and dispatches on its trimmed cmd text. Each handler replies
 * with a serialized Response that carries the request's reqid and req_u_id. Ticket printing
 * records each job in a SQLite printData table: the insert's row id is kept in the UniqueId field
 * so that printTicket can update that same row, and the main form's grid is refreshed afterwards.
 * The static idCardManager is shared by every connection, so each idread replaces the reader that
 * an earlier one started.
 */
using DRALETRA.Code;
using DRALETRA.Code.PrintManager;
using DRALETRA.Platform.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;
using DRALETRA.Entity;
using System.Threading;
using ALLINPAY;
using DRALETRA.WPFPlatform.Tools.IDCard;
using System.Data;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Web;
using System.Drawing.Printing;
using System.Data.SQLite;

namespace DRALETRA.Platform.ISocket
{
    /// <summary>
    /// Each instance answers one WebSocket connection through Send. Most handlers call their device
    /// inline, so a command blocks OnMessage until the device call returns. scanData is the
    /// exception: it works on its own thread.
    /// </summary>
    public class UCICReaderSocket : WebSocketBehavior
    {
        /// <summary>
        /// Row id of the printData row inserted by the latest ticket print command. printTicket
        /// reads it to target its UPDATE, so it must be set before printTicket runs.
        /// </summary>
        private int UniqueId;
        private Thread thread;
        /// <summary>
        /// Static, so one ID card reader is shared by all connections. readIDCard disposes it
        /// before creating a new one, and close_idcard_reader disposes it in place.
        /// </summary>
        private static IDCardManager idCardManager = null;

        /// <summary>
        /// 请求消息
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMessage(MessageEventArgs e)
        {
            // Error replies are 201 for an empty frame, 202 when the JSON yields null, and 500 for
            // any exception. An unknown cmd, close_idcard_reader and quit send no reply. Every
            // other handler sends its own reply.
            Console.WriteLine("当前线程:" + System.Threading.Thread.CurrentThread.ManagedThreadId);
            Response response = new Response();

            try
            {
                // RawData is decoded as UTF-8 whatever the frame type, so text and binary frames
                // are read the same way.
                string jsonStr = System.Text.Encoding.UTF8.GetString(e.RawData);
                if (string.IsNullOrEmpty(jsonStr))
                {
                    response.code = 201;
                    response.msg = "消息为空";
                    Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    return;
                }
                // Assigned up front so the inner catch can read reqid and req_u_id even when
                // deserialization itself throws. In that case they keep whatever a new
                // UCICReaderCmd holds.
                UCICReaderCmd readerCmd = new UCICReaderCmd();

                try
                {
                    //反序列化
                    readerCmd = Newtonsoft.Json.JsonConvert.DeserializeObject<UCICReaderCmd>(jsonStr);
                    if (readerCmd == null)
                    {
                        response.code = 202;
                        response.msg = "字符串序列化失败";
                        Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                        return;
                    }
                    // A missing cmd makes Trim throw, which the inner catch turns into a 500
                    // reply. Surrounding spaces are dropped, but matching is case-sensitive, so
                    // "Read" does not match "read".
                    string cmd = readerCmd.cmd.Trim();

                    switch (cmd)
                    {
                        case "read"://读IC卡
                            readCard(readerCmd.req_u_id);
                            break;
                        case "readblock"://读IC卡块
                            // Commands that need a payload take it from data[0]. A null or empty
                            // data list throws and ends in a 500 reply.
                            readCardBlock(readerCmd.data[0], readerCmd.req_u_id);
                            break;
                        case "readall"://读IC卡全部信息
                            readCardAll(readerCmd.data[0], readerCmd.req_u_id);
                            break;
                        case "writeblock"://写IC卡块
                            writeCardBlock(readerCmd.data[0], readerCmd.req_u_id);
                            break;
                        case "writeall"://写IC卡全部信息
                            writeCardAll(readerCmd.data[0], readerCmd.req_u_id);
                            break;
                        case "idread"://读身份证
                            readIDCard(readerCmd.reqid, readerCmd.req_u_id, readerCmd.idcardType);
                            break;
                        case "printticket"://打印机门票
                            printTicketCmd(readerCmd,response);
                            break;
                        case "readprint"://读取打印机名称
                            readPrint(readerCmd.reqid, readerCmd.req_u_id);
                            break;
                        case "close_idcard_reader":
                            // Disposes the shared reader without sending a reply. The
                            // null-conditional call does nothing when idread has never run.
                            idCardManager?.Dispose();
                            break;
                        case "printreports"://打印报表
                            printReportsCmd(readerCmd, response);
                            break;
                        case "quit":

                            close_Windows(readerCmd.reqid, readerCmd.req_u_id);

                            break;
                        case "printBanjiePort":
                            printBjReport(readerCmd, response);
                            break;
                        case "printReceipt":
                            printReceiptCmd(readerCmd, response);
                            break;
                        case "printGReceipt":
                            printGReceiptCmd(readerCmd, response);
                            break;
                        case "printInvoice"://打印电子发票
                            printInvoiceCmd(readerCmd, response);
                            break;
                        case "allinpayPos":
                            double amount = Convert.ToDouble(readerCmd.data[0]);
                            allinpayPos(amount, readerCmd, response);
                            break;
                        case "scanData":
                            // The number is handed unchanged to ScanDcs20.ScanData on a worker
                            // thread.
                            int s = Convert.ToInt32(readerCmd.data[0]);
                            scanData(s, readerCmd, response);
                            break;
                        case "scanDataStop":
                           
                            // Stops the scanner and confirms at once. A scanData thread sends its
                            // own reply separately once its ScanData call returns.
                            ScanDcs20.closeScan();
                            response.code = 200;
                            response.msg = "操作成功!";
                            response.reqid = readerCmd.reqid;
                            response.req_u_id = readerCmd.req_u_id;
                            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                            break;
                        case "alipayPosRefund":
                            double refundAmount = Convert.ToDouble(readerCmd.data[0]);
                            // data[1] must be the transid|HostserialNumber|transDate text that
                            // allinpayPos returned for the payment. Fewer than three parts throws
                            // IndexOutOfRangeException and ends in a 500 reply.
                            string[] tranItem = readerCmd.data[1].Split('|');
                            string transid = tranItem[0];
                            string HostserialNumber = tranItem[1];
                            string transDate = tranItem[2];
                            allinpayPosRefund(refundAmount, transid, HostserialNumber, transDate, readerCmd, response);
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    //向客户端发送ex
                    response.reqid = readerCmd.reqid;
                    // Handler exceptions land here. The reply keeps the request's ids, and the
                    // exception is also written to the log.
                    response.code = 500;
                    response.msg = "系统错误:" + ex.Message;
                    response.req_u_id = readerCmd.req_u_id;
                    Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    LogHelper.WriteLog("【UCICReaderSocket】异常: {0} ", ex);
                    return;
                }
            }
            catch (Exception ex)
            {
                //向客户端发送ex
                response.code = 500;
                // Catches failures outside the dispatch, such as a Send that throws inside the
                // inner catch. This reply carries no reqid or req_u_id.
                response.msg = "系统错误:" + ex.Message;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
            }
        }

        /// <summary>
        /// 打印门票
        /// </summary>
        /// <param name="readerCmd"></param>
        /// <param name="response"></param>
        private void printTicketCmd1(UCICReaderCmd readerCmd, Response response)
        {
            // Replies success at once, without printing anything or touching printData.
            response.code = 200;
            response.msg = "成功打印";
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// 打印门票
        /// </summary>
        /// <param name="readerCmd"></param>
        /// <param name="response"></param>
        private void printTicketCmd(UCICReaderCmd readerCmd, Response response)
        {
            // Steps run in this order: validate the orders, insert a 准备打印 row, capture its row id,
            // print every order, mark the row 打印成功, reply, then refresh the grid. Every step after
            // the insert depends on UniqueId, so this order cannot change.
            List<UUOrder> orderObj = readerCmd.printData;
            if (orderObj == null || orderObj.Count() == 0)
            {
                // An empty or null order list is answered with 201 before anything is written to
                // SQLite. This reply carries no reqid.
                response.code = 201;
                response.msg = "订单消息为空";
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }
            // The whole command is stored in printMsg, including the layout and the printer
            // settings as well as the orders.
            string jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(readerCmd);
            string  szTicketNo = "";
            string recTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            if (!SQLiteClass.addMessage("insert into printData(reqid,taskState,retVal,recTime,printMsg)values " +
                            "('" + SqlEscape(readerCmd.reqid) + "','准备打印','" + 1 + "','" + recTime + "','" + SqlEscape(jsonStr) + "')", SQLiteClass.SQLiteconn))
            {
                // When the insert fails, a warning dialog appears on this machine and the client
                // gets no reply.
                MessageBox.Show("保存数据库出错！", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
            // SQLite's last_insert_rowid is per connection. It must therefore run on the same
            // SQLiteconn right after the insert, before any other insert on that connection.
            SQLiteDataReader sqlread = SQLiteClass.GetMessage("select last_insert_rowid() as UniqueId", SQLiteClass.SQLiteconn);
            sqlread.Read();
            UniqueId = int.Parse(sqlread["UniqueId"].ToString());
            sqlread.Close();
            // printTicket overwrites szTicketNo with each order's number. For orders X, Y and Z,
            // documentID therefore ends up as Z's number.
            foreach (var item in orderObj)
            {
                printTicket(readerCmd.reqid, item, readerCmd.printmoder, readerCmd.printset, ref szTicketNo, readerCmd.req_u_id);
            }
            response.code = 200;
            response.msg = "成功打印";
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            // The WHERE clause matches reqid, recTime and the row id, so only the row inserted
            // above changes.
            SQLiteClass.addMessage(@"UPDATE printData SET taskState='打印成功', documentID='" + SqlEscape(szTicketNo) + "' where reqid= '" + SqlEscape(readerCmd.reqid) + "' and recTime = '" + recTime + "' and UniqueId = " + UniqueId + "", SQLiteClass.SQLiteconn);//更新printData的状态为成功
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
            // Invoke runs the grid refresh on the form's UI thread, because this code runs on the
            // socket's thread.
            FrmMain.FrmMainPrint.Invoke(new EventHandler((e,s)=> { FrmMain.FrmMainPrint.RefreshGrid(""); }));
        }
        /// <summary>
        /// 打印门票
        /// </summary>
        /// <param name="readerCmd"></param>
        /// <param name="response"></param>
        private void printTicketCmd(UCICReaderCmd readerCmd, Response response,string jsonStr)
        {
            // Does the same bookkeeping as the other overload, with two differences. Each entry of
            // readerCmd.data is an order JSON string handed to the string-based printTicket. The
            // caller supplies the text stored in printMsg.
            string szTicketNo = "";
            string recTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
            if (!SQLiteClass.addMessage("insert into printData(reqid,taskState,retVal,recTime,printMsg)values " +
                            "('" + SqlEscape(readerCmd.reqid) + "','准备打印','" + 1 + "','" + recTime + "','" + SqlEscape(jsonStr) + "')", SQLiteClass.SQLiteconn))
            {
                MessageBox.Show("保存数据库出错！", "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                return;
            }
            SQLiteDataReader sqlread = SQLiteClass.GetMessage("select last_insert_rowid() as UniqueId", SQLiteClass.SQLiteconn);
            sqlread.Read();
            UniqueId = int.Parse(sqlread["UniqueId"].ToString());
            sqlread.Close();
            for (int i = 0; i < readerCmd.data.Count; i++)
            {
                printTicket(readerCmd.reqid, readerCmd.data[i], readerCmd.printmoder, readerCmd.printset, ref szTicketNo, readerCmd.req_u_id);
            }
            response.code = 200;
            response.msg = "成功打印";
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            SQLiteClass.addMessage(@"UPDATE printData SET taskState='打印成功', documentID='" + SqlEscape(szTicketNo) + "' where reqid= '" + SqlEscape(readerCmd.reqid) + "' and recTime = '" + recTime + "' and UniqueId = " + UniqueId + "", SQLiteClass.SQLiteconn);//更新printData的状态为成功
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
            FrmMain.FrmMainPrint.Invoke(new EventHandler((e, s) => { FrmMain.FrmMainPrint.RefreshGrid(""); }));
        }

        /// <summary>
        /// SQL字符串转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlEscape(string value)
        {
            // Doubles single quotes so a value can sit inside a '...' SQL literal: it's becomes
            // it''s. A null value becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 打印订单
        /// </summary>
        /// <param name="reqid"></param>
        /// <param name="orderTicket"></param>
        /// <param name="szTicketModer"></param>
        /// <param name="szPrintConfig"></param>
        /// <param name="ordernum">返回生成订单的编号</param>
        public void printTicket(string reqid, UUOrder orderTicket, string szTicketModer, string szPrintConfig, ref string ordernum, string sendId = "")
        {
            // Prints one order once for each layout in szTicketModer. ordernum receives the
            // order's UUordernum. The printData row selected by reqid and UniqueId gets each
            // layout's printer name in turn, so the last one remains.
            Response response = new Response();
            response.type = "printticket";
            Console.WriteLine("123123123131:");
            // The pattern matches the literal text \/Date(ms)\/, backslashes included, as dates
            // appear in JSON-escaped text. It replaces the match with a local yyyy-MM-dd date:
            // \/Date(86400000)\/ becomes 1970-01-02 in a UTC+8 zone. The time of day is dropped.
            szTicketModer = Regex.Replace(szTicketModer,
               @"\\/Date\((\d+)\)\\/",
               match =>
               {
                   // ToLocalTime treats this Unspecified DateTime as UTC, so the milliseconds are
                   // read as UTC epoch time.
                   DateTime dt = new DateTime(1970, 1, 1);
                   dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                   dt = dt.ToLocalTime();
                   return dt.ToString("yyyy-MM-dd");
               }); //将日期单独转化
            // This second form has two numbers separated by a space. Only the first is used as
            // milliseconds and the second is discarded. The first replace cannot match this form
            // because of the space.
            szTicketModer = Regex.Replace(szTicketModer,
                @"\\/Date\((\d+) (\d+)\)\\/",
                match =>
                {
                    DateTime dt = new DateTime(1970, 1, 1);
                    dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                    dt = dt.ToLocalTime();
                    return dt.ToString("yyyy-MM-dd");
                });
            // Dates are rewritten before UrlDecode, so a date whose backslashes are still
            // percent-encoded is left unchanged. The decoded text must be a JSON array of
            // TicketConfig.
            IEnumerable<TicketConfig> ticketConfigs = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<TicketConfig>>(HttpUtility.UrlDecode(szTicketModer));
            // With no layouts, a 201 reply is sent and nothing is printed for this order. The
            // caller's loop then moves on to the next order.
            if (ticketConfigs == null || ticketConfigs.Count() == 0)
            {
                response.code = 201;
                response.msg = "未定义门票设置！";
                response.reqid = reqid;
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }
            foreach (TicketConfig item in ticketConfigs)
            {
                ordernum = orderTicket.UUordernum;
                // Each layout gets its own OrderPrintManager built from that layout's Ticket,
                // TicketsPrintWay and PrintName plus the order. Its Printer is then replaced by
                // the set parsed from szPrintConfig.
                OrderPrintManager orderPrint = new OrderPrintManager(item.Ticket, orderTicket, item.TicketsPrintWay, item.PrintName, 1);
                // The printer settings are parsed again for every layout. InitPrintSet fills a
                // blank printName with the system's default printer.
                orderPrint.Printer = InitPrintSet(szPrintConfig);
                // Only reqid and UniqueId select the row here, so this relies on the caller's
                // insert having set UniqueId.
                SQLiteClass.addMessage(@"UPDATE printData SET  printName='" + SqlEscape(orderPrint.Printer.printName) + "' where reqid= '" + SqlEscape(reqid) + "' and UniqueId = " + UniqueId + "", SQLiteClass.SQLiteconn);//更新printData表的printName信息
                response.data = Newtonsoft.Json.JsonConvert.SerializeObject(orderPrint);
                orderPrint.Run();
            }
        }

        /// <summary>
        /// 报表打印
        /// </summary>
        /// <param name="readerCmd"></param>
        /// <param name="response"></param>
        private void printReportsCmd(UCICReaderCmd readerCmd, Response response)
        {
            //需要先创建datatable 来保存报表
            DataTable dataTable = new DataTable();

            // reportData is read in its enumeration order. The first entry's values form the
            // title, the second entry's values name the columns, and every later entry becomes one
            // row. Example: [Sales, Day], [Item, Qty], [Tea, 3] gives the title "Sales  Day  " and
            // one row Tea | 3.
            int number = 0;
            string title = "";
            foreach (var item in readerCmd.reportData)
            {
                number++;
                if (number == 1)
                {
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        title += item.Value[i].ToString() + "  ";
                    }
                }
                else if (number == 2)
                {
                    //创建表头
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        dataTable.Columns.Add(item.Value[i]);
                    }
                    dataTable.AcceptChanges();
                }
                else
                {
                    //创建数据
                    DataRow dataRow = dataTable.NewRow();
                    for (int i = 0; i < item.Value.Count; i++)
                    {
                        // Cells are filled by position. An entry with more values than there are
                        // columns throws, and one with fewer leaves the remaining cells empty.
                        dataRow[i] = item.Value[i];
                    }
                    dataTable.Rows.Add(dataRow);
                }
            }

            // EnablePrintTime is on here. The shift report turns it off because its footer already
            // contains the time.
            PrintTableHelper printTableHelper = new PrintTableHelper();
            printTableHelper.EnablePrintTime = true;
            printTableHelper.Print(dataTable, title, "");
            response.type = "printreports";
            response.code = 200;
            response.msg = "成功打印报表";
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// The static idCardManager and any running scan thread are not touched when a connection
        /// closes.
        /// </summary>
        protected override void OnClose(CloseEventArgs e)
        {
        }

        /// <summary>
        /// 读取IC卡，发送卡面号
        /// </summary>
        private void readCard(string sendId = "")
        {
            // Open must return 0 before the card number is requested. A failed open and an empty
            // number both produce code 301. In every card handler, Beep(2,1,1) accompanies a
            // failure and Beep(1,1,1) a success.
            Response response = new Response();
            response.type = "readiccardno";
            string cardno = null;
            int v = UCICReader.Open();
            if (v == 0)
            {
                cardno = UCICReader.ICReaderRequest();
            }

            if (string.IsNullOrEmpty(cardno))
            {
                response.code = 301;
                response.msg = "读卡失败";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                UCICReader.Beep(2, 1, 1);
                return;
            }

            response.code = 200;
            response.msg = "读卡成功";
            response.data = cardno;
            response.req_u_id = sendId;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
            UCICReader.Beep(1, 1, 1);
        }


        /// <summary>
        /// 读取IC卡信息(块)
        /// </summary>
        private void readCardBlock(string data, string sendId = "")
        {
            // data[0] is a BLOCKInfo in JSON, and only its block number is used here. Missing data
            // and unparsable JSON both produce 203.
            Response response = new Response();
            response.type = "readiccarddata";
            if (string.IsNullOrEmpty(data))
            {
                response.code = 203;
                response.msg = "读入数据不存在";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }

            BLOCKInfo blockInfo = null;
            try
            {
                // Parse errors are swallowed so they reach the null check below instead of the 500
                // path.
                blockInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<BLOCKInfo>(data);
            }
            catch { }
            if (blockInfo == null)
            {
                response.code = 203;
                response.msg = "读入数据格式错误";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }
            // When Open returns anything other than 0, the method ends without a reply or a beep.
            // The same holds in the other three card handlers.
            int v = UCICReader.Open();
            if (v == 0)
            {
                StringBuilder sb = new StringBuilder();
                // All four card handlers use this same six-byte key with key type 1.
                byte[] bPsk = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                byte keyType = 1; //块密码(密码B)
                // The block's content is appended to sb, which becomes the reply data. A nonzero
                // return code is echoed in the message as 读卡失败:code.
                v = UCICReader.GuoHe_ICReader_ReadBlock(blockInfo.block, keyType, bPsk, sb);
                if (v == 0)
                {
                    response.code = 200;
                    response.msg = "读卡成功";
                    response.data = sb.ToString();
                    response.req_u_id = sendId;
                    Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    UCICReader.Beep(1, 1, 1);
                }
                else
                {
                    response.code = 204;
                    response.msg = "读卡失败:" + v;
                    response.req_u_id = sendId;
                    Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    UCICReader.Beep(2, 1, 1);
                }
            }
        }

        /// <summary>
        /// Reads consecutive blocks starting at blockInfo.block and joins their text until one
        /// reads back empty. Indexes listed in UCICReader.blocks are stepped over without reading.
        /// Example: starting at 4 with 7 listed, it reads 4, 5 and 6, skips 7, reads 8 onwards, and
        /// stops at the first empty block.
        /// </summary>
        private void readCardAll(string data, string sendId = "")
        {
            Response response = new Response();
            response.type = "readiccarddata";
            if (string.IsNullOrEmpty(data))
            {
                response.code = 203;
                response.msg = "读入数据不存在";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }

            BLOCKInfo blockInfo = null;
            try
            {
                blockInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<BLOCKInfo>(data);
            }
            catch { }
            if (blockInfo == null)
            {
                response.code = 203;
                response.msg = "读入数据格式错误";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }
            int v = UCICReader.Open();
            if (v == 0)
            {
                byte[] bPsk = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                byte keyType = 1; //块密码(密码B)
                int blockIndex = blockInfo.block;
                bool isRead = true;//是否读取
                StringBuilder sbData = new StringBuilder();//保存卡里面的数据
                while (isRead)
                {
                    if (!UCICReader.blocks.Contains(blockIndex))
                    {
                        StringBuilder sb = new StringBuilder();
                        v = UCICReader.GuoHe_ICReader_ReadBlock(blockIndex, keyType, bPsk, sb);
                        if (v == 0)
                        {
                            // An empty read is the only normal end. If no block ever reads back
                            // empty, reading continues until a read fails.
                            if (sb.Length > 0)
                            {
                                sbData.Append(sb.ToString());
                            }
                            else//读完了
                            {
                                isRead = false;
                            }
                        }
                        else
                        {
                            // A read error discards everything gathered so far and replies 204
                            // with the reader's return code.
                            isRead = false;
                            response.code = 204;
                            response.msg = "读卡失败:" + v;
                            response.req_u_id = sendId;
                            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                            UCICReader.Beep(2, 1, 1);
                            return;
                        }
                    }
                    blockIndex++;
                }
                response.code = 200;
                response.msg = "读卡成功";
                response.data = sbData.ToString();
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                UCICReader.Beep(1, 1, 1);
            }
        }

        /// <summary>
        /// 写卡块信息
        /// </summary>
        private void writeCardBlock(string data, string sendId = "")
        {
            // The whole GBK byte array goes to one block in a single call. Longer text goes
            // through writeall, which splits it across blocks.
            Response response = new Response();
            response.type = "writeiccard";
            if (string.IsNullOrEmpty(data))
            {
                response.code = 203;
                response.msg = "写入数据不存在";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }

            BLOCKInfo blockInfo = null;
            try
            {
                blockInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<BLOCKInfo>(data);
            }
            catch { }
            if (blockInfo == null)
            {
                response.code = 203;
                response.msg = "写入数据格式错误";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }
            int v = UCICReader.Open();
            if (v == 0)
            {
                // GBK stores ASCII as one byte and a Chinese character as two bytes whose lead
                // byte is above 0x7f. writeCardAll relies on this.
                byte[] write = Encoding.GetEncoding("GBK").GetBytes(blockInfo.data);
                byte[] bPsk = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                byte keyType = 1; //块密码(密码B)
                v = UCICReader.GuoHe_ICReader_WriteBlock(blockInfo.block, keyType, bPsk, write);
                if (v == 0)
                {
                    response.code = 200;
                    response.msg = "写卡成功";
                    response.req_u_id = sendId;
                    Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    UCICReader.Beep(1, 1, 1);
                }
                else
                {
                    response.code = 204;
                    response.msg = "写卡失败:" + v;
                    response.req_u_id = sendId;
                    Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                    UCICReader.Beep(2, 1, 1);
                }
            }
        }

        /// <summary>
        /// 写卡全部信息
        /// </summary>
        /// <param name="data"></param>
        /// <param name="sendId"></param>
        private void writeCardAll(string data,  string sendId = "")
        {
            // Splits the GBK bytes of blockInfo.data into 16-byte chunks and writes them to
            // consecutive blocks starting at blockInfo.block. Indexes listed in UCICReader.blocks
            // are stepped over. A two-byte character is never split across blocks.
            Response response = new Response();
            response.type = "writeiccard";
            if (string.IsNullOrEmpty(data))
            {
                response.code = 203;
                response.msg = "写入数据不存在";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }

            BLOCKInfo blockInfo = null;
            try
            {
                blockInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<BLOCKInfo>(data);
            }
            catch { }
            if (blockInfo == null)
            {
                response.code = 203;
                response.msg = "写入数据格式错误";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
            }
            int v = UCICReader.Open();
            if (v == 0)
            {
                byte[] write = Encoding.GetEncoding("GBK").GetBytes(blockInfo.data);
                byte[] bPsk = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
                byte keyType = 1; //块密码(密码B)
                int blockIndex = blockInfo.block;
                bool isWrite = true;//是否写入
                int writeIndex = 0;//当前写入到哪里了
                // True right after a lead byte was copied. It means the next byte finishes that
                // character and must stay in the same block.
                bool trail = false;//下一个字节是GBK汉字的第二个字节
                while (isWrite)
                {
                    if (!UCICReader.blocks.Contains(blockIndex))
                    {
                        // A fresh array for each block, so any slot not filled stays zero.
                        byte[] writeArray = new byte[16];//每次写入块里面的数据
                        for (int i = 0; i < 16; i++)
                        {
                            // Slot 15 can take an ASCII byte or a character's second byte, but not
                            // a new lead byte. With 15 ASCII bytes followed by a Chinese
                            // character, slot 15 is zeroed and the character starts the next
                            // block. With 14 ASCII bytes, the character fills slots 14 and 15.
                            if (writeIndex >= write.Length || (i == 15 && !trail && write[writeIndex] > 0x7f))//如果超出数据长度或汉字跨块,则其余的数据通通置空,退出循环
                            {
                                for (int j = 15; j >=i; j--)
                                {
                                    writeArray[j] = 0;
                                }
                                break;
                            }
                            // A byte above 0x7f starts a character only when no character is open.
                            // The byte after a lead byte closes the character, whatever its value.
                            trail = !trail && write[writeIndex] > 0x7f;
                            writeArray[i] = write[writeIndex];
                            writeIndex++;
                        }
                        v = UCICReader.GuoHe_ICReader_WriteBlock(blockIndex, keyType, bPsk, writeArray);
                        // A write error stops with 204. Blocks written before it keep their new
                        // content.
                        if (v != 0)
                        {
                            isWrite = false;
                            response.code = 204;
                            response.msg = "写卡失败:" + v;
                            response.req_u_id = sendId;
                            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                            UCICReader.Beep(2, 1, 1);
                            return;
                        }
                    }
                    // Checked after every index, skipped ones included, so writing ends once all
                    // bytes are placed. An empty text writes one zeroed block, unless the start
                    // index is one that is skipped.
                    if (writeIndex >= write.Length)
                    {
                        isWrite = false;
                    }
                    blockIndex++;
                }
                response.code = 200;
                response.msg = "写卡成功";
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                UCICReader.Beep(1, 1, 1);
            }
        }

        /// <summary>
        /// 读取身份证信息
        /// </summary>
        private void readIDCard(string reqId, string sendId = "", string idcardType = "0")
        {
            // Any earlier reader is disposed first, so at most one is active across all
            // connections. Type "0" stops reading and sends nothing. Any other value is parsed as
            // a short, and a non-numeric value throws into the 500 reply.
            if (idCardManager != null)
            {
                idCardManager.Dispose();
                idCardManager = null;
            }
            if ("0".Equals(idcardType))//0:无
            {
                idCardManager = null;
                return;
            } 
            else
            {
                idCardManager = new IDCardManager();
                idCardManager.IDCardType = Convert.ToInt16(idcardType);
            }
            // The handler captures reqId and sendId, and Send belongs to this connection. Each
            // completed read therefore goes to the client that issued idread, once for every event
            // raised.
            idCardManager.ReadCardCompleted += new Action<ReadCardCompletedEventArgs>((args) =>
            {
                Response response = new Response();
                response.reqid = reqId;
                response.type = "readidcardinfo";
                response.code = 200;
                response.msg = "读卡成功";
                response.data = Newtonsoft.Json.JsonConvert.SerializeObject(args);
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
            });
            // No reply is sent for the command itself. Results arrive only through
            // ReadCardCompleted.
            idCardManager.Run();
        }

        /// <summary>
        /// 身份证读取对象
        /// </summary>
        /// <param name="reqId"></param>
        /// <param name="sendId"></param>
        /// <returns></returns>
        private IIDCard GetIDCard(string reqId, string sendId = "")
        {
            // Builds an IDCardReader whose completion handler sends the same readidcardinfo reply
            // as readIDCard, tied to reqId and sendId.
            IIDCard idCardReader = new IDCardReader();
            idCardReader.ReadCardCompleted += new Action<ReadCardCompletedEventArgs>((args) =>
            {
                Response response = new Response();
                response.reqid = reqId;
                response.type = "readidcardinfo";
                response.code = 200;
                response.msg = "读卡成功";
                response.data = Newtonsoft.Json.JsonConvert.SerializeObject(args);
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
            });
            return idCardReader;
        }

        /// <summary>
        /// 打印订单
        /// </summary>
        /// <param name="reqid"></param>
        /// <param name="data"></param>
        /// <param name="szTicketModer"></param>
        /// <param name="szPrintConfig"></param>
        /// <param name="ordernum">返回生成订单的编号</param>
        private void printTicket(string reqid, string data, string szTicketModer, string szPrintConfig, ref string ordernum,string sendId="")
        {
            // String variant of printTicket. data is URL-encoded order JSON; for each layout it
            // gets the date rewrite, is decoded, and is deserialized into a UUOrder.
            Response response = new Response();
            response.type = "printticket";
            UUOrder orderTicket = new UUOrder();
            #region 工具类转化
            szTicketModer = Regex.Replace(szTicketModer,
               @"\\/Date\((\d+)\)\\/",
               match =>
               {
                   DateTime dt = new DateTime(1970, 1, 1);
                   dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                   dt = dt.ToLocalTime();
                   return dt.ToString("yyyy-MM-dd");
               }); //将日期单独转化
            szTicketModer = Regex.Replace(szTicketModer,
                @"\\/Date\((\d+) (\d+)\)\\/",
                match =>
                {
                    DateTime dt = new DateTime(1970, 1, 1);
                    dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                    dt = dt.ToLocalTime();
                    return dt.ToString("yyyy-MM-dd");
                });
            IEnumerable<TicketConfig> ticketConfigs = Newtonsoft.Json.JsonConvert.DeserializeObject<IEnumerable<TicketConfig>>(HttpUtility.UrlDecode(szTicketModer));
            if (ticketConfigs == null || ticketConfigs.Count() == 0)
            {
                response.code = 201;
                response.msg = "未定义门票设置！";
                response.reqid = reqid;
                response.req_u_id = sendId;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
                return;
        }
            #endregion
            foreach (TicketConfig item in ticketConfigs)
            {
                //data为订单信息的json字符串
                data = Regex.Replace(data,
                      @"\\/Date\((\d+)\)\\/",
                      match =>
                      {
                          DateTime dt = new DateTime(1970, 1, 1);
                          dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                          dt = dt.ToLocalTime();
                          return dt.ToString("yyyy-MM-dd");
                      }); //将日期单独转化
                data = Regex.Replace(data,
                 @"\\/Date\((\d+) (\d+)\)\\/",
                 match =>
                 {
                     DateTime dt = new DateTime(1970, 1, 1);
                     dt = dt.AddMilliseconds(long.Parse(match.Groups[1].Value));
                     dt = dt.ToLocalTime();
                     return dt.ToString("yyyy-MM-dd");
                 });
                // Same order as for the layout text: date rewrite first, then UrlDecode, then
                // deserialization.
                orderTicket = Newtonsoft.Json.JsonConvert.DeserializeObject<UUOrder>(HttpUtility.UrlDecode(data));
                ordernum = orderTicket.UUordernum;
                OrderPrintManager orderPrint = new OrderPrintManager(item.Ticket, orderTicket, item.TicketsPrintWay, item.PrintName, 1);
                orderPrint.Printer = InitPrintSet(szPrintConfig);
                SQLiteClass.addMessage(@"UPDATE printData SET  printName='" + SqlEscape(orderPrint.Printer.printName) + "' where reqid= '" + SqlEscape(reqid) + "' and UniqueId = " + UniqueId + "", SQLiteClass.SQLiteconn);//更新printData表的printName信息
                response.data = Newtonsoft.Json.JsonConvert.SerializeObject(orderPrint);
                orderPrint.Run();
            }


        }

        /// <summary>
        /// Returns a new empty PrinterSet when szPrintConfig is null or empty. Otherwise it parses
        /// the config and, if printName is blank, fills in the system's default printer name. Parse
        /// errors are rethrown with the prefix 打印机设置错误: and the original as inner exception, which
        /// ends in a 500 reply from OnMessage.
        /// </summary>
        public PrinterSet InitPrintSet(string szPrintConfig)
        {
            PrinterSet printSet = new PrinterSet();
            if (!string.IsNullOrEmpty(szPrintConfig))
            {
                try
                {
                    //反序列化
                    printSet = JsonUtil.ParseObjectFromJson<PrinterSet>(szPrintConfig);
                    // A new PrintDocument starts on the default printer, which is where the name
                    // is read from.
                    PrintDocument pd = new PrintDocument();
                    pd.PrintController = new StandardPrintController();
                    if (string.IsNullOrEmpty(printSet.printName))
                    {
                        pd.PrinterSettings.PrinterName = pd.DefaultPageSettings.PrinterSettings.PrinterName;
                        printSet.printName = pd.DefaultPageSettings.PrinterSettings.PrinterName;
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("打印机设置错误:" + ex.Message, ex);
                }
            }
            return printSet;
        }

        /// <summary>
        /// 获取打印机名称
        /// </summary>
        private void readPrint(string reqid, string sendId = "")
        {
            // Builds the JSON array by hand, for example [{"printname":"A"},{"printname":"B"}]. A
            // comma goes before every entry after the first; the buffer holding more than the
            // opening bracket shows that one entry is already there.
            Response response = new Response();
            response.type = "readprint";
            StringBuilder sbfInfo = new StringBuilder();
            sbfInfo.Append("[");
            foreach (String fPrinterName in PrinterSettings.InstalledPrinters)
            {
                if (sbfInfo.Length > 1)
                {
                    sbfInfo.Append(",");

                }
                sbfInfo.Append("{");
                sbfInfo.AppendFormat(@"""{0}"":""{1}""", "printname", fPrinterName);
                sbfInfo.Append("}");
            }
            sbfInfo.Append("]");
            sbfInfo = sbfInfo.Replace("\\\\", "\\\\");
            // Each backslash is doubled so network printer names stay valid JSON: \\host\queue is
            // written as \\\\host\\queue. The result goes into data as a string, so it is escaped
            // once more when the Response is serialized.
            sbfInfo = sbfInfo.Replace("\\", "\\\\");
            response.data = sbfInfo.ToString();
            response.code = 200;
            response.msg = "获取打印机名称成功";
            response.reqid = reqid;
            response.req_u_id = sendId;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void close_Windows(string reqid, string sendId = "")
        {
            // quit is called on a newly created FrmMain instance, and no reply is sent.
            FrmMain fm = new FrmMain();
            fm.quit();
        }

        /// <summary>
        /// 班结打印报表
        /// </summary>
        /// <param name="readerCmd"></param>
        /// <param name="response"></param>
        private void printBjReport(UCICReaderCmd readerCmd, Response response)
        {

            //需要先创建datatable 来保存报表
            DataTable dataTable = new DataTable();
            //创建表头
            dataTable.Columns.Add("员工");
            // The nine columns are fixed. Each data row fills them by position, so an entry with
            // more than nine values throws.
            dataTable.Columns.Add("产品名称");
            dataTable.Columns.Add("门票种类");
            dataTable.Columns.Add("售票数量");
            dataTable.Columns.Add("退票数量");
            dataTable.Columns.Add("现金");
            dataTable.Columns.Add("支付宝");
            dataTable.Columns.Add("微信");
            dataTable.Columns.Add("授信");
            dataTable.AcceptChanges();

            // The first non-empty entry of banjieData becomes the title. Null or empty entries are
            // skipped entirely.
            bool isCaption = true;
            string title = "";
            foreach (var item in readerCmd.banjieData)
            {
                if (item.Value != null && item.Value.Count > 0)
                {
                    if (isCaption)
                    {
                        isCaption = false;
                        for (int i = 0; i < item.Value.Count; i++)
                        {
                            title += item.Value[i].ToString() + "  ";
                        }
                    }
                    else
                    {
                        //创建数据
                        DataRow dataRow = dataTable.NewRow();
                        for (int i = 0; i < item.Value.Count; i++)
                        {
                            dataRow[i] = item.Value[i];
                        }
                        // A row whose fourth cell holds the text 售票数量 repeats the column names and
                        // is dropped.
                        if (dataRow[3] == null || dataRow[3].ToString() != "售票数量")
                        {
                            dataTable.Rows.Add(dataRow);
                        }
                    }
                }
            }
            PrintTableHelper printTableHelper = new PrintTableHelper();
            // The printer comes from printset, falling back to the system default when its
            // printName is blank.
            printTableHelper.PrintName = InitPrintSet(readerCmd.printset).printName;
            // The print time is off because the footer below already includes it.
            printTableHelper.EnablePrintTime = false;
            string footer = @"        财务人：                         复核人：                              制表人：            打印时间：" + System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            printTableHelper.Print(dataTable, title, footer);
            response.type = "printBanjiePort";
            response.code = 200;
            response.msg = "成功打印班结";
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// 回执单打印单
        /// </summary>
        /// <param name="readerCmd"></param>
        /// <param name="response"></param>
        private void printReceiptCmd(UCICReaderCmd readerCmd, Response response)
        {
            // Moves the first table item of rprintmoder to the front, then prints one receipt per
            // order with the full order list passed alongside. isTable is true when a table item
            // was already first or was moved there. An empty layout list gives false.
            int number = 0;
            var isTable = readerCmd.rprintmoder.FirstOrDefault()?.type == "table";//表格已在首位
            List<UUOrder> orders = readerCmd.printData;
            foreach (var item in readerCmd.rprintmoder)
            {
                // The swap goes through an appended slot. List.Remove then deletes the first
                // element equal to the old head, which sits at index number. With reference
                // equality, [A,T,B] therefore becomes [T,B,A]: the table leads and the old head
                // moves to the end.
                if (item.type == "table" && number!=0)//换至首位
                {
                    readerCmd.rprintmoder.Add(null);
                    readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1] = readerCmd.rprintmoder[0];
                    readerCmd.rprintmoder[0] = readerCmd.rprintmoder[number];
                    readerCmd.rprintmoder[number] = readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1];
                    readerCmd.rprintmoder.Remove(readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1]);
                    isTable = true;
                    // The break is required: the list has just been changed, so the foreach's next
                    // step would throw InvalidOperationException.
                    break;
                }
                number ++;
            }
            foreach (var item in orders)
            {
                printReceipt(item, orders, readerCmd.rprintmoder, readerCmd.printset, isTable, readerCmd.employeeName);
            }
            response.code = 200;
            response.msg = "成功打印回执单";
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }
        /// <summary>
        /// Reorders the layout exactly as printReceiptCmd does. All orders then go to one
        /// printGReceipt call, a single ReportPrintGManager run, instead of one run per order.
        /// </summary>
        private void printGReceiptCmd(UCICReaderCmd readerCmd, Response response)
        {
            int number = 0;
            var isTable = readerCmd.rprintmoder.FirstOrDefault()?.type == "table";//表格已在首位
            List<UUOrder> orders = readerCmd.printData;
            foreach (var item in readerCmd.rprintmoder)
            {
                if (item.type == "table" && number != 0)//换至首位
                {
                    readerCmd.rprintmoder.Add(null);
                    readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1] = readerCmd.rprintmoder[0];
                    readerCmd.rprintmoder[0] = readerCmd.rprintmoder[number];
                    readerCmd.rprintmoder[number] = readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1];
                    readerCmd.rprintmoder.Remove(readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1]);
                    isTable = true;
                    break;
                }
                number++;
            }
            printGReceipt(orders, readerCmd.rprintmoder, readerCmd.printset, isTable, readerCmd.employeeName);
            response.code = 200;
            response.msg = "成功打印回执单";
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Parses printset again for each receipt. printerSet is passed to the constructor and also
        /// assigned to Printer before Run.
        /// </summary>
        private void printReceipt(UUOrder orderReport, List<UUOrder> orders, List<UUreport> szReportModer, string szPrintConfig, bool isTable, string employeeName)
        {
            PrinterSet printerSet = InitPrintSet(szPrintConfig);
            string printName = printerSet.printName;
            ReportPrintManager printManager = new ReportPrintManager(
                    szReportModer, orderReport, orders, printName, printerSet, 0, isTable, employeeName);
            printManager.Printer = printerSet;
            printManager.Run();
        }
        private void printGReceipt(List<UUOrder> orders, List<UUreport> szReportModer, string szPrintConfig, bool isTable, string employeeName)
        {
            PrinterSet printerSet = InitPrintSet(szPrintConfig);
            string printName = printerSet.printName;
            ReportPrintGManager printManager = new ReportPrintGManager(
                    szReportModer, orders, printName, printerSet, 0, isTable, employeeName);
            printManager.Printer = printerSet;
            printManager.Run();
        }

        /// <summary>
        /// 发票打印
        /// </summary>
        /// <param name="readerCmd"></param>
        /// <param name="response"></param>
        private void printInvoiceCmd(UCICReaderCmd readerCmd, Response response)
        {
            // Moves the first item named lowtotalfee to the front with the same swap and break as
            // the receipt commands. It then prints one invoice per entry of invoiceData; there is
            // no isTable flag here.
            int number = 0;
            List<UUInvoice> invoices = readerCmd.invoiceData;
            foreach (var item in readerCmd.rprintmoder)
            {
                if ("lowtotalfee".Equals(item.name) && number != 0)//换至首位
                {
                    readerCmd.rprintmoder.Add(null);
                    readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1] = readerCmd.rprintmoder[0];
                    readerCmd.rprintmoder[0] = readerCmd.rprintmoder[number];
                    readerCmd.rprintmoder[number] = readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1];
                    readerCmd.rprintmoder.Remove(readerCmd.rprintmoder[readerCmd.rprintmoder.Count() - 1]);
                    break;
                }
                number++;
            }
            foreach (var item in invoices)
            {
                printInvoice(item, readerCmd.rprintmoder, readerCmd.printset, readerCmd.employeeName);
            }
            response.code = 200;
            response.msg = "成功打印发票";
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }
        private void printInvoice(UUInvoice invoice, List<UUreport> szReportModer, string szPrintConfig, string employeeName)
        {
            PrinterSet printerSet = InitPrintSet(szPrintConfig);
            string printName = printerSet.printName;
            InvoicePrintManager printManager = new InvoicePrintManager(
                    szReportModer, invoice, printName, printerSet, 0, employeeName);
            printManager.Printer = printerSet;
            printManager.Run();
        }

        /// <summary>
        /// POS刷卡支付
        /// </summary>
        /// <param name="amount"></param>
        private void allinpayPos(double amount, UCICReaderCmd readerCmd, Response response)
        {
            // The amount is sent in cents as 12 digits: 12.5 becomes 1250, then 000000001250.
            // Math.Round uses banker's rounding, so 0.125 gives 12 rather than 13.
            LogHelper.WriteLog(readerCmd.cmd);
            string f_Amount = string.Format("{0:000000000000}", Math.Round(amount * 100));
            string transid = "";
            string HostserialNumber = "";
            string transDate = "";
         
            MisPos misPos = new MisPos();
            ResponseData responseData = new ResponseData();
            RequestData requestData = new RequestData();

            requestData.PutValue(AllinPayConstans.CardType, "01");
            requestData.PutValue(AllinPayConstans.TransType, "2");//消费交易
            requestData.PutValue(AllinPayConstans.Amount, f_Amount);
            object requestObj = requestData;
            object responseObj = responseData;
            int result = misPos.TransProcess(ref requestObj, ref responseObj);
            string RejCode = responseData.GetValue(AllinPayConstans.RejCode);
            // Success needs both a zero return from TransProcess and the reject code 00.
            if (RejCode == "00" && result == 0)
            {
                response.code = 200;
                HostserialNumber = responseData.GetValue(AllinPayConstans.HostserialNumber);
                transid = responseData.GetValue(AllinPayConstans.transid);
                transDate = responseData.GetValue(AllinPayConstans.TransDate);
                response.msg = "支付成功!";
                // The data text transid|HostserialNumber|transDate is the format alipayPosRefund
                // splits from data[1]. A refund request must send it back unchanged.
                response.data = transid+"|"+ HostserialNumber + "|"+ transDate;
                LogHelper.WriteLog("RejCode:" + RejCode+"|transid:"+transid+"|HostserialNumber:"+ HostserialNumber + "|transDate:"+ transDate);
            }
            else
            {      
                // On failure the reject code becomes the reply code, so "51" gives 51. A null code
                // gives 0, and a non-numeric code throws into the 500 reply.
                response.code = Convert.ToInt16(RejCode);
                response.msg = responseData.GetValue(AllinPayConstans.RejCodeExplain);
                response.data = "";
                LogHelper.WriteLog("RejCode:" + RejCode + "|error:" + responseData.GetValue(AllinPayConstans.RejCodeExplain));
            }
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }

        /// <summary>
        /// Sends a refund of transaction type 4 with the same 12-digit amount, naming the original
        /// payment by its host serial number and date. On success the reply data is the refund's
        /// transid. Failures always use code 221, with the explanation followed by the reject code.
        /// </summary>
        private void allinpayPosRefund(double amount, string transid, string HostserialNumber, string transDate, UCICReaderCmd readerCmd, Response response)
        {
            string f_Amount = string.Format("{0:000000000000}", Math.Round(amount * 100));

            MisPos misPos = new MisPos();
            ResponseData responseData = new ResponseData();
            RequestData requestData = new RequestData();

            requestData.PutValue(AllinPayConstans.CardType, "01");
            requestData.PutValue(AllinPayConstans.TransType, "4");//消费退货
            requestData.PutValue(AllinPayConstans.Amount, f_Amount);
            requestData.PutValue(AllinPayConstans.HostSerialNumber, HostserialNumber);// HostserialNumber 是付款时候返回的字段请对应起来
            requestData.PutValue(AllinPayConstans.TransDate, transDate);//transDate 是付款时候付款时给的日期请对应起来
           
            object requestObj = requestData;
            object responseObj = responseData;
            int result = misPos.TransProcess(ref requestObj, ref responseObj);
            string RejCode = responseData.GetValue(AllinPayConstans.RejCode);
            if (RejCode == "00" && result == 0)
            {
                response.code = 200;
                transid = responseData.GetValue(AllinPayConstans.transid);//交易号可以当做标志退款的
                response.msg = "支付成功!";
                response.data = transid;
            }
            else
            {
                response.code = 221;
                response.msg = responseData.GetValue(AllinPayConstans.RejCodeExplain) + RejCode;//报错信息当前商户不支持本交易..交易请求无效等
                response.data = "";
            }
            response.reqid = readerCmd.reqid;
            response.req_u_id = readerCmd.req_u_id;
            Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
        }


        /// <summary>
        /// The scan runs on its own thread so OnMessage returns right away. The reply is sent from
        /// that thread once ScanData returns. An empty result means failure.
        /// </summary>
        private void scanData(int s, UCICReaderCmd readerCmd, Response response)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                string guid = ScanDcs20.ScanData(s);
                if ("".Equals(guid))//扫描失败
                {
                    response.code = 201;
                    response.msg = "扫码失败!";
                }
                else
                {
                    response.code = 200;
                    response.data = guid;
                    response.msg = "成功扫码!";
                }
                response.reqid = readerCmd.reqid;
                response.req_u_id = readerCmd.req_u_id;
                Send(Newtonsoft.Json.JsonConvert.SerializeObject(response));
            })) { IsBackground = false };
            thread.Start();
        }
    }
}
