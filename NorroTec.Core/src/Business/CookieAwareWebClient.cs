/*
 * Web client that gives every request it creates one shared cookie container, so cookies the
 * server sets are sent back on later requests.
 */
using System;
using System.Net;

namespace NorroTec.Core.Business
{
    public class CookieAwareWebClient : WebClient
    {
        public CookieAwareWebClient()
        {
            CookieContainer = new CookieContainer();
        }
        public CookieContainer CookieContainer { get; private set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            HttpWebRequest request = (HttpWebRequest)base.GetWebRequest(address);
            // The cast assumes an HTTP or HTTPS address.
            request.CookieContainer = CookieContainer;
            return request;
        }
    }
}
