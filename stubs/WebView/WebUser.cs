/*
 * Remplaçant du contrôle WebView.WebUser, qui montre une application web du service dans
 * WebView2 (moteur absent sous Mono). Il montre l'adresse de la page (Serveur, NameApp,
 * Chemin) et le journal des échanges ; la page y est jouée par PosterMessage et Naviguer,
 * qui lèvent WebMessageReceived et NavigationStarting comme le ferait WebView2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;

namespace WebView
{
    public class WebUser : UserControl
    {
        /// <summary>Adresse du serveur des applications web.</summary>
        public static string Serveur = "http://127.0.0.1/";

        private readonly Label _Adresse = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft };
        private readonly ListBox _Journal = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private string _NameApp;
        private string _Chemin;

        public event EventHandler<CoreWebView2NavigationStartingEventArgs> NavigationStarting;

        public event EventHandler<CoreWebView2WebMessageReceivedEventArgs> WebMessageReceived;

        /// <summary>Messages envoyés à la page, dans l'ordre.</summary>
        public readonly List<string> MessagesEnvoyes = new List<string>();

        /// <summary>Nombre de rechargements de la page.</summary>
        public int Rechargements { get; private set; }

        public WebUser()
        {
            Controls.Add(_Journal);
            Controls.Add(_Adresse);
        }

        public string NameApp
        {
            get { return _NameApp; }
            set { _NameApp = value; _Charger(); }
        }

        public string Chemin
        {
            get { return _Chemin; }
            set { _Chemin = value; _Charger(); }
        }

        /// <summary>Adresse de la page chargée.</summary>
        public string Adresse { get; private set; } = "";

        private void _Charger()
        {
            Adresse = Serveur + (_NameApp ?? "") + "/" + (_Chemin ?? "");
            _Adresse.Text = Adresse;
        }

        public void SendMessageToWebView(string Message)
        {
            MessagesEnvoyes.Add(Message);
            _Journal.Items.Add("→ " + Message);
        }

        /// <summary>Recharge la page (Control.Refresh, que Windows Forms appelle lui-même, ne fait que redessiner).</summary>
        public new void Refresh()
        {
            base.Refresh();
            Rechargements++;
            _Charger();
            _Journal.Items.Add("↻ " + Adresse);
        }

        /// <summary>La page poste un texte.</summary>
        public void PosterMessage(string Texte)
        {
            _Journal.Items.Add("← " + Texte);
            string json = "\"" + Texte.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(json, Texte));
        }

        /// <summary>La page navigue vers l'adresse ; une navigation annulée laisse la page en place.</summary>
        public void Naviguer(string Uri)
        {
            CoreWebView2NavigationStartingEventArgs e = new CoreWebView2NavigationStartingEventArgs(Uri);
            NavigationStarting?.Invoke(this, e);
            if (!e.Cancel)
            {
                Adresse = Uri;
                _Adresse.Text = Uri;
            }
        }
    }
}
