/*
 * Reads a delimited or fixed-width text file line by line, skipping the configured header lines,
 * extracting each remaining line's fields into the shared InfoImportation and then handing the
 * line to the TraitmentEntete callback. With FusionEntete set, marker lines are held back instead
 * and their text is appended to each later data line before extraction.
 */
using mellaNia.Common;
using mellaNia.Utilitaire;
using System;
using System.IO;
using TemplateObjet;

namespace mellaNia.EDI
{
    public class LecteurNormal : LecteurFile
    {
        /// <summary>
        /// Latest line starting with the Entete marker, appended to every later data line until
        /// replaced; empty until one is seen.
        /// </summary>
        string _ligneEntete = "";
        /// <summary>
        /// Same for the latest line starting with the Ligne marker.
        /// </summary>
        string _ligneLigne = "";

        public LecteurNormal(string NameFile, InfoImportation InfoImportation, TraitmentEntete TraitmentEntete, IExtracteur IExtracteur, TImp TypeImport)
            : base(NameFile, InfoImportation, TraitmentEntete, IExtracteur, TypeImport)
        {

        }

        protected override void Traitement(ProgressTraitment Source, Utilitaire.Extracteur Extracteur)
        {
            StreamReader sr = null;
            try
            {
                sr = new StreamReader(_NameFile, _Encoding());
                int SautLigne = Convert.ToInt32(_InfoImportation[OptionImportion.SautLigne].Donnee);
                for (int i = 0; i < SautLigne; i++)
                {
                    if (sr.EndOfStream == false)
                    {
                        sr.ReadLine();
                    }
                }

                while (sr.EndOfStream == false)
                {
                    string Ligne = sr.ReadLine();

                    // ContainsKey is checked first, so an import without FusionEntete reads lines
                    // unchanged.
                    if (_InfoImportation.ContainsKey(OptionImportion.FusionEntete)
                        && _InfoImportation[OptionImportion.FusionEntete].TBool == TBool.True)
                    {
                        string ChampLigne = _InfoImportation[OptionImportion.Ligne].String.Trim().ToLower();
                        string ChampEntete = _InfoImportation[OptionImportion.Entete].String.Trim().ToLower();

                        // Markers compare case-insensitively against the line's start after
                        // leading quotes, and an empty marker never matches; the Ligne marker is
                        // tested first, so a line matching both counts as a Ligne line. Matched
                        // lines are only stored, not processed.
                        if (ChampLigne.Length > 0
                            && Ligne.TrimStart('\"').Length >= ChampLigne.Length
                            && Ligne.TrimStart('\"').Substring(0, ChampLigne.Length).ToLower() == ChampLigne)
                        {
                            _ligneLigne = Ligne;
                            continue;
                        }
                        else if (ChampEntete.Length > 0
                            && Ligne.TrimStart('\"').Length >= ChampEntete.Length
                            && Ligne.TrimStart('\"').Substring(0, ChampEntete.Length).ToLower() == ChampEntete)
                        {
                            _ligneEntete = Ligne;
                            continue;
                        }

                        // The stored Ligne text is added only when non-empty, the Entete text
                        // always, each after the separator (none for Aucun). E.g. with tabs, data
                        // x, Ligne L1 and Entete E1 give x<tab>L1<tab>E1; before any Ligne line,
                        // x<tab>E1.
                        switch ((TSeparateur)_InfoImportation[OptionImportion.Separateur].Donnee)
                        {
                            case TSeparateur.Aucun:
                                Ligne = Ligne + _ligneLigne + _ligneEntete;
                                break;
                            case TSeparateur.Espace:
                                Ligne = Ligne + ((_ligneLigne != "") ? @" " + _ligneLigne : "") + @" " + _ligneEntete;
                                break;
                            case TSeparateur.PointVirgule:
                                Ligne = Ligne + ((_ligneLigne != "") ? @";" + _ligneLigne : "") + @";" + _ligneEntete;
                                break;
                            case TSeparateur.Tabulation:
                                Ligne = Ligne + ((_ligneLigne != "") ? "\t" + _ligneLigne : "") + "\t" + _ligneEntete;
                                break;
                            case TSeparateur.Tube:
                                Ligne = Ligne + ((_ligneLigne != "") ? @"|" + _ligneLigne : "") + @"|" + _ligneEntete;
                                break;
                            case TSeparateur.Virgule:
                                Ligne = Ligne + ((_ligneLigne != "") ? @"," + _ligneLigne : "") + @"," + _ligneEntete;
                                break;
                        }
                    }

                    // Lines of four or fewer non-blank characters are skipped without extraction
                    // or callback.
                    if (Ligne.Trim().Length > 4)
                    {
                        // Extraction sees the line without NUL characters, while the callback
                        // receives it as read.
                        _ExtactionChamps(FiltreZero(Ligne), Extracteur);
                        _TraitmentEntete(Source, Ligne);
                    }
                }
                sr.Close();
            }
            finally
            {
                // Closing here releases the file when reading or extraction throws; on the normal
                // path the reader was already closed above.
                if (sr != null)
                    sr.Close();
            }
        }

        string FiltreZero(string donnee)
        {
            string result = "";

            foreach (char c in donnee)
            {
                if (c != '\0')
                    result += c;
            }

            return result;
        }
    }
}
