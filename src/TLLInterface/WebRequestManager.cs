/*
 * Sends blocking HTTP requests through one shared HttpClient and returns the trimmed response body
 * as a string. Failures, including non-success status codes, come back as errorPrefix followed by
 * the exception message. Callers that pass "error|" tell errors apart from real responses by that
 * prefix.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Http;

namespace FenriZo.TLLInterface
{
    internal class WebRequestManager
    {
        /// <summary>
        /// One static client serves every call, so connections are reused rather than opened per
        /// request.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public static string MakeRequest(string url, string queryString, string errorPrefix = "")
        {
            try
            {
                // The query is appended after "?" as given, so it must already be URL-encoded; an
                // empty query still leaves a trailing "?".
                string fullUrl = url + "?" + queryString;
                HttpResponseMessage response = _httpClient.GetAsync(fullUrl).GetAwaiter().GetResult();
                // Turns any non-2xx status into an exception so it reaches the prefixed error
                // path.
                response.EnsureSuccessStatusCode();

                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim();
            }
            catch (Exception e)
            {
                return errorPrefix + e.Message;
            }
        }

        public static string MakePostRequest(string url, string postData, string errorPrefix = "")
        {
            try
            {
                // postData goes out unchanged as the form body, e.g. "tdata=..." from the
                // telemetry sender.
                var content = new StringContent(postData, Encoding.UTF8, "application/x-www-form-urlencoded");
                HttpResponseMessage response = _httpClient.PostAsync(url, content).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                return response.Content.ReadAsStringAsync().GetAwaiter().GetResult().Trim();
            }
            catch (Exception e)
            {
                return errorPrefix + e.Message;
            }
        }

        public static string DownloadFile(string url, string localPath, string queryString = "", string errorPrefix = "")
        {
            try
            {
                string fullUrl = url + "?" + queryString;
                HttpResponseMessage response = _httpClient.GetAsync(fullUrl).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();

                // FileMode.Create replaces any existing file at localPath.
                using (var fileStream = new FileStream(localPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    response.Content.CopyToAsync(fileStream).GetAwaiter().GetResult();
                }
                return "OK";
            }
            catch (Exception e)
            {
                return errorPrefix + e.Message;
            }
        }
    }
}
