/*
 * Builds calls to the API at ApiUrl on top of WebHelper and JSONHelper. These fetch an application
 * access token, upload temporary media and news material, and send mass or preview messages,
 * passing each JSON body through unchanged. The class also reads a stored token from the
 * Dingyuehao table and converts Unix timestamps.
 */
using System;
using System.Data;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Web;

namespace WechatTest
{
    public class WeixinHelper
    {
        /// <summary>
        /// 微信接口地址, the appSettings key ApiUrl (https://api.weixin.qq.com for the real service)
        /// </summary>
        public static string ApiUrl = ConfigurationManager.AppSettings["ApiUrl"];

        /// <summary>
        /// 获取AccessToken  2小时
        /// </summary>
        public static string GetAccess_Token(string appid, string appsecret)
        {
            // Only access_token is read from the JSON reply; any error code in it is not
            // inspected.
            string result = WebHelper.RequestByGet(ApiUrl + "/cgi-bin/token?grant_type=client_credential&appid=" + appid + "&secret=" + appsecret);
            return JSONHelper.GetJsonValue(result, "access_token");
        }

        /// <summary>
        /// 从数据库获取当前公众号的accesstoken
        /// </summary>
        public static string GetAccessToken(string appid)
        {
            // Apostrophes in appid are doubled so the value stays one SQL string literal, and a
            // null appid becomes empty.
            return DBHelper.GetSingle(string.Format("select accesstoken from Dingyuehao where AppID='{0}'", (appid ?? "").Replace("'", "''"))).ToString();
        }

        /// <summary>
        /// 时间戳转换为时间
        /// </summary>
        /// <param name="time">long型时间</param>
        public static DateTime Timestamp2DateTime(long time)
        {
            DateTime dtStart = new DateTime(1970, 1, 1);
            // Adds 28800 seconds (eight hours) to the Unix seconds before converting, so 0 gives
            // the 1970 start at 08:00; the result's Kind is Unspecified.
            return dtStart.AddTicks((time + 28800) * TimeSpan.TicksPerSecond);
        }

        #region 微信素材

        /// <summary>
        /// 上传临时素材
        /// </summary>
        /// <param name="accesstoken">调用公众号的accesstoken</param>
        /// <param name="type">素材类型(image、voice、video、thumb)</param>
        /// <param name="resourceUrl">文件发的远程线路</param>
        public static string UploadTemp(string accesstoken, string type, string resourceUrl)
        {
            string result = "";
            string url = ApiUrl + "/cgi-bin/media/upload?access_token=" + accesstoken + "&type=" + type;
            try
            {
                //情况：给定一个本机的文件地址,就不需要重现下载了
                if (!File.Exists(resourceUrl))
                {
                    // A remote URL is first downloaded under ImagePath, and resourceUrl then
                    // points at that copy, which stays on disk after the upload.
                    resourceUrl = GetLocalFileName(resourceUrl);
                }
                using (WebClient client = new WebClient())
                {
                    client.Credentials = CredentialCache.DefaultCredentials;
                    // UploadFile sends the file as multipart form data with POST, and the reply
                    // bytes are decoded with the system's default code page.
                    byte[] bResult = client.UploadFile(url, "POST", resourceUrl);
                    result = Encoding.Default.GetString(bResult);
                }
                // Returns media_id and created_at joined by a space, e.g. "abc 1500000000"; a
                // failure in either the download or the upload gives null instead of throwing.
                result = JSONHelper.GetJsonValue(result, "media_id") + " " + JSONHelper.GetJsonValue(result, "created_at");
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// 获取本地下载的文件名字
        /// </summary>
        private static string GetLocalFileName(string resourceUrl)
        {
            string result = "";
            using (WebClient client = new WebClient())
            {
                // The tick count in hex is put before the URL's last path segment, without its query
                // string, so repeated downloads do not overwrite each other. ImagePath must end in a
                // separator.
                string path = resourceUrl.Split('?')[0];
                result = ConfigurationManager.AppSettings["ImagePath"] + DateTime.Now.Ticks.ToString("x") + path.Substring(path.LastIndexOf("/") + 1);
                client.DownloadFile(resourceUrl, result);
            }
            return result;
        }

        /// <summary>
        /// 上传永久素材（图文素材）
        /// </summary>
        /// <param name="accesstoken">调用公众号的accesstoken</param>
        /// <param name="data">要上传的数据</param>
        public static string UploadNewMaterial(string accesstoken, string data)
        {
            // The news JSON is posted unchanged, and the raw reply is returned for the caller to
            // parse.
            return WebHelper.RequestByPost(ApiUrl + "/cgi-bin/media/uploadnews?access_token=" + accesstoken, data);
        }

        #endregion

        #region 消息发送


        /// <summary>
        /// 根据标签进行群发 ¹【订阅号不可用，服务号认证后可用】
        /// </summary>
        public static string Send2All(string accesstoken, string data)
        {
            // Uses the same post-and-return pattern as UploadNewMaterial, against the mass-send
            // endpoint.
            return WebHelper.RequestByPost(ApiUrl + "/cgi-bin/message/mass/sendall?access_token=" + accesstoken, data);
        }

        /// <summary>
        /// 预览接口【订阅号不可用，服务号认证后可用】
        /// </summary>
        public static string MessagePreview(string accesstoken, string data)
        {
            return WebHelper.RequestByPost(ApiUrl + "/cgi-bin/message/mass/preview?access_token=" + accesstoken, data);
        }
        #endregion
    }
}
