/*
 * Hosts a WebUser web view that loads the page given by NameApp and Chemin, and opens host windows
 * when the page asks. Requests arrive either as a posted web message or as a navigation to an
 * address containing "?ta=" followed by URL-encoded DataCommandeUI JSON. The Action chooses a form
 * by assembly-qualified type name, created at run time. When that form returns OK, the page is
 * told through a message carrying the command, or the whole view is reloaded. Navigations carrying
 * "?url=" with an absolute http or https address are opened outside the application.
 */
using System;
using System.Diagnostics;
using System.Web;
using System.Windows.Forms;
using AvForm;
using Listes;
using Microsoft.Web.WebView2.Core;
using RepDaemon.WebService2.ConnecteurWebFrom;
using TemplateObjet;
using WebView;

namespace AvControl
{
    public partial class WebApp_1 : VForm
    {
        private String _Chemin = "";
        private String _NameApp;

        public WebApp_1()
        {
            InitializeComponent();

            // Only a non-empty string message is parsed; actions other than societe, mail, entmvt,
            // opn and filtre are ignored.
            webUser1.WebMessageReceived += (sender, e) =>
            {
                if (e.WebMessageAsJson == "undefined") return; //sinon il boucle quelquefois pour rien

                var data = e.TryGetWebMessageAsString();
                if (string.IsNullOrEmpty(data)) return;
                var x = SerializableJSON<DataCommandeUI>.LoadFromJSON(data);
                switch (x.Action)
                {
                    case "societe":
                        // ActionRef[0] carries the company reference that LoadData opens.
                        AppelModification("BaseSetup.ParamSocietesModif,BaseSetup", ((DataCommandeUI)x).ActionRef[0]);
                        break;
                    case "mail":
                        AppelModification("BaseSetup.ParamMail,BaseSetup", "");
                        break;
                    case "entmvt":
                        AppeVForm("Mouvements.ListeMouvements,Mouvements", new object[] { "entmvt", ((DataCommandeUI)x).ActionRef });
                        break;
                    case "opn":
                        // opn and filtre pass the command along so the window's OK can post it
                        // back to the page instead of reloading.
                        AppeVForm("SaisieCodeBarres.Communication.ReceptionDonnee,SaisieCodeBarres", new object[] { "barreent", ((DataCommandeUI)x).ActionRef }, false, x);
                        break;
                    case "filtre":
                        AppeFiltre("ExtractionWindow.FiltersWindowWeb,ExtractionWindow", new object[] { "filtre", ((DataCommandeUI)x).ActionRef }, false, x);
                        break;
                }
            };
        }

        /// <summary>
        /// Chains to the default constructor so the message handler is attached, then hands the web
        /// view its application name and optional path.
        /// </summary>
        public WebApp_1(String Titre, String NameApp, String chemin ="") : this()
        {
            this.Text = Titre;
            _NameApp = NameApp;
            _Chemin = chemin;
            this.webUser1.NameApp = _NameApp;
            this.webUser1.Chemin = _Chemin;
        }

        void AppelModification(String Template, String reference, Object Context = null)
        {
            // Template is an assembly-qualified type name resolved at run time; the created
            // instance must implement IBrowseRecordFormTemplate.
            IBrowseRecordFormTemplate template = Activator.CreateInstance(Type.GetType(Template)) as IBrowseRecordFormTemplate;
            VForm Window = template.CreateRecordWindow(this.FindForm());
            Window.Owner = this.FindForm();
            // The page is reloaded only when the record window closes with OK.
            Window.ApresParentReactive += (sender, e) =>
            {
                if (Window.DialogResult == DialogResult.OK)
                {
                    this.webUser1.Refresh();
                }
            };
            // The context, when given, is applied before LoadData opens the record; mail passes an
            // empty reference.
            if (Context != null)
                template.SetBrowseContext(Context);
            template.LoadData(reference, false, "");
        }


        /// <summary>
        /// With IsShow false the context is set before showing and again on Shown; with IsShow true
        /// it is set only on Shown.
        /// </summary>
        void AppeVForm(String Template, Object Context = null, Boolean IsShow = false, DataCommandeUI datacommandeui = null)
        {
            Type t = Type.GetType(Template);
            VForm Window = Activator.CreateInstance(t) as VForm;
            Window.Shown += (sender, e) =>
            {
                if (Context != null)
                    Window.SetContext(Context);
            };
            Window.ApresParentReactive += (sender, e) =>
            {
                if (Window.DialogResult == DialogResult.OK)
                {
                    // Posts the original command back with Action set to refresh so the page
                    // updates its own data; without a command it posts a marker text and reloads
                    // the view.
                    if (datacommandeui != null)
                    {
                        datacommandeui.Action = "refresh";
                        webUser1.SendMessageToWebView(datacommandeui.ToJSON());
                    }
                    else
                    {
                        webUser1.SendMessageToWebView("datacommandeui null");
                        this.webUser1.Refresh();
                    }

      
                }
            };
            if (Context != null && !IsShow)
                Window.SetContext(Context);


            Window.ShowOwned(this.FindForm());
        }


