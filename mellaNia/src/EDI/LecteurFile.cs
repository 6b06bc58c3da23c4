/*
 * Base for readers that extract fields from an import file, plus the factory that chooses one.
 * ReturnLecteurEDI picks LecteurNormal or an EanCom reader from the NormeEDI option, and in winmag
 * mode first writes a merged _tmp file for the reader to use. Run zeroes the error count, calls
 * the subclass Traitement and returns how many errors MessageErr recorded. For subclasses,
 * _ExtactionChamps fills the InfoChamps of the shared InfoImportation from one line, splitting
 * columns with AvSplit.
 */
using logger;
using mellaNia.Common;
using mellaNia.Utilitaire;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TemplateObjet;

namespace mellaNia.EDI
{
    public abstract class LecteurFile
    {
        /// <summary>
        /// LecteurNormal calls this for each kept line after its fields have been extracted into
        /// the InfoChamps.
        /// </summary>
        public delegate void TraitmentEntete(ProgressTraitment Source, string Ligne);
        protected InfoImportation _InfoImportation = null;
        protected TraitmentEntete _TraitmentEntete = null;
        protected IExtracteur _IExtracteur = null;
        protected TImp _TypeImport;
        /// <summary>
        /// Errors of the current Run; only MessageErr raises it.
        /// </summary>
        protected int _CptError = 0;

        protected abstract void Traitement(ProgressTraitment Source, Utilitaire.Extracteur Extracteur);
        protected string _NameFile = "";

        public LecteurFile(string NameFile, InfoImportation InfoImportation, TraitmentEntete TraitmentEntete, IExtracteur IExtracteur, TImp TypeImport)
        {
            _NameFile = NameFile;
            _InfoImportation = InfoImportation;
            _TraitmentEntete = TraitmentEntete;
            _IExtracteur = IExtracteur;
            _TypeImport = TypeImport;
        }

        /// <summary>
        /// Resetting first makes each call report its own pass, not a running total.
        /// </summary>
        public virtual int Run(ProgressTraitment Source, Utilitaire.Extracteur Extracteur)
        {
            _CptError = 0;
            Traitement(Source, Extracteur);
            return _CptError;
        }

        /// <summary>
        /// An unlisted TEncoding value raises UEG_Exception with TypeEncodage_ERR and the value's
        /// name.
        /// </summary>
        protected Encoding _Encoding()
        {
            TEncoding teco = (TEncoding)_InfoImportation[OptionImportion.Encoding].Donnee;

            switch (teco)
            {
                case TEncoding.Default:
                    return Encoding.Default;
                case TEncoding.ASCII:
                    return Encoding.ASCII;
                case TEncoding.BigEndianUnicode:
                    return Encoding.BigEndianUnicode;
                case TEncoding.Unicode:
                    return Encoding.Unicode;
                case TEncoding.UTF32:
                    return Encoding.UTF32;
                case TEncoding.UTF7:
                    return Encoding.UTF7;
                case TEncoding.UTF8:
                    return Encoding.UTF8;
                default:
                    throw new UEG_Exception(TypeErreur.TypeEncodage_ERR, teco.ToString());
            }
        }

        protected void MessageErr(string Msg)
        {
            _CptError++;
            _IExtracteur.Erreur(Msg);
        }

        /// <summary>
        /// Uses the same Erreur channel as MessageErr but leaves _CptError unchanged, so warnings
        /// never change Run's result.
        /// </summary>
        protected void MessageWarning(string Msg)
        {
            _IExtracteur.Erreur(Msg);
        }

