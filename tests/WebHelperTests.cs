using System.IO;
using System.Web;
using Xunit;

namespace WechatTest.Tests
{
    /// <summary>
    /// WebHelper's request helpers; UrlExistsUsingHttpWebRequest asks the site that run.sh starts.
    /// </summary>
    public class WebHelperTests
    {
        [Fact]
        public void BuildUrlDropsOneParameterWithItsSeparator()
        {
            // Removing "a=" takes the pair and one '&' with it wherever it sits: "x=0&a=1&b=2"
            // becomes "?x=0&b=2" and "x=0&a=1" becomes "?x=0".
            Assert.Equal("http://h/p.aspx?b=2", WebHelper.BuildUrl(Request("a=1&b=2"), "a="));
            Assert.Equal("http://h/p.aspx?x=0&b=2", WebHelper.BuildUrl(Request("x=0&a=1&b=2"), "a="));
            Assert.Equal("http://h/p.aspx?x=0", WebHelper.BuildUrl(Request("x=0&a=1"), "a="));
        }

        [Fact]
        public void GetParamConvertsOrGivesTheDefault()
        {
            HttpRequest request = Request("n=42&s=abc");
            Assert.Equal(42, WebHelper.GetParam<int>(request, "n"));
            // A value that fails to convert ("abc") and a missing key both give default(int), 0,
            // so a caller can't tell them apart from a real 0.
            Assert.Equal(0, WebHelper.GetParam<int>(request, "s"));
            Assert.Equal(0, WebHelper.GetParam<int>(request, "absent"));
        }

        [Fact]
        public void UrlExistsOnlyForAPageTheSiteServes()
        {
            Assert.True(WebHelper.UrlExistsUsingHttpWebRequest("http://127.0.0.1:8080/WechatWebRedirect.aspx"));
            // Both checks need the local site to be running; if it is down, the first assertion
            // fails.
            Assert.False(WebHelper.UrlExistsUsingHttpWebRequest("http://127.0.0.1:8080/Missing.aspx"));
        }

        [Fact]
        public void GetFileStreamReadsAFile()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "内容");
            using (StreamReader reader = new StreamReader(WebHelper.GetFileStream(file)))
            {
                Assert.Equal("内容", reader.ReadToEnd());
            }
        }

        private static HttpRequest Request(string query)
        {
            // The query is passed twice because HttpRequest fills QueryString from its third
            // argument, not from the URL.
            return new HttpRequest("p.aspx", "http://h/p.aspx?" + query, query);
        }
    }
}
