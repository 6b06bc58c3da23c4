/*
 * Modèle de fiche d'une société (table societe) : son nom et sa ville, lus dans la base et
 * enregistrés par le service.
 */
using System.Windows.Forms;
using AvForm;
using Listes;
using LoadResources;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet;

namespace BaseSetup
{
    public class ParamSocietesModif : IBrowseRecordFormTemplate
    {
        private FicheParametres _Fiche;
        private Form _Proprietaire;

        public VForm CreateRecordWindow(Form Proprietaire)
        {
            _Proprietaire = Proprietaire;
            return _Fiche = new FicheParametres(LoadPack.Translate("Société"));
        }

        public void SetBrowseContext(object Contexte)
        {
        }

        public void LoadData(string Reference, bool LectureSeule, string Valeurs)
        {
            string nom = null, ville = "";
            using (ProgressTraitment tt = new ProgressTraitment(LString.From("Lecture de la société"), null, null))
            using (SQLDirectReader lecteur = new SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, "SELECT COALESCE(nom, ''), COALESCE(ville, '') FROM societe WHERE no_societe::text = {0} AND quarantaine = 0"))
            {
                lecteur.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult Resultat) =>
                {
                    if (Resultat.DataReader.Read())
                    {
                        nom = Resultat.DataReader.GetString(0);
                        ville = Resultat.DataReader.GetString(1);
                    }
                };
                lecteur.Execute(tt, Reference ?? "");
            }
            if (nom == null)
                throw new LException("Société n°{0} non trouvée", Reference);
            _Fiche.AjouterZone("nom", "Nom", nom);
            _Fiche.AjouterZone("ville", "Ville", ville);
            _Fiche.Enregistrer = c => c.SendToReplicateur(new Instructions { new InstructionUpdate("societe", new[] { new Field("nom", _Fiche["nom"]), new Field("ville", _Fiche["ville"]) }, Reference) });
            if (LectureSeule)
                _Fiche.LectureSeule();
            _Fiche.ShowOwned(_Proprietaire);
        }
    }
}
