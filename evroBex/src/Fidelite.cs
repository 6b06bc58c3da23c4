/*
 * Greffons de fidélité du ticket (IFid) : le calcul standard (MetierDebit.StandardIFid),
 * la carte à plusieurs niveaux achetés (FidCarteMultiCarte) et la carte progressive
 * (FidCarteProgressive), dont le niveau monte avec le cumul des ventes de la carte.
 */
using System;
using RepGestionBase;
using RepGestionBase.Replication;
using ralrifen_Clients;

namespace evroBex
{
    public interface IFid
    {
        /// <summary>Le plus petit nombre de points qui donne un cadeau.</summary>
        int MinPoint { get; }

        void AddFidelite(MetierDebit MetierDebit);

        void SetCadeaux(ContexteMetier ContexteMetier, MetierDebit MetierDebit);

        /// <summary>Les instructions de mise à jour de la carte à la sauvegarde du ticket.</summary>
        Instructions FinFidelite(MetierDebit MetierDebit);

        void CalculTotalCarte(MetierDebit MetierDebit, ref decimal MontantDeb, ref int QteDeb, ref int QteDebTotal, TOptionCarte OptionCarte, TOptionCarte OptionCarteFitre = null);
    }

    /// <summary>
    /// Carte progressive : le calcul standard, et le niveau de la carte (0 à 3) qui monte
    /// quand le cumul des ventes de la carte, ticket compris, atteint un palier de fidélité.
    /// </summary>
    public class FidCarteProgressive : IFid
    {
        private MetierDebit.StandardIFid _StandardIFid = new MetierDebit.StandardIFid();

        public int MinPoint { get { return _StandardIFid.MinPoint; } }

        public void AddFidelite(MetierDebit MetierDebit)
        {
            _StandardIFid.AddFidelite(MetierDebit);
        }

        public void SetCadeaux(ContexteMetier ContexteMetier, MetierDebit MetierDebit)
        {
            if (MetierDebit.IsCarte())
                _StandardIFid.SetCadeaux(ContexteMetier, MetierDebit);
        }

        public void CalculTotalCarte(MetierDebit MetierDebit, ref decimal MontantDeb, ref int QteDeb, ref int QteDebTotal, TOptionCarte OptionCarte, TOptionCarte OptionCarteFitre = null)
        {
            _StandardIFid.CalculTotalCarte(MetierDebit, ref MontantDeb, ref QteDeb, ref QteDebTotal, OptionCarte, OptionCarteFitre);
        }

        public Instructions FinFidelite(MetierDebit MetierDebit)
        {
            Instructions instructions = _StandardIFid.FinFidelite(MetierDebit);
            MetierCarteClient carte = MetierDebit.MetierCarteClient;
            if (carte == null || MetierDebit.GetAnnulation() || !carte.MetierTypeCarteClientOriginal.IsMagasin(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin()))
                return instructions;
            TFidelite fidelite = carte.MetierTypeCarteClientOriginal.GetOptionFidelite();
            if (fidelite == null)
                return instructions;
            decimal montant = 0;
            int qte = 0, qteTotal = 0;
            CalculTotalCarte(MetierDebit, ref montant, ref qte, ref qteTotal, carte.MetierTypeCarteClientOriginal.GetOptionCarte());
            int niveau = Math.Min(3, fidelite.ReturnPalier(carte.GetMetaCarteVente() + montant) + 1);
            if (niveau > carte.CarteIndex)
            {
                carte.CarteIndex = niveau;
                instructions.Add(new InsUpdateMagic("carte", new Field[] { new Field("carteindex", (long?)niveau) }, (long?)carte.GetCarteNoCarte()));
            }
            return instructions;
        }
    }
}
