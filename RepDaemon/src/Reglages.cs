/*
 * Réglages du service de réplication, lus d'un fichier XML : la base PostgreSQL, l'adresse et le
 * port d'écoute, le dossier de zone, le numéro unique du service (NUR), son numéro de service et
 * son magasin, le proxy, le service superviseur, et les règles de la liaison (cryptage, certificat du service).
 */
using System;
using System.IO;
using System.Xml.Serialization;
using NetworkLayer.Comm;

namespace RepDaemon
{
    public class Reglages
    {
        /// <summary>Chaîne de connexion Npgsql ou adresse postgresql://.</summary>
        public string Base = "";

        public string Adresse = "127.0.0.1";

        public int Port = 7010;

        /// <summary>Dossier de zone ; relatif, il l'est au fichier de réglages.</summary>
        public string Zone = "zone";

        public int NUR = 1;

        public long NoReplicateur = 1;

        public string NoMagasin = "0";

        public string Proxy = "";

        /// <summary>Adresse (http://hôte:port/) du service superviseur, d'où un service qui n'est pas tête de réseau télécharge les photos.</summary>
        public string Superviseur = "";

        /// <summary>Service de tête de réseau.</summary>
        public bool TeteDeReseau;

        public bool ModeTest;

        public TALDABEXCrypting Cryptage = TALDABEXCrypting.IfNetworkUnsure;

        public TALDABEXCryptingMethod MethodeCryptage = TALDABEXCryptingMethod.AES;

        /// <summary>Certificat du service (fichier PKCS#12, relatif au fichier de réglages) et son mot de passe : présenté aux clients, sa clé chiffre les clés de session.</summary>
        public string Certificat = "";

        public string MotDePasseCertificat = "";

        /// <summary>Lit les réglages d'un fichier ; le dossier de zone relatif est pris à côté du fichier.</summary>
        public static Reglages Lire(string Fichier)
        {
            Reglages r;
            using (StreamReader lecteur = new StreamReader(Fichier))
                r = (Reglages)new XmlSerializer(typeof(Reglages)).Deserialize(lecteur);
            if (!Path.IsPathRooted(r.Zone))
                r.Zone = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Fichier)), r.Zone);
            if (r.Certificat != "")
                r.Certificat = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Fichier)), r.Certificat);
            return r;
        }
    }
}
