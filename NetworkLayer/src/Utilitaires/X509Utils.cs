/*
 * Lecture des noms d'un certificat : celui de son émetteur et l'hôte qu'il désigne (le nom
 * commun de son sujet).
 */
using System.Security.Cryptography.X509Certificates;

namespace NetworkLayer.Utilitaires
{
    public static class X509Utils
    {
        public static string GetCertIssuerName(X509Certificate2 Certificat)
        {
            return Certificat.GetNameInfo(X509NameType.SimpleName, true);
        }

        public static string GetCertOwnerHost(X509Certificate2 Certificat)
        {
            return Certificat.GetNameInfo(X509NameType.SimpleName, false);
        }
    }
}
