using System.Collections.Generic;
using System.Web.Script.Serialization;

namespace WechatTest
{
    public class JSONHelper
    {
        /// <summary>
        /// The top-level value of key as text (a number 1 gives "1"), or "" when the key is absent.
        /// </summary>
        public static string GetJsonValue(string json, string key)
        {
            Dictionary<string, object> values = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
            object value;
            if (values != null && values.TryGetValue(key, out value) && value != null)
            {
                return value.ToString();
            }
            return "";
        }
    }
}
