/*
 * Le poste client : il se connecte au service de réplication (utilisateur et mot de passe donnés en
 * arguments ou demandés) et à la base, charge les greffons de son dossier et les paramètres de
 * l'utilisateur, puis ouvre la fenêtre principale ; ses journaux et audits NF525 s'écrivent dans son
 * dossier, à côté de ses paramètres. Un refus de connexion est
 * dit à l'utilisateur et le programme sort avec le code 1.
 *
 * Arguments : --hote H --port P --base CHAINE --utilisateur U --motdepasse M (tous facultatifs ;
 * par défaut 127.0.0.1, 7010 et la base gestion sur 127.0.0.1:5432).
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LienSGBDM;
using LoadResources;
using norroZo.Parametre;
using TemplateObjet;

namespace Poste
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            Dictionary<string, string> options = new Dictionary<string, string>
            {
                { "hote", "127.0.0.1" },
                { "port", "7010" },
                { "base", "Host=127.0.0.1;Port=5432;Username=postgres;Database=gestion" },
            };
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];

            Application.EnableVisualStyles();
            if (!options.ContainsKey("utilisateur") || !options.ContainsKey("motdepasse"))
            {
                using (FenetreConnexion connexion = new FenetreConnexion())
                {
                    if (connexion.ShowDialog() != DialogResult.OK)
                        return 1;
                    options["utilisateur"] = connexion.Utilisateur;
                    options["motdepasse"] = connexion.MotDePasse;
                }
            }

            try
            {
                SGBDM.Connecter(new ProgressTraitment(LString.From("Connexion"), null, null), options["hote"], int.Parse(options["port"]),
                    options["utilisateur"], options["motdepasse"], options["base"]);
            }
            catch (Exception e)
            {
                MessageBox.Show(LoadPack.StringFormat("Connexion impossible : {0}", e.Message), LoadPack.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return 1;
            }

            // Journaux et audits NF525 du poste dans son dossier, à côté de ses paramètres.
            logger.ULogSystem.Courant = new logger.ULogSystem(System.IO.Path.GetDirectoryName(MetierParametre.FichierLocal), SGBDM.Replicateur.CurrentService.NUR);
            PlugIns.PluginManager.DefaultManager.Charger(AppDomain.CurrentDomain.BaseDirectory);
            ChargerParametres();
            try
            {
                Application.Run(new FenetrePrincipale());
            }
            finally
            {
                SGBDM.Deconnecter();
            }
            return 0;
        }

        /// <summary>
        /// Les paramètres de l'utilisateur connecté, pour le magasin du service (s'il en tient un).
        /// </summary>
        public static void ChargerParametres()
        {
            string magasin = SGBDM.Replicateur.LinkState.HasFlag(SGBDM.Dialogue.State.Store) ? SGBDM.Replicateur.CurrentService.NoMagasin : "";
            using (ContexteFrontEnd c = new ContexteFrontEnd(new ProgressTraitment(LString.From("Paramètres"), null, null)))
            {
                MetierParametre parametres = MetierParametre.LoadFromAllMagasinProfil(c, SGBDM.Replicateur.CurrentLicence, Parametre.Params.Set, magasin, SGBDM.Replicateur.CurrentUser.No_Profil);
                parametres.Username = SGBDM.Replicateur.CurrentUser.Name;
                parametres.SystemCache = new CacheSystemeFrontEnd();
                SGBDM.Parametres = parametres;
            }
        }
    }
}
