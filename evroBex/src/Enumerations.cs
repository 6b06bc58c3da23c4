/*
 * Énumérations propres au ticket de vente : articles spéciaux (sous-familles
 * réservées), drapeaux des bons, état d'une commande client, erreurs du débit,
 * chèques automatiques de fin de ticket, type de modèle (service), descriptif des
 * lignes à l'affichage, statut de prix d'une ligne et fonctions éditeur de l'audit NF525.
 */
using System;

namespace evroBex
{
    /// <summary>
    /// Statut de prix d'une ligne de vente (colonne detvte.statutvte) : prix normal, soldé,
    /// promotion, remise de carte de fidélité, bon, remise de l'agent, prix modifié.
    /// </summary>
    public enum StatutVte
    {
        vsNormal = 0,
        VteNormal = vsNormal,
        AucunSolde = vsNormal,
        Inconnu = vsNormal,
        NON_RENSEIGNE = vsNormal,
        vsSoldeDeStock = 1,
        Soldé = vsSoldeDeStock,
        Sold = vsSoldeDeStock,
        vsPromo_Fixe = 2,
        PromoNN = vsPromo_Fixe,
        vsCarteFidelite = 3,
        Cadeaux = vsCarteFidelite,
        SoldeBon = 4,
        RemisePourcentageAgent = 5,
        Modifie = 6
    }

    /// <summary>
    /// Sous-familles réservées : une ligne vendue sur l'une d'elles est une ligne technique.
    /// </summary>
    public enum ArticleSpecial : long
    {
        /// <summary>Ligne de TVA anticipée des bons d'achat (mise à zéro à la sauvegarde).</summary>
        BONS_DE_REDUCTION = 16384
    }

    /// <summary>Drapeaux d'un bon (colonne bon.flag).</summary>
    [Flags]
    public enum BonFlag
    {
        IMPORTVENTE = 1,
        /// <summary>Bon créé en fin de ticket.</summary>
        FINTICKET = 2,
        RFREEPRY = 4
    }

    /// <summary>État d'une commande client (colonne si_entcdecli.etat).</summary>
    public enum StatutCommande
    {
        NON_VALIDEE = 0,
        VALIDEE = 1,
        TERMINEE = 2
    }

    /// <summary>Codes d'erreur du débit (UEG_Exception).</summary>
    public enum CodeErreurMetierDebit
    {
        DEBIT_ENTITE = 0x01000100,
        DEBIT_MODEECOLE = 0x01000101,
        DEBIT_REQUISTRANSACTIONCLIENT = 0x01000102
    }

    /// <summary>Quarantaine d'un bon (colonne bon.quarantaine) : un bon en quarantaine n'est plus soumis au client.</summary>
    public enum BonQuarantaine
    {
        Soumis = 0,
        NonSoumis = 1
    }

    /// <summary>Chèque automatique de fin de ticket : rien, remise en montant, pourcentage porté par le bon, pourcentage du ticket.</summary>
    public enum TypeChAuto
    {
        No = 0,
        Remise = 1,
        P100 = 2,
        Pourcent = 3
    }

    /// <summary>Lignes comptées pour le chèque automatique.</summary>
    public enum CalculChAuto
    {
        All = 0,
        None = 1,
        OnlyPrint = 2
    }

    /// <summary>Type d'un modèle (bits bas de modele.flag).</summary>
    public enum TypeModeles
    {
        Article = 0,
        Service = 1,
        Masque = 3
    }

    /// <summary>Éléments du descriptif d'une ligne de vente (OptionVente.TypeAffichageVte, bits).</summary>
    [Flags]
    public enum DescriptifArticle
    {
        RefAT = 1,
        LMOT = 2,
        Marque = 4,
        CategorieTreeView = 8,
        DeclinaisonTreeView = 16,
        Niveau1Declinaison = 32,
        Niveau2Declinaison = 64,
        LibelleAT = 128,
        Taille = 256
    }

    /// <summary>Descriptifs composés (OptionVente.TypeAffichageVte, valeurs au-delà des bits).</summary>
    public enum EnumDescriptifArticle
    {
        DecliPerso = 1024,
        DecliSeul = 1025,
        MarqDecR1 = 1026,
        MarqDecTaiR1 = 1027,
        MarqDecR1TaiR2 = 1028,
        MarqDecR1TaiR1r2 = 1029
    }

    /// <summary>Fonctions éditeur auditées par le ticket (même valeur que logger.FonctionEditeurAuditNF525).</summary>
    public enum FonctionEditeurAudityNF525
    {
        ajouterVenteEnAttente = 141,
        recupererVente = 142
    }
}
