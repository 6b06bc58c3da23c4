/*
 * Signature des données fiscales (NF525) : hachage SHA-256 et signature RSA
 * (PKCS#1 v1.5). Les clés ne sont ni créées ni écrites ici : la clé privée
 * (signature.prive.xml) et la clé publique (signature.public.xml), au format XML
 * de RSA, sont lues dans le dossier donné par le réglage DossierCles (ou la
 * variable d'environnement GESTION_DOSSIER_CLES). Le code clé d'un ticket reprend
 * quatre caractères de sa signature.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace logger
{
    public static class Crypte
    {
        public const string FichierClePrivee = "signature.prive.xml";

        public const string FichierClePublique = "signature.public.xml";

        private static string _DossierCles;

        /// <summary>
        /// Dossier des clés de signature.
        /// </summary>
        public static string DossierCles
        {
            get { return _DossierCles ?? Environment.GetEnvironmentVariable("GESTION_DOSSIER_CLES"); }
            set { _DossierCles = value; }
        }

        private static RSA _Cle(string Fichier)
        {
            string dossier = DossierCles;
            if (string.IsNullOrEmpty(dossier))
            {
                throw new CryptographicException("Aucun dossier de clés de signature n'est réglé (Crypte.DossierCles)");
            }
            string chemin = Path.Combine(dossier, Fichier);
            if (!File.Exists(chemin))
            {
                throw new CryptographicException(string.Format("Clé de signature absente : {0}", chemin));
            }
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(File.ReadAllText(chemin));
            return rsa;
        }

        /// <summary>
        /// Code imprimé sur un ticket : les caractères 3, 7, 13 et 19 de sa signature.
        /// </summary>
        public static string CodeCleDebit(string Signature)
        {
            var code = new StringBuilder();
            foreach (int position in new[] { 3, 7, 13, 19 })
            {
                if (Signature != null && Signature.Length >= position)
                {
                    code.Append(Signature[position - 1]);
                }
            }
            return code.ToString();
        }

        /// <summary>
        /// Algorithme de hachage des données signées (SHA-256).
        /// </summary>
        public static HashAlgorithm CreerAlgorithmeDeHash()
        {
            return SHA256.Create();
        }

        /// <summary>
        /// Signature (base 64) d'une empreinte SHA-256.
        /// </summary>
        public static string SignerHash(byte[] Hash)
        {
            using (RSA rsa = _Cle(FichierClePrivee))
            {
                return Convert.ToBase64String(rsa.SignHash(Hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }

        /// <summary>
        /// Vrai si la signature (base 64) est celle de l'empreinte.
        /// </summary>
        public static bool VerifierHash(byte[] Hash, string Signature)
        {
            byte[] signature;
            try
            {
                signature = Convert.FromBase64String((Signature ?? "").Trim());
            }
            catch (FormatException)
            {
                return false;
            }
            using (RSA rsa = _Cle(FichierClePublique))
            {
                return rsa.VerifyHash(Hash, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
        }

        /// <summary>
        /// Vrai si la signature (base 64) est celle du texte (UTF-8).
        /// </summary>
        public static bool Verifier(string Texte, string Signature)
        {
            using (HashAlgorithm hash = CreerAlgorithmeDeHash())
            {
                return VerifierHash(hash.ComputeHash(Encoding.UTF8.GetBytes(Texte ?? "")), Signature);
            }
        }
    }
}
