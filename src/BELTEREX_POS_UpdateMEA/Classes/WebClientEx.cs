using System;
using System.Net;

namespace POPs_UpdateMiddleEast.Classes
{
    /// <summary>
    /// WebClient whose requests take the given Timeout
    /// </summary>
    class WebClientEx : WebClient
    {
        public TimeSpan Timeout { get; set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            // Applies Timeout, in whole milliseconds, to every request this client creates.
            request.Timeout = (int)Timeout.TotalMilliseconds;
            return request;
        }
    }
}
