/*
 * Preview message to one touser, with msgtype defaulting to "mpnews".
 */
using System.Web;

namespace WechatTest
{
    public class WeixinMessagePreview
    {
        public string touser;
        public WeixinMessageNews mpnews;
        public string msgtype = "mpnews";
    }
}
