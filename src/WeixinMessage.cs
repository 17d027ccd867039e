/*
 * Mass-send message: recipient filter, news reference, msgtype defaulting to "mpnews".
 */
using System.Web;

namespace WechatTest
{
    public class WeixinMessage
    {

        public WeixinMessageFilter filter;
        public WeixinMessageNews mpnews;

        public string msgtype = "mpnews";
    }
}
