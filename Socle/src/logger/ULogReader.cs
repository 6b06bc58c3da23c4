/*
 * Relecture des journaux d'un système de journaux : les lignes des NUR demandés
 * entre deux dates, dans l'ordre des jours puis des fichiers, une à une
 * (ULogParsedLine).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace logger
{
    /// <summary>
    /// Une ligne de journal relue.
    /// </summary>
    public class ULogParsedLine
    {
        public DateTimeOffset Horodatage;

        public LogLevel Level;

        public string CtxId;

        public string CtxLogId;

        /// <summary>
        /// Nom du journal qui a écrit la ligne.
        /// </summary>
        public string LogName;

        public string LineBody;
    }

    public class ULogReader : IDisposable
    {
        private readonly Queue<string> _Fichiers = new Queue<string>();
        private readonly DateTime _Debut;
        private readonly DateTime _Fin;
        private StreamReader _Lecteur;

        /// <summary>
        /// Prépare la lecture des journaux des NUR donnés entre Debut et Fin ;
        /// FichiersAttaches : relit aussi les journaux d'audit NF525 de la période.
        /// </summary>
        public ULogReader(ULogSystem LogSystem, int[] Nurs, DateTime Debut, DateTime Fin, bool FichiersAttaches)
        {
            _Debut = Debut;
            _Fin = Fin;
            for (DateTime jour = Debut.Date; jour <= Fin.Date; jour = jour.AddDays(1))
            {
                foreach (int nur in Nurs)
                {
                    string fichier = LogSystem.FichierDuJour(jour, nur);
                    if (File.Exists(fichier))
                    {
                        _Fichiers.Enqueue(fichier);
                    }
                    if (FichiersAttaches)
                    {
                        string audit = Path.Combine(LogSystem.DossierAudit, LogSystem.NomProgramme, jour.ToString("yyyy", CultureInfo.InvariantCulture),
                            string.Format(CultureInfo.InvariantCulture, "audit-nf525-{0:yyyyMMdd}-NUR{1}.log", jour, nur));
                        if (File.Exists(audit))
                        {
                            _Fichiers.Enqueue(audit);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ligne suivante de la période, ou null à la fin.
        /// </summary>
        public ULogParsedLine ReadNext()
        {
            while (true)
            {
                if (_Lecteur == null)
                {
                    if (_Fichiers.Count == 0)
                    {
                        return null;
                    }
                    _Lecteur = new StreamReader(new FileStream(_Fichiers.Dequeue(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite), Encoding.UTF8);
                }
                string ligne = _Lecteur.ReadLine();
                if (ligne == null)
                {
                    _Lecteur.Dispose();
                    _Lecteur = null;
                    continue;
                }
                ULogParsedLine lue = _Analyser(ligne);
                if (lue != null && lue.Horodatage.LocalDateTime >= _Debut && lue.Horodatage.LocalDateTime <= _Fin)
                {
                    return lue;
                }
            }
        }

        private static ULogParsedLine _Analyser(string Ligne)
        {
            string[] champs = Ligne.Split('\t');
            if (!DateTimeOffset.TryParse(champs[0], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTimeOffset horodatage))
            {
                return null;
            }
            if (champs.Length == 6 && Enum.TryParse(champs[1], out LogLevel niveau))
            {
                return new ULogParsedLine
                {
                    Horodatage = horodatage,
                    Level = niveau,
                    CtxId = champs[2],
                    CtxLogId = champs[3],
                    LogName = ULogSystem.Deproteger(champs[4]),
                    LineBody = ULogSystem.Deproteger(champs[5])
                };
            }
            if (champs.Length == 4)
            {
                // Ligne d'audit NF525 : horodatage, code, événement, texte.
                return new ULogParsedLine
                {
                    Horodatage = horodatage,
                    Level = LogLevel.Info,
                    CtxId = "",
                    CtxLogId = "",
                    LogName = "audit-nf525",
                    LineBody = champs[1] + " " + champs[2] + " " + ULogSystem.Deproteger(champs[3])
                };
            }
            return null;
        }

        public void Dispose()
        {
            _Lecteur?.Dispose();
            _Lecteur = null;
            _Fichiers.Clear();
        }
    }
}
