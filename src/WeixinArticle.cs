/*
 * Public fields of one article; show_cover_pic defaults to the string "0".
 */
using System.Web;

namespace WechatTest
{
    public class WeixinArticle
    {
        public string thumb_media_id;
        public string author;
        public string title;
        public string content_source_url;
        public string content;
        public string digest;
        public string show_cover_pic = "0";
    }
}
