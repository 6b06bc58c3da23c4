/*
 * A WebClient whose requests all share one CookieContainer, so cookies set by one response are
 * sent with later requests. It also applies a configurable timeout and writes a debug log line for
 * every request. The container can be swapped through Session or passed in by GetNetWebClient,
 * letting several clients share one session.
 */
using logger;

using System;
using System.Net;

namespace NetworkLayer.Utilitaires
{
    public class CookieAwareWebClient : WebClient
    {

        /// <summary>
        /// Copied into WebRequest.Timeout, which is in milliseconds, on each request.
        /// </summary>
        private int _Timeout = 0xFDE8;

        private CookieContainer m_container = new CookieContainer();

        public int TimeOut
        {
            get
            {
                return _Timeout;
            }
            set
            {
                _Timeout = value;
            }
        }

        public CookieContainer Session
        {
            get
            {
                return m_container;
            }
            set
            {
                m_container = value;
            }
        }

        public static CookieAwareWebClient GetNetWebClient(CookieContainer Session)
        {
            return new CookieAwareWebClient() { Session = Session };
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            // Only HTTP requests get the cookie container; other request kinds still get the
            // timeout and the log line.
            WebRequest WR = base.GetWebRequest(address);
            if (WR is HttpWebRequest)
            {
                (WR as HttpWebRequest).CookieContainer = this.m_container;
            }
            WR.Timeout = this._Timeout;
            logger.ULog.AppLog.Debug("Requête web ({0}) {1}", WR.Method, WR.RequestUri);
            return WR;
        }
    }
}
