/*
 * Comportement d'un mode de règlement (colonne reglement.flag) : le bit 1 dit le
 * règlement valide, les bits 19 à 26 (masque Criteres, 0x7F80000) donnent sa famille
 * (espèces, chèque, avoir, remise...), les autres bits ses options (signe, devise,
 * remise acceptée ou automatique, unique, obligatoire...). Les familles de remise
 * portent aussi le bit Remise. Où le code nomme une même valeur de deux façons, les
 * deux noms ont la même valeur.
 */
using System;

namespace RepCommon
{
    [Flags]
    public enum ComportementReglement
    {
        Aucun = 0,
        /// <summary>Règlement valide.</summary>
        Valider = 1,

        // Options
        Positif = 1 << 1,
        Negatif = 1 << 2,
        Devise = 1 << 3,
        /// <summary>Devise : la monnaie du magasin.</summary>
        isDevMonMag = 1 << 4,
        /// <summary>Règlement qui crédite le client : une remise.</summary>
        AcceptRemise = 1 << 5,
        CREDIT = AcceptRemise,
        cptPoint = AcceptRemise,
        Remise = 1 << 6,
        RemiseAuto = 1 << 7,
        Unique = 1 << 8,
        Automatique = 1 << 9,
        mandatory = 1 << 10,
        Referencement = 1 << 11,
        CodeRc = 1 << 12,
        Didam = 1 << 13,
        CarteInstructions = 1 << 14,
        FactureDifferee = 1 << 15,
        TypeEnCompte = 1 << 16,
        Debitez = 1 << 17,
        ModifPrive = 1 << 18,
        Diveseses = 1 << 27,

        /// <summary>Masque de la famille du règlement.</summary>
        Criteres = 0x7F80000,
        Saisie = Criteres,
        ComportementReglement = Criteres,

        // Familles (numéro << 19) ; un chèque a le bit 19 (chèque différé compris).
        Cheque = 1 << 19,
        Espece = 2 << 19,
        CartiIndividulle = Espece,
        ChequeDifere = 3 << 19,
        Compte = 4 << 19,
        Virement = 6 << 19,
        BonCommande = 8 << 19,
        ModeRemiseFin = (10 << 19) | Remise,
        Credit = 12 << 19,
        EncCompte = Credit,
        DebitEnCompte = 14 << 19,
        Arrhes = 16 << 19,
        EncArrhes = Arrhes,
        Avoir = 18 << 19,
        EncAvoir = Avoir,
        REMISE = (20 << 19) | Remise,
        RemiseCarteClient = CREDIT | REMISE,
        RFCarteClient = RemiseCarteClient,
        PROPRIO_FIDELITE = (22 << 19) | Remise,
        RUCarteClient = CREDIT | PROPRIO_FIDELITE,
        CHEQUE_CADEAU = (24 << 19) | Remise,
        cptCadeau = CHEQUE_CADEAU,
        EtiquetteFidele = (26 << 19) | Remise,
        RemiseAchat = 28 << 19,
        RemiseCarteCadeau = 30 << 19,
        RemisePrive = 32 << 19,
        RemiseBonretour = 34 << 19,
        Cadeau = 36 << 19,
        Bon_cadeaux = Cadeau,
        CpCarte = 38 << 19,
        PayementCarteP = CpCarte,
        Paye = 40 << 19,
        ChargementCarteP = Paye,
        Aes = 42 << 19,
        Promo = 44 << 19,
        FraisCaisse = 46 << 19,
        DetaxeC = 48 << 19,
        Retourabon = 50 << 19,
        CarteCadeau = 52 << 19,
        Privilege = 54 << 19,
        Prive = 56 << 19,
        Remboursable = 58 << 19,
        Remb_au_plus = 60 << 19,
        RendreMonnaies = 62 << 19,
        espece_donnee = 64 << 19,
        EspeceDevise = 66 << 19,
        EspeceSdE = 68 << 19,
        SdE = 70 << 19,
        Soldepaiement = 72 << 19,
        Mybuzz = 74 << 19,
        CBCap = 76 << 19,
        CBCapC = 78 << 19,
        CarteCredit = 80 << 19,
        CarteDonnee = 82 << 19,
        Challeng = 84 << 19,
        AXReservationEnvoi = 86 << 19,
        CheqKDO = 88 << 19,
        CadeauxSoiree = 90 << 19,
        BonEchange = 92 << 19,
        BonAchat = 94 << 19,
        ChequeCadeau = 96 << 19,
        /// <summary>Acompte : seule famille au bit 26.</summary>
        Acompte = 0x80 << 19,
        EncAcompte = Acompte
    }
}
