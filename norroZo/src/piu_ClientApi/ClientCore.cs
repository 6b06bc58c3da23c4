/*
 * Client de l'API Core du service central (REST, JSON sur HTTPS) : le jumelage des accès
 * d'applications. AppPutBinding demande au service central d'envoyer aux destinataires de quoi
 * jumeler l'accès ; AppGetBinding rend l'accès d'un code PIN. Le certificat du service est
 * vérifié, ou, s'il est épinglé (SetPinnedCertificate), comparé à son empreinte.
 * Sans adresse donnée, l'adresse est celle de la variable GESTION_API_CENTRALE (et l'empreinte
 * épinglée celle de GESTION_API_CENTRALE_EMPREINTE).
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Text;
using LoadResources;
using Newtonsoft.Json;
using norroZo.Core;

namespace piu_ClientApi.ClientApi.Core
{
    public class ClientCore : IDisposable
    {
        public const string VariableAdresse = "GESTION_API_CENTRALE";
        public const string VariableEmpreinte = "GESTION_API_CENTRALE_EMPREINTE";

        private readonly Uri _Adresse;
        private string _Empreinte;

        public ClientCore()
            : this(string.IsNullOrEmpty(Environment.GetEnvironmentVariable(VariableAdresse)) ? null : new Uri(Environment.GetEnvironmentVariable(VariableAdresse)))
        {
            SetPinnedCertificate(Environment.GetEnvironmentVariable(VariableEmpreinte));
        }

        public ClientCore(Uri Adresse)
        {
            _Adresse = Adresse;
        }

        /// <summary>
        /// N'accepte plus que le certificat de cette empreinte (SHA-1, en hexadécimal) ; null : la vérification ordinaire.
        /// </summary>
        public void SetPinnedCertificate(string Empreinte)
        {
            _Empreinte = string.IsNullOrEmpty(Empreinte) ? null : Empreinte.Replace(":", "").ToUpperInvariant();
        }

        public MetierAppAccess.AppIdResponse AppGetBinding(string Pin)
        {
            return _Appel<MetierAppAccess.AppIdResponse>("GET", "AppBinding?pin=" + Uri.EscapeDataString(Pin), null);
        }

        public MetierAppAccess.AppBindResponse AppPutBinding(string Guid, string To)
        {
            return _Appel<MetierAppAccess.AppBindResponse>("PUT", "AppBinding/" + Uri.EscapeDataString(Guid), new { To });
        }

        private T _Appel<T>(string Methode, string Chemin, object Corps)
        {
            if (_Adresse == null)
                throw new LException("Aucun service central n'est configuré ({0})", VariableAdresse);
            HttpWebRequest requete = WebRequest.CreateHttp(_Adresse.ToString().TrimEnd('/') + "/" + Chemin);
            requete.Method = Methode;
            requete.ServerCertificateValidationCallback = (s, certificat, chaine, erreurs) =>
                _Empreinte == null ? erreurs == SslPolicyErrors.None : certificat.GetCertHashString().ToUpperInvariant() == _Empreinte;
            if (Corps != null)
            {
                byte[] contenu = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Corps));
                requete.ContentType = "application/json";
                using (Stream flux = requete.GetRequestStream())
                    flux.Write(contenu, 0, contenu.Length);
            }
            using (WebResponse reponse = requete.GetResponse())
            using (StreamReader lecteur = new StreamReader(reponse.GetResponseStream(), Encoding.UTF8))
                return JsonConvert.DeserializeObject<T>(lecteur.ReadToEnd());
        }

        public void Dispose()
        {
        }
    }
}
