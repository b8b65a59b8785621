// 替身：通联POS的COM库(ALLINPAY)的交易接口。没有真的POS终端和银行：
// 检查请求后一律拒绝(未付款)，只有测试自己设置 Approve 时才批准。
using System;
using System.Text.RegularExpressions;
using System.Threading;

namespace ALLINPAY
{
    public class MisPos
    {
        /// <summary>
        /// 是否批准交易，只由测试设置
        /// </summary>
        public static bool Approve { get; set; }

        /// <summary>
        /// 最近一笔交易请求的金额(分，12位)，只供测试查看
        /// </summary>
        public static string Amount { get; private set; }

        private static int serial;

        /// <summary>
        /// 交易：2消费 4退货。与终端通讯完成返回0，结果在应答的RejCode里
        /// </summary>
        public int TransProcess(ref object request, ref object response)
        {
            RequestData req = request as RequestData;
            ResponseData resp = response as ResponseData;
            if (req == null || resp == null)
            {
                return -1;
            }
            string transType = req.Get("TransType");
            Amount = req.Get("Amount");
            if (req.Get("CardType") != "01" || (transType != "2" && transType != "4"))
            {
                return Reject(resp, "12", "无效交易");
            }
            if (!Regex.IsMatch(req.Get("Amount"), "^[0-9]{12}$") || long.Parse(req.Get("Amount")) == 0)
            {
                return Reject(resp, "13", "无效金额");
            }
            if (transType == "4" && (req.Get("HostSerialNumber") == "" || req.Get("TransDate") == ""))
            {
                return Reject(resp, "25", "未能找到原始交易");
            }
            if (!Approve)
            {
                return Reject(resp, "05", "不予承兑");
            }
            int number = Interlocked.Increment(ref serial);
            DateTime now = DateTime.Now;
            resp.Values["RejCode"] = "00";
            resp.Values["RejCodeExplain"] = "交易成功";
            resp.Values["transid"] = now.ToString("yyyyMMddHHmmss") + number.ToString("000000");
            resp.Values["HostserialNumber"] = number.ToString("000000000000");
            resp.Values["TransDate"] = now.ToString("yyyyMMdd");
            return 0;
        }

        private static int Reject(ResponseData resp, string rejCode, string explain)
        {
            resp.Values["RejCode"] = rejCode;
            resp.Values["RejCodeExplain"] = explain;
            return 0;
        }
    }
}
