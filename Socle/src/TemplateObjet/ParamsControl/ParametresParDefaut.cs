/*
 * Paramètres d'un utilisateur sans réglage enregistré : pas de filtre ni licence,
 * valeurs vides ou nulles, options à faux, saisie ouverte depuis 2000, comportement
 * local par défaut (ou celui qu'on lui donne).
 */
namespace TemplateObjet.ParamsControl
{
    public class ParametresParDefaut : IParamsValues
    {
        public string XmlFilter => "";

        public string No_Profil { get; set; } = "";

        public object GetValue(string Nom) => null;

        public string GetString(string Nom) => "";

        public bool GetBool(string Nom) => false;

        public int GetInt32(string Nom) => 0;

        public string Username { get; set; } = "";

        public string No_Magasin { get; set; } = "";

        public IOLicence.IOLicence Licence { get; set; }

        public System.DateTime GetDateTime(string Nom) => System.DateTime.MinValue;

        public System.DateTime LimitDate { get; set; } = new System.DateTime(2000, 1, 1);

        public ISystemCache SystemCache { get; set; }

        public LocalComportement LocalComportement { get; set; } = new LocalComportement();
    }
}
