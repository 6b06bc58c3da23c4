/*
 * Énumérations communes de la réplication et des données : état d'une
 * opération, type d'instruction, types de codes, quarantaine, état de
 * resynchronisation, éléments de saisie des plans d'achat, type de débit et de
 * mouvement. Où le code appelle un membre de deux façons, les deux noms ont la
 * même valeur.
 */
using System;
using System.ComponentModel;

namespace RepCommon
{
    /// <summary>
    /// État d'une opération de réplication (colonne operations.flag).
    /// </summary>
    [Flags]
    public enum OperationFlag
    {
        NonDefini = 0,
        Error = 1,
        ERROR = Error,
        Differered = 2,
        DejaTraitee = 4,
        InstructionsDone = 8,
        TraitementVersionPlusRecente = 16,
        TraitementInstructionEnPlus = 32,
        Stock = 64,
        /// <summary>Opération à garder pour plus tard plutôt qu'à appliquer.</summary>
        StoreLast = 128
    }

    /// <summary>
    /// Façon dont une instruction a été appliquée et doit être rejouée.
    /// </summary>
    public enum TypeInstruction
    {
        Master = 0,
        Replicateur = 1,
        Insert = 2,
        INSERT = Insert,
        TypeInstruction_Insert = Insert,
        Update = 3,
        UPDATE = Update,
        UPDATEINSERT = 4
    }

    /// <summary>
    /// Types de codes (colonne code.type) et symbologies des codes barres générés.
    /// </summary>
    public enum TTypeDeCode
    {
        CB = 1,
        CodeBarre = CB,
        Code_Barre = CB,
        /// <summary>
        /// Référence barrée, tirée du code du modèle.
        /// </summary>
        CCB2 = 2,
        Code_Modele = CCB2,
        EAN13 = 3,
        EAN_13 = EAN13,
        Gencod = EAN13,
        EAN8 = 4,
        UPC_A = 5,
        /// <summary>
        /// Code d'une carte client.
        /// </summary>
        Carte = 6,
        /// <summary>
        /// Code d'un bon.
        /// </summary>
        Bon = 7,
        /// <summary>
        /// Code d'un vendeur.
        /// </summary>
        Vendeur = 8
    }

    /// <summary>
    /// Valeur de la colonne quarantaine.
    /// </summary>
    public enum TypeQuarantaine
    {
        NonQuarantaine = 0,
        NORMAL = NonQuarantaine,
        Non = NonQuarantaine,
        Valide = NonQuarantaine,
        ARien = NonQuarantaine,
        TypeQuarantaine_Unset = NonQuarantaine,
        Quarantaine = 1,
        TypeQuarantaine_Set = Quarantaine,
        /// <summary>
        /// Ligne supprimée par l'utilisateur (tâches planifiées) : ni lue ni exécutée.
        /// </summary>
        Supprimer = 2,
        /// <summary>
        /// Ligne annulée (bon, suivi de service, points d'un ticket annulé).
        /// </summary>
        INCOMPLETE = 3,
        /// <summary>
        /// Ligne de vente facturée ou bloquée : hors des promotions.
        /// </summary>
        FactureOuBlocker = 4
    }

    /// <summary>
    /// État d'une demande de resynchronisation (colonne rep_sync.state).
    /// </summary>
    public enum RepSyncStates
    {
        RequestSync = 1
    }

    /// <summary>
    /// Niveaux de détail d'un plan d'achat (colonne entplan, bits) : les axes de la
    /// hiérarchie article saisis, la couleur et la prise en compte des transferts.
    /// </summary>
    [Flags]
    public enum ElementDeSaisie
    {
        Aucun = 0,
        Magasin = 1,
        Marque = 2,
        SousFamille = 4,
        Categorie1 = 8,
        Categorie2 = 16,
        Categorie3 = 32,
        Categorie4 = 64,
        Niveau1 = 128,
        Niveau2 = 256,
        Niveau3 = 512,
        Niveau4 = 1024,
        Famille = 2048,
        Rayon = 4096,
        Couleur = 8192,
        Transfert = 16384
    }

    /// <summary>
    /// Sens d'un règlement de vente (colonne typedebit).
    /// </summary>
    public enum TypeDebit
    {
        DEBIT = 0
    }

    /// <summary>
    /// Type d'un mouvement de stock (colonne flag_type ; moins de 256 hors 128, 131, 132, 137 : achat).
    /// </summary>
    public enum TypeMvt
    {
    }
}