        /// <summary>
        /// Each option lookup sits in try/catch, so an absent or unreadable option falls back to
        /// NormeEDI.Aucune or to no winmag. In winmag mode the file work is done here, before any
        /// Run, and the reader returned reads the _tmp file instead of NameFile.
        /// </summary>
        public static LecteurFile ReturnLecteurEDI(string NameFile, InfoImportation InfoImportation, LecteurFile.TraitmentEntete TraitmentEntete, IExtracteur IExtracteur, TImp TypeImport)
        {
            NormeEDI norme;
            try
            {
                norme = (NormeEDI)InfoImportation[OptionImportion.NormeEDI].Donnee;
            }
            catch
            {
                norme = NormeEDI.Aucune;
            }

            bool bwinmag;
            try
            {
                bwinmag = (TBool)InfoImportation[OptionImportion.winmag].Donnee == TBool.True;
            }
            catch
            {
                bwinmag = false;
            }

            switch (norme)
            {
                case NormeEDI.Aucune:
                    // Joins the data file with its companion in the same folder, e.g. stock.txt
                    // with stock_eclatement.txt, into stock_tmp.txt.
                    if (bwinmag)
                    {
                        Dictionary<string, List<string[]>> eclat = new Dictionary<string, List<string[]>>();
                        // This instance only supplies _Encoding() for the files below.
                        LecteurNormal ln = new LecteurNormal(NameFile, InfoImportation, TraitmentEntete, IExtracteur, TypeImport);
                        using (StreamReader sreclatement = new StreamReader(_Suffixe(NameFile, "_eclatement"), ln._Encoding()))
                        {
                            int SautLigne = Convert.ToInt32(InfoImportation[OptionImportion.SautLigne].Donnee);
                            for (int i = 0; i < SautLigne; i++)
                            {
                                if (sreclatement.EndOfStream == false)
                                {
                                    sreclatement.ReadLine();
                                }
                            }
                            while (sreclatement.EndOfStream == false)
                            {
                                // Companion lines need at least four tab-separated fields: the
                                // first two form the key, the next two are stored as a pair. E.g.
                                // 12<tab>A<tab>M1<tab>5 adds [M1, 5] under 12-A; a repeated key
                                // accumulates pairs in file order.
                                string[] champ = sreclatement.ReadLine().Split('\t');
                                string index = champ[0] + "-" + champ[1];

                                if (!eclat.ContainsKey(index))
                                {
                                    eclat.Add(index, new List<string[]>());
                                }

                                eclat[index].Add(new string[] { champ[2], champ[3] });
                            }
                            sreclatement.Close();
                        }
                        using (StreamWriter swtmp = new StreamWriter(_Suffixe(NameFile, "_tmp"), false, ln._Encoding()))
                        using (StreamReader sr = new StreamReader(NameFile, ln._Encoding()))
                        {
                            int SautLigne = Convert.ToInt32(InfoImportation[OptionImportion.SautLigne].Donnee);
                            // Header lines are copied with two column titles added rather than
                            // dropped, so the _tmp file keeps the same header count and the
                            // returned reader's SautLigne skip still lands on the data.
                            for (int i = 0; i < SautLigne; i++)
                            {
                                if (sr.EndOfStream == false)
                                {
                                    string entete = sr.ReadLine();
                                    swtmp.WriteLine(entete + "\tmagasin\tqte");
                                }
                            }
                            while (sr.EndOfStream == false)
                            {
                                string Ligne = sr.ReadLine();
                                string[] champ = Ligne.Split('\t');
                                // Pairing column 0 with column 39 requires at least 40
                                // tab-separated fields per data line.
                                string index = champ[0] + "-" + champ[39];
                                // A line with no matching key is left out; one with N pairs is
                                // written N times, each copy ending in a tab, the first stored
                                // value, a tab and the second. E.g. 12-A holding [M1, 5] and [M2,
                                // 3] yields two lines.
                                if (eclat.ContainsKey(index))
                                {
                                    foreach (string[] eclatement in eclat[index])
                                    {
                                        swtmp.WriteLine(Ligne + "\t" + eclatement[0] + "\t" + eclatement[1]);
                                    }
                                }
                            }
                            sr.Close();
                            swtmp.Close();
                        }
                        return new LecteurNormal(_Suffixe(NameFile, "_tmp"), InfoImportation, TraitmentEntete, IExtracteur, TypeImport);
                    }
                    else
                    {
                        return new LecteurNormal(NameFile, InfoImportation, TraitmentEntete, IExtracteur, TypeImport);
                    }
                case NormeEDI.Eancom_D96A:
                    return new EanComD96A(NameFile, InfoImportation, TraitmentEntete, IExtracteur, TypeImport);
                case NormeEDI.Eancom_D96A_Ligne:
                    return new EanComD96A_Ligne(NameFile, InfoImportation, TraitmentEntete, IExtracteur, TypeImport);
                default:
                    throw new UEG_Exception(TypeErreur.InternError_ERR, "");
            }
        }

