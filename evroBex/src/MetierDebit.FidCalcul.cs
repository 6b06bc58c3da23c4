/*
 * Computes a sale's loyalty-eligible amount and item count, then applies the customer card's rules
 * to that sale. CalculTotalCarteStatic walks the sale lines. It sums the eligible net amounts and
 * quantities into ref totals and stamps a per-line card discount on each counted line. AddFidelite
 * gets those totals, then branches on the card's action type (loyalty tiers, points or a flat
 * discount). It writes the reward, the vouchers and the ticket message back onto MetierDebit,
 * along with the N_Article, Vente, N_Passage and MontantCadeaux adjustments and their Tmp
 * counterparts. CalculArticle serves the strict loyalty counter: it accumulates price unit by unit
 * until a tier's quantity is reached.
 */
using System;

namespace evroBex
{
    public partial class MetierDebit : RepMetier.CMetier
    {
        internal partial class StandardIFid : IFid
        {
            /// <summary>
            /// Fills MontantDeb and QteDeb with the eligible net amount and quantity, and
            /// QteDebTotal with the quantity of every line. OptionCarteFitre supplies the
            /// eligibility filter (Filtre, ArtErr) and defaults to OptionCarte. OptionCarte
            /// supplies the discount and exclusion rules (SansRemise, SansSolde, RemiseArt).
            /// Calcule_Remise_Article is called with true before the totals are built and with
            /// false afterwards, whichever branch is taken, so the two calls stay paired.
            /// </summary>
            public static void CalculTotalCarteStatic(
              MetierDebit MetierDebit,
              ref Decimal MontantDeb,
              ref int QteDeb,
              ref int QteDebTotal,
              ralrifen_Clients.TOptionCarte OptionCarte,
              ralrifen_Clients.TOptionCarte OptionCarteFitre = null)
            {
                if (OptionCarteFitre == null)
                    OptionCarteFitre = OptionCarte;
                MetierDebit.Calcule_Remise_Article(true);
                // When the card excludes already-discounted sales and RechercherRemiseCaisse finds
                // such a discount, the sale counts for nothing. QteDebTotal is not reset on this
                // path, so the caller keeps whatever value it passed in.
                if (OptionCarte.SansRemise && MetierDebit.RechercherRemiseCaisse(OptionCarte.SansRB))
                {
                    MontantDeb = 0M;
                    QteDeb = 0;
                }
                else
                {
                    MontantDeb = 0M;
                    QteDeb = 0;
                    QteDebTotal = 0;
                    ralrifen_Clients.TRemise tremise = OptionCarte as ralrifen_Clients.TRemise;
                    foreach (DetVte detVte in MetierDebit.GetDetVtes())
                    {
                        // Every line adds to QteDebTotal, even gift lines and lines that fail the
                        // filter. This gives the raw basket quantity used by the QtePassage visit
                        // rule.
                        QteDebTotal += detVte.QT_Vte;
                        // A line is eligible when it is not a gift line. With the filter on, at
                        // least one of card behaviours 1 to 4 must also be Oui on the line.
                        // Unknown article codes are accepted only when ArtErr is set.
                        if (detVte.InfoCadeaux == null
                            && (!OptionCarteFitre.Filtre
                                || detVte.GetOptionCarteComportement(1) == OptionCarteComportement.Oui
                                || detVte.GetOptionCarteComportement(2) == OptionCarteComportement.Oui
                                || detVte.GetOptionCarteComportement(3) == OptionCarteComportement.Oui
                                || detVte.GetOptionCarteComportement(4) == OptionCarteComportement.Oui)
                            && (OptionCarteFitre.ArtErr || !detVte.IsCodeInexistant()))
                        {
                            // The card discount is reset first, so a line whose behaviours no
                            // longer match carries 0 instead of a value from an earlier pass.
                            detVte.RemiseCarte = 0M;
                            if (OptionCarte.SansSolde)
                            {
                                // With SansSolde, sale or promotional lines are skipped entirely:
                                // no card discount and no contribution to MontantDeb or QteDeb.
                                // They are still counted in QteDebTotal.
                                if (!detVte.IsSoldeOrPromoTotal)
                                {
                                    // The four checks run in order and each overwrites the
                                    // previous result, so the highest-numbered matching behaviour
                                    // wins. Example for behaviour 1: QT_Vte 2, PVUSaisie 10,
                                    // PourcentageDefaut 15 gives 2 * 10 * 15 / 100 = 3, rounded to
                                    // the configured number of decimals.
                                    if (tremise != null && tremise.RemiseArt)
                                    {
                                        if (detVte.GetOptionCarteComportement(1) == OptionCarteComportement.Oui)
                                            detVte.RemiseCarte = tremise.Arrondi.Round(detVte.QT_Vte * detVte.PVUSaisie * tremise.PourcentageDefaut / 100M, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                        if (detVte.GetOptionCarteComportement(2) == OptionCarteComportement.Oui && tremise.Remise1?.Actif == true)
                                            detVte.RemiseCarte = tremise.Arrondi.Round(detVte.QT_Vte * detVte.PVUSaisie * tremise.Remise1.Pourcentage, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                        if (detVte.GetOptionCarteComportement(3) == OptionCarteComportement.Oui && tremise.Remise2?.Actif == true)
                                            detVte.RemiseCarte = tremise.Arrondi.Round(detVte.QT_Vte * detVte.PVUSaisie * tremise.Remise2.Pourcentage, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                        if (detVte.GetOptionCarteComportement(4) == OptionCarteComportement.Oui && tremise.Remise3?.Actif == true)
                                            detVte.RemiseCarte = tremise.Arrondi.Round(detVte.QT_Vte * detVte.PVUSaisie * tremise.Remise3.Pourcentage, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                    }
                                    // The total uses the line's net price, PVT minus RemiseTTC.
                                    // The RemiseCarte just computed is stored on the line rather
                                    // than subtracted here.
                                    MontantDeb += detVte.PVT - detVte.RemiseTTC;
                                    QteDeb += detVte.QT_Vte;
                                }
                            }
                            else
                            {
                                // Same per-line discount selection as the SansSolde branch, here
                                // applied to every eligible line without excluding sale or
                                // promotional items.
                                if (tremise != null && tremise.RemiseArt)
                                {
                                    if (detVte.GetOptionCarteComportement(1) == OptionCarteComportement.Oui)
                                        detVte.RemiseCarte = tremise.Arrondi.Round(detVte.QT_Vte * detVte.PVUSaisie * tremise.PourcentageDefaut / 100M, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                    if (detVte.GetOptionCarteComportement(2) == OptionCarteComportement.Oui && tremise.Remise1?.Actif == true)
                                        detVte.RemiseCarte = tremise.Arrondi.Round(detVte.QT_Vte * detVte.PVUSaisie * tremise.Remise1.Pourcentage, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                    if (detVte.GetOptionCarteComportement(3) == OptionCarteComportement.Oui && tremise.Remise2?.Actif == true)
                                        detVte.RemiseCarte = tremise.Arrondi.Round(detVte.QT_Vte * detVte.PVUSaisie * tremise.Remise2.Pourcentage, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                    if (detVte.GetOptionCarteComportement(4) == OptionCarteComportement.Oui && tremise.Remise3?.Actif == true)
                                        detVte.RemiseCarte = tremise.Arrondi.Round(detVte.QT_Vte * detVte.PVUSaisie * tremise.Remise3.Pourcentage, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                }
                                MontantDeb += detVte.PVT - detVte.RemiseTTC;
                                QteDeb += detVte.QT_Vte;
                            }
                        }
                    }
                    if (MontantDeb >= 0M)
                    {
                        if (MontantDeb < 0M)
                            MontantDeb = 0M;
                    }
                    else if (MontantDeb > 0M)
                        MontantDeb = 0M;
                }
                MetierDebit.Calcule_Remise_Article(false);
            }

            /// <summary>
            /// Adds this line's units to the running unit counter qtepalier one at a time: plus one
            /// per unit, or minus one when QT_Vte is negative. For each unit that keeps the counter
            /// at or below qtepalierMax, it adds that unit's share of the net price to
            /// MontantDebArticle. It returns true as soon as a unit would push the counter past the
            /// maximum, without adding that unit, so the caller stops scanning further lines.
            /// Example: counter 8, maximum 10, QT_Vte 3, net price 30. Two units are added (20),
            /// and the third makes the counter 11, so the method returns true.
            /// </summary>
            private bool CalculArticle(
              MetierDebit MetierDebit,
              ref Decimal MontantDebArticle,
              DetVte detvte,
              int qtepalierMax,
              ref int qtepalier)
            {
                for (int index = 0; index < Math.Abs(detvte.QT_Vte); ++index)
                {
                    if (detvte.QT_Vte != 0)
                    {
                        qtepalier += detvte.QT_Vte / Math.Abs(detvte.QT_Vte);
                        if (qtepalier > qtepalierMax)
                            return true;
                        // The net line price is split evenly per unit, so a partially counted line
                        // contributes only the units before the cut-off.
                        MontantDebArticle += (detvte.PVT - detvte.RemiseTTC) / Math.Abs(detvte.QT_Vte);
                    }
                }
                return false;
            }

            /// <summary>
            /// Recomputes the card benefit for the current sale. It runs only when the sale has a
            /// card and either MiseAJourDate reports a change for the store and sale date or the
            /// card has Achat set. Otherwise it falls through to AnnuleBonnusCarte. Every branch of
            /// the card-type switch returns, so that final cancel runs only when the outer
            /// conditions fail.
            /// </summary>
            public void AddFidelite(MetierDebit MetierDebit)
            {
                if (MetierDebit.IsCarte())
                {
                    if (MetierDebit.MetierCarteClient.MiseAJourDate(MetierDebit._MetierJourneeVente.GetEntVteNoMagasin(), MetierDebit._MetierJourneeVente.GetEntVteDateVte()) || MetierDebit.MetierCarteClient.Achat)
                    {
                        ralrifen_Clients.MetierCarteClient metierCarteClient = MetierDebit.MetierCarteClient;
                        // These are the counters already stored on the card (article count, sales
                        // amount, visit count, gift amount), taken before this sale. The tier
                        // calculations add the sale to them, and the adjustments below are
                        // expressed against them.
                        int metaCarteNarticle = metierCarteClient.GetMetaCarteNArticle();
                        Decimal metaCarteVente = metierCarteClient.GetMetaCarteVente();
                        int metaCarteNpassage = metierCarteClient.GetMetaCarteNPassage();
                        Decimal carteClientMontantCadeaux = metierCarteClient.GetCarteMetaCarteMontantCadeaux();
                        ralrifen_Clients.MetierTypeCarteClient metierTypeCarteClient = metierCarteClient.MetierTypeCarteClient;
                        ralrifen_Clients.TOptionCarte optionCarte = metierTypeCarteClient.GetOptionCarte();
                        Decimal MontantDeb;
                        MontantDeb = 0M;
                        int QteDeb1 = 0;
                        int QteDebTotal;
                        QteDebTotal = 0;
                        // The three totals start at zero and are passed by reference; the values
                        // filled in here drive every branch below.
                        this.CalculTotalCarte(MetierDebit, ref MontantDeb, ref QteDeb1, ref QteDebTotal, optionCarte, null);
                        // montantdeb1 and qtedeb1 are working copies that may be zeroed or
                        // combined with the stored counters for the tier lookup. MontantDeb and
                        // QteDeb1 keep this sale's own figures for the discount and counter
                        // updates.
                        Decimal montantdeb1 = MontantDeb;
                        int qtedeb1 = QteDeb1;
                        // The ticket message is cleared on every pass; only the maMessage
                        // advantage sets it again.
                        MetierDebit.SetLigVteMessage(null);
                        switch (optionCarte.ActionCarte)
                        {
                            case ralrifen_Clients.TypeCarte.tcrFidelite:
                                {
                                    ralrifen_Clients.TFidelite jOption = metierTypeCarteClient.GetOptionFidelite();
                                    // NoDebitEncours keeps the current sale out of the tier
                                    // lookup. MontantDeb and QteDeb1 are still used afterwards for
                                    // the discounts and the counters.
                                    if (jOption.NoDebitEncours)
                                    {
                                        montantdeb1 = 0M;
                                        qtedeb1 = 0;
                                    }
                                    Decimal d1 = 0M;
                                    Decimal nbrEffecter;
                                    nbrEffecter = 0M;
                                    int palier1 = -1;
                                    // The trigger decides what is compared with the tiers. dclA
                                    // uses stored articles plus this sale's articles. dclArtAch
                                    // uses this sale's articles only. dclM uses stored sales plus
                                    // this sale's amount. dclAch uses this sale's amount only.
                                    // dclP uses the stored visits, plus one when the sale has
                                    // positive quantity and amount. A palier of -1 is treated as
                                    // no tier reached.
                                    switch (jOption.Declancheur)
                                    {
                                        case ralrifen_Clients.Declancheur.dclA:
                                            qtedeb1 += metaCarteNarticle;
                                            palier1 = jOption.ReturnPalier((Decimal)qtedeb1);
                                            nbrEffecter = (Decimal)qtedeb1;
                                            break;
                                        case ralrifen_Clients.Declancheur.dclArtAch:
                                            palier1 = jOption.ReturnPalier((Decimal)qtedeb1);
                                            nbrEffecter = (Decimal)qtedeb1;
                                            break;
                                        case ralrifen_Clients.Declancheur.dclM:
                                            montantdeb1 += metaCarteVente;
                                            palier1 = jOption.ReturnPalier(montantdeb1);
                                            nbrEffecter = montantdeb1;
                                            break;
                                        case ralrifen_Clients.Declancheur.dclAch:
                                            palier1 = jOption.ReturnPalier(montantdeb1);
                                            nbrEffecter = montantdeb1;
                                            break;
                                        case ralrifen_Clients.Declancheur.dclP:
                                            int nbPassages = metaCarteNpassage;
                                            // For dclP the tier is looked up only when the sale
                                            // counts as a visit. Otherwise palier1 stays -1,
                                            // although nbrEffecter still receives the stored visit
                                            // count.
                                            if (QteDeb1 > 0 && MontantDeb > 0M && !jOption.NoDebitEncours)
                                            {
                                                ++nbPassages;
                                                palier1 = jOption.ReturnPalier((Decimal)nbPassages);
                                            }
                                            nbrEffecter = (Decimal)nbPassages;
                                            break;
                                        // For an unknown trigger the bonus is cancelled here;
                                        // palier1 stays -1, so the no-tier branch below runs as
                                        // well.
                                        default:
                                            MetierDebit.AnnuleBonnusCarte();
                                            break;
                                    }
                                    Decimal avantage = 0M;
                                    Decimal? tauxRepot = new Decimal?();
                                    Decimal montantCompte = 0M;
                                    if (palier1 != -1)
                                    {
                                        // nbRepetitions is how many times the tier is earned. It rises
                                        // above 1 only on the last tier with Repeat set and a
                                        // positive threshold. Example: threshold 10 and
                                        // nbrEffecter 25 give Truncate(2.5) = 2.
                                        int nbRepetitions = 1;
                                        if (palier1 == jOption.NbPalier - 1 && jOption.Repeat && jOption.Paliers[palier1] > 0M)
                                            nbRepetitions = Convert.ToInt32(Math.Truncate(nbrEffecter / jOption.Paliers[palier1]));
                                        switch (jOption.Avantage)
                                        {
                                            case ralrifen_Clients.Avantage.maPourcentage:
                                                // maPourcentage takes the tier's amount from
                                                // ListMontant, multiplied by the repeat count.
                                                avantage = Convert.ToDecimal(jOption.ListMontant[palier1] * (Decimal)nbRepetitions);
                                                break;
                                            case ralrifen_Clients.Avantage.maRisTot:
                                                // In strict counting with the article trigger, only
                                                // the units up to the tier's quantity are paid for.
                                                // The walk starts from the card's stored article
                                                // count and sums per-unit prices into montantCompte until the
                                                // threshold is passed. Example: stored 8, threshold
                                                // 10, three units at 10 each gives montantCompte = 20.
                                                if (jOption.CompteurStrict && jOption.Declancheur == ralrifen_Clients.Declancheur.dclA)
                                                {
                                                    if (jOption.Declancheur == ralrifen_Clients.Declancheur.dclA)
                                                    {
                                                        int qteACompter = nbRepetitions * Convert.ToInt32(Math.Truncate(jOption.Paliers[palier1]));
                                                        int qtepalier = metaCarteNarticle;
                                                        foreach (DetVte detVte in MetierDebit.GetDetVtes())
                                                        {
                                                            if (detVte.InfoCadeaux == null || !optionCarte.Filtre)
                                                            {
                                                                if (optionCarte.SansSolde)
                                                                {
                                                                    if (!detVte.IsSoldeOrPromo && this.CalculArticle(MetierDebit, ref montantCompte, detVte, qteACompter, ref qtepalier))
                                                                        break;
                                                                }
                                                                else if (this.CalculArticle(MetierDebit, ref montantCompte, detVte, qteACompter, ref qtepalier))
                                                                    break;
                                                            }
                                                        }
                                                        // The percentage applies to the stored sales plus
                                                        // the counted part of this sale. Example:
                                                        // metaCarteVente 80, montantCompte 20, 5 percent gives 5.
                                                        // When no unit was counted, avantage is 0.
                                                        avantage = montantCompte > 0M ? jOption.Arrondi.Round((metaCarteVente + montantCompte) * Convert.ToDecimal(jOption.ListPourcentage[palier1]) / 100M, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal) : 0M;
                                                    }
                                                }
                                                else
                                                    avantage = MontantDeb > 0M ? jOption.Arrondi.Round((metaCarteVente + MontantDeb) * Convert.ToDecimal(jOption.ListPourcentage[palier1]) / 100M, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal) : 0M;
                                                break;
                                            case ralrifen_Clients.Avantage.maVteZIQ:
                                                // For maVteZIQ, avantage holds a rate (percent / 100)
                                                // rather than an amount; it is passed below as the
                                                // second argument of AddCadeauBonEnFin.
                                                avantage = Convert.ToDecimal(jOption.ListPourcentage[palier1]) / 100M;
                                                break;
                                            case ralrifen_Clients.Avantage.maRepot:
                                                // maRepot keeps the rate in tauxRepot for
                                                // GestionRemiseRF and computes the amount on this
                                                // sale only, without the stored sales.
                                                tauxRepot = new Decimal?(Convert.ToDecimal(jOption.ListPourcentage[palier1]) / 100M);
                                                avantage = jOption.Arrondi.Round(MontantDeb * Convert.ToDecimal(jOption.ListPourcentage[palier1]) / 100M, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                                                break;
                                            case ralrifen_Clients.Avantage.maMessage:
                                                MetierDebit.SetLigVteMessage(jOption.MessageTicket);
                                                break;
                                        }
                                        // Gift points for the tier are multiplied by the repeat
                                        // count and stored in _Totalpoint.
                                        if (jOption.Cadeau)
                                            MetierDebit._Totalpoint = Convert.ToInt32(jOption.PointCadeaux[palier1] * (Decimal)nbRepetitions);
                                        // Without Reset, the counters are written relative to the
                                        // stored ones: the negated stored value clears a counter,
                                        // and the surplus beyond the earned tier is carried over.
                                        // Example for dclA: stored 8, sale 3, threshold 10 gives
                                        // N_Article = 3 - 10 = -7, leaving 1 against the stored 8.
                                        if (!jOption.Reset)
                                        {
                                            switch (jOption.Declancheur)
                                            {
                                                case ralrifen_Clients.Declancheur.dclA:
                                                    MetierDebit.N_Article = Convert.ToInt32(Math.Truncate((Decimal)QteDeb1 - jOption.Paliers[palier1] * (Decimal)nbRepetitions));
                                                    // Under strict counting, the part of this sale
                                                    // beyond the counted units (MontantDeb - montantCompte) is
                                                    // carried into the sales counter instead of being
                                                    // cleared with the stored value.
                                                    MetierDebit.Vente = jOption.CompteurStrict ? -metaCarteVente + MontantDeb - montantCompte : -metaCarteVente;
                                                    break;
                                                case ralrifen_Clients.Declancheur.dclM:
                                                    MetierDebit.N_Article = -metaCarteNarticle;
                                                    MetierDebit.Vente = MontantDeb - jOption.Paliers[palier1] * (Decimal)nbRepetitions;
                                                    break;
                                                case ralrifen_Clients.Declancheur.dclP:
                                                    MetierDebit.N_Article = -metaCarteNarticle;
                                                    int passageVente = 0;
                                                    // The sale counts as a visit when it has positive
                                                    // quantity and amount, or when QtePassage is set and
                                                    // the basket has any quantity.
                                                    if (QteDeb1 > 0 && MontantDeb > 0M || jOption.QtePassage && QteDebTotal > 0)
                                                        ++passageVente;
                                                    // Under strict counting, the sale amount is kept
                                                    // only when the visits, including this one, exceed
                                                    // the tier threshold times the repeat count.
                                                    MetierDebit.Vente = jOption.CompteurStrict && (Decimal)(metaCarteNpassage + passageVente) > jOption.Paliers[palier1] * (Decimal)nbRepetitions ? -metaCarteVente + MontantDeb : -metaCarteVente;
                                                    break;
                                                default:
                                                    MetierDebit.N_Article = -metaCarteNarticle;
                                                    MetierDebit.Vente = -metaCarteVente;
                                                    break;
                                            }
                                            // Under strict dclP, the visit counter becomes 1 minus
                                            // the consumed threshold. Example: threshold 5 gives
                                            // -4, so this visit starts the next cycle. Every other
                                            // case clears the stored visits.
                                            MetierDebit.N_Passage = jOption.CompteurStrict && jOption.Declancheur == ralrifen_Clients.Declancheur.dclP ? Convert.ToInt32(Math.Truncate(1M - jOption.Paliers[palier1] * (Decimal)nbRepetitions)) : -metaCarteNpassage;
                                            MetierDebit.MontantCadeaux = -carteClientMontantCadeaux;
                                        }
                                        else
                                        {
                                            MetierDebit.N_Article = -metierCarteClient.GetMetaCarteNArticle();
                                            MetierDebit.N_Passage = -metierCarteClient.GetMetaCarteNPassage();
                                            MetierDebit.MontantCadeaux = -metierCarteClient.GetCarteMetaCarteMontantCadeaux();
                                            MetierDebit.Vente = -metierCarteClient.GetMetaCarteVente();
                                        }
                                        // Any existing gift voucher is removed before the reward
                                        // is re-applied, so each pass starts from no voucher.
                                        MetierDebit.RemoveCadeauBon();
                                        // A non-zero reward becomes a sale discount when the card
                                        // is neither cheque nor maVteZIQ; the amount passes
                                        // through ControlRemise against the sale amount. maVteZIQ
                                        // adds an end-of-sale voucher carrying the rate. Cheque
                                        // adds a voucher carrying the amount. A zero reward on the
                                        // discount path resets the discount to 0.
                                        if (avantage != 0M)
                                        {
                                            if (!jOption.Cheque && jOption.Avantage != ralrifen_Clients.Avantage.maVteZIQ)
                                                MetierDebit.GestionRemiseRF(new Decimal?(MetierDebit.ControlRemise(avantage, MontantDeb)), tauxRepot);
                                            else if (jOption.Avantage == ralrifen_Clients.Avantage.maVteZIQ)
                                                MetierDebit.AddCadeauBonEnFin(new Decimal?(), new Decimal?(avantage));
                                            else
                                                MetierDebit.AddCadeauBonEnFin(new Decimal?(avantage), new Decimal?());
                                        }
                                        else if (!jOption.Cheque && jOption.Avantage != ralrifen_Clients.Avantage.maVteZIQ)
                                            MetierDebit.GestionRemiseRF(new Decimal?(0M), new Decimal?());
                                        // The temporary counters record this sale's contribution
                                        // only for cumulative triggers. Per-sale triggers and
                                        // dclRIEN or dclCHQ leave them at zero. TmpN_Passage
                                        // counts a visit only for positive quantity and amount,
                                        // without the QtePassage rule.
                                        switch (jOption.Declancheur)
                                        {
                                            case ralrifen_Clients.Declancheur.dclRIEN:
                                            case ralrifen_Clients.Declancheur.dclAch:
                                            case ralrifen_Clients.Declancheur.dclArtAch:
                                            case ralrifen_Clients.Declancheur.dclCHQ:
                                                MetierDebit.TmpN_Article = 0;
                                                MetierDebit.TmpVente = 0M;
                                                MetierDebit.TmpMontantCadeaux = 0M;
                                                MetierDebit.TmpN_Passage = 0;
                                                break;
                                            default:
                                                MetierDebit.TmpN_Article = QteDeb1;
                                                MetierDebit.TmpVente = MontantDeb;
                                                MetierDebit.TmpMontantCadeaux = d1;
                                                MetierDebit.TmpN_Passage = QteDeb1 <= 0 || !(MontantDeb > 0M) ? 0 : 1;
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        // With no tier reached, the bonus is cancelled. For
                                        // cumulative triggers the counters then receive this
                                        // sale's own contribution, and the visit rule here
                                        // includes QtePassage.
                                        switch (jOption.Declancheur)
                                        {
                                            case ralrifen_Clients.Declancheur.dclRIEN:
                                            case ralrifen_Clients.Declancheur.dclAch:
                                            case ralrifen_Clients.Declancheur.dclArtAch:
                                            case ralrifen_Clients.Declancheur.dclCHQ:
                                                MetierDebit.AnnuleBonnusCarte();
                                                break;
                                            default:
                                                MetierDebit.AnnuleBonnusCarte();
                                                MetierDebit.N_Article = QteDeb1;
                                                MetierDebit.Vente = MontantDeb;
                                                MetierDebit.MontantCadeaux = d1;
                                                MetierDebit.N_Passage = QteDeb1 > 0 && MontantDeb > 0M || jOption.QtePassage && QteDebTotal > 0 ? 1 : 0;
                                                break;
                                        }
                                    }
                                    // Loyalty-tier cards never award points through SetNPoint, so
                                    // the point count is reset on every pass.
                                    MetierDebit.SetNPoint(0);
                                    return;
                                }
                            case ralrifen_Clients.TypeCarte.tcrPoints:
                                metierCarteClient.GetMetaCartePointFlottantRestant(MetierDebit._MetierJourneeVente.GetEntVteDateVte());
                                Decimal valeurDeclencheur = 0M;
                                int index = -1;
                                ralrifen_Clients.TPoint jOption1 = metierTypeCarteClient.GetOptionPoint();
                                // APoint is added to the working amount before the trigger switch.
                                // It affects the amount-based triggers and the dclP visit test.
                                montantdeb1 += jOption1.APoint;
                                switch (jOption1.Declancheur)
                                {
                                    case ralrifen_Clients.Declancheur.dclA:
                                        qtedeb1 += metaCarteNarticle;
                                        // Tier lookups use the absolute value, so a return sale
                                        // with a negative quantity or amount can still reach a
                                        // tier; the sign is restored through nbRepetitionsSigne below.
                                        index = jOption1.ReturnPalier((Decimal)Math.Abs(qtedeb1));
                                        valeurDeclencheur = (Decimal)qtedeb1;
                                        break;
                                    case ralrifen_Clients.Declancheur.dclArtAch:
                                        index = jOption1.ReturnPalier((Decimal)Math.Abs(qtedeb1));
                                        valeurDeclencheur = (Decimal)qtedeb1;
                                        break;
                                    case ralrifen_Clients.Declancheur.dclM:
                                        montantdeb1 += metaCarteVente;
                                        index = jOption1.ReturnPalier(Math.Abs(montantdeb1));
                                        valeurDeclencheur = montantdeb1;
                                        break;
                                    case ralrifen_Clients.Declancheur.dclAch:
                                        index = jOption1.ReturnPalier(Math.Abs(montantdeb1));
                                        valeurDeclencheur = montantdeb1;
                                        break;
                                    case ralrifen_Clients.Declancheur.dclP:
                                        int nbPassages = metaCarteNpassage;
                                        // Unlike the loyalty branch, the visit test uses the
                                        // working copies and also accepts QtePassage with any
                                        // basket quantity.
                                        if (qtedeb1 > 0 && montantdeb1 > 0M || jOption1.QtePassage && QteDebTotal > 0)
                                        {
                                            ++nbPassages;
                                            index = jOption1.ReturnPalier((Decimal)nbPassages);
                                        }
                                        valeurDeclencheur = (Decimal)nbPassages;
                                        break;
                                    default:
                                        MetierDebit.AnnuleBonnusCarte();
                                        break;
                                }
                                if (index != -1)
                                {
                                    // nbRepetitionsSigne is the signed repeat count. It is -1 for a negative
                                    // total, and on the repeating last tier it is the truncated
                                    // quotient. Example: valeurDeclencheur 250 and threshold 100 give 2; valeurDeclencheur -120
                                    // gives -1.
                                    int nbRepetitionsSigne = 1;
                                    if (valeurDeclencheur < 0M)
                                        nbRepetitionsSigne = -1;
                                    if (index == jOption1.NbPalier - 1 && jOption1.Repeat && jOption1.Paliers[index][0] > 0M)
                                        nbRepetitionsSigne = Convert.ToInt32(Math.Truncate(valeurDeclencheur / jOption1.Paliers[index][0]));
                                    // Each tier entry pairs a threshold at index 0 with a point
                                    // count at index 1. Example: 10 points and nbRepetitionsSigne 2 give 20
                                    // points.
                                    int nbPoints = Convert.ToInt32(jOption1.Paliers[index][1] * (Decimal)nbRepetitionsSigne);
                                    // NoDebitEncours zeroes _Totalpoint, but nbPoints is still passed
                                    // to SetNPoint below.
                                    if (jOption1.NoDebitEncours)
                                        MetierDebit._Totalpoint = 0;
                                    else
                                        MetierDebit._Totalpoint = nbPoints;
                                    // Counter adjustments follow the same relative scheme as the
                                    // loyalty branch; the visits and the gift amount are always
                                    // cleared.
                                    if (!jOption1.Reset)
                                    {
                                        switch (jOption1.Declancheur)
                                        {
                                            case ralrifen_Clients.Declancheur.dclA:
                                                MetierDebit.N_Article = Convert.ToInt32(Math.Truncate((Decimal)QteDeb1 - jOption1.Paliers[index][0] * (Decimal)nbRepetitionsSigne));
                                                MetierDebit.Vente = -metaCarteVente;
                                                break;
                                            case ralrifen_Clients.Declancheur.dclM:
                                                MetierDebit.N_Article = -metaCarteNarticle;
                                                MetierDebit.Vente = MontantDeb - jOption1.Paliers[index][0] * (Decimal)nbRepetitionsSigne;
                                                break;
                                            default:
                                                MetierDebit.N_Article = -metaCarteNarticle;
                                                MetierDebit.Vente = -metaCarteVente;
                                                break;
                                        }
                                        MetierDebit.N_Passage = -metaCarteNpassage;
                                        MetierDebit.MontantCadeaux = -carteClientMontantCadeaux;
                                    }
                                    else
                                    {
                                        MetierDebit.N_Article = -metierCarteClient.GetMetaCarteNArticle();
                                        MetierDebit.N_Passage = -metierCarteClient.GetMetaCarteNPassage();
                                        MetierDebit.MontantCadeaux = -metierCarteClient.GetCarteMetaCarteMontantCadeaux();
                                        MetierDebit.Vente = -metierCarteClient.GetMetaCarteVente();
                                    }
                                    // SetNPoint is called only when the awarded points differ from
                                    // N_PointFull, so an unchanged result is not re-applied.
                                    if (MetierDebit.N_PointFull != nbPoints)
                                        MetierDebit.SetNPoint(nbPoints);
                                }
                                else
                                {
                                    // With no tier reached, per-sale triggers reset the counters
                                    // under NoDebitEncours and otherwise cancel the bonus.
                                    // Cumulative triggers store this sale's own figures and zero
                                    // the points.
                                    switch (jOption1.Declancheur)
                                    {
                                        case ralrifen_Clients.Declancheur.dclRIEN:
                                        case ralrifen_Clients.Declancheur.dclAch:
                                        case ralrifen_Clients.Declancheur.dclArtAch:
                                        case ralrifen_Clients.Declancheur.dclCHQ:
                                            if (jOption1.NoDebitEncours)
                                            {
                                                MetierDebit.CompteurAZero();
                                                break;
                                            }
                                            MetierDebit.AnnuleBonnusCarte();
                                            break;
                                        default:
                                            MetierDebit.N_Article = QteDeb1;
                                            MetierDebit.Vente = MontantDeb;
                                            MetierDebit.SetNPoint(0);
                                            MetierDebit.N_Passage = QteDeb1 <= 0 || !(MontantDeb > 0M) ? 0 : 1;
                                            break;
                                    }
                                }
                                // Automatic assignment picks the affordable gift with the highest
                                // point cost that has a Montant or Pourcentage. The comparisons
                                // are strict, so a gift costing 0 points is never chosen. Example:
                                // 120 points available with gifts at 50, 100 and 150 selects the
                                // 100-point gift. When nothing qualifies, a blank InfoCadeaux with
                                // 0 points is assigned.
                                if (jOption1.AffectationAuto)
                                {
                                    ralrifen_Clients.MetierCarteClient.InfoCadeaux infoCadeaux1 = new ralrifen_Clients.MetierCarteClient.InfoCadeaux();
                                    infoCadeaux1.Point = 0;
                                    int totalPoint = MetierDebit.GetTotalPoint();
                                    foreach (ralrifen_Clients.MetierCarteClient.InfoCadeaux cadeaux in metierCarteClient.Cadeaux)
                                    {
                                        if ((cadeaux.Montant.HasValue || cadeaux.Pourcentage.HasValue) && cadeaux.Point <= totalPoint && infoCadeaux1.Point < cadeaux.Point)
                                            infoCadeaux1 = cadeaux;
                                    }
                                    // The payment line is looked up by the combined cadeau and
                                    // point behaviour flags. Its gift is replaced only when the
                                    // point cost differs, so an equal-cost gift already assigned
                                    // stays in place.
                                    MetierDebit.ModReg modReg = MetierDebit.RechercherRemise(RepCommon.ComportementReglement.cptCadeau | RepCommon.ComportementReglement.cptPoint);
                                    if (modReg.InfoCadeaux == null || modReg.InfoCadeaux.Point != infoCadeaux1.Point)
                                        modReg.InfoCadeaux = infoCadeaux1;
                                }
                                // Temporary counters follow the same rule as in the loyalty
                                // branch, except that the gift amount is always 0 here.
                                switch (jOption1.Declancheur)
                                {
                                    case ralrifen_Clients.Declancheur.dclRIEN:
                                    case ralrifen_Clients.Declancheur.dclAch:
                                    case ralrifen_Clients.Declancheur.dclArtAch:
                                    case ralrifen_Clients.Declancheur.dclCHQ:
                                        MetierDebit.TmpN_Article = 0;
                                        MetierDebit.TmpVente = 0M;
                                        MetierDebit.TmpMontantCadeaux = 0M;
                                        MetierDebit.TmpN_Passage = 0;
                                        break;
                                    default:
                                        MetierDebit.TmpN_Article = QteDeb1;
                                        MetierDebit.TmpVente = MontantDeb;
                                        MetierDebit.TmpMontantCadeaux = 0M;
                                        MetierDebit.TmpN_Passage = QteDeb1 <= 0 || !(MontantDeb > 0M) ? 0 : 1;
                                        break;
                                }
                                return;
                            case ralrifen_Clients.TypeCarte.tcrRemise:
                                ralrifen_Clients.TRemise jOption2 = metierTypeCarteClient.GetOptionRemise();
                                // A zero sale amount gets no discount. When RemiseArt is set, the
                                // discount has already been placed on the lines during the total
                                // calculation, so the whole-sale bonus is cancelled instead.
                                if (!(montantdeb1 != 0M) || jOption2.RemiseArt)
                                {
                                    MetierDebit.AnnuleBonnusCarte();
                                    return;
                                }
                                // The card's percentage applies to the absolute amount, and the
                                // sign is restored afterwards, so returns get a negative discount.
                                // Example: -50 at 10 percent gives -5. The rate is also passed as
                                // a fraction.
                                MetierDebit.GestionRemiseRF(new Decimal?(jOption2.Arrondi.Round(Math.Abs(montantdeb1) * metierCarteClient.GetCarteClientPRemise() / 100M, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal) * (Decimal)(montantdeb1 >= 0M ? 1 : -1)), new Decimal?(metierCarteClient.GetCarteClientPRemise() / 100M));
                                MetierDebit.CompteurAZero();
                                return;
                            // Any other card action type leaves the sale untouched and does not
                            // cancel an existing bonus.
                            default:
                                return;
                        }
                    }
                }
                // Reached only when the sale has no card, or when MiseAJourDate reports no change
                // and Achat is not set.
                MetierDebit.AnnuleBonnusCarte();
            }
        }
    }
}
