/*
 * Valeurs des paramètres d'un utilisateur (profil) : son filtre de données, son
 * profil, son nom, sa licence, les valeurs des paramètres nommés (booléens, entiers,
 * dates), la date limite de saisie, le cache système (magasins, profils) et le
 * comportement local.
 */
namespace TemplateObjet.ParamsControl
{
    public interface IParamsValues
    {
        /// <summary>
        /// Filtre de données du profil (XML des filtres).
        /// </summary>
        string XmlFilter { get; }

        /// <summary>
        /// Numéro du profil.
        /// </summary>
        string No_Profil { get; }

        /// <summary>
        /// Nom de l'utilisateur.
        /// </summary>
        string Username { get; }

        /// <summary>
        /// Licence sous laquelle l'utilisateur travaille.
        /// </summary>
        IOLicence.IOLicence Licence { get; }

        /// <summary>
        /// Valeur du paramètre nommé (sa valeur par défaut si elle n'est pas réglée).
        /// </summary>
        object GetValue(string Nom);

        /// <summary>
        /// Valeur du paramètre nommé en texte ("" si absente).
        /// </summary>
        string GetString(string Nom);

        /// <summary>
        /// Option booléenne nommée (faux si absente).
        /// </summary>
        bool GetBool(string Nom);

        /// <summary>
        /// Paramètre entier nommé (0 si absent).
        /// </summary>
        int GetInt32(string Nom);

        /// <summary>
        /// Numéro du magasin de l'utilisateur.
        /// </summary>
        string No_Magasin { get; }

        /// <summary>
        /// Paramètre date nommé.
        /// </summary>
        System.DateTime GetDateTime(string Nom);

        /// <summary>
        /// Date avant laquelle l'utilisateur ne saisit plus de ventes.
        /// </summary>
        System.DateTime LimitDate { get; }

        ISystemCache SystemCache { get; }

        LocalComportement LocalComportement { get; }
    }

    /// <summary>
    /// Données de référence gardées en mémoire.
    /// </summary>
    public interface ISystemCache
    {
        IMagasins Magasins { get; }

        IProfils Profils { get; }
    }

    /// <summary>
    /// Profils connus, par numéro.
    /// </summary>
    public interface IProfils
    {
        IProfil GetByNo(string NoProfil);
    }

    public interface IProfil
    {
        /// <summary>
        /// Nom d'utilisateur du profil.
        /// </summary>
        string Nom { get; }
    }

    /// <summary>
    /// Magasins connus, par numéro.
    /// </summary>
    public interface IMagasins
    {
        /// <summary>
        /// Magasin de ce numéro, ou null.
        /// </summary>
        IMagasin GetByNo(string NoMagasin);
    }

    public interface IMagasin
    {
        /// <summary>
        /// Numéro du pays du magasin.
        /// </summary>
        long NoPays { get; }

        string Code { get; }

        string Nom { get; }

        string Ville { get; }

        /// <summary>
        /// Rang du magasin dans les listes.
        /// </summary>
        int OrdreMagasin { get; }

        string NomSociete { get; }
    }

    /// <summary>
    /// Un magasin lu en base par Sql ({0} : son numéro), dont la ligne est un tableau de textes.
    /// </summary>
    public class MagasinLu : IMagasin
    {
        public const string Sql = "SELECT ARRAY[m.no_pays::text, m.code_magasin, m.libelle, m.ville, m.ordre::text, COALESCE(s.nom, '')] FROM magasin AS m LEFT JOIN societe AS s USING (no_societe) WHERE m.no_magasin = {0}";

        public long NoPays { get; set; }
        public string Code { get; set; }
        public string Nom { get; set; }
        public string Ville { get; set; }
        public int OrdreMagasin { get; set; }
        public string NomSociete { get; set; }

        /// <summary>
        /// Le magasin de cette ligne (sans ligne : un magasin vide, de pays 0).
        /// </summary>
        public static MagasinLu De(string[] Ligne)
        {
            return Ligne == null ? new MagasinLu { Code = "", Nom = "", Ville = "", NomSociete = "" } : new MagasinLu { NoPays = long.Parse(Ligne[0]), Code = Ligne[1], Nom = Ligne[2], Ville = Ligne[3], OrdreMagasin = int.Parse(Ligne[4]), NomSociete = Ligne[5] };
        }

        /// <summary>
        /// Le magasin tel qu'il se présente : son code et son libellé (ProcedureFormatage.PMagasin).
        /// </summary>
        public override string ToString()
        {
            return RepCommon.ProcedureFormatage.PMagasin(null, null, new object[] { Code, Nom });
        }
    }
}
