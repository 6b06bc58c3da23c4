/*
 * Système de journaux sur fichiers : un fichier par jour et par NUR
 * (log-AAAAMMJJ-NURn.log) dans un dossier, une ligne par entrée, champs séparés
 * par des tabulations (horodatage, niveau, contexte, journal, nom, texte protégé).
 * Les audits NF525 vont dans DossierAudit.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace logger
{
    public class ULogSystem
    {
        /// <summary>
        /// Système de journaux de l'application (null : les journaux n'écrivent que sur la sortie).
        /// </summary>
        public static ULogSystem Courant;

        private readonly object _Sync = new object();

        /// <summary>
        /// Dossier des fichiers de journal.
        /// </summary>
        public readonly string Dossier;

        /// <summary>
        /// Numéro unique du réplicateur dont ce système tient les journaux.
        /// </summary>
        public readonly int NUR;

        /// <summary>
        /// Dossier des journaux d'audit NF525 (par défaut Dossier/audit-nf525).
        /// </summary>
        public string DossierAudit;

        /// <summary>
        /// Nom du programme, sous-dossier des audits NF525.
        /// </summary>
        public string NomProgramme = "Gestion";

        public ULogSystem(string Dossier, int NUR)
        {
            this.Dossier = Dossier;
            this.NUR = NUR;
            DossierAudit = Path.Combine(Dossier, "audit-nf525");
        }

        /// <summary>
        /// Fichier de journal d'un jour pour un NUR.
        /// </summary>
        public string FichierDuJour(DateTime Jour, int Nur)
        {
            return Path.Combine(Dossier, string.Format(CultureInfo.InvariantCulture, "log-{0:yyyyMMdd}-NUR{1}.log", Jour, Nur));
        }

        internal void Ecrire(DateTimeOffset Horodatage, LogLevel Niveau, string CtxId, string CtxLogId, string Nom, string Texte)
        {
            string ligne = string.Join("\t",
                Horodatage.ToString("o", CultureInfo.InvariantCulture),
                Niveau.ToString(),
                CtxId ?? "",
                CtxLogId ?? "",
                Proteger(Nom),
                Proteger(Texte));
            lock (_Sync)
            {
                Directory.CreateDirectory(Dossier);
                File.AppendAllText(FichierDuJour(Horodatage.LocalDateTime, NUR), ligne + "\n", Encoding.UTF8);
            }
        }

        /// <summary>
        /// Écrit une ligne d'audit NF525 dans DossierAudit/NomProgramme/AAAA/audit-nf525-AAAAMMJJ-NURn.log.
        /// </summary>
        internal void EcrireAudit(DateTimeOffset Horodatage, int Code, string Evenement, string Texte)
        {
            DateTime jour = Horodatage.LocalDateTime;
            string dossier = Path.Combine(DossierAudit, NomProgramme, jour.ToString("yyyy", CultureInfo.InvariantCulture));
            string fichier = Path.Combine(dossier, string.Format(CultureInfo.InvariantCulture, "audit-nf525-{0:yyyyMMdd}-NUR{1}.log", jour, NUR));
            string ligne = string.Join("\t",
                Horodatage.ToString("o", CultureInfo.InvariantCulture),
                Code.ToString(CultureInfo.InvariantCulture),
                Evenement,
                Proteger(Texte));
            lock (_Sync)
            {
                Directory.CreateDirectory(dossier);
                File.AppendAllText(fichier, ligne + "\n", Encoding.UTF8);
            }
        }

        internal static string Proteger(string Texte)
        {
            if (Texte == null)
            {
                return "";
            }
            return Texte.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        internal static string Deproteger(string Texte)
        {
            var sortie = new StringBuilder(Texte.Length);
            for (int i = 0; i < Texte.Length; i++)
            {
                char c = Texte[i];
                if (c == '\\' && i + 1 < Texte.Length)
                {
                    char s = Texte[++i];
                    sortie.Append(s == 't' ? '\t' : s == 'r' ? '\r' : s == 'n' ? '\n' : s);
                }
                else
                {
                    sortie.Append(c);
                }
            }
            return sortie.ToString();
        }
    }
}
