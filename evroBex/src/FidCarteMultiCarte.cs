/*
 * Applies loyalty rules for client cards whose index (0 to 3) can be changed by selling a card
 * article, and otherwise hands the work to a wrapped StandardIFid. AddFidelite sets or restores
 * the card index from the sale's detail lines, then always calls the standard logic. FinFidelite
 * first runs AddAnnulation, so a cancelled card purchase has already reset the index to 0. It then
 * adjusts the standard update instruction and adds a write of the new index.
 */
using RepGestionBase;
using RepGestionBase.Replication;
using ralrifen_Clients;

namespace evroBex
{
    public class FidCarteMultiCarte : IFid
    {
        public int MinPoint { get { return _StandardIFid.MinPoint; } }

        /// <summary>
        /// Wrapped default implementation that receives every call this class does not fully handle
        /// itself.
        /// </summary>
        private MetierDebit.StandardIFid _StandardIFid = new MetierDebit.StandardIFid();

        public void AddAnnulation(MetierDebit MetierDebit)
        {
            // Only cancellations are handled. A cancelled card sale shows up as a card-purchase
            // line with a negative quantity.
            if (MetierDebit.GetAnnulation())
            {
                bool achat = false;
                foreach (MetierDebit.DetVte detVte in MetierDebit.GetDetVtes())
                {
                    int no = 0;
                    // A line counts only when IsAchatCarte returns 1 and the index it reports is
                    // from 0 to 3. For example, a reported index of 4 is skipped.
                    if (detVte.IsAchatCarte(ref no) == 1
                        && detVte.QT_Vte < 0
                        && (no >= 0M)
                        && (no <= 3M))
                    {
                        // The loop stops at the first matching line. Nothing changes if there is
                        // no card or its index is already 0.
                        if (MetierDebit.MetierCarteClient == null || MetierDebit.MetierCarteClient.CarteIndex == 0)
                        {
                            break;
                        }
                        achat = true;
                        MetierDebit.MetierCarteClient.CarteIndex = 0;
                        break;
                    }
                }
                if (achat)
                {
                    // The validity date is recalculated from the sale date for the reset index.
                    MetierDebit.MetierCarteClient.CalculDate(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin(), (System.DateTime)MetierDebit.MetierJourneeVente.DateVte);
                }
            }
        }

        public void AddFidelite(MetierDebit MetierDebit)
        {
            // Card rules run only for a non-cancelled sale whose original card type belongs to the
            // sale's store. The standard call below runs in every case.
            if ((MetierDebit.MetierCarteClient != null) && MetierDebit.MetierCarteClient.MetierTypeCarteClientOriginal.IsMagasin( MetierDebit.MetierJourneeVente.GetEntVteNoMagasin() ) && !MetierDebit.GetAnnulation())
            {
                bool achat = false;
                foreach (MetierDebit.DetVte detVte in MetierDebit.GetDetVtes())
                {
                    int no = 0;
                    if (detVte.IsAchatCarte(ref no) == 1
                        && detVte.QT_Vte > 0
                        && (no >= 0M)
                        && (no <= 3M))
                    {
                        achat = true;
                        // The first positive card-purchase line sets the index. For example, a
                        // line reporting index 2 with quantity 1 sets CarteIndex to 2 unless it is
                        // already 2.
                        if (MetierDebit.MetierCarteClient.CarteIndex == no)
                        {
                            break;
                        }
                        MetierDebit.MetierCarteClient.CarteIndex = no;
                        break;
                    }
                }
                // With no card purchase, the earlier index is restored. If the card's validity
                // date is before the sale date, the index drops to 0 and the date is recalculated.
                if (!achat)
                {
                    MetierDebit.MetierCarteClient.RestaureCarteIndex();

                    if (MetierDebit.MetierCarteClient.GetCarteClientDateValidite() != null
                        && MetierDebit.MetierCarteClient.GetCarteClientDateValidite() < MetierDebit.MetierJourneeVente.DateVte)
                    {
                        MetierDebit.MetierCarteClient.CarteIndex = 0;
                        MetierDebit.MetierCarteClient.CalculDate(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin(), (System.DateTime)MetierDebit.MetierJourneeVente.DateVte);
                    }
                }
                // Records whether this sale contained a card purchase.
                MetierDebit.MetierCarteClient.Achat = achat; 
            }
            _StandardIFid.AddFidelite(MetierDebit);
        }

