/*
 * Licence du produit : lue dans le dossier réglé (IOLicence.DossierLicence, ou
 * la variable d'environnement GESTION_DOSSIER_LICENCE), fichier licence.xml
 * (identifiant, droits et options accordés) signé par licence.sig avec la clé publique
 * licence.public.xml (RSA + SHA-256). Aucune clé n'est créée ni écrite ici :
 * sans licence installée ou valide, la licence n'a pas d'identifiant et
 * n'accorde aucun droit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace IOLicence
{
    public class IOLicence
    {
        private static string _DossierLicence;

        /// <summary>
        /// Dossier de la licence installée.
        /// </summary>
        public static string DossierLicence
        {
            get { return _DossierLicence ?? Environment.GetEnvironmentVariable("GESTION_DOSSIER_LICENCE"); }
            set { _DossierLicence = value; }
        }

        /// <summary>
        /// Identifiant de la licence, null sans licence valide.
        /// </summary>
        public string LicenceID { get; private set; }

        /// <summary>
        /// Nom du titulaire, code client et phrase secrète de la licence (null sans licence valide).
        /// </summary>
        public string Name { get; private set; }

        public string CustomerCode { get; private set; }

        public string Passphrase { get; private set; }

        /// <summary>
        /// Droits accordés par la licence (aucun sans licence valide).
        /// </summary>
        public readonly Rights Droits = new Rights();

        private readonly Dictionary<IOLicenceOptions, int> _Options = new Dictionary<IOLicenceOptions, int>();

        private readonly Dictionary<string, int> _Specifiques = new Dictionary<string, int>();

        /// <summary>
        /// Nombre accordé par la licence pour l'option (0 sans licence valide ou sans l'option).
        /// </summary>
        public int GetOptionNb(IOLicenceOptions Option)
        {
            return LicenceID != null && _Options.TryGetValue(Option, out int nb) ? nb : 0;
        }

        /// <summary>
        /// Nombre accordé par une option particulière de la licence, nommée (0 sans licence valide ou sans l'option).
        /// </summary>
        public int OptionsSpecifics(string Option)
        {
            return LicenceID != null && _Specifiques.TryGetValue(Option, out int nb) ? nb : 0;
        }

        /// <summary>
        /// Nombre de services de réplication accordés (0 sans licence valide).
        /// </summary>
        public int Replicateurs => GetOptionNb(IOLicenceOptions.CST_LIC_Replicateurs);

        /// <summary>
        /// Raison pour laquelle aucune licence n'est active, ou null.
        /// </summary>
        public string Erreur { get; private set; }

        /// <summary>
        /// Charge la licence installée, si elle existe et que sa signature est bonne.
        /// </summary>
        public IOLicence()
        {
            try
            {
                _Charger();
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is CryptographicException || e is FormatException || e is UnauthorizedAccessException)
            {
                Erreur = e.Message;
                LicenceID = null;
                Droits.Clear();
                _Options.Clear();
                _Specifiques.Clear();
            }
        }

        private void _Charger()
        {
            string dossier = DossierLicence;
            if (string.IsNullOrEmpty(dossier))
            {
                Erreur = "Aucun dossier de licence n'est réglé";
                return;
            }
            string fichier = Path.Combine(dossier, "licence.xml");
            string signature = Path.Combine(dossier, "licence.sig");
            string cle = Path.Combine(dossier, "licence.public.xml");
            if (!File.Exists(fichier) || !File.Exists(signature) || !File.Exists(cle))
            {
                Erreur = "Aucune licence installée";
                return;
            }
            byte[] contenu = File.ReadAllBytes(fichier);
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(File.ReadAllText(cle));
                if (!rsa.VerifyData(contenu, "SHA256", Convert.FromBase64String(File.ReadAllText(signature).Trim())))
                {
                    Erreur = "Signature de la licence invalide";
                    return;
                }
            }
            var doc = new XmlDocument();
            using (var flux = new MemoryStream(contenu))
            {
                doc.Load(flux);
            }
            XmlElement racine = doc.DocumentElement;
            string id = racine?.GetAttribute("id");
            if (string.IsNullOrEmpty(id))
            {
                Erreur = "Licence sans identifiant";
                return;
            }
            foreach (XmlElement droit in racine.GetElementsByTagName("droit"))
            {
                if (Enum.TryParse(droit.InnerText.Trim(), out CSTRights r))
                {
                    Droits.Add(r);
                }
            }
            foreach (XmlElement option in racine.GetElementsByTagName("option"))
            {
                if (Enum.TryParse(option.GetAttribute("nom"), out IOLicenceOptions o) && int.TryParse(option.GetAttribute("nb"), out int nb))
                {
                    _Options[o] = nb;
                }
                else if (int.TryParse(option.GetAttribute("nb"), out nb))
                {
                    _Specifiques[option.GetAttribute("nom")] = nb;
                }
            }
            Name = racine.GetAttribute("nom");
            CustomerCode = racine.GetAttribute("client");
            Passphrase = racine.GetAttribute("passphrase");
            LicenceID = id;
        }
    }

    /// <summary>
    /// Options de la licence, accordées avec un nombre (postes, services, applications...).
    /// </summary>
    public enum IOLicenceOptions
    {
        CST_LIC_AutoPilot = 1,
        CST_LIC_Replicateurs = 2
    }
}
