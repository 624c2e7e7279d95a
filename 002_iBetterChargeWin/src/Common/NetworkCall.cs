using System;

namespace Common
{
    /// <summary>
    /// Prepares a call to a web address for HttpUtil.
    /// </summary>
    public sealed class NetworkCall
    {
        public NetworkCall()
        {
            this.Timeout = TimeSpan.FromSeconds(100d);
        }

        /// <summary>
        /// How long HttpUtil waits for the answer.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// The prepared address, escaped; set by PrepareNetworkCall.
        /// </summary>
        public string EncodedFullUrl { get; private set; }

        public NetworkCall PrepareNetworkCall(string url)
        {
            this.EncodedFullUrl = new Uri(url).AbsoluteUri;
            HttpUtil.Timeout = this.Timeout;
            return this;
        }
    }
}
