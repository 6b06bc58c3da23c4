/*
 * Chèque automatique de fin de ticket : ses réglages (type de chèque, lignes comptées,
 * filtre des articles, paliers seuil/remise, dates de début et de fin du bon) lus en
 * XML dans paramchauto pour le magasin de la journée.
 */
using System;
using System.Collections.Generic;
using TemplateObjet.ParamsControl.TypeParametre;

namespace evroBex
{
    [Serializable]
    public class TOptionChAuto
    {
        [Serializable]
        public class Palier
        {
            public decimal Seuil;
            public decimal Remise;
        }

        public TypeChAuto TypeChAuto;
        public CalculChAuto CalculChAuto;
        /// <summary>Aucun chèque quand le ticket porte une remise.</summary>
        public bool SansRemise;
        /// <summary>Aucun chèque quand le ticket porte une étiquette de fidélité.</summary>
        public bool SansFidelite;
        public bool Filtre;
        public string DonneeFiltre = "";
        /// <summary>Les codes inconnus comptent malgré le filtre.</summary>
        public bool ArtErr;
        public List<Palier> Paliers = new List<Palier>();
        /// <summary>Le dernier palier se répète.</summary>
        public bool Repeat;
        public Arrondi Arrondi = Arrondi.Empty();
        /// <summary>Début du bon : la date de vente plus DDNJour jours, sinon DDDateFixe.</summary>
        public bool DDEnJour = true;
        public int DDNJour;
        public DateTime DDDateFixe;
        /// <summary>Fin du bon : la date de vente plus DFNJour jours, sinon DFDateFixe.</summary>
        public bool DFEnJour = true;
        public int DFNJour;
        public DateTime DFDateFixe;

        public int NbPalier { get { return Paliers.Count; } }
    }

    /// <summary>Réglage du chèque automatique d'un magasin (table paramchauto, colonne optionchauto).</summary>
    public class MetierParamChAuto
    {
        public readonly TOptionChAuto OptionChAuto;

        public MetierParamChAuto(TOptionChAuto OptionChAuto)
        {
            this.OptionChAuto = OptionChAuto;
        }
    }
}
