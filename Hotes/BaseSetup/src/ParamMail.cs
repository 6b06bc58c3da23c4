/*
 * Modèle de fiche du courrier : le serveur SMTP du service connecté (sa configuration dans
 * rep_replicateur.repconf), lu dans la base et enregistré par le service.
 */
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using Listes;
using LoadResources;
using RepClient.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace BaseSetup
{
    public class ParamMail : IBrowseRecordFormTemplate
    {
        private FicheParametres _Fiche;
        private Form _Proprietaire;

        public VForm CreateRecordWindow(Form Proprietaire)
        {
            _Proprietaire = Proprietaire;
            return _Fiche = new FicheParametres(LoadPack.Translate("Courrier"));
        }

        public void SetBrowseContext(object Contexte)
        {
        }

        public void LoadData(string Reference, bool LectureSeule, string Valeurs)
        {
            string no = SGBDM.Replicateur.CurrentService.NoReplicateur;
            string xml = "";
            using (ProgressTraitment tt = new ProgressTraitment(LString.From("Lecture de la configuration du service"), null, null))
            using (SQLDirectReader lecteur = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT COALESCE(repconf, '') FROM rep_replicateur WHERE no_rep_replicateur::text = {0}"))
            {
                lecteur.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult Resultat) =>
                {
                    if (Resultat.DataReader.Read())
                        xml = Resultat.DataReader.GetString(0);
                };
                lecteur.Execute(tt, no);
            }
            RepRemoteConfig config = xml == "" ? new RepRemoteConfig() : RepRemoteConfig.LoadFromXML(xml);
            _Fiche.AjouterZone("hote", "Serveur SMTP", config.SmtpHost);
            _Fiche.AjouterZone("port", "Port", config.SmtpPort.ToString());
            _Fiche.AjouterZone("utilisateur", "Utilisateur", config.SmtpUser);
            _Fiche.AjouterZone("motdepasse", "Mot de passe", config.SmtpPassword, true);
            _Fiche.Enregistrer = c =>
            {
                config.SmtpHost = _Fiche["hote"];
                config.SmtpPort = int.TryParse(_Fiche["port"], out int port) ? port : 25;
                config.SmtpUser = _Fiche["utilisateur"];
                config.SmtpPassword = _Fiche["motdepasse"];
                c.SendToReplicateur(new Instructions { new InstructionUpdate("rep_replicateur", new Field("repconf", config.ToXml()), no) });
            };
            if (LectureSeule)
                _Fiche.LectureSeule();
            _Fiche.ShowOwned(_Proprietaire);
        }
    }
}
