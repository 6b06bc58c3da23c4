/*
 * Paramètres d'un utilisateur sans réglage enregistré : pas de filtre ni licence,
 * valeurs vides, options à faux, comportement local par défaut.
 */
namespace TemplateObjet.ParamsControl
{
    public class ParametresParDefaut : IParamsValues
    {
        public string XmlFilter => "";

        public string No_Profil { get; set; } = "";

        public string Username => "";

        public IOLicence.IOLicence Licence => null;

        public object GetValue(string Nom) => null;

        public string GetString(string Nom) => "";

        public bool GetBool(string Nom) => false;

        public ISystemCache SystemCache => null;

        public LocalComportement LocalComportement { get; } = new LocalComportement();
    }
}
