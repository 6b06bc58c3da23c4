/*
 * Retours des recherches faites à la caisse : un article « freepry » (repris contre un
 * avoir, porté par la ligne de vente et gardé dans son XML infovte) et une carte
 * prépayée interne à vendre (paramètre, carte existante éventuelle, valeur).
 */
using System;

namespace norteRo.QueVeuxTu
{
    [Serializable]
    public class RetourFreepry
    {
        public long No_Freepry;
        public string Code = "";
        public string Libelle = "";
        /// <summary>Sous-famille de la ligne vendue.</summary>
        public long? No_Classification;
        public decimal? PvTTC;
        /// <summary>Montant de l'avoir rendu au client.</summary>
        public decimal MontantCh;
        public long? No_Membre;
    }

    public class RetourCarteInterne
    {
        public long No_CP_Param;
        /// <summary>Carte déjà émise, sinon une carte est créée.</summary>
        public long? No_CP_Carte;
        public decimal Valeur;
    }
}
