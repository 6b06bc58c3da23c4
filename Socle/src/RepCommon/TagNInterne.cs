/*
 * Colonne (numéro interne) de chaque élément de saisie d'un plan d'achat.
 */
using System;

namespace RepCommon
{
    public static class TagNInterne
    {
        /// <summary>
        /// Nom de la colonne du numéro interne de l'élément (un seul élément).
        /// </summary>
        public static string Return(ElementDeSaisie Element)
        {
            switch (Element)
            {
                case ElementDeSaisie.Magasin: return "no_magasin";
                case ElementDeSaisie.Marque: return "no_marque";
                case ElementDeSaisie.SousFamille: return "no_sous_famille";
                case ElementDeSaisie.Categorie1: return "no_categorie1";
                case ElementDeSaisie.Categorie2: return "no_categorie2";
                case ElementDeSaisie.Categorie3: return "no_categorie3";
                case ElementDeSaisie.Categorie4: return "no_categorie4";
                case ElementDeSaisie.Niveau1: return "no_niveau1";
                case ElementDeSaisie.Niveau2: return "no_niveau2";
                case ElementDeSaisie.Niveau3: return "no_niveau3";
                case ElementDeSaisie.Niveau4: return "no_niveau4";
                case ElementDeSaisie.Famille: return "no_famille";
                case ElementDeSaisie.Rayon: return "no_rayon";
                default:
                    throw new ArgumentException(string.Format("L'élément de saisie {0} n'a pas de numéro interne", Element));
            }
        }
    }
}
