/*
 * La fenêtre principale du poste : son menu mène aux entrées de menu des greffons chargés
 * (actives si la licence les accorde) et aux écrans des parties que rien d'autre n'ouvre, et sa
 * barre d'état dit l'utilisateur et le service connectés.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AvControl;
using AvForm;
using IOLicence;
using LienSGBDM;
using LoadResources;
using NetworkLayer.Utilitaires;
using PlugIns;
using RepGestionSQL;
using TemplateObjet;

namespace Poste
{
    public class FenetrePrincipale : Form
    {
        public readonly MenuStrip Menu = new MenuStrip();

        public FenetrePrincipale()
        {
            Text = LoadPack.ProductName;
            Width = 1024;
            Height = 700;
            StartPosition = FormStartPosition.CenterScreen;
            ToolStripMenuItem fichier = new ToolStripMenuItem(LoadPack.Translate("Fichier"));
            fichier.DropDownItems.Add(new ToolStripMenuItem(LoadPack.Translate("Quitter"), null, (s, e) => Close()));
            Menu.Items.Add(fichier);
            Menu.Items.Add(_Greffons());
            Menu.Items.Add(_Ecrans());
            Menu.Items.Add(_Parametrage());
            StatusStrip etat = new StatusStrip();
            etat.Items.Add(LoadPack.StringFormat("{0} sur le service {1}", SGBDM.Replicateur.CurrentUser.Name, SGBDM.Replicateur.CurrentService.NoReplicateur));
            Controls.Add(etat);
            Controls.Add(Menu);
            MainMenuStrip = Menu;
        }

        /// <summary>
        /// Les entrées de menu des greffons chargés, par greffon.
        /// </summary>
        private ToolStripMenuItem _Greffons()
        {
            ToolStripMenuItem greffons = new ToolStripMenuItem(LoadPack.Translate("Greffons"));
            IOLicence.IOLicence licence = SGBDM.Replicateur.CurrentLicence;
            foreach (Plugin plugin in PluginManager.DefaultManager)
            {
                foreach (PluginMenuEntry entree in plugin.OfType<PluginMenuEntry>().Where(e => e.CallEntry != null))
                {
                    greffons.DropDownItems.Add(new ToolStripMenuItem(entree.Title, entree.pIcon, (s, e) => entree.Executer(this))
                    {
                        Enabled = plugin.ControlLicence(licence) && entree.ControlLicence(licence)
                    });
                }
            }
            greffons.Enabled = greffons.DropDownItems.Count > 0;
            return greffons;
        }

        /// <summary>
        /// Les écrans d'AvControl (001) que rien d'autre n'ouvre, et les applications externes (003).
        /// </summary>
        private ToolStripMenuItem _Ecrans()
        {
            ToolStripMenuItem outils = new ToolStripMenuItem(LoadPack.Translate("Outils"));
            _Ajouter(outils, "Droits des profils", () => new FenetreDroits());
            _Ajouter(outils, "Connexion à un serveur de fichiers", () => _Hote("Connexion à un serveur de fichiers", new FTPConfigurator()));
            _Ajouter(outils, "Priorité des magasins", () =>
            {
                ControlList2 liste = new ControlList2(LoadPack.Translate("Magasins"));
                liste.Value = string.Concat(_Magasins().Select(m => "-" + m.Key + "|" + m.Value + "\n"));
                liste.ActiveSorting();
                return _Hote("Priorité des magasins", liste);
            });
            _Ajouter(outils, "Choix de droits", () => _Hote("Choix de droits", new ControlListSansOrdre(LoadPack.Translate("Droits"), Enum.GetValues(typeof(CSTRights)))));
            _Ajouter(outils, "Composition du menu des greffons", () =>
            {
                ControlList liste = new ControlList(LoadPack.Translate("Entrées"), PluginManager.DefaultManager.SelectMany(p => p).OfType<PluginMenuEntry>().Where(e => e.CallEntry != null).ToArray());
                liste.ActiveSorting();
                return _Hote("Composition du menu des greffons", liste);
            });
            _Ajouter(outils, "Type de serveur de fichiers", () =>
            {
                VMultiButton choix = new VMultiButton(LoadPack.Translate("Type de serveur de fichiers"), LoadPack.Translate("Choisissez le type du serveur"));
                choix.BuildFromEnum(typeof(FtpClient.TypeServeur));
                _Resultat(choix, () => choix.DialogResult == DialogResult.OK ? LoadPack.StringFormat("Type de serveur choisi : {0}", EnumDescription.ReturnDescription(choix.Selected)) : null);
                return choix;
            });
            _Ajouter(outils, "Magasins d'un transfert", () =>
            {
                VMagTransfertChooser choix = new VMagTransfertChooser();
                _Resultat(choix, () => choix.DialogResult == DialogResult.OK ? LoadPack.StringFormat("Transfert du magasin n°{0} vers le magasin n°{1}", choix.SelectedEmetteur, choix.SelectedRecepteur) : null);
                return choix;
            });
            _Ajouter(outils, "Stock en direct", () => new FenetreStockEnDirect());
            _Ajouter(outils, "Gestion des appareils", () => new Parametrage.AppAccess.AppManager());
            _Ajouter(outils, "Jumelage avec un service", () =>
            {
                Parametrage.AppAccess.AppBind jumelage = new Parametrage.AppAccess.AppBind();
                _Resultat(jumelage, () => jumelage.BindResult == null ? null : LoadPack.StringFormat("Appareil jumelé : identifiant {0}", jumelage.BindResult.Guid));
                return jumelage;
            });
            ToolStripMenuItem web = new ToolStripMenuItem(LoadPack.Translate("Applications web"));
            _Ajouter(web, "Compagnon", () => new WebAppCompagnon());
            _Ajouter(web, "Tâches du compagnon", () => new WebAppTask());
            _Ajouter(web, "Entrée par codes-barres", () => new WebAppEntreeBar());
            _Ajouter(web, "Inventaire par codes-barres", () => new WebAppInvBar());
            _Ajouter(web, "Sortie par codes-barres", () => new WebAppSortieBar());
            _Ajouter(web, "Rayonnage", () => new WebAppRayonnage());
            _Ajouter(web, "Vitrine", () => new WebAppShowroom());
            _Ajouter(web, "Vitrine CCV", () => new WebAppShowroomCCV());
            _Ajouter(web, "Système", () => new WebAppSysteme());
            outils.DropDownItems.Add(web);
            return outils;
        }

        private void _Ajouter(ToolStripMenuItem Menu, string Titre, Func<Form> Fenetre)
        {
            Menu.DropDownItems.Add(new ToolStripMenuItem(LoadPack.Translate(Titre), null, (s, e) =>
            {
                Form fenetre = Fenetre();
                if (fenetre is VForm)
                    ((VForm)fenetre).ShowOwned(this);
                else
                    fenetre.Show(this);
            }));
        }

        /// <summary>
        /// Montre le résultat d'un dialogue (null : aucun) quand il se ferme.
        /// </summary>
        private void _Resultat(Form Dialogue, Func<string> Texte)
        {
            Dialogue.FormClosed += (s, e) =>
            {
                string texte = Texte();
                if (texte != null)
                    MessageBox.Show(this, texte, Dialogue.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
            };
        }

        /// <summary>
        /// Une fenêtre qui montre le contrôle.
        /// </summary>
        private static Form _Hote(string Titre, Control Controle)
        {
            Form hote = new VForm { Text = LoadPack.Translate(Titre), ClientSize = Controle.Size };
            Controle.Dock = DockStyle.Fill;
            hote.Controls.Add(Controle);
            return hote;
        }

        /// <summary>
        /// Codes et noms des magasins hors quarantaine, par code.
        /// </summary>
        private static List<KeyValuePair<string, string>> _Magasins()
        {
            List<KeyValuePair<string, string>> magasins = new List<KeyValuePair<string, string>>();
            using (ProgressTraitment tt = new ProgressTraitment(LString.From("Lecture des magasins"), null, null))
            using (SQLDirectReader lecteur = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT code_magasin, nom FROM magasin WHERE quarantaine = 0 ORDER BY code_magasin"))
            {
                lecteur.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult Resultat) =>
                {
                    while (Resultat.DataReader.Read())
                        magasins.Add(new KeyValuePair<string, string>(Resultat.DataReader.GetString(0), Resultat.DataReader.GetString(1)));
                };
                lecteur.Execute(tt);
            }
            return magasins;
        }

        /// <summary>
        /// Les écrans de paramétrage (003) : paramètres, thèmes, ports d'impression, console de réplication.
        /// </summary>
        private ToolStripMenuItem _Parametrage()
        {
            ToolStripMenuItem parametrage = new ToolStripMenuItem(LoadPack.Translate("Paramétrage"));
            _Ajouter(parametrage, "Paramètres du logiciel", () => new Parametrage.WinParams());
            parametrage.DropDownItems.Add(new ToolStripMenuItem(LoadPack.Translate("Enregistrer le thème..."), null, (s, e) =>
            {
                using (SaveFileDialog choix = new SaveFileDialog { Filter = LoadPack.Translate("Thème") + "|*.xml", AddExtension = true })
                    if (choix.ShowDialog(this) == DialogResult.OK)
                        Parametrage.ThemesFichier.Enregistrer(choix.FileName);
            }));
            parametrage.DropDownItems.Add(new ToolStripMenuItem(LoadPack.Translate("Appliquer un thème..."), null, (s, e) =>
            {
                using (OpenFileDialog choix = new OpenFileDialog { Filter = LoadPack.Translate("Thème") + "|*.xml" })
                    if (choix.ShowDialog(this) == DialogResult.OK)
                        try
                        {
                            Parametrage.ThemesFichier.Appliquer(choix.FileName, this);
                        }
                        catch (Exception x)
                        {
                            // Un contenu que la lecture du thème refuse : le fichier n'est pas un thème.
                            MessageBox.Show(this, x is InvalidOperationException ? LoadPack.Translate("Le fichier n'est pas un fichier de thème !") : x.Message, LoadPack.Translate("Appliquer un thème"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
            }));
            _Ajouter(parametrage, "Port d'impression", () =>
            {
                Parametrage.Controls.ControlParamPort port = new Parametrage.Controls.ControlParamPort { Info = LoadPack.Translate("Port"), Size = new System.Drawing.Size(260, 48) };
                port.AfficheDonnee();
                return _Hote("Port d'impression", port);
            });
            _Ajouter(parametrage, "Choix d'une imprimante d'étiquettes", () => new Parametrage.PortUI.SelectionImprimantes());
            _Ajouter(parametrage, "Console de réplication", () => new Rensaren.Configuration.VisualRepConf());
            return parametrage;
        }
    }
}
