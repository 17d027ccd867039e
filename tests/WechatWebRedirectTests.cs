using System;
using System.Configuration;
using System.Net;
using Xunit;

namespace WechatTest.Tests
{
    /// <summary>
    /// The follower check page as the site that run.sh starts serves it, after a sign-in through
    /// the stand-in's authorize URL.
    /// </summary>
    public class WechatWebRedirectTests
    {
        [Fact]
        public void AFollowerIsToldOncePerSignInCode()
        {
            string page = SignIn("oFollowerAlice");
            string body = WebHelper.RequestByGet(page);
            Assert.StartsWith("已关注用户", body);
            Assert.Contains("oFollowerAlice", body);
            Assert.Contains("Alice", body);
            Assert.StartsWith("未关注用户", WebHelper.RequestByGet(page));
        }

        [Fact]
        public void AUserWhoDoesNotFollowIsToldSo()
        {
            Assert.StartsWith("未关注用户", WebHelper.RequestByGet(SignIn("oVisitorCarol")));
        }

        /// <summary>
        /// The page's URL with the code that the stand-in's authorize redirect gives for openid.
        /// </summary>
        private static string SignIn(string openid)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(WeixinHelper.ApiUrl + "/connect/oauth2/authorize?appid=" + ConfigurationManager.AppSettings["appid"]
                + "&redirect_uri=" + Uri.EscapeDataString("http://127.0.0.1:8080/WechatWebRedirect.aspx") + "&state=1&openid=" + openid);
            request.AllowAutoRedirect = false;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                return response.Headers["Location"];
            }
        }
    }
}
