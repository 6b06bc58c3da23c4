/*
 * Paramètres d'un utilisateur sans réglage enregistré : pas de filtre, options à faux, textes vides,
 * comportement local par défaut.
 */
namespace TemplateObjet.ParamsControl
{
    public class ParametresParDefaut : IParamsValues
    {
        public string XmlFilter => "";

        public string No_Profil { get; set; } = "";

        public bool GetBool(string Nom) => false;

        public string GetString(string Nom) => "";

        public ISystemCache SystemCache => null;

        public LocalComportement LocalComportement { get; } = new LocalComportement();
    }
}
