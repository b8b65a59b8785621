// 替身：通联POS的COM库(ALLINPAY)的请求数据
using System.Collections.Generic;

namespace ALLINPAY
{
    public class RequestData
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void PutValue(string key, string value)
        {
            Values[key] = value;
        }

        internal string Get(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : "";
        }
    }
}
