/*
 * Adresse réseau d'un service distant (protocole, hôte, port, identifiants, chemin),
 * lue et écrite sous la forme protocole://utilisateur:motdepasse@hôte:port/chemin.
 * Sérialisable en XML (elle figure dans les messages et les arguments de tâches).
 */
using System;
using System.Net;

namespace NetworkLayer.Utilitaires
{
    [Serializable]
    public class VNWURL
    {
        public string Protocol { get; set; } = "";

        public string Host { get; set; } = "";

        public ushort Port { get; set; }

        public string User { get; set; } = "";

        public string Password { get; set; } = "";

        public string Path { get; set; } = "";

        public VNWURL Clone()
        {
            return (VNWURL)MemberwiseClone();
        }

        /// <summary>
        /// Lit une adresse protocole://utilisateur:motdepasse@hôte:port/chemin ; une chaîne vide donne une adresse vide.
        /// Le mot de passe peut lui-même contenir « : » ou « :// » (privkey://fichier:phrase).
        /// </summary>
        public static VNWURL FromString(string Url)
        {
            VNWURL result = new VNWURL();
            string reste = (Url ?? "").Trim();
            if (reste == "")
            {
                return result;
            }

            int i = reste.IndexOf("://", StringComparison.Ordinal);
            if (i >= 0)
            {
                result.Protocol = reste.Substring(0, i);
                reste = reste.Substring(i + 3);
            }

            int arobase = reste.LastIndexOf('@');
            if (arobase >= 0)
            {
                string identifiants = reste.Substring(0, arobase);
                reste = reste.Substring(arobase + 1);
                int deuxPoints = identifiants.IndexOf(':');
                if (deuxPoints >= 0)
                {
                    result.User = Uri.UnescapeDataString(identifiants.Substring(0, deuxPoints));
                    result.Password = Uri.UnescapeDataString(identifiants.Substring(deuxPoints + 1));
                }
                else
                {
                    result.User = Uri.UnescapeDataString(identifiants);
                }
            }

            int barre = reste.IndexOf('/');
            if (barre >= 0)
            {
                // Le chemin d'une adresse file:// est absolu : il garde sa barre de tête.
                result.Path = reste.Substring(result.Protocol == "file" ? barre : barre + 1);
                reste = reste.Substring(0, barre);
            }

            int port = reste.LastIndexOf(':');
            if (port >= 0)
            {
                result.Port = ushort.Parse(reste.Substring(port + 1));
                reste = reste.Substring(0, port);
            }
            result.Host = reste;
            return result;
        }

        private string Format(string MotDePasse)
        {
            string s = Protocol == "" ? "" : Protocol + "://";
            if (User != "" || MotDePasse != "")
            {
                s += Uri.EscapeDataString(User) + (MotDePasse == "" ? "" : ":" + MotDePasse) + "@";
            }
            s += Host;
            if (Port != 0)
            {
                s += ":" + Port;
            }
            if (Path != "")
            {
                s += "/" + Path.TrimStart('/');
            }
            return s;
        }

        public override string ToString()
        {
            return Format(Uri.EscapeDataString(Password ?? ""));
        }

        /// <summary>
        /// L'adresse sans son mot de passe, pour les journaux.
        /// </summary>
        public string ToSecureString()
        {
            return Format(string.IsNullOrEmpty(Password) ? "" : "****");
        }

        /// <summary>
        /// Le proxy web que désigne cette adresse, ou null si elle est vide.
        /// </summary>
        public WebProxy CreateProxyFromURL()
        {
            if (string.IsNullOrEmpty(Host))
            {
                return null;
            }
            WebProxy proxy = Port == 0 ? new WebProxy(Host) : new WebProxy(Host, Port);
            if (!string.IsNullOrEmpty(User))
            {
                proxy.Credentials = new NetworkCredential(User, Password);
            }
            return proxy;
        }
    }
}
