/*
 * Arguments de la tâche d'importation d'un fichier fournisseur : le fichier, la définition
 * de son importation, la collection, la saison et le fournisseur des fiches, le code RFS
 * par défaut, et la création automatique des modèles des fiches mises en attente.
 */
using mellaNia.Common;

namespace Referencier.Utilitaires
{
    public class ArgsImportations : TemplateObjet.SerializableXml<ArgsImportations>
    {
        public string Fichier = "";
        public InfoImportation Importation = new InfoImportation();
        public long No_Collection;
        public long No_Saison;
        public long? No_Fournisseur;
        public string CodeRFS = "";
        public bool CreationAutomatique;
    }
}
