/*
 * Paramètres d'un contexte du service ouvert pour un profil : ceux du service, avec le numéro du
 * profil et le nom de son utilisateur.
 */
using System;
using TemplateObjet.ParamsControl;

namespace RepDaemon
{
    public class ParametresProfil : IParamsValues
    {
        private readonly IParamsValues _Service;

        public ParametresProfil(IParamsValues Service, string NoProfil, string Username)
        {
            _Service = Service;
            No_Profil = NoProfil;
            this.Username = Username;
        }

        public string No_Profil { get; }

        public string Username { get; }

        public string XmlFilter => _Service.XmlFilter;

        public IOLicence.IOLicence Licence => _Service.Licence;

        public object GetValue(string Nom) => _Service.GetValue(Nom);

        public string GetString(string Nom) => _Service.GetString(Nom);

        public bool GetBool(string Nom) => _Service.GetBool(Nom);

        public int GetInt32(string Nom) => _Service.GetInt32(Nom);

        public string No_Magasin => _Service.No_Magasin;

        public DateTime GetDateTime(string Nom) => _Service.GetDateTime(Nom);

        public DateTime LimitDate => _Service.LimitDate;

        public ISystemCache SystemCache => _Service.SystemCache;

        public LocalComportement LocalComportement => _Service.LocalComportement;
    }
}
