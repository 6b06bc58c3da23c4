/*
 * Base des extracteurs de fichiers fournisseurs : la définition de l'importation, le
 * destinataire des messages et des erreurs, le fichier lu, la saison, et le groupe RFS
 * (code de sous-famille du référenceur) donné par défaut à l'importation.
 */
using mellaNia.Common;

namespace mellaNia.Utilitaire
{
    public abstract class Extracteur
    {
        protected InfoImportation _InfoImportation;
        protected IExtracteur _IExtracteur;
        protected string _FileName = "";
        protected long _No_Saison;

        /// <summary>
        /// Code RFS (sous-famille du référenceur) des fiches dont le fichier n'en donne pas.
        /// </summary>
        public string CodeRFS = "";

        /// <summary>
        /// Nombre d'erreurs signalées.
        /// </summary>
        public int NbErreurs;

        protected Extracteur(InfoImportation InfoImportation, IExtracteur IExtracteur, string FileName, long No_Saison)
        {
            _InfoImportation = InfoImportation;
            _IExtracteur = IExtracteur;
            _FileName = FileName ?? "";
            _No_Saison = No_Saison;
        }

        protected void MessageErr(string Msg)
        {
            NbErreurs++;
            _IExtracteur.Erreur(Msg);
        }

        /// <summary>
        /// Partie du code RFS par défaut qui commence à Debut, d'au plus Longueur caractères ; Debut passe après elle.
        /// </summary>
        public string GroupeRFS(ref int Debut, int Longueur)
        {
            if (Debut >= CodeRFS.Length)
                return "";
            string groupe = CodeRFS.Substring(Debut, System.Math.Min(Longueur, CodeRFS.Length - Debut));
            Debut += groupe.Length;
            return groupe;
        }
    }
}
