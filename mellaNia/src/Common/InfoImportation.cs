/*
 * Définition d'une importation de fichier fournisseur : ses options (encodage, norme EDI,
 * séparateur, lignes sautées, fusion entête/ligne, contrôles de la recherche des modèles)
 * et ses champs, lus par colonne ou par position ; les énumérations de ces options, et
 * l'interface qui reçoit les messages et les erreurs de l'extraction.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace mellaNia.Common
{
    public class InfoImportation
    {
        public List<InfoOption> Options = new List<InfoOption>();

        public List<InfoChamp> InfoChamps = new List<InfoChamp>();

        /// <summary>
        /// L'option donnée ; absente, une option sans valeur (TBool faux, texte vide).
        /// </summary>
        public InfoOption this[OptionImportion Option]
        {
            get { return Options.FirstOrDefault(o => o.Option == Option) ?? new InfoOption { Option = Option }; }
            set
            {
                Options.RemoveAll(o => o.Option == Option);
                value.Option = Option;
                Options.Add(value);
            }
        }

        /// <summary>
        /// Le champ donné ; absent du fichier, un champ inactif.
        /// </summary>
        public InfoChamp this[ChampDImportation Champ]
        {
            get { return InfoChamps.FirstOrDefault(c => c.Nom == Champ) ?? new InfoChamp { Nom = Champ, Actif = false }; }
        }

        public bool ContainsKey(OptionImportion Option)
        {
            return Options.Any(o => o.Option == Option);
        }
    }

    [XmlInclude(typeof(TEncoding)), XmlInclude(typeof(TSeparateur)), XmlInclude(typeof(NormeEDI)), XmlInclude(typeof(TBool))]
    public class InfoOption
    {
        [XmlAttribute]
        public OptionImportion Option;

        /// <summary>
        /// Valeur de l'option : une valeur d'énumération, un nombre ou un texte.
        /// </summary>
        public object Donnee;

        [XmlIgnore]
        public TBool TBool
        {
            get { return Donnee is TBool ? (TBool)Donnee : TBool.False; }
        }

        [XmlIgnore]
        public string String
        {
            get { return Donnee?.ToString() ?? ""; }
        }
    }

    /// <summary>
    /// Un champ du fichier : sa colonne (fichier séparé) et/ou ses positions de début et de fin
    /// (comptées à partir de 1), et la valeur lue sur la ligne en cours.
    /// </summary>
    public class InfoChamp
    {
        [XmlAttribute]
        public ChampDImportation Nom;

        [XmlAttribute]
        public bool Actif = true;

        [XmlAttribute]
        public int Colonne;

        [XmlAttribute]
        public int Debut;

        [XmlAttribute]
        public int Fin;

        [XmlIgnore]
        public string Champ = "";

        /// <summary>
        /// Nettoie la valeur lue (blancs, guillemets) ; une classification vide prend le groupe RFS par défaut de l'importation.
        /// </summary>
        public void MiseEnBonneForme(string GroupeRFS)
        {
            Champ = (Champ ?? "").Trim().Trim('\"').Trim();
            if (Champ == "" && Nom == ChampDImportation.Classification)
                Champ = GroupeRFS ?? "";
        }
    }

    /// <summary>
    /// Reçoit les messages et les erreurs de l'extraction d'un fichier.
    /// </summary>
    public interface IExtracteur
    {
        void Message(string Msg);

        void Erreur(string Msg);
    }

    public enum OptionImportion
    {
        Encoding, NormeEDI, winmag, SautLigne, Separateur, FusionEntete, Ligne, Entete,
        RechercheModele, CodeRensaren, CodeBizarre, CrontroleMarque, CrontroleCat1, CrontroleCat2, CrontroleCat3, CrontroleCat4,
        CrontroleRFS, CrontroleNiv1, CrontroleNiv2, CrontroleNiv3, CrontroleNiv4, ShowroomOnly
    }

    public enum ChampDImportation
    {
        Code_Modele, Libelle, Marque, Categorie1, Categorie2, Categorie3, Categorie4, Classification,
        Niveau1, Niveau2, Niveau3, Niveau4, Taille, Gencod, GencodBis, StockAlert
    }

    public enum TImp
    {
        Modele
    }

    public enum TEncoding
    {
        Default, ASCII, BigEndianUnicode, Unicode, UTF32, UTF7, UTF8
    }

    public enum TSeparateur
    {
        Aucun, Espace, PointVirgule, Tabulation, Tube, Virgule
    }

    public enum NormeEDI
    {
        Aucune, Eancom_D96A, Eancom_D96A_Ligne
    }

    public enum TBool
    {
        False = 0,
        True = 1
    }

    public enum TypeErreur
    {
        TypeEncodage_ERR = 1, InternError_ERR, PositionDebutPlusGrandPositionFin_ERR, ExtractionColonneSansSeparateur_ERR, ExtractionChamp_ERR
    }

    public enum ErrorCode : uint
    {
        /// <summary>
        /// Plusieurs critères-modèles répondent à une fiche du fichier du référenceur.
        /// </summary>
        RefIncoherenceFichierReferenceur = 0x05000001
    }
}
