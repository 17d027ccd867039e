/*
 * Recipient filter; defaults to all users with an empty group_id.
 */
using System.Web;

namespace WechatTest
{
    public class WeixinMessageFilter
    {
        public bool is_to_all = true;

        public string group_id = "";
    }
}
