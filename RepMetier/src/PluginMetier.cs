/*
 * Greffon d'un objet métier : il lit, après le métier, ce qu'il lui ajoute (par exemple les
 * groupes d'un profil).
 */
using RepGestionBase;

namespace RepMetier
{
    public abstract class PluginMetier
    {
        /// <summary>
        /// Lit ce que le greffon ajoute au métier qui vient d'être lu.
        /// </summary>
        public abstract void Load(ContexteMetier ContexteMetier, CMetier Metier);
    }
}
