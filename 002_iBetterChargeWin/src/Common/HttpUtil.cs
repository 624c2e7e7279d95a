using System;
using System.IO;
using System.Net.Http;

namespace Common
{
    public static class HttpUtil
    {
        private static readonly HttpClient s_Client = new HttpClient() { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        /// <summary>
        /// How long In waits for an answer; NetworkCall sets it.
        /// </summary>
        public static TimeSpan Timeout = TimeSpan.FromSeconds(100d);

        /// <summary>
        /// Reads the answer of a GET to url; a failed request throws.
        /// </summary>
        public static StreamReader In(string url)
        {
            using (System.Threading.CancellationTokenSource cancel = new System.Threading.CancellationTokenSource(Timeout))
            {
                HttpResponseMessage response = s_Client.GetAsync(url, cancel.Token).GetAwaiter().GetResult();
                response.EnsureSuccessStatusCode();
                return new StreamReader(response.Content.ReadAsStream());
            }
        }
    }
}
