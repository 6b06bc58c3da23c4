/*
 * Un script de génération de gencod : le masque du code, le filtre des articles
 * concernés et si le filtre se juge taille par taille.
 */
namespace TemplateObjet.ParamsControl.TypeParametre
{
    public class ScriptGencod
    {
        public string MaskGencod = "";

        /// <summary>
        /// Filtre (XML) des articles auxquels le script s'applique.
        /// </summary>
        public string Filtre = "";

        public bool FiltreALaTaille;
    }
}
