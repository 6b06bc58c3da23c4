/*
 * Ce que le vendeur demande à la saisie d'une ligne de vente (TAction) : la vente
 * simple, la reprise (filtre : quantité négative) au prix normal, soldé ou promo, le
 * défectueux, l'annulation, la vente en points, l'ajout d'un cadeau, le retour, et les
 * soldes appliqués à une ligne (VS...). Les actions composées sont l'union de leurs bits.
 */
using System;

namespace norteRo.QueVeuxTu
{
    [Flags]
    public enum TAction
    {
        Vente = 0,
        VENTE = Vente,
        SAISIE = Vente,
        ValiderPrixNormal = 1,
        ValiderPrixSolde = 2,
        ValiderPrixPromo = 4,
        /// <summary>Reprise : la ligne part en quantité négative.</summary>
        Filtre = 8,
        FiltreNormal = Filtre | ValiderPrixNormal,
        FiltreSolde = Filtre | ValiderPrixSolde,
        FiltrePromo = Filtre | ValiderPrixPromo,
        /// <summary>Prix affiché imposé (pas de solde automatique).</summary>
        ImpressionEtiquette = 16,
        Defectueux = 32,
        FiltreNormalDefectueux = FiltreNormal | Defectueux,
        FiltreSoldeDefectueux = FiltreSolde | Defectueux,
        FiltrePromoDefectueux = FiltrePromo | Defectueux,
        Annule = 64,
        AnnuleDefectueux = Annule | Defectueux,
        VenteEnPoint = 128,
        FiltreVenteEnPoint = Filtre | VenteEnPoint,
        Retour = 256,
        TAAjouteArticle = 512,
        CREATION_RETOUR = 1024,
        // Soldes appliqués à une ligne déjà saisie (DetVte.SetSolde)
        VSP = 2048,
        VSS = 4096,
        VSD = 8192,
        VSM = 16384,
        VSPUBP = 32768,
        VSF = 65536,
        VSPFL = 131072
    }
}