        public void CalculTotalCarte(MetierDebit MetierDebit, ref decimal MontantDeb, ref int QteDeb, ref int QteDebTotal, TOptionCarte OptionCarte, TOptionCarte OptionCarteFitre = null)
        {
            // The filter passed on is always the option of the card's original type, not the
            // OptionCarteFitre argument.
            MetierDebit.StandardIFid.CalculTotalCarteStatic(MetierDebit, ref MontantDeb, ref QteDeb, ref QteDebTotal, OptionCarte, MetierDebit.MetierCarteClient.MetierTypeCarteClientOriginal.GetOptionCarte());
        }

        public Instructions FinFidelite(MetierDebit MetierDebit)
        {
            // The cancellation reset must happen before the standard end-of-sale instructions are
            // built, because those reflect the card state.
            AddAnnulation(MetierDebit);

            Instructions vRet = _StandardIFid.FinFidelite(MetierDebit);
            if ((MetierDebit.MetierCarteClient != null) && MetierDebit.MetierCarteClient.MetierTypeCarteClientOriginal.IsMagasin( MetierDebit.MetierJourneeVente.GetEntVteNoMagasin() ))
            {
                TOptionCarte OptionCarte = MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionCarte();
                // Takes the first InstMajCarte among the standard instructions, if there is one.
                InstMajCarte vInstMajCarte = null; foreach (object vInstruction in vRet) { if (vInstruction is InstMajCarte) { vInstMajCarte = vInstruction as InstMajCarte; break; } }
                int vNumTypeCarte = -1;
                // This loop does not break, so the last positive card-purchase line decides
                // vNumTypeCarte. It stays -1 when there is none.
                foreach (MetierDebit.DetVte detVte in MetierDebit.GetDetVtes())
                {
                    int no = 0;
                    if (detVte.IsAchatCarte(ref no) == 1
                        && detVte.QT_Vte > 0
                        && (no >= 0)
                        && (no <= 3))
                    {
                        vNumTypeCarte = no;
                    }
                }
                if ((vNumTypeCarte >= 0) || MetierDebit.MetierCarteClient.isCarteIndexModif)
                {
                    if (vInstMajCarte != null)
                    {
                        // If the index is unchanged and the card is still valid, the new date is
                        // calculated from the current validity date, extending it. Otherwise it is
                        // calculated from the sale date.
                        if ((!MetierDebit.MetierCarteClient.isCarteIndexModif)
                            && MetierDebit.MetierCarteClient.IsCarteValide(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin(), (System.DateTime)MetierDebit.MetierJourneeVente.DateVte))
                        {
                            MetierDebit.MetierCarteClient.CalculDate(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin(), MetierDebit.MetierCarteClient.GetCarteClientDateValidite() != null ? (System.DateTime)MetierDebit.MetierCarteClient.GetCarteClientDateValidite() : (System.DateTime)MetierDebit.MetierJourneeVente.DateVte);
                        }
                        else
                        {
                            MetierDebit.MetierCarteClient.CalculDate(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin(), (System.DateTime)MetierDebit.MetierJourneeVente.DateVte);
                        }
                        // Makes the card update reset the card and apply a fixed validity date.
                        // DateFix is set only when the meta validity date is present.
                        vInstMajCarte.ModifDateValidite = true;
                        vInstMajCarte.Reset = true;
                        vInstMajCarte.IsDateFix = true;
                        if (MetierDebit.MetierCarteClient.GetMetaCarteDateValidite() != null)
                        {
                            vInstMajCarte.DateFix = (System.DateTime)MetierDebit.MetierCarteClient.GetMetaCarteDateValidite();
                        }
                    }
                }
                if (MetierDebit.MetierCarteClient.isCarteIndexModif)
                {
                    // A changed index is saved separately by appending an update of the
                    // "carteindex" field, keyed by the card number.
                    vRet.Add(new InsUpdateMagic("carte", new Field[] { new Field("carteindex", (long?)MetierDebit.MetierCarteClient.CarteIndex) }, (long?)MetierDebit.MetierCarteClient.GetCarteNoCarte()));
                }
            }
            return vRet;
        }

        public void SetCadeaux(ContexteMetier ContexteMetier, MetierDebit MetierDebit)
        {
            // Gifts are set only when the sale has a card.
            if (MetierDebit.IsCarte())
            {
                _StandardIFid.SetCadeaux(ContexteMetier, MetierDebit);
            }
        }
    }
}
