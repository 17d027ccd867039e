/*
 * References uploaded news by media_id, which starts as an empty string.
 */
using System.Web;

namespace WechatTest
{
    public class WeixinMessageNews
    {
        public string media_id = "";
    }
}
