/*
 * Deserializes a JSON string into an object of type T using Newtonsoft.Json's JsonConvert.
 */
namespace DRALETRA.Code
{
    public class JsonUtil
    {
        /// <summary>
        /// JSON字符串转对象
        /// </summary>
        public static T ParseObjectFromJson<T>(string json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(json);
        }
    }
}
