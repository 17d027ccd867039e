/*
 * Wraps ASP.NET request reading and outgoing HTTP calls. GetParam reads a named value from the
 * posted form, or else from the query string, and converts it to the requested type. If that fails
 * it falls back to the type's default. RequestByGet and RequestByPost both go through _WebRequest,
 * which sends the request and passes it to _WebResponseGet to read the whole body as a string.
 * HTTP error statuses come back to the caller as a WebException after the response is closed.
 * BuildUrl strips one parameter from the current URL, and UrlExistsUsingHttpWebRequest checks a
 * URL with a HEAD request.
 */
using System;
using System.Net;
using System.IO;
using System.Web;

namespace WechatTest
{
    public class WebHelper
    {
        /// <summary>
        /// Form is checked before QueryString, so a name present in both gives the posted value. A
        /// missing name and a failed conversion both give default(ReturnType): for int, "abc"
        /// becomes 0, the same as an absent parameter, so callers cannot tell the two apart.
        /// </summary>
        public static ReturnType GetParam<ReturnType>(HttpRequest request, string paramName)
        {
            // 首先检测 POST 请求
            object param = request.Form[paramName];

            // 检测 GET 请求
            if (param == null)
            {
                param = request.QueryString[paramName];
                if (param == null)
                {
                    return default(ReturnType);
                }
            }

            try
            {
                // Convert.ChangeType parses the string with the current culture; a type it cannot
                // produce throws and is turned into the default below.
                param = Convert.ChangeType(param, typeof(ReturnType));
                return (ReturnType)param;
            }
            catch
            {
                return default(ReturnType);
            }
        }

        /// <summary>
        /// Reads from HttpContext.Current, so it only works on a thread that is serving a request.
        /// </summary>
        public static ReturnType GetParam<ReturnType>(string paramName)
        {
            return GetParam<ReturnType>(HttpContext.Current.Request, paramName);
        }

        /// <summary>
        /// 页面Url后面完整的参数
        /// </summary>
        /// <param name="param">名称 如a=</param>
        public static string BuildUrl(HttpRequest request, string param)
        {
            // The whole URL is lowercased before searching, so param must be given in lowercase
            // and the returned URL is lowercase too.
            string requesturl = request.Url.ToString().ToLower();
            string requesturl2 = requesturl;
            if (requesturl.IndexOf(param) > 0)
            {
                if (requesturl.IndexOf("&", requesturl.IndexOf(param) + param.Length) > 0)
                {
                    requesturl2 = requesturl.Substring(0, requesturl.IndexOf(param)) + requesturl.Substring(requesturl.IndexOf("&", requesturl.IndexOf(param) + param.Length) + 1);
                }
                else
                {
                    requesturl2 = requesturl.Substring(0, requesturl.IndexOf(param) - 1);
                }
                return requesturl2;
            }
            else
            {
                // With no match, the lowercased URL is returned unchanged.
                return requesturl2;
            }
        }

        public static bool UrlExistsUsingHttpWebRequest(string url)
        {
            try
            {
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                // HEAD fetches only the status and headers, and any status other than 200, or no
                // answer within the timeout, gives false. Only WebException is caught, so an
                // exception from WebRequest.Create for a malformed URL reaches the caller.
                httpWebRequest.Method = "HEAD";
                httpWebRequest.Timeout = 2000;  //2 seconds  
                using (var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    return httpWebResponse.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException e)
            {
                // A non-2xx status carries its response in the exception; it is closed as well.
                if (e.Response != null)
                {
                    e.Response.Close();
                }
                return false;
            }
        }

        /// <summary>  
        /// HttpWebRequest请求方法  
        /// </summary>  
        /// <param name="method">get或post，取值：POST  GET</param>  
        /// <param name="url">URL地址</param>  
        /// <param name="postData">post数据</param>  
        /// <returns>返回字符串</returns>  
        private static string _WebRequest(string method, string url, string postData)
        {
            HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
            webRequest.Method = method;
            // Turning off Expect: 100-continue sends a POST body at once instead of waiting for an
            // interim reply from the server.
            webRequest.ServicePoint.Expect100Continue = false;
            // Compared in lowercase, so "POST" and "post" both send a body; any other method sends
            // none and postData is ignored.
            if (method.ToLower() == "post")
            {
                webRequest.ContentType = "application/x-www-form-urlencoded";

                // A StreamWriter without an encoding writes UTF-8. Closing it in finally also
                // closes the request stream, which must happen before GetResponse so that the body
                // is complete.
                StreamWriter requestWriter = new StreamWriter(webRequest.GetRequestStream());
                try
                {
                    requestWriter.Write(postData);
                }
                catch
                {
                    throw;
                }
                finally
                {
                    requestWriter.Close();
                }
            }
            return _WebResponseGet(webRequest);
        }

        /// <summary>  
        /// HttpWebResponse方法
        /// </summary>  
        private static string _WebResponseGet(HttpWebRequest webRequest)
        {
            WebResponse response = null;
            StreamReader responseReader = null;
            string responseData = "";
            try
            {
                response = webRequest.GetResponse();
                // The body is decoded by StreamReader's default UTF-8 handling, not by the charset
                // the response declares.
                responseReader = new StreamReader(response.GetResponseStream());
                responseData = responseReader.ReadToEnd();
            }
            catch (WebException e)
            {
                // An error status carries its response in the exception.
                response = e.Response;
                throw;
            }
            finally
            {
                // Closes the response and its stream; when GetResponse threw there is no reader, and
                // the caller sees the first error.
                if (response != null)
                {
                    response.Close();
                }
                if (responseReader != null)
                {
                    responseReader.Close();
                }
            }

            return responseData;
        }

        /// <summary>
        /// GET请求
        /// </summary>
        /// <param name="url">URL地址</param>
        public static string RequestByGet(string url)
        {
            // A null body is fine here because only POST writes one.
            return _WebRequest("get", url, null);
        }

        /// <summary>
        /// POST请求
        /// </summary>
        /// <param name="url">请求地址</param>
        /// <param name="json2post">要POST的数据，JSON格式的字符串</param>
        public static string RequestByPost(string url, string json2post)
        {
            return _WebRequest("POST", url, json2post);
        }

        public static FileStream GetFileStream(string url)
        {
            // Opens an existing local file for reading and writing and throws if it is missing;
            // the caller must dispose the stream.
            return new FileStream(url, FileMode.Open);
        }
    }
}
