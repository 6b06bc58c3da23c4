/*
 * Arguments de la tâche d'importation de photos : le dossier et le filtre de ses fichiers,
 * le caractère qui sépare dans un nom de fichier le code du modèle du rang de la photo
 * (« REF123_2.jpg »), et la suppression des fichiers importés.
 */
namespace Referencier.Utilitaires
{
    public class ArgsPhotoParDossier : TemplateObjet.SerializableXml<ArgsPhotoParDossier>
    {
        public string Dossier = "";
        public string Filtre = "*.jpg";
        public char Separateur = '_';
        public bool Supprimer;
    }
}
