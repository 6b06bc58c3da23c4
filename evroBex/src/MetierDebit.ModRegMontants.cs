/*
 * Computes the amounts of a sale's payment lines and keeps them in step with each other. ModReg
 * wraps one payment row held in the parent MetierDebit's tables. Its setters work out Rg, the
 * amount in shop currency, and for foreign currency also ValeurDevise and Taux, often starting
 * from the balance still to pay; they may also add, adjust or remove a balancing account-debit
 * line. Changing or removing a line hands back to MetierDebit, which recomputes discounts,
 * promotions, loyalty and balance. Vouchers are reached through the row's "bonlie" table, and a
 * used voucher is cached in "metierbon". ListeBons loads a member's vouchers by SQL, EnComptes
 * counts and totals account entries as they are added, and the other classes only hold data.
 */
namespace evroBex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Data;
    using System.Collections;
    using RepCommon;
    using RepMetier;
    using RepGestionBase;
    using RepGestionSQL;
    using TemplateObjet;
    using norroZo;
    using norteRo;    
    using norteRo.Metier.Vente;
    using LoadResources;
    using ralrifen_Clients;

    public partial class MetierDebit : CMetier
    {

        #region ModReg
        public partial class ModReg : RepMetier.MetierData
        {
            /// <summary>
            /// Sets the "verroutpe" flag on the underlying payment row to true; nothing in this
            /// file clears it again, so once set it stays for the life of the row.
            /// </summary>
            public void ActiveVerrouTPE()
            {
                _ModReg["verroutpe"] = true;
            }


            /// <summary>
            /// Removes this payment line from the sale, then brings the rest of the sale back in
            /// line: promotion flags, discounts, loyalty and balance are recomputed through the
            /// parent MetierDebit, in that order.
            /// </summary>
            public void Remove()
            {
                // An Aes line is never deleted from the table; it is only marked Desactivation, so
                // it stays in the sale but stops acting.
                if (TypeReglement == ComportementReglement.Aes)
                {
                    Desactivation = true;
                    return;
                }

                // Automatic discount lines are left untouched here and the method returns without
                // changing anything.
                if (IsRemiseAuto)
                {
                    return;
                }

                // The linked detail row goes first, so the sale does not keep an article row tied
                // to a payment row that no longer exists.
                if (_ModReg["detvte"] != null)
                {
                    _MetierDebit._LigVte.GetTables("detvte").Remove(((DetVte)_ModReg["detvte"])._DetVte);
                }

                _MetierDebit._LigVte.GetTables("modreg").Remove(_ModReg);

                // Counting runs after the row is gone, so this line is never counted itself.
                // Voucher returns, voucher emissions and discount lines are skipped, so only real
                // payments count. GetMetierRetourBon may store or clear the cached voucher on each
                // line it is called on.
                int NbModreg = 0;
                foreach (var R in _MetierDebit.GetModRegs(true))
                {
                    if (R.GetMetierRetourBon() == null && R.GetMetierEmissionBon() == null && R.IsRemise == false)
                    {
                        NbModreg++;                        
                    }
                }               
                // With no real payment left, every detail line loses its promo-ensemble flag; for
                // example, a sale left with only a discount line and a voucher emission gets all
                // flags cleared.
                if (NbModreg == 0)
                {
                    foreach (var detvte in _MetierDebit.GetDetVtes())
                    {
                        detvte.SetIsPromoEnsemble(false);
                    }
                }


                // When two rows or fewer remain in the modreg table, promotions are revalidated
                // with false.
                if (_MetierDebit._LigVte.GetTables("modreg").Count <= 2)
                {
                    _MetierDebit.ValidePromo(false);
                }
                
                // Discounts are recomputed only when this line carried detail lines; loyalty and
                // the balance check then run on the final state.
                if (DetVtes != null)
                {
                    _MetierDebit.Calcule_Remise_Article(false);
                }   

                _MetierDebit.AddFidelite();
                _MetierDebit.IsEquilibrer();
            }
            
            /// <summary>
            /// Calcule le solde restant
            /// </summary>
            private decimal GetTotalRestant()
            {
                /*Besoin de mettre a jour les remises avant de calculer*/
                _MetierDebit.Calcule_Remise_Article(false);

                /*net a payer calculer - le montant deja saisie */

                return _MetierDebit.GetTotalDetail() - _MetierDebit.GetTotalReg(this);
            }

            /// <summary>
            /// Resolves the amount a setter should use: a given amount passes through unchanged,
            /// and a null amount means the balance left to pay. For a discount line in a Canadian
            /// shop that balance is taken net of tax: with 115 left and a default tax factor of
            /// 1.15, the tax part is 115 × 0.15 / 1.15 = 15, so 100 is returned.
            /// </summary>
            private decimal GetMontant(decimal? Montant)
            {
                if (Montant == null)
                {
                    if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsCanada())
                    {
                        if (IsRemise)
                        {
                            var Taxe = TaxeDefaut();

                            decimal GetTotalRestant = this.GetTotalRestant();

                            // The tax part is rounded to the shop's decimal size before it is
                            // subtracted, so the returned value plus the tax part always equals
                            // the remaining balance exactly.
                            decimal remisehorstaxe = Math.Round(GetTotalRestant * (Taxe - 1) / Taxe, _MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                            return GetTotalRestant - remisehorstaxe;
                        }                        
                    }
                    return GetTotalRestant();
                }
                else
                {
                    return Montant.Value;
                }
            }

            /// <summary>
            /// Converts an amount entered in this line's currency into shop currency. The
            /// isDevMonMag flag is tested first, so a behaviour carrying both it and Devise takes
            /// that branch; without a second shop currency the amount is returned as entered. The
            /// Devise branch needs No_Monnaies to be set and present in DicParite, otherwise the
            /// lookup throws.
            /// </summary>
            private decimal DeviseVerMonMag(decimal Montant)
            {
                // Pour un Euro Besoin multiplier par la devise contre Euro
                if ((ComportementReglement & ComportementReglement.isDevMonMag) != 0)
                {
                    if (_MetierDebit._MetierJourneeVente.MonnaiesSDMagasin != null)
                    {
                        //retrouver la vrai valeur des cheque avec le delme
                        return _MetierDebit._MetierJourneeVente.MonnaiesMagasin.ToConvert(Montant, _MetierDebit._MetierJourneeVente.MonnaiesSDMagasin, _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                    }
                    else
                    {
                        return Montant;
                    }
                }
                else if ((ComportementReglement & ComportementReglement.Devise) == ComportementReglement.Devise)
                {

                    // Montant is a plain decimal here, so GetMontant returns it unchanged and no
                    // balance is recomputed.
                    return _MetierDebit._MetierJourneeVente.MonnaiesMagasin.ToConvert(GetMontant(Montant), _MetierDebit._MetierJourneeVente.DicParite[No_Monnaies.Value], _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                }
                else
                {
                    // Any other behaviour is already in shop currency and passes through
                    // unchanged.
                    return Montant;
                }
            }

            /// <summary>
            /// Inverse of DeviseVerMonMag: the same branches, with source and target currencies
            /// swapped, turn a shop-currency amount into this line's currency.
            /// </summary>
            private decimal MonMagVerDevise(decimal Montant)
            {
                // Pour un Euro Besoin divise par la devise contre Euro
                if ((ComportementReglement & ComportementReglement.isDevMonMag) != 0)
                {
                    if (_MetierDebit._MetierJourneeVente.MonnaiesSDMagasin != null)
                    {
                        return _MetierDebit._MetierJourneeVente.MonnaiesSDMagasin.ToConvert(Montant, _MetierDebit._MetierJourneeVente.MonnaiesMagasin, _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                    }
                    else
                    {
                        return Montant;
                    }
                }
                else if ((ComportementReglement & ComportementReglement.Devise) == ComportementReglement.Devise)
                {
                    return _MetierDebit._MetierJourneeVente.DicParite[No_Monnaies.Value].ToConvert(GetMontant(Montant), _MetierDebit._MetierJourneeVente.MonnaiesMagasin, _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                }
                else
                {
                    return Montant;
                }
            }

            /// <summary>
            /// Calcule le taux : Exemple pour 100$ Canadien = 60€ le taux est de 0.60. Le calcul peut s'effectuer pour un montant donné
            /// </summary>
            public void SetDevise(decimal? Montant = null, decimal? CustomRg = null)
            {
                // A null amount is treated as zero, so calling without an amount still fills Taux
                // with the rate for one unit.
                if (Montant == null)
                {
                    Montant = 0;
                }

                // Pour un Euro Besoin multiplier par la devise contre Euro
                if ((ComportementReglement & ComportementReglement.isDevMonMag) != 0)
                {
                    // ValeurDevise keeps the amount as entered, Rg gets its shop-currency
                    // equivalent, and Taux gets the converted value of 1, which is the rate
                    // itself.
                    ValeurDevise = Montant;
                    Rg = DeviseVerMonMag(Montant.Value);
                    Taux = DeviseVerMonMag(1);
                }
                else if ((ComportementReglement & ComportementReglement.Devise) == ComportementReglement.Devise)
                {
                    // Read before any field changes, because it recomputes discounts and subtracts
                    // the other payments; it is the fallback value for Rg below.
                    decimal GetTotalRestant = this.GetTotalRestant();

                    ValeurDevise = Montant.Value;
                    Rg = DeviseVerMonMag(Montant.Value);
                    Taux = DeviseVerMonMag(1);

                    ParamsControl.LocalComportement LocalComportement = _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement;

                    // With DeviseSup the foreign amount is rounded up to a whole unit. When the
                    // entered amount matches the rounded-up figure of its own conversion, Rg takes
                    // the exact remaining balance instead of the converted value; otherwise the
                    // converted value is kept.
                    if (LocalComportement.OptionVente.DeviseSup == true)
                    {
                        ValeurDevise = _MontantSup(ValeurDevise);
                        if (Math.Round(Montant.Value, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal) != Math.Round(_MetierDebit._DeviceSup(DeviseVerMonMag(Montant.Value)), LocalComportement.TailleDecimal))
                        {
                            Rg = DeviseVerMonMag(Montant.Value);
                        }
                        else
                        {
                            Rg = GetTotalRestant;
                        }
                    }
                    else
                    {
                        // Without DeviseSup, the rounded entered amount is compared with its
                        // converted value directly, and Rg becomes the remaining balance only when
                        // the two are equal.
                        if (Math.Round(Montant.Value, LocalComportement.TailleDecimal) != DeviseVerMonMag(Montant.Value))
                        {
                            Rg = DeviseVerMonMag(Montant.Value);
                        }
                        else
                        {
                            Rg = GetTotalRestant;
                        }
                    }
                }


                // A caller-supplied shop amount overrides everything, and the rate is derived from
                // it: 50 entered with a CustomRg of 35 gives Rg 35 and Taux 0.7. A zero amount
                // gives Taux 0 rather than a division by zero.
                if (CustomRg != null)
                {
                    Rg = CustomRg.Value;
                    Taux = Montant.Value != 0 ? CustomRg.Value / Montant.Value : 0;
                }
            }

            /// <summary>
            /// Works the other way from SetDevise: the amount is in shop currency, so it becomes Rg
            /// directly and ValeurDevise is derived by conversion. Behaviours with neither currency
            /// flag leave both fields unchanged.
            /// </summary>
            private void SetMonMag(decimal? Montant = null)
            {
                if (Montant == null)
                {
                    Montant = 0;
                }

                // Pour un Euro Besoin multiplier par la devise contre Euro
                if ((ComportementReglement & ComportementReglement.isDevMonMag) != 0)
                {
                    ValeurDevise = MonMagVerDevise(Montant.Value);
                    Rg = Montant.Value;
                }
                else if ((ComportementReglement & ComportementReglement.Devise) == ComportementReglement.Devise)
                {
                    ValeurDevise = MonMagVerDevise(Montant.Value);
                    Rg = Montant.Value;
                    // Only the Devise path rounds the foreign value up under DeviseSup; the
                    // isDevMonMag path keeps the exact conversion.
                    if (_MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.DeviseSup == true)
                    {
                        ValeurDevise = _MontantSup(ValeurDevise);
                    }
                }
            }

            /// <summary>
            /// Sets this line's amount according to its payment type. Branches are tried in order,
            /// so the specific types (prepaid card use, card loading, credit, account debit) take
            /// priority over the generic Positif, Negatif and currency flags. A null amount
            /// generally means the remaining balance. The Credit and DebitEnCompte branches also
            /// keep one balancing account-debit line in step with any overpayment.
            /// </summary>
            public void SetMontant(decimal? Montant = null)
            {
                // Si Canada et qu'on avait un Remise automixte avant mais qu'il n'en a plus, alors on valide de nouveau les remises automixtes
                if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsCanada())
                {
                    // Only looked up in Canadian shops; TagValide is left alone while
                    // ArretAutoTraitement reports true.
                    var HasAES = _MetierDebit.RechercherReg("aes");
                    if (HasAES != null && !_MetierDebit.ArretAutoTraitement())
                    {
                        HasAES.TagValide = false;
                    }
                }

                // Paying with a prepaid card does nothing until a card is attached. The amount is
                // capped at the card's value: 80 left to pay on a card holding 50 gives Rg 50.
                if (TypeReglement == ComportementReglement.CpCarte)
                {
                    if (MetierCPCarte != null)
                    {
                        if (Montant == null)
                        {
                            Montant = GetMontant(Montant);
                        }

                        if (Montant > MetierCPCarte.GetCPCarteValeur())
                        {
                            Montant = MetierCPCarte.GetCPCarteValeur();
                        }

                        Rg = Montant.Value;
                    }
                }
                else if (TypeReglement == ComportementReglement.Paye)
                {
                    if (Montant == null)
                    {
                        Montant = 0;
                    }

                    var CPCarte = MetierCPCarte;

                    // Loading a card stores Rg as a negative amount every time. For an existing
                    // card with a ceiling, the amount is cut so the card never passes MaxValue: a
                    // card at 180 with a maximum of 200 and 50 entered would reach 230, so the
                    // amount becomes 20 and Rg becomes -20. A card being created skips the ceiling
                    // check.
                    if (IsCreationCPCarte == false)
                    {
                        // On passe jamais en nagtif en valeur absolu sinon la valeur utiliser depasserait forcement la valeur max possible
                        if (CPCarte.MetierCPParam.OptionCP.ValeurMax == true && (Math.Abs(Montant.Value) + CPCarte.GetCPCarteValeur() > CPCarte.MetierCPParam.OptionCP.MaxValue))
                        {
                            Montant = CPCarte.MetierCPParam.OptionCP.MaxValue - CPCarte.GetCPCarteValeur();
                        }
                    }
                    Rg = -Math.Abs(Montant.Value);
                }
                else if (TypeReglement == ComportementReglement.Credit)
                {
                    // Looks for an existing balancing DebitEnCompte line. If there is none, this
                    // line takes its amount, and if the sale is now overpaid a balancing line is
                    // added for the negative difference: a total of 100 paid with 130 of credit
                    // leaves -30, so a DebitEnCompte line of -30 is created.
                    ModReg ModReg = _MetierDebit.RechercherReg(ComportementReglement.DebitEnCompte, "-");
                    if (ModReg == null)
                    {
                        Rg = GetMontant(Montant);
                        decimal IsRemainingToPay = (_MetierDebit.GetTotalDetail() - _MetierDebit.GetTotalReg());
                        if (IsRemainingToPay < 0)
                            _MetierDebit.AddModReg(ComportementReglement.DebitEnCompte, IsRemainingToPay);
                    }
                    else
                    {
                        // When another balancing line exists, its own remaining balance is
                        // recomputed after this amount changes. It takes the new figure if that is
                        // still negative, and is removed once nothing is overpaid. If this line is
                        // the balancing one, only its amount is set.
                        if (ModReg.Equals(this) == false)
                        {
                            Rg = GetMontant(Montant);
                            decimal Reste = ModReg.GetTotalRestant();
                            if (Reste < 0)
                                ModReg.Rg = Reste;
                            else
                                ModReg.Remove();
                        }
                        else
                        {
                            Rg = GetMontant(Montant);
                        }
                    }
                }
                else if (TypeReglement == ComportementReglement.DebitEnCompte)
                {
                    // Same balancing logic as the credit branch, applied when this line is itself
                    // an account debit.
                    ModReg ModReg = _MetierDebit.RechercherReg(ComportementReglement.DebitEnCompte, "-");
                    if (ModReg == null)
                    {
                        Rg = GetMontant(Montant);
                        decimal IsRemainingToPay = (_MetierDebit.GetTotalDetail() - _MetierDebit.GetTotalReg());
                        // Canadian shops ignore an overpayment of 0.02 or less in absolute value
                        // and create no balancing line for it; in other shops any negative
                        // remainder creates one.
                        if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsCanada())
                        {
                            // On skip si c'est une ventes dont le compte cré est la derniere ventes car y'a faute d'arrondi case dégat
                            if (Math.Abs(IsRemainingToPay) > new decimal(0.02) && IsRemainingToPay < 0)
                            {
                                _MetierDebit.AddModReg(ComportementReglement.DebitEnCompte, IsRemainingToPay);
                            }
                        }
                        else
                        {
                            if (IsRemainingToPay < 0)
                                _MetierDebit.AddModReg(ComportementReglement.DebitEnCompte, IsRemainingToPay);
                        }
                    }
                    else
                    {
                        if (ModReg.Equals(this) == false)
                        {
                            Rg = GetMontant(Montant);
                            decimal Reste = ModReg.GetTotalRestant();
                            if (Reste < 0)
                                ModReg.Rg = Reste;
                            else
                                ModReg.Remove();
                        }
                        else
                        {
                            Rg = GetMontant(Montant);
                        }
                    }
                    // The balance check runs after every DebitEnCompte change, whichever branch
                    // was taken.
                    MetierDebit.IsEquilibrer();
                }
                else if ((ComportementReglement & ComportementReglement.Positif) != 0)
                {
                    // A positive-only line takes the remaining balance when it is zero or more,
                    // and 0 when the sale is already overpaid. A given amount is stored as its
                    // absolute value, so -20 becomes 20.
                    if (Montant == null)
                    {
                        var montanttemp = GetTotalRestant();
                        if (montanttemp >= 0)
                        {
                            Rg = montanttemp;
                        }
                        else
                        {
                            Rg = 0;
                        }
                    }
                    else
                    {
                        Rg = Math.Abs(Montant.Value);
                    }
                }
                else if ((ComportementReglement & ComportementReglement.Negatif) != 0)
                {
                    // Mirror of the positive case: a null amount takes the remaining balance only
                    // when it is zero or negative, and a given amount is always stored as a
                    // negative value.
                    if (Montant == null)
                    {
                        var montanttemp = GetTotalRestant();

                        if (montanttemp <= 0)
                        {
                            Rg = montanttemp;
                        }
                        else
                        {
                            Rg = 0;
                        }
                    }
                    else
                    {
                        Rg = -Math.Abs(Montant.Value);
                    }
                }
                else if ((ComportementReglement & ComportementReglement.isDevMonMag) != 0)
                {
                    // For currency lines the amount is taken as shop currency, and the foreign
                    // value is derived through SetMonMag.
                    decimal m = GetMontant(Montant);
                    SetMonMag(m);
                }
                else if ((ComportementReglement & ComportementReglement.Devise) != 0)
                {
                    // A Devise line with no currency chosen yet cannot be converted, so its amount
                    // stays at 0.
                    if (No_Monnaies != null)
                    {
                        decimal m = GetMontant(Montant);
                        SetMonMag(m);
                    }
                    else
                    {
                        Rg = 0;
                    }
                }
                else
                {
                    // All other payment types store the amount in RgSaisie rather than in Rg.
                    RgSaisie = GetMontant(Montant);
                }
            }

            /// <summary>
            /// Rounds a positive amount up to the next whole unit: 12.30 truncates to 12, which is
            /// below it, so 13 is returned, while 12 stays 12. For negative amounts truncation
            /// already moves toward zero and nothing is added, so -12.30 gives -12. Null gives 0.
            /// </summary>
            private decimal _MontantSup(decimal? montant)
            {
                if (montant == null)
                {
                    return 0;
                }

                decimal montantSup = Math.Truncate(montant.Value);
                if (montantSup < montant)
                {
                    montantSup++;
                }
                return montantSup;
            }

            /// <summary>
            /// Récupère le 100 Pourcentage de remise accorder à ce client selon le montant engendré par l'ensemble des ventes autre que le bon d'emission ou retour
            /// </summary>
            public decimal GetP100Remise()
            {
                // Ne pas utiliser HT tout est relatif au if canada dans la fonction sinon fonctionne mais pas homogène
                var TotalDetail2 = _MetierDebit.GetTotalDetail();

                // The percentage is the absolute ratio of this line's amount to the sale total: 15
                // against 150 gives 0.10. A zero total returns 0 instead of dividing by zero.
                if (TotalDetail2 != 0)
                {
                    return Math.Abs(Rg / (TotalDetail2));
                }
                else
                {
                    return 0;
                }
            }

            /// <summary>
            /// Pour définir un pourcentage de remise
            /// </summary>
            public void SetP100Remise(decimal P100)
            {
                // Only a share in the range (0, 1] is accepted; 0, negative values and values
                // above 1 reset the amount to 0.
                if (P100 > 0 && P100 <= 1)
                {
                    // Both values are formatted to the shop's decimal size and compared as
                    // strings, so a percentage that differs only beyond those decimals leaves Rg
                    // unchanged. With two decimals, 0.1 and 0.1004 both read 0.10.
                    if (P100.ToString("n" + _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal) != GetP100Remise().ToString("n" + _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal))
                    {
                        decimal TotalDetail;
                        // A manual discount tied to detail lines is based only on the sum of those
                        // lines' PVT; any other discount is based on the whole sale total. The
                        // result then goes through the shop's discount rounding.
                        if (IsRemiseManuel && DetVtes != null)
                        {
                            TotalDetail = 0;
                            foreach (DetVte DetVte in DetVtes)
                            {
                                TotalDetail += DetVte.PVT;
                            }
                        }
                        else
                        {
                            TotalDetail = _MetierDebit.GetTotalDetail();
                        }
                        Rg = _MetierDebit._MetierJourneeVente.GetArrondiRemise().Round(TotalDetail * P100, _MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                    }
                }
                else
                {
                    Rg = 0;
                }
            }

            /// <summary>
            /// Returns the voucher used (handed in) by this line, or null when the payment
            /// behaviour has no return-voucher type. A voucher found earlier is reused from the
            /// "metierbon" field; otherwise it is built from the "bonlie" table.
            /// </summary>
            public MetierBon GetMetierRetourBon()
            {
                if (MetierBon.GetTypeBonRetour(ComportementReglement) != null)
                {

                    MetierBon MetierBon = _ModReg["metierbon"] as MetierBon;
                    if (MetierBon == null)
                    {
                        MetierBon = MetierBon.CreateBon(_ModReg.GetTable("bonlie"));
                    }

                    // && binds tighter than ||, so the voucher is accepted either when bonlie has
                    // no primary key or when the voucher records this line's number. In every
                    // other case the cache is cleared and null is returned.
                    if (_ModReg.GetTable("bonlie").IsPrimaryKey == false || MetierBon.GetBonNoModReg() != null && MetierBon.GetBonNoModReg() == No_ModReg)
                    {
                        _ModReg["metierbon"] = MetierBon;
                        return MetierBon;
                    }
                    else
                    {
                        _ModReg["metierbon"] = null;
                    }
                }
                return null;
            }



            /// <summary>
            /// Unlike the return case, nothing is cached: a new MetierBon is built from bonlie on
            /// each call whenever the behaviour emits vouchers.
            /// </summary>
            public MetierBon GetMetierEmissionBon()
            {
                if (MetierBon.GetTypeBonEmission(ComportementReglement) != null)
                {
                    return MetierBon.CreateBon(_ModReg.GetTable("bonlie"));
                }
                return null;
            }

            /// <summary>
            /// bonlie is switched to Write only for CloneNew and set back to ReadWrite afterwards,
            /// whatever mode it had before.
            /// </summary>
            internal void CloneBon()
            {
                if (GetMetierEmissionBon() != null)
                {
                    var bonlie = _ModReg.GetTable("bonlie");
                    bonlie.TypeRW = TypeRW.Write;
                    bonlie.CloneNew();
                    bonlie.TypeRW = TypeRW.ReadWrite;
                }
            }

            /// <summary>
            /// Returns the voucher this line emits, creating it when needed. Returns null when the
            /// behaviour emits no voucher, when the voucher belongs to another line, or when Rg is
            /// zero or positive.
            /// </summary>
            public MetierBon GetMetierCreateBon(ContexteMetier ContexteMetier)
            {
                if (MetierBon.GetTypeBonEmission(ComportementReglement) != null)
                {
                    var bonlie = _ModReg.GetTable("bonlie");
                    MetierBon MetierBon = MetierBon.CreateBon(bonlie);

                    // Cas ou je traite la couche parametre
                    if (MetierBon.IsCreation() || (MetierBon.GetBonNoModReg() != null && MetierBon.GetBonNoModReg() == No_ModReg))
                    {
                        // A voucher is only emitted for money owed back to the customer, that is,
                        // a negative Rg.
                        if (Rg < 0)
                        {
                            // A new voucher is filled only while bonlie is still in creation and
                            // writable. Its amount is the opposite of Rg, so Rg -25 gives a
                            // voucher of 25; it is dated on the sale date and issued in the shop
                            // currency.
                            if (MetierBon.IsCreation() && bonlie.TypeRW == TypeRW.ReadWrite)
                            {
                                MetierBon = new MetierBon();

                                //Info Tva
                                MetierBon.list_info_tva = (List<norteRo.Metier.Vente.MetierBon.infoTVA>)bonlie["list_info_tva"];

                                MetierBon.SetBonDateEmis(ContexteMetier, _MetierDebit._MetierJourneeVente.GetEntVteDateVte());
                                MetierBon.SetBonNoMonnaies(_MetierDebit._MetierJourneeVente.MonnaiesMagasin.GetPariteNoMonnaies());
                                MetierBon.SetBonMontant(-Rg);
                                MetierBon.SetBonTypeBon(ContexteMetier, TypeReglement);
                                MetierBon.SetBonLibelle(LoadPack.StringFormat("Création Automatique : {0:d}", MetierBon.GetBonDateEmis()));
                                // The customer order number is copied from the bonlie field when
                                // it is present, otherwise from its magic field when one exists.
                                if (bonlie["no_si_entcdecli"] != null)
                                {
                                    MetierBon.SetBonNoSiEntCdeCli(bonlie["no_si_entcdecli"] as long?);
                                }
                                else if (bonlie.IsMagicField("no_si_entcdecli"))
                                {
                                    MetierBon.SetBonNoSiEntCdeCli(bonlie.GetMagicField("no_si_entcdecli"));
                                }



                                // The new voucher is bound to bonlie in read mode before it is
                                // returned.
                                SetBon(MetierBon, TypeRW.Read);
                            }

                            return MetierBon;
                        }

                    }
                }
                return null;
            }

            internal void SetBon(MetierBon Bon, TypeRW TypeRW = TypeRW.ReadWrite)
            {
                _ModReg.GetTable("bonlie").LienTClassTable(Bon, 0, TypeRW);
            }

            /// <summary>
            /// Stores the customer order number on the line. Unless this line is a voucher return,
            /// it also passes the number to the voucher this line emits, creating that voucher when
            /// the conditions of GetMetierCreateBon are met.
            /// </summary>
            public void SetSiEntCdeCli(ContexteMetier ContexteMetier, long? No_SiEntCdeCli)
            {
                _ModReg["no_si_entcdecli"] = No_SiEntCdeCli;

                if (IsBonRetour == false)
                {
                    MetierBon MetierBon = GetMetierCreateBon(ContexteMetier);
                    if (MetierBon != null)
                    {
                        MetierBon.SetBonNoSiEntCdeCli(No_SiEntCdeCli);
                    }
                }
            }



            /// <summary>
            /// Same as the numeric overload, but the value is taken from the order's principal
            /// magic field and stored as a magic field.
            /// </summary>
            public void SetSiEntCdeCli(ContexteMetier ContexteMetier, evroBex.CdeClient.MetierCdeClient MetierCdeClient)
            {
                var field = MetierCdeClient.GetPrincipalMagicField("no_si_entcdecli");
                _ModReg.SetMagicField("no_si_entcdecli", field);

                if (IsBonRetour == false)
                {
                    MetierBon MetierBon = GetMetierCreateBon(ContexteMetier);
                    if (MetierBon != null)
                    {
                        MetierBon.SetBonNoSiEntCdeCli(field);
                    }
                }
            }


            /// <summary>
            /// Builds the warning for a voucher used by this line, or returns an empty string.
            /// Checks run in order and the first match wins: a credit voucher not used in full,
            /// then an unmet purchase threshold when TagValide is false, then an Rbe voucher not
            /// used in full.
            /// </summary>
            public string TextErreurReglement()
            {
                MetierBon MetierBon = GetMetierRetourBon();
                if (MetierBon != null)
                {
                    // A voucher of 50 with Rg 30 reports 20 still to use and adds the "will be
                    // lost" ending because Rg is above 0; with Rg 0 the sentence ends with a full
                    // stop instead. A negative Rg gives no message here.
                    if (MetierBon.GetBonTypeBon() == TType_Bon.Credit && MetierBon.GetBonMontant() > Rg && Rg >= 0)
                    {
                        return
                            LoadPack.StringFormat(_MetierDebit._MetierJourneeVente.GetNumberFormatInfo(), "Le bon [{2}] est de {0:c}. Il reste encore {1:c} à utiliser", MetierBon.GetBonMontant(), MetierBon.GetBonMontant() - Rg, MetierBon.GetBonCode())
                            + (Rg > 0 ? LoadPack.Translate(", sinon ils seront perdus.") : ".");
                    }

                    if (TagValide == false)
                    {
                        // The voucher's own threshold is used when it is set; when it is 0, the
                        // shop-wide SeuilRb applies if that is above 0. Percentage vouchers show
                        // their rate with no decimals, and other vouchers show their amount as
                        // currency.
                        if ((MetierBon.GetSeuil() == 0 && _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.SeuilRb > 0) || (MetierBon.GetSeuil() > 0))
                        {
                            return LoadPack.StringFormat(
                                _MetierDebit._MetierJourneeVente.GetNumberFormatInfo(),
                                "La vente des articles inclus dans le filtre doit être d'au moins {0:c} pour profiter de l'avantage "
                                + " de {1} du bon [{2}]",
                                MetierBon.GetSeuil() == 0 ? _MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.SeuilRb : MetierBon.GetSeuil(),
                                (MetierBon.IsPourcentage() ? string.Format("{0:n0} %", MetierBon.GetBonP100()) : string.Format(_MetierDebit._MetierJourneeVente.GetNumberFormatInfo(), "{0:c}", MetierBon.GetBonMontant())), MetierBon.GetBonCode()
                            );
                        }
                    }

                    if (MetierBon.GetBonTypeBon() == TType_Bon.Rbe && MetierBon.GetBonMontant() > Rg && Rg >= 0)
                    {
                        return
                            LoadPack.StringFormat(_MetierDebit._MetierJourneeVente.GetNumberFormatInfo(), "Le bon [{2}] est de {0:c}. Il reste encore {1:c} à utiliser", MetierBon.GetBonMontant(), MetierBon.GetBonMontant() - Rg, MetierBon.GetBonCode())
                            + (Rg > 0 ? LoadPack.Translate(", sinon ils seront perdus.") : ".");
                    }
                }
                return "";
            }


            /// <summary>
            /// Only a card-loading line looks up a card, here by code; a given amount is stored as
            /// a negative value whatever its sign.
            /// </summary>
            public void RechercheCPCarte(ContexteMetier ContexteMetier, string Code, decimal? Montant = null)
            {
                if (TypeReglement == ComportementReglement.Paye)
                {
                    MetierCPCarte CPCarte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, Code);
                    MetierCPCarte = CPCarte;
                    if (Montant.HasValue)
                    {
                        Rg = -Math.Abs(Montant.Value);
                    }
                }
            }

            /// <summary>
            /// Same lookup by card number; a given amount is likewise stored as a negative value
            /// whatever its sign.
            /// </summary>
            public void RechercheCPCarte(ContexteMetier ContexteMetier, long No_CP_Carte, decimal? Montant = null)
            {
                if (TypeReglement == ComportementReglement.Paye)
                {
                    MetierCPCarte CPCarte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, No_CP_Carte);
                    MetierCPCarte = CPCarte;

                    if (Montant.HasValue)
                    {
                        Rg = -Math.Abs(Montant.Value);
                    }
                }
            }

            /// <summary>
            /// Serializes the gift information to XML in the "infovte" field, or clears the field
            /// when there is none, so the field never keeps data from an earlier state.
            /// </summary>
            internal void CalculInfoVte()
            {
                if (InfoCadeaux != null)
                {
                    InfoVte infovte = new InfoVte();
                    infovte.InfoCadeaux = InfoCadeaux;
                    _ModReg["infovte"] = infovte.ToXml();
                }
                else
                {
                    _ModReg["infovte"] = null;
                }

            }

        }
        #endregion

        #region Vendeur
        /// <summary>
        /// Holds a salesperson as an object array laid out as code, last name, first name and
        /// number, plus a separate user number.
        /// </summary>
        public class Vendeur
        {
            private long _No_Rev_User;
            private object[] _Vendeur;
            /// <summary>
            /// Returns the backing array itself, so changes made to it show up in the properties
            /// below.
            /// </summary>
            public object[] GetAffichage()
            {
                return _Vendeur;
            }
            /// <summary>
            /// The array must hold an int at index 0, strings at 1 and 2, and a long at 3; the
            /// getters unbox to exact types and throw InvalidCastException otherwise.
            /// </summary>
            public Vendeur(object[] vendeur, long No_Rev_User)
            {
                _Vendeur = vendeur;
                _No_Rev_User = No_Rev_User;
            }

            public Vendeur(int Code_Vendeur, string Nom, string Prenom, long No_Vendeur, long No_Rev_User)
                : this(new object[] { Code_Vendeur, Nom, Prenom, No_Vendeur }, No_Rev_User)
            {
            }

            public int Code_Vendeur
            {
                get { return (int)_Vendeur[0]; }
            }

            public string Nom
            {
                get { return (string)_Vendeur[1]; }
            }

            public string Prenom
            {
                get { return (string)_Vendeur[2]; }
            }

            public long No_Vendeur
            {
                get { return (long)_Vendeur[3]; }
            }

            public long No_Rev_User
            {
                get { return _No_Rev_User; }
            }
        }
        #endregion

        #region OComptes

        /// <summary>
        /// List of a member's vouchers. Adding works, but the removal methods declared here throw
        /// an exception.
        /// </summary>
        public class ListeBons : List<OBon>
        {
            private DateTime _DateVte;

            public ListeBons(DateTime DateVte)
            {
                _DateVte = DateVte;
            }

            /// <summary>
            /// Add, AddRange and Clear forward to the base list.
            /// </summary>
            public void Add(OBon OBon)
            {
                base.Add(OBon);
            }

            public void AddRange(IEnumerable<OBon> IOBons)
            {
                foreach (OBon OBon in IOBons)
                {
                    Add(OBon);
                }
            }

            public void Clear()
            {
                base.Clear();
            }

            /// <summary>
            /// Removal is not supported through these methods; each one throws.
            /// </summary>
            public void RemoveRange(int index, int count)
            {
                throw new Exception("Fonction OComptes non supportée");
            }

            public void RemoveAt(int index)
            {
                throw new Exception("Fonction OComptes non supportée");
            }

            public void RemoveAll(Predicate<OBon> OBon)
            {
                throw new Exception("Fonction OComptes non supportée");
            }

            public void Remove(OBon OBon)
            {
                throw new Exception("Fonction OComptes non supportée");
            }

            /// <summary>
            /// Orders vouchers by validity date, latest first. Vouchers without a validity date
            /// keep DateTime.MaxValue, so they come first, followed by those that expire last.
            /// </summary>
            class Comp : IComparer<OBon>
            {
                public int Compare(OBon x, OBon y)
                {
                    return -x.Date_Validite.CompareTo(y.Date_Validite);
                }
            }

            public void Sort()
            {
                Sort(new Comp());
            }

            /// <summary>
            /// Loads a member's vouchers by SQL and returns them sorted. A voucher is kept when all
            /// of these hold: it belongs to one of the members, its quarantaine differs from
            /// NonSoumis, it was emitted on or before the sale date, it has no return, it matches
            /// the currency, and it is not reserved. It must also either have no validity date or
            /// one no earlier than the sale date minus "moisperention" days.
            /// </summary>
            public static ListeBons LoadFromMembre(ContexteMetier ContexteMetier, List<long> No_Membres, DateTime DateVte, long No_Monnaies)
            {
                ListeBons temp = new ListeBons(DateVte);
                ContexteMetier.SQLReader(string.Format("SELECT c.code, b.montant, b.type_bon, b.date_validite, b.date_emis, b.pourcentage, b.n_retour, b.libelle, b.pluscher, b.seuil" +
                    " FROM bon AS b" +
                    " LEFT JOIN code AS c ON(c.no_code = b.no_code)" +
                    " WHERE b.no_membre IN({0}) AND b.quarantaine <> '{1}' AND (b.date_validite IS NULL OR b.date_validite >= '{4}') AND b.date_emis <= '{2}' AND b.n_retour = 0 AND b.no_monnaies = {3} AND (b.reservation IS NULL OR b.reservation = 0)",
                    StringSQL.GenerationIN(No_Membres), (int)BonQuarantaine.NonSoumis, StringSQL.FormatSQLDate(DateVte), No_Monnaies, StringSQL.FormatSQLDate(DateVte.AddDays(-ContexteMetier.UserParams.GetInt32("moisperention")))),
                    delegate(SQLReaderResult data)
                    {
                        // Column indexes follow the SELECT order, so changing the query means
                        // changing them too. A null validity date or null percentage leaves the
                        // OBon default in place.
                        OBon OBon = new OBon();
                        OBon.Code = data.DataReader.GetString(0).Trim();
                        OBon.Montant = data.DataReader.GetDecimal(1);
                        OBon.TypeBon = (TType_Bon)data.DataReader.GetInt32(2);

                        if (!data.DataReader.IsDBNull(3))
                        {
                            OBon.Date_Validite = data.DataReader.GetDateTime(3);
                        }

                        OBon.Date_Emis = data.DataReader.GetDateTime(4);

                        if (!data.DataReader.IsDBNull(5))
                        {
                            OBon.P100 = data.DataReader.GetDecimal(5);
                        }
                        OBon.NbRetour = data.DataReader.GetInt32(6);
                        OBon.Libelle = data.DataReader.GetString(7);
                        OBon.PlusCher = data.DataReader.GetBoolean(8);
                        OBon.Seuil = data.DataReader.GetDecimal(9);
                        temp.Add(OBon);
                    });
                temp.Sort();
                return temp;
            }
        }
        #endregion

        #region OBon
        /// <summary>
        /// Plain voucher record. Date_Validite defaults to DateTime.MaxValue to mean "no validity
        /// date", and the sort relies on this.
        /// </summary>
        public class OBon
        {
            public DateTime Date_Emis;
            public DateTime Date_Validite = DateTime.MaxValue;
            public decimal Montant;
            public decimal? P100;
            public string Code;
            public TType_Bon TypeBon;
            public int NbRetour;
            public string Libelle;
            public bool PlusCher;
            public decimal Seuil;
        }
        #endregion

        #region Recent
        public class Recent
        {
            public DateTime DateVte;
            public long no_ligvte;
            public string Magasin;
        }
        #endregion

        public partial class EnComptes : List<EnCompte>
        {
            /// <summary>
            /// Sale date used as the cut-off for deferred cheques.
            /// </summary>
            private DateTime _DateVte;
            /// <summary>
            /// Running totals and counts per entry type. Only Add below changes them, so entries
            /// that reach the list through other list methods are not counted.
            /// </summary>
            private decimal _TotalCredit, _TotalAvoir, _TotalAcompte, _TotalArrhes, _TotalCheDifRestant;
            private int _NBAvoir, _NBCredit, _NBChequeDif, _NBAcompte, _NBArrhes;

            public int NBAcompte
            {
                get { return _NBAcompte; }
            }
            
            public int NBArrhes
            {
                get { return _NBArrhes; }
            }

            public decimal TotalAcompte
            {
                get { return _TotalAcompte; }
            }

            public decimal TotalArrhes
            {
                get { return _TotalArrhes; }
            }

            public decimal TotalCredit
            {
                get { return _TotalCredit; }
            }

            public decimal TotalAvoir
            {
                get { return _TotalAvoir; }
            }

            public decimal TotalCheDifRestant
            {
                get { return _TotalCheDifRestant; }
            }

            public int NBAvoir
            {
                get { return _NBAvoir; }
            }

            public int NBCredit
            {
                get { return _NBCredit; }
            }

            public int NBChequeDif
            {
                get { return _NBChequeDif; }
            }
            public EnComptes(DateTime DateVte)
            {
                _DateVte = DateVte;
            }

            /// <summary>
            /// Adds the entry and updates the counter for its type. The Valider and TypeEnCompte
            /// bits are masked out before comparing, so validated and non-validated entries of the
            /// same kind count together. The comparison is exact, so an entry with any other extra
            /// bit matches none of the four kinds.
            /// </summary>
            public void Add(EnCompte OCompte)
            {
                base.Add(OCompte);
                if ((OCompte.ComportementReglement & ~(ComportementReglement.Valider | ComportementReglement.TypeEnCompte)) == ComportementReglement.EncAvoir)
                {
                    _NBAvoir++;
                    _TotalAvoir += OCompte.Rg;
                }
                else if ((OCompte.ComportementReglement & ~(ComportementReglement.Valider | ComportementReglement.TypeEnCompte)) == ComportementReglement.EncCompte)
                {
                    _NBCredit++;
                    _TotalCredit += OCompte.Rg;
                }
                else if ((OCompte.ComportementReglement & ~(ComportementReglement.Valider | ComportementReglement.TypeEnCompte)) == ComportementReglement.EncAcompte)
                {
                    _NBAcompte++;
                    _TotalAcompte += OCompte.Rg;
                }
                else if ((OCompte.ComportementReglement & ~(ComportementReglement.Valider | ComportementReglement.TypeEnCompte)) == ComportementReglement.EncArrhes)
                {
                    _NBArrhes++;
                    _TotalArrhes += OCompte.Rg;
                }
                else if ((OCompte.ComportementReglement & ComportementReglement.Cheque) == ComportementReglement.Cheque)
                {
                    // Cheques are only checked when the entry is none of the four kinds. Every
                    // cheque is counted, but its amount goes into the remaining total only when
                    // its deferred date is strictly after the sale date: a cheque deferred ten
                    // days ahead is added, while one dated on the sale day is not.
                    _NBChequeDif++;

                    if (OCompte.Date_dif > _DateVte)
                    {
                        _TotalCheDifRestant += OCompte.Rg;
                    }
                }
            }
        }


    }
}
