/*
 * Présentation des codes à l'utilisateur : un code de document sans ses zéros
 * de tête, un code barre groupé comme sous ses barres ; un masque ('#' pour un
 * chiffre, les autres caractères recopiés) remplace la présentation par défaut.
 */
using System.Linq;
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

        /// <summary>
        /// Magasin présenté à l'utilisateur : Values = { rang, code, nom, ville, société } donne « code - nom (ville, société) ».
        /// </summary>
        public static string PMagasin(IParamsValues Params, IDonneeTransform Donnee, object[] Values)
        {
            string lieu = string.Join(", ", new[] { Values[3], Values[4] }.Select(v => (v ?? "").ToString()).Where(v => v != ""));
            return Values[1] + " - " + Values[2] + (lieu == "" ? "" : " (" + lieu + ")");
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