        /// <summary>
        /// With a separator the line is split once, Colonne picks a 1-based column and, when Debut
        /// and Fin are both positive, they cut a 1-based inclusive range from it; without one the
        /// range applies to the whole line. Any exception for a field, including the position
        /// errors below, is rewrapped as ExtractionChamp_ERR with the line, which stops the
        /// remaining fields.
        /// </summary>
        protected void _ExtactionChamps(string Ligne, Utilitaire.Extracteur extracteur)
        {
            TSeparateur Separateur = (TSeparateur)_InfoImportation[OptionImportion.Separateur].Donnee;
            List<string> avs = null;
            if (Separateur != TSeparateur.Aucun)
                avs = AvSplit(Ligne, (TSeparateur)Separateur);
            foreach (InfoChamp infochamp in _InfoImportation.InfoChamps)
            {
                try
                {
                    // Reset first so a field with no column or range match is empty rather than
                    // holding the previous line's value.
                    infochamp.Champ = "";
                    if (Separateur != TSeparateur.Aucun)
                    {
                        // A Colonne of 0 or less, or past the last split value, leaves the field
                        // empty without error.
                        if (infochamp.Colonne > 0 && avs.Count > (infochamp.Colonne - 1))
                        {
                            infochamp.Champ = avs[infochamp.Colonne - 1];
                            if (infochamp.Debut > 0 && infochamp.Fin > 0)
                            {
                                if (infochamp.Debut <= infochamp.Fin)
                                {
                                    if (infochamp.Debut <= infochamp.Champ.Length)
                                    {
                                        // The length is capped at what remains after Debut. E.g.
                                        // Debut 3, Fin 10 on ABCDEF gives Substring(2, min(8, 4))
                                        // = CDEF; Debut 7 gives an empty field.
                                        infochamp.Champ = infochamp.Champ.Substring(infochamp.Debut - 1, Math.Min(infochamp.Fin - infochamp.Debut + 1, infochamp.Champ.Length - infochamp.Debut + 1));
                                    }
                                    else
                                    {
                                        infochamp.Champ = "";
                                    }
                                }
                                else
                                {
                                    throw new UEG_Exception(TypeErreur.PositionDebutPlusGrandPositionFin_ERR, "");
                                }
                            }
                        }
                    }
                    else
                    {
                        if (infochamp.Colonne > 0)
                        {
                            // A column cannot be located without a separator, so such a field
                            // fails on every line.
                            throw new UEG_Exception(TypeErreur.ExtractionColonneSansSeparateur_ERR, "");
                        }
                        else if (infochamp.Debut > 0 && infochamp.Fin > 0)
                        {
                            if (infochamp.Debut <= infochamp.Fin)
                            {
                                if (infochamp.Debut <= Ligne.Length)
                                {
                                    infochamp.Champ = Ligne.Substring(infochamp.Debut - 1, Math.Min(infochamp.Fin - infochamp.Debut + 1, Ligne.Length - infochamp.Debut + 1));
                                }
                                else
                                {
                                    infochamp.Champ = "";
                                }
                            }
                            else
                            {
                                throw new UEG_Exception(TypeErreur.PositionDebutPlusGrandPositionFin_ERR, "");
                            }
                        }
                    }
                    // Model imports pass MiseEnBonneForme a value from extracteur.GroupeRFS; every
                    // other import type passes an empty string.
                    if (_TypeImport == TImp.Modele)
                    {
                        int bsup = 0;
                        infochamp.MiseEnBonneForme(extracteur.GroupeRFS(ref bsup, 10000));
                    }
                    else
                    {
                        infochamp.MiseEnBonneForme("");
                    }
                }
                catch (Exception e)
                {
                    throw new UEG_Exception(e, TypeErreur.ExtractionChamp_ERR, Ligne);
                }
            }
        }

        /// <summary>
        /// Le nom du fichier suivi du suffixe, avant son extension.
        /// </summary>
        private static string _Suffixe(string NameFile, string Suffixe)
        {
            // E.g. C:\in\stock.txt with _tmp gives C:\in\stock_tmp.txt.
            return Path.Combine(Path.GetDirectoryName(NameFile), Path.GetFileNameWithoutExtension(NameFile) + Suffixe + Path.GetExtension(NameFile));
        }

        /// <summary>
        /// Splits on the character chosen by Separateur while keeping separators inside double
        /// quotes, then strips one quote from each end of a field. Aucun or any unlisted value
        /// returns the whole line as the only item. E.g. ;b gives [, b] and an empty line an empty
        /// list.
        /// </summary>
        public static List<string> AvSplit(string Ligne, TSeparateur Separateur)
        {
            List<string> valeurs = new List<string>();

            // Quote parity in the current field: 1 while inside quotes.
            Int32 tas = 0;
            char c;
            switch (Separateur)
            {
                case TSeparateur.Espace:
                    c = ' ';
                    break;
                case TSeparateur.PointVirgule:
                    c = ';';
                    break;
                case TSeparateur.Tabulation:
                    c = '\t';
                    break;
                case TSeparateur.Tube:
                    c = '|';
                    break;
                case TSeparateur.Virgule:
                    c = ',';
                    break;
                default:
                    valeurs.Add(Ligne);
                    return valeurs;
            }
            string buff = "";
            try
            {
                foreach (char car in Ligne)
                {
                    // A separator also ends the field when it is at least two characters and
                    // starts and ends with a quote. E.g. for "a;b";c the first ; meets tas 1 and
                    // buffer "a, so it is kept; the second ends "a;b", stored as a;b, giving [a;b,
                    // c].
                    if (car == c && (tas == 0 || (buff.Length > 1 && buff[0] == '\"' && buff[buff.Length - 1] == '\"')))
                    {
                        if (buff.Length > 0)
                        {
                            if (buff[0] == '\"')
                            {
                                buff = buff.Substring(1);
                            }
                            if (buff[buff.Length - 1] == '\"')
                            {
                                buff = buff.Substring(0, buff.Length - 1);
                            }
                        }
                        valeurs.Add(buff);
                        buff = "";
                        tas = 0;
                        continue;
                    }
                    else if (car == '\"')
                    {
                        tas = (tas + 1) & 1;
                    }
                    buff += car;
                }

                // The last field is added only when non-empty, so a;b; gives [a, b] with no
                // trailing empty item.
                if (buff.Length > 0)
                {
                    if (buff[0] == '\"')
                    {
                        buff = buff.Substring(1);
                    }
                    if (buff[buff.Length - 1] == '\"')
                    {
                        buff = buff.Substring(0, buff.Length - 1);
                    }
                    valeurs.Add(buff);
                }
            }
            catch (Exception e)
            {
                throw new UEG_Exception(e, TypeErreur.ExtractionChamp_ERR, Ligne);
            }
            return valeurs;
        }
    }
}
