/*
 * Sends HTTP GET requests and returns the whole response body as text, logging any failure and
 * returning an empty string instead of throwing. GetResponStr relies on CreateRequest, which logs
 * and returns null when any step of building the request throws, such as a URL that cannot be
 * parsed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Cache;

namespace JalnoVan
{
    /// <summary>
    /// Http访问类
    /// </summary>
    public class HttpHelper
    {
        #region 获取请求的数据
        public static string GetResponStr(string url)
        {
            try
            {
                HttpWebRequest httpRequest = HttpHelper.CreateRequest(url, "GET");
                if (httpRequest == null)
                {
                    return "";
                }
                // A 4xx or 5xx status makes GetResponse throw WebException, which lands in the
                // catch below and yields "".
                using (HttpWebResponse httpWebResponse = httpRequest.GetResponse() as HttpWebResponse)
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
                {
                    string value = streamReader.ReadToEnd();
                    return value;
                }
            }
            catch (Exception exp)
            {
                XFrame.Data.JLogger.Current.Error("HttpHelper.GetResponStr:" + exp.Message, exp);
            }
            return "";
        }
        #endregion

        #region CreateRequest
        private static HttpWebRequest CreateRequest(string url, string method)
        {
            try
            {
                Uri uri = new Uri(url);

                var policy = new HttpRequestCachePolicy(HttpRequestCacheLevel.Revalidate);

                // DefaultCachePolicy is static, so this also changes caching for every other
                // WebRequest in the process.
                HttpWebRequest.DefaultCachePolicy = policy;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(uri);
                // Redirects are not followed, so the body read is that of the redirect response
                // itself.
                httpWebRequest.AllowAutoRedirect = false;
                httpWebRequest.AllowWriteStreamBuffering = false;
                httpWebRequest.Method = method;
                httpWebRequest.Referer = "www.printer-cloud.example";
                return httpWebRequest;
            }
            catch (Exception exp)
            {
                XFrame.Data.JLogger.Current.Error("HttpHelper.CreateRequest:" + exp.Message, exp);
            }
            return null;
        }
        #endregion
    }
}
