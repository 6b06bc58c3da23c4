/*
 * Présentation des codes à l'utilisateur : un code de document sans ses zéros
 * de tête, un code barre groupé comme sous ses barres ; un masque ('#' pour un
 * chiffre, les autres caractères recopiés) remplace la présentation par défaut.
 * Un numéro de ticket se montre « service-identifiant » et se relit ; un magasin
 * par son code et son libellé (les colonnes ChampSqlMagasin d'une requête), une
 * sous-famille par son code et son libellé.
 */
using System;
using System.Globalization;
using System.Text;
using TemplateObjet.ParamsControl;

namespace RepCommon
{
    public static class ProcedureFormatage
    {
        /// <summary>
        /// Procédure de formatage d'une colonne de liste : les valeurs de la cellule donnent son texte.
        /// </summary>
        public delegate string PTransform(IParamsValues Params, IDonneeTransform Donnee, object[] Values);

        private static string _Masquer(string Masque, string Code)
        {
            var sortie = new StringBuilder();
            int i = Code.Length - 1;
            for (int m = Masque.Length - 1; m >= 0; m--)
            {
                if (Masque[m] == '#')
                {
                    sortie.Insert(0, i >= 0 ? Code[i--] : '0');
                }
                else
                {
                    sortie.Insert(0, Masque[m]);
                }
            }
            if (i >= 0)
            {
                sortie.Insert(0, Code.Substring(0, i + 1));
            }
            return sortie.ToString();
        }

        /// <summary>
        /// Code d'un document présenté à l'utilisateur.
        /// </summary>
        public static string PCode(IParamsValues Params, string Masque, string Code)
        {
            Code = (Code ?? "").Trim();
            if (!string.IsNullOrEmpty(Masque))
            {
                return _Masquer(Masque, Code);
            }
            string sansZeros = Code.TrimStart('0');
            return sansZeros == "" ? Code : sansZeros;
        }

        public static string PCode(IParamsValues Params, string Masque, long Code)
        {
            return PCode(Params, Masque, Code.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Numéro interne d'un document présenté « service-identifiant » ("" sans numéro).
        /// </summary>
        public static string PFormatNF525DocumentNoInterne(IParamsValues Params, string Masque, long? No)
        {
            return No == null ? "" : string.Format(CultureInfo.InvariantCulture, "{0}-{1}", No.Value & 16383, No.Value >> 14);
        }

        /// <summary>
        /// Numéro interne relu de sa présentation « service-identifiant » (ou du numéro lui-même).
        /// </summary>
        public static long PCodeRevert(string Code)
        {
            string[] parties = (Code ?? "").Trim().Split('-');
            if (parties.Length == 2)
            {
                return (long.Parse(parties[1], CultureInfo.InvariantCulture) << 14) | long.Parse(parties[0], CultureInfo.InvariantCulture);
            }
            return long.Parse(Code.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Nombre de colonnes que ChampSqlMagasin met dans une requête.
        /// </summary>
        public const int NbSqlField_Magasin = 2;

        /// <summary>
        /// Colonnes d'un magasin (code, libellé) de la table désignée par son alias (le premier donné).
        /// </summary>
        public static string ChampSqlMagasin(params string[] Alias)
        {
            return string.Format("{0}.code_magasin, {0}.libelle", Alias[0]);
        }

        /// <summary>
        /// Magasin présenté à partir des colonnes de ChampSqlMagasin : « code - libellé » ; Values peut
        /// aussi être { rang, code, nom, ville, société } (le magasin d'un cache).
        /// </summary>
        public static string PMagasin(IParamsValues Params, IDonneeTransform Donnee, object[] Values)
        {
            if (Values.Length > NbSqlField_Magasin)
                Values = new[] { Values[1], Values[2] };
            return string.Format("{0} - {1}", Convert.ToString(Values[0], CultureInfo.InvariantCulture), Convert.ToString(Values[1], CultureInfo.InvariantCulture)).Trim(' ', '-');
        }

        /// <summary>
        /// Sous-famille présentée : son code et son libellé.
        /// </summary>
        public static string PSousFamille(IParamsValues Params, string Masque, string Code, string Libelle)
        {
            return ((Code ?? "").Trim() + " " + (Libelle ?? "").Trim()).Trim();
        }

        /// <summary>
        /// Code barre présenté comme sous ses barres : EAN-13 1-6-6, EAN-8 4-4, UPC-A 1-5-5-1.
        /// </summary>
        public static string PCodeBarreHumains(IParamsValues Params, string Masque, string Code)
        {
            Code = (Code ?? "").Trim();
            if (!string.IsNullOrEmpty(Masque))
            {
                return _Masquer(Masque, Code);
            }
            bool chiffres = Code.Length > 0 && Code.Trim('0', '1', '2', '3', '4', '5', '6', '7', '8', '9') == "";
            if (!chiffres)
            {
                return Code;
            }
            switch (Code.Length)
            {
                case 13: return Code.Substring(0, 1) + " " + Code.Substring(1, 6) + " " + Code.Substring(7, 6);
                case 8: return Code.Substring(0, 4) + " " + Code.Substring(4, 4);
                case 12: return Code.Substring(0, 1) + " " + Code.Substring(1, 5) + " " + Code.Substring(6, 5) + " " + Code.Substring(11, 1);
                default: return Code;
            }
        }
    }
}
