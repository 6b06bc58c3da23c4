/*
 * Conditions SQL qui choisissent, dans la table code, les codes d'une sorte :
 * articles, cartes clients, bons, vendeurs.
 */
using System.Linq;

namespace RepCommon
{
    public static class ConditionCode
    {
        private static string _Types(string Alias, params TTypeDeCode[] Types)
        {
            return string.Format("{0}.type IN ({1})", Alias, string.Join(", ", Types.Select(t => ((int)t).ToString())));
        }

        public static string RetourWhereArticle(string Alias)
        {
            return _Types(Alias, TTypeDeCode.CB, TTypeDeCode.CCB2, TTypeDeCode.EAN13, TTypeDeCode.EAN8, TTypeDeCode.UPC_A);
        }

        public static string RetourWhereClient(string Alias)
        {
            return _Types(Alias, TTypeDeCode.Carte);
        }

        public static string RetourWhereBon(string Alias)
        {
            return _Types(Alias, TTypeDeCode.Bon);
        }

        public static string RetourWhereVendeur(string Alias)
        {
            return _Types(Alias, TTypeDeCode.Vendeur);
        }
    }
}
