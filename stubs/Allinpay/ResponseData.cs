// 替身：通联POS的COM库(ALLINPAY)的应答数据
using System.Collections.Generic;

namespace ALLINPAY
{
    public class ResponseData
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string GetValue(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : "";
        }
    }
}
