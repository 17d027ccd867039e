/*
 * Holds articles to upload together; starts as an empty list.
 */
using System.Collections.Generic;
using System.Web;

namespace WechatTest
{
    public class WeixinArticleList
    {
        public List<WeixinArticle> articles = new List<WeixinArticle>();
    }
}
