/*
 * Remplaçant des arguments d'événements de Microsoft.Web.WebView2.Core : le moteur WebView2 ne
 * tourne pas sous Mono et ses arguments n'ont pas de constructeur public. Mêmes noms de
 * membres que ceux du paquet, pour le code qui les lit.
 */
using System;

namespace Microsoft.Web.WebView2.Core
{
    /// <summary>Une navigation de la page commence ; Cancel l'arrête.</summary>
    public class CoreWebView2NavigationStartingEventArgs : EventArgs
    {
        public string Uri { get; }

        public bool Cancel { get; set; }

        public CoreWebView2NavigationStartingEventArgs(string Uri)
        {
            this.Uri = Uri;
        }
    }

    /// <summary>Un message posté par la page (window.chrome.webview.postMessage).</summary>
    public class CoreWebView2WebMessageReceivedEventArgs : EventArgs
    {
        private readonly string _Texte;

        /// <summary>Le message en JSON (un texte y est entre guillemets).</summary>
        public string WebMessageAsJson { get; }

        public CoreWebView2WebMessageReceivedEventArgs(string WebMessageAsJson, string Texte)
        {
            this.WebMessageAsJson = WebMessageAsJson;
            _Texte = Texte;
        }

        /// <summary>Le message s'il est un texte ; sinon ArgumentException, comme WebView2.</summary>
        public string TryGetWebMessageAsString()
        {
            if (_Texte == null)
                throw new ArgumentException("Le message n'est pas un texte");
            return _Texte;
        }
    }
}
