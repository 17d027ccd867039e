/*
 * Runs WeixinHelper against the configured PostgreSQL database and the API at WeixinHelper.ApiUrl.
 * The tests read a stored token, fetch a token with appid and secret, upload media, create and
 * send a news item, preview it, and convert timestamps. Most tests first get a live token from
 * GetAccess_Token and pass it to later calls, so they fail when that call fails.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web.Script.Serialization;
using Npgsql;
using Xunit;

namespace WechatTest.Tests
{
    /// <summary>
    /// WeixinHelper against the database and the WeChat API stand-in that run.sh starts.
    /// </summary>
    public class WeixinHelperTests
    {
        /// <summary>
        /// These must match what the API accepts, or GetAccess_Token returns "" and every test
        /// built on a token breaks.
        /// </summary>
        private static readonly string AppId = ConfigurationManager.AppSettings["appid"];
        private static readonly string Secret = ConfigurationManager.AppSettings["secret"];

        [Fact]
        public void GetAccessTokenReadsTheStoredTokenEvenForAQuotedAppId()
        {
            // Appids get a fresh Guid suffix so the inserted rows don't collide with rows from
            // earlier runs. The second appid holds a single quote, which GetAccessToken's lookup
            // must handle.
            foreach (string appid in new string[] { "wx-" + Guid.NewGuid(), "wx'" + Guid.NewGuid() })
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ConnectionString"].ConnectionString))
                using (NpgsqlCommand insert = new NpgsqlCommand("insert into Dingyuehao (AppID, accesstoken) values (@appid, @token)", connection))
                {
                    // The insert is parameterized, so the quote reaches the row unchanged.
                    insert.Parameters.AddWithValue("appid", appid);
                    insert.Parameters.AddWithValue("token", "token of " + appid);
                    connection.Open();
                    insert.ExecuteNonQuery();
                }
                Assert.Equal("token of " + appid, WeixinHelper.GetAccessToken(appid));
            }
        }

        [Fact]
        public void GetAccess_TokenNeedsTheRightSecret()
        {
            Assert.NotEqual("", WeixinHelper.GetAccess_Token(AppId, Secret));
            Assert.Equal("", WeixinHelper.GetAccess_Token(AppId, "wrong"));
        }

        [Fact]
        public void UploadTempTakesAFileOrAUrlAndGivesNullWhenTheDownloadFails()
        {
            string token = WeixinHelper.GetAccess_Token(AppId, Secret);
            string file = TempFile();
            // A successful upload is expected to return an id without spaces, a space, then
            // digits.
            Assert.Matches("^[^ ]+ [0-9]+$", WeixinHelper.UploadTemp(token, "thumb", file));
            // AbsoluteUri turns the temp path into a file: URL, which tests the URL branch of
            // UploadTemp.
            Assert.Matches("^[^ ]+ [0-9]+$", WeixinHelper.UploadTemp(token, "image", new Uri(file).AbsoluteUri));
            Assert.Null(WeixinHelper.UploadTemp(token, "image", WeixinHelper.ApiUrl + "/missing.jpg"));
        }

        [Fact]
        public void UploadedNewsIsMassSentAndPreviewedOnlyToAFollower()
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string token = WeixinHelper.GetAccess_Token(AppId, Secret);
            WeixinArticleList news = new WeixinArticleList();
            // Split(' ')[0] keeps only the id part of UploadTemp's "id digits" result.
            news.articles.Add(new WeixinArticle { thumb_media_id = WeixinHelper.UploadTemp(token, "thumb", TempFile()).Split(' ')[0], title = "标题", content = "<p>正文</p>" });
            string mediaId = JSONHelper.GetJsonValue(WeixinHelper.UploadNewMaterial(token, serializer.Serialize(news)), "media_id");
            Assert.NotEqual("", mediaId);

            WeixinMessage message = new WeixinMessage { filter = new WeixinMessageFilter(), mpnews = new WeixinMessageNews { media_id = mediaId } };
            // JSONHelper turns a numeric errcode 0 into the string "0". The empty filter object is
            // serialized as it is.
            Assert.Equal("0", JSONHelper.GetJsonValue(WeixinHelper.Send2All(token, serializer.Serialize(message)), "errcode"));
            WeixinMessagePreview preview = new WeixinMessagePreview { touser = "oFollowerAlice", mpnews = message.mpnews };
            Assert.Equal("0", JSONHelper.GetJsonValue(WeixinHelper.MessagePreview(token, serializer.Serialize(preview)), "errcode"));
            preview.touser = "oNobody";
            // Previewing to an openid that does not follow is expected to return errcode 40003,
            // while the follower gets 0.
            Assert.Equal("40003", JSONHelper.GetJsonValue(WeixinHelper.MessagePreview(token, serializer.Serialize(preview)), "errcode"));
        }

        [Fact]
        public void Timestamp2DateTimeGivesBeijingTime()
        {
            // Timestamp 0 comes out at 08:00, eight hours ahead of UTC.
            Assert.Equal(new DateTime(1970, 1, 1, 8, 0, 0), WeixinHelper.Timestamp2DateTime(0));
            Assert.Equal(new DateTime(2023, 11, 15, 6, 13, 20), WeixinHelper.Timestamp2DateTime(1700000000));
        }

        private static string TempFile()
        {
            string file = Path.GetTempFileName();
            // The file gets fixed content because the uploads send these bytes as thumb and image
            // media.
            File.WriteAllBytes(file, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            return file;
        }
    }
}
