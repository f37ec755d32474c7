/*
 * Extends WebClient so that every request it creates uses this instance's Timeout, in
 * milliseconds.
 */
using System;
using System.Net;

namespace elteNia.webClient
{
    class WebClientEx : WebClient
    {
        public int Timeout
        {
            get;
            set;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wr = base.GetWebRequest(address);
            wr.Timeout = this.Timeout;
            return wr;
        }

    }
}
