using System.Web;

namespace WechatTest
{
    public class WeixinMessage
    {

        public WeixinMessageFilter filter;
        public WeixinMessageNews mpnews;

        /// <summary>
        /// Private, so this value is not a public field of the object.
        /// </summary>
        private string msgtype = "mpnews";
    }
}
