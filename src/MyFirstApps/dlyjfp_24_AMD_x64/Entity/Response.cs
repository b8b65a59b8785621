/*
 * Carries a status code, a message and string data, plus request identifiers named like those in
 * UCICReaderCmd.
 */
namespace DRALETRA.Entity
{
    /// <summary>
    /// 返回给网页的消息
    /// </summary>
    public class Response
    {
        public int code { get; set; }
        public string msg { get; set; }
        public string data { get; set; }
        public string reqid { get; set; }
        public string req_u_id { get; set; }
        public string type { get; set; }
    }
}