        void AppeFiltre(String Template, Object Context = null, Boolean IsShow = false, DataCommandeUI datacommandeui = null)
        {
            Type t = Type.GetType(Template);
            VForm Window = Activator.CreateInstance(t) as VForm;
            Window.ApresParentReactive += (sender, e) =>
            {
                if (Window.DialogResult == DialogResult.OK)
                {//sinon le filtre ne s'affiche pas
                    // The filter window's result is read from its Tag into ActionRef[1], so the
                    // command needs at least two entries; Action stays filtre.
                    var x = Window.Tag;
                    if (datacommandeui != null)
                    {
                        datacommandeui.ActionRef[1] = x.ToString();
                        webUser1.SendMessageToWebView(datacommandeui.ToJSON());
                    }
                    else
                    {
                        webUser1.SendMessageToWebView("datacommandeui null");
                        this.webUser1.Refresh();
                    }


                    }
            };
            if (Context != null)
                Window.SetContext(Context);


            Window.ShowOwned(this.FindForm());
        }

        private void webUser1_NavigationStarting(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            // Errors from parsing, type lookup or a too-short ActionRef are swallowed, so this
            // handler never throws into the web view.
            try
            {
                // The marker may appear anywhere in the address; skipping its 4 characters leaves
                // the encoded JSON, which is URL-decoded before parsing.
                int index = e.Uri.IndexOf("?ta=");
                if (index >= 0)
                {
                    var data = SerializableJSON<DataCommandeUI>.LoadFromJSON(HttpUtility.UrlDecode(e.Uri.Substring(index + 4)));
                    // This route also knows entcde16 and the mvtmagasin actions but not filtre,
                    // and opens opn without the command, so its OK reloads the view.
                    switch (data.Action)
                    {
                        case "societe":
                            AppelModification("BaseSetup.ParamSocietesModif,BaseSetup", data.ActionRef[0]);
                            break;
                        case "mail":
                            AppelModification("BaseSetup.ParamMail,BaseSetup", "");
                            break;
                        case "entmvt":
                            AppeVForm("Mouvements.ListeMouvements,Mouvements", new object[] { "entmvt", data.ActionRef });
                            break;
                        case "entcde16":
                            AppeVForm("Mouvements.ListeMouvements,Mouvements", new object[] { "entcde16", data.ActionRef });
                            break;
                        case "mvtmagasin32":
                            AppeVForm("Mouvements.ListeMouvements,Mouvements", new object[] { "mvtmagasin32", data.ActionRef });
                            break;
                        case "mvtmagasin64":
                            AppeVForm("Mouvements.ListeMouvements,Mouvements", new object[] { "mvtmagasin64", data.ActionRef });
                            break;
                        case "mvtmagasin128":
                            AppeVForm("Mouvements.ListeMouvements,Mouvements", new object[] { "mvtmagasin128", data.ActionRef });
                            break;
                        case "opn":
                            AppeVForm("SaisieCodeBarres.Communication.ReceptionDonnee,SaisieCodeBarres", new object[] { "barreent", data.ActionRef });
                            break;
                    }
                    // Every "?ta=" navigation is cancelled, known action or not, so the current
                    // page stays loaded.
                    e.Cancel = true;
                }
                index = e.Uri.IndexOf("?url=");
                if (index >= 0)
                {
                    String Adresse = e.Uri.Substring(index + 5);
                    Uri Cible;
                    // Only absolute http or https addresses reach Process.Start, which opens them
                    // with the system's default handler.
                    if (Uri.TryCreate(Adresse, UriKind.Absolute, out Cible)
                        && (Cible.Scheme == Uri.UriSchemeHttp || Cible.Scheme == Uri.UriSchemeHttps))
                        Process.Start(Adresse);
                }
            }
            catch (Exception ex)
            {
                if (e.Uri.IndexOf("?ta=") >= 0)
                    e.Cancel = true;
                Debug.WriteLine(ex);
            }
        }

    }
}
