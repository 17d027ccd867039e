/*
 * Handles the OAuth redirect by exchanging the code query value for the visitor's openid. It then
 * looks the user up with the application's access token and writes whether the user follows the
 * account, plus their HTML-encoded profile when they do.
 */
using System;
using System.Web;
using System.Web.Caching;
using System.Configuration;

namespace WechatTest
{
    public partial class WechatWebRedirect : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            string appid = ConfigurationManager.AppSettings["appid"];
            string secret = ConfigurationManager.AppSettings["secret"];
            string accesstoken = "";
            // The application token is shared through HttpRuntime.Cache under "at" and fetched
            // only when it is absent or empty. Cache.Add keeps an entry that already exists, so
            // when requests race, the first token stored stays cached.
            if (HttpRuntime.Cache["at"] != null && !string.IsNullOrEmpty(HttpRuntime.Cache["at"].ToString()))
            {
                accesstoken = HttpRuntime.Cache["at"].ToString();
            }
            else
            {
                accesstoken = WeixinHelper.GetAccess_Token(appid, secret);
                //插入缓存 2小时
                HttpRuntime.Cache.Add("at", accesstoken, null, DateTime.Now.AddHours(2), System.Web.Caching.Cache.NoSlidingExpiration,
                    System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }

            string code = Request.QueryString["code"];
            // Exchanges the code from the redirect's query string for the user's openid, which the
            // user-info call below needs along with the application token.
            string result = WebHelper.RequestByGet(WeixinHelper.ApiUrl + "/sns/oauth2/access_token?appid=" + appid + "&secret=" + secret + "&code=" + HttpUtility.UrlEncode(code) + "&grant_type=authorization_code");
            string userAccessToken = JSONHelper.GetJsonValue(result, "access_token");
            string refreshToken = JSONHelper.GetJsonValue(result, "refresh_token");
            string openID = JSONHelper.GetJsonValue(result, "openid");
            result = WebHelper.RequestByGet(WeixinHelper.ApiUrl + "/cgi-bin/user/info?access_token=" + accesstoken + "&openid=" + HttpUtility.UrlEncode(openID) + "&lang=zh_CN");
            string subscribe = JSONHelper.GetJsonValue(result, "subscribe");
            // Only the exact string "1" counts as following; any other value, or a missing one,
            // takes the else branch.
            if (subscribe == "1")
            {
                Response.Output.Write("已关注用户");
                Response.Output.Write(HttpUtility.HtmlEncode(result));
            }
            else
                Response.Output.Write("未关注用户");
        }
    }
}
