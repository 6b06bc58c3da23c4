/*
 * Types communs de la vente : le type d'un bon (colonne bon.type_bon), le type d'une
 * vente internet (colonne ligvte.typeventeinternet) et les réglages de la mise à jour
 * des ventes et de la clôture des journées (MAJJourneeNF525).
 */
using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    public enum TType_Bon
    {
        /// <summary>Avoir rendu au client.</summary>
        AVOIR = 1,
        BonAvoir = AVOIR,
        /// <summary>Chèque cadeau.</summary>
        Cadeau = 2,
        BonChequeCadeaux = Cadeau,
        /// <summary>Bon de fidélité (remise en montant ou en pourcentage).</summary>
        FIDELITE = 3,
        BonRemise = FIDELITE,
        /// <summary>Crédit du client.</summary>
        Credit = 4,
        /// <summary>Bon de retour de marchandise.</summary>
        Rbe = 5,
        /// <summary>Bon vendu (TVA anticipée).</summary>
        VENTE = 6,
        BonBP = 7,
        BonBS = 8
    }
}

namespace RepCommon
{
    public enum TypeVenteInternet
    {
        Null = 0,
        Click_and_Collect = 1,
        Click_and_Reserve = 2
    }

    /// <summary>
    /// Réglages de la mise à jour des ventes : période, magasins, caisses, clôture des
    /// journées et correction automatique des stocks négatifs.
    /// </summary>
    public class ParameCaisse
    {
        public enum TOptionAuto
        {
            AUCUNE = 0,
            TRANSFERT = 1,
            AJUSTEMENT = 2,
            AUTO = 3
        }

        public DateTime DateDeb;
        public DateTime DateFin;
        /// <summary>Numéros des magasins mis à jour.</summary>
        public List<string> ListMagasin = new List<string>();
        /// <summary>Numéros des magasins qui peuvent céder du stock par transfert.</summary>
        public List<int> ListMagasinTra = new List<int>();
        public bool AllCaisse = true;
        public int CaisseDeb;
        public int CaisseFin;
        public TOptionAuto OptionAuto;
        /// <summary>Sous-famille des lignes de correction.</summary>
        public long No_SousFamille;
        /// <summary>Clôturer les journées mises à jour.</summary>
        public bool Cloture;
    }
}
