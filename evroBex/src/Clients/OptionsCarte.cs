/*
 * Réglages d'un type de carte client (gardés en XML dans typecarte) : l'action de la
 * carte (fidélité par paliers, points, remise, certifiée), sa validité, ses filtres,
 * le greffon de fidélité, et les options de chaque action (TFidelite, TPoint, TRemise)
 * avec leurs paliers. Les énumérations donnent le déclencheur d'un palier, l'avantage
 * accordé, la validité et le type d'un sélecteur.
 */
using System;
using System.Collections.Generic;
using TemplateObjet.ParamsControl.TypeParametre;

namespace ralrifen_Clients
{
    /// <summary>Action d'une carte.</summary>
    public enum TypeCarte
    {
        Aucune = 0,
        tcrFidelite = 1,
        Fidelite = tcrFidelite,
        tcrPoints = 2,
        POINT = tcrPoints,
        Point = tcrPoints,
        FidPoint = tcrPoints,
        tcrRemise = 3,
        /// <summary>Points de la vente et points à durée limitée.</summary>
        POINTMIXTE = 4,
        TCCertifiee = 5
    }

    /// <summary>Ce qui fait franchir un palier.</summary>
    public enum Declancheur
    {
        dclRIEN = 0,
        /// <summary>Articles achetés, compteur de la carte compris.</summary>
        dclA = 1,
        /// <summary>Articles de la vente seule.</summary>
        dclArtAch = 2,
        /// <summary>Montant des ventes, compteur de la carte compris.</summary>
        dclM = 3,
        /// <summary>Montant de la vente seule.</summary>
        dclAch = 4,
        /// <summary>Passages en caisse.</summary>
        dclP = 5,
        /// <summary>Chèque fidélité.</summary>
        dclCHQ = 6
    }

    /// <summary>Avantage accordé au palier.</summary>
    public enum Avantage
    {
        maPourcentage = 0,
        maRisTot = 1,
        maVteZIQ = 2,
        maRepot = 3,
        maMessage = 4
    }

    public enum Validite
    {
        Duree = 0,
        Frontiere = 1,
        Periode = 2
    }

    public enum TypeSelecteur
    {
        Filtre = 0,
        Montant = 1
    }

    /// <summary>Greffon de fidélité d'un type de carte.</summary>
    public enum PluginFID
    {
        Standard = 0,
        FidCarteMultiCarte = 1,
        FidCarteProgressive = 2
    }

    /// <summary>Réglages communs d'un type de carte.</summary>
    [Serializable]
    public class TOptionCarte
    {
        public TypeCarte ActionCarte;
        public PluginFID PluginFID;
        public Validite Validite;
        /// <summary>Durée de validité en jours (Duree, Frontiere).</summary>
        public int NbJour;
        public bool AutoModifValidite;
        /// <summary>Seuls les articles du filtre comptent.</summary>
        public bool Filtre;
        public string DonneeFiltre = "";
        /// <summary>Les codes inconnus comptent malgré le filtre.</summary>
        public bool ArtErr;
        public bool SansSolde;
        public bool SansRemise;
        public bool SansRB;
        public string MessageFin = "";
        public Arrondi Arrondi = Arrondi.Empty();
        /// <summary>Critères-modèles des cartes vendues (niveaux 1 à 3 du multi-carte).</summary>
        public long? NoCritmod1;
        public long? NoCritmod2;
        public long? NoCritmod3;
    }

    /// <summary>Remise d'une carte : un pourcentage par défaut et trois remises optionnelles par ligne.</summary>
    [Serializable]
    public class TRemise : TOptionCarte
    {
        [Serializable]
        public class RemiseOption
        {
            public bool Actif;
            /// <summary>Taux (0,1 pour 10 %).</summary>
            public decimal Pourcentage;
            /// <summary>Filtre XML des articles remisés.</summary>
            public string Filtre = "";
        }

        /// <summary>La remise s'applique à chaque article plutôt qu'au ticket.</summary>
        public bool RemiseArt;
        public decimal PourcentageDefaut;
        public RemiseOption Remise1;
        public RemiseOption Remise2;
        public RemiseOption Remise3;
    }

    /// <summary>Déclenchement d'un avantage par paliers.</summary>
    [Serializable]
    public class TDeclancheur
    {
        public Declancheur Declancheur;
        public bool Cadeau;
        public bool Cheque;
        /// <summary>La vente en cours ne compte pas pour le palier.</summary>
        public bool NoDebitEncours;
        /// <summary>Un passage compte même sans montant.</summary>
        public bool QtePassage;
        /// <summary>Le dernier palier se répète.</summary>
        public bool Repeat;
        /// <summary>Les compteurs ne repartent pas de zéro au palier.</summary>
        public bool Reset;
        public bool CompteurStrict;
    }

    /// <summary>Fidélité par paliers : un seuil par palier, l'avantage et sa valeur au palier.</summary>
    [Serializable]
    public class TFidelite : TDeclancheur
    {
        public Avantage Avantage;
        public List<decimal> Paliers = new List<decimal>();
        public List<decimal> ListMontant = new List<decimal>();
        public List<decimal> ListPourcentage = new List<decimal>();
        public List<decimal> PointCadeaux = new List<decimal>();
        public string MessageTicket = "";
        public Arrondi Arrondi = Arrondi.Empty();

        public int NbPalier { get { return Paliers.Count; } }

        /// <summary>Le plus haut palier atteint par la valeur, -1 si aucun.</summary>
        public int ReturnPalier(decimal Valeur)
        {
            int palier = -1;
            for (int i = 0; i < Paliers.Count; i++)
                if (Paliers[i] <= Valeur)
                    palier = i;
            return palier;
        }
    }

    /// <summary>Points : chaque palier est [seuil, points] ; les cadeaux en montant ou pourcentage sont [valeur, points].</summary>
    [Serializable]
    public class TPoint : TDeclancheur
    {
        public List<List<decimal>> Paliers = new List<List<decimal>>();
        public bool Montant;
        public List<List<decimal>> ListMontant = new List<List<decimal>>();
        public bool Pourcentage;
        public List<List<decimal>> ListPourcentage = new List<List<decimal>>();
        /// <summary>Points ajoutés au montant de la vente.</summary>
        public decimal APoint;
        public bool AffectationAuto;
        public bool VenteEnPoint;
        /// <summary>Points cumulés nécessaires pour vendre en points.</summary>
        public int PointMin;
        /// <summary>Points minimum d'un article vendu en points.</summary>
        public int CptMin;
        /// <summary>Points à durée limitée (mois de validité).</summary>
        public bool PointFlottant;
        public int NMoisPointFlottant;
        /// <summary>Les points repartent de zéro avec la période de la carte.</summary>
        public bool ResetPoint;

        public int NbPalier { get { return Paliers.Count; } }

        /// <summary>Le plus haut palier dont le seuil est atteint, -1 si aucun.</summary>
        public int ReturnPalier(decimal Valeur)
        {
            int palier = -1;
            for (int i = 0; i < Paliers.Count; i++)
                if (Paliers[i][0] <= Valeur)
                    palier = i;
            return palier;
        }
    }
}
