/*
 * Validates, loads, saves and exports a sale debit whose data lives in the `_LigVte` row table,
 * its `detvte` detail rows and `modreg` payment rows, together with the owning
 * `_MetierJourneeVente` sale day. `ListCheckData` runs ordered business checks and returns numeric
 * error codes, and some branches stop early so later checks never run. The static loaders resolve
 * a ligvte number, build its sale day, then load the debit filtered on that number. `Sauvegarde`
 * raises `FinDebit` for the whole save, which makes `ArretAutoTraitement` and `ArretAutoFid`
 * report true, so automatic promo and fidelity processing is held off while the row is persisted.
 * `InfoVente` flattens the header, detail lines and valid payments into pipe-delimited text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using LoadResources;
using RepCommon;
using norteRo.Metier;
using norteRo.Metier.Vente;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using RepGestionSQL;
using TemplateObjet.API;
using System.Windows.Forms;
using ralrifen_Clients;
using Parametre;
using logger;

namespace evroBex
{
    public partial class MetierDebit : CMetier
    {
        /// <summary>
        /// True only when the `autoannulation` column is set and true; a null column counts as
        /// false, so the cast is never reached on null.
        /// </summary>
        public bool IsAnnulationEnCours
        {
            get
            {
                return this._LigVte["autoannulation"] != null && ((bool)this._LigVte["autoannulation"]);
            }
        }

        /// <summary>
        /// Raw cast of the `no_ligvteann` column; it stays null when the column is unset.
        /// </summary>
        public long? NoLigVteAnn
        {
            get
            {
                return (long?)_LigVte["no_ligvteann"];
            }
        }

        public long? NoLigVteModif
        {
            get
            {
                return (long?)_LigVte["no_ligvtemodif"];
            }
        }

        /// <summary>
        /// Reads the persisted `annulation` column, which is separate from the in-memory
        /// `_Annulation` flag set through `SetAnnulation`.
        /// </summary>
        public bool IsAnnulation
        {
            get
            {
                return (this._LigVte["annulation"] != null && ((bool)this._LigVte["annulation"]));
            }
        }

        /// <summary>
        /// Stores the amount as given, with no rounding or range check.
        /// </summary>
        public void SetBonRemise(decimal remise)
        {
            _LigVte["bonremise"] = remise;
        }


        /// <summary>
        /// Reads the same `autoannule_no_ligvte` column that `IsCorrection` tests for null.
        /// </summary>
        public long? NoLigVteAnnulation { get { return (long?)this._LigVte["autoannule_no_ligvte"]; } }

        /// <summary>
        /// Produces one header record, one D record per detail row and one R record per valid
        /// payment, each ending with "&lt;br/&gt;". Every field is preceded by a pipe, so column
        /// positions stay fixed even when values are missing.
        /// </summary>
        public StringBuilder InfoVente()
        {
            StringBuilder sb = new StringBuilder();
            // The record tag gets an extra leading "E" for external sales, so the header starts
            // with "|EE" for an external sale and "|E" otherwise.
            sb.AppendFormat("|{0}E", MetierJourneeVente.VteExterieur ? "E" : "");
            sb.AppendFormat("|{0:yyyy-MM-dd}", MetierJourneeVente.GetEntVteDateVte());
            sb.AppendFormat("|{0}", MetierJourneeVente.GetCodeMagasin());
            sb.AppendFormat("|{0}", MetierJourneeVente.GetEntVteCaisse());
            // With no debit number, a bare pipe keeps the following fields in their positions.
            if (this.GetLigVteNDebit() != null)
            {
                sb.AppendFormat("|{0}", Signature.FormatNF525DocumentNoInterne(this.GetLigVteNDebit().Value));
            }
            else
            {
                sb.AppendFormat("|");
            }
            sb.AppendFormat("|\"{0}\"", GetLigVteLibelle());
            // The card block always has 15 fields: the card code plus 14 member fields. Without a
            // member, 14 empty fields are written, and without a card, 15.
            if (IsCarte())
            {
                // Only the first code returned for the card is exported, trimmed.
                sb.AppendFormat("|{0}", MetierCarteClient.GetCodes()[0].Code.Trim());
                if (IsMembre())
                {
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreIdent());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreNom());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembrePrenom());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreAdresse1());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreAdresse2());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreAdresse3());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreCodePostal());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreVille());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembrePays());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreProvince());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreTel1());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreTel2());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreMail1());
                    sb.AppendFormat("|{0}", MetierCarteClient.GetMembreSexe().ToString());
                }
                else
                {
                    sb.Append("||||||||||||||");
                }

            }
            else
            {
                sb.Append("|||||||||||||||");
            }
            // Closes the header record before the detail records.
            sb.Append("|<br/>");
            // Each detail table is wrapped in a `DetVte` so formatted accessors such as
            // `FormatDescriptif` can be used.
            foreach (TClassTable table in (TClassTable)_LigVte.GetTables("detvte"))
            {
                DetVte detvte = new DetVte(this, table);
                sb.AppendFormat("|{0}D", MetierJourneeVente.VteExterieur ? "E" : "");
                sb.AppendFormat("|{0}", detvte.Code.Trim());
                sb.AppendFormat("|{0}", detvte.Code_RFS);
                sb.AppendFormat("|{0}", detvte.FormatDescriptif());
                sb.AppendFormat("|{0}", detvte.QT_Vte);
                // Unit and total entered prices use the sale day's `NumberFormatInfo` with the "n"
                // format, so separators follow that culture.
                sb.AppendFormat(MetierJourneeVente.GetNumberFormatInfo(), "|{0:n}", detvte.PVUSaisie);
                sb.AppendFormat(MetierJourneeVente.GetNumberFormatInfo(), "|{0:n}", detvte.PVTSaisie);
                sb.AppendFormat("|{0}", detvte.Statut.ToString());
                sb.AppendFormat("|{0}", detvte.Defectueux);
                sb.Append("|<br/>");
            }
            // Payment rows whose `TagValide` is false are left out of the export entirely.
            foreach (TClassTable table in (TClassTable)_LigVte.GetTables("modreg"))
            {
                ModReg modreg = new ModReg(this, table);
                if (modreg.TagValide)
                {
                    sb.AppendFormat("|{0}R", MetierJourneeVente.VteExterieur ? "E" : "");
                    sb.AppendFormat("|{0}", modreg.Type_Reg);
                    sb.AppendFormat(MetierJourneeVente.GetNumberFormatInfo(), "|{0:n}", modreg.Rg);
                    // A missing deferred date becomes an empty field instead of a formatted date.
                    if (modreg.Date_Dif!=null)
                    {
                        sb.AppendFormat("|{0:yyyy-MM-dd}", modreg.Date_Dif);
                    }
                    else
                    {
                        sb.Append("|");
                    }
                    // Currency takes two fields, label then value. Without a currency value both
                    // are emptied with "||", and a value without a label still writes an empty
                    // label field.
                    if (modreg.ValeurDevise!=null)
                    {
                        if (modreg.LibelleDevise != null)
                        {
                            sb.AppendFormat("|{0}", modreg.LibelleDevise);
                        }
                        else
                        {
                            sb.Append("|");
                        }
                        sb.AppendFormat(MetierJourneeVente.GetNumberFormatInfo(), "|{0:n}", modreg.ValeurDevise);
                    }
                    else
                    {
                        sb.Append("||");
                    }
                    // For a return-voucher payment the voucher code is exported, otherwise the
                    // field is left empty.
                    if (modreg.IsBonRetour)
                    {
                        sb.AppendFormat("|{0}", modreg.GetMetierRetourBon().GetBonCode());
                    }
                    else
                    {
                        sb.Append("|");
                    }
                    // Payment records end with "<br/>" without the extra pipe that header and
                    // detail records have before it.
                    sb.Append("<br/>");
                }
            }
            return sb;
        }

        internal bool GetAnnulation()
        {
            return _Annulation;
        }

        /// <summary>
        /// Automatic processing stops when importing, when `_Annulation` is set, when the row
        /// already has a `no_ligvte` (already persisted), or while `Sauvegarde` is running.
        /// `ValidePromo` and the "eb" check in `ListCheckData` rely on it.
        /// </summary>
        internal bool ArretAutoTraitement()
        {
            return _MetierJourneeVente.Importation || GetAnnulation() || this._LigVte["no_ligvte"] != null || ArretAutoFinDebit();
        }

        /// <summary>
        /// Recomputes promo eligibility: it resets each line's ensemble flag, gathers the "most
        /// expensive" vouchers from return payments, marks which lines may take a voucher under the
        /// RFS filter, then hands off to the day's `_Promo` engine.
        /// </summary>
        internal void ValidePromo(bool modReg = false)
        {
            if (!ArretAutoTraitement())
            {
                foreach (DetVte detVte in GetDetVtes())
                {
                    // Every line starts the recomputation with the ensemble flag cleared.
                    detVte.SetIsPromoEnsemble(false);
                }
                List<ModReg> modRegsRetour = GetModRegs(true);
                List<MetierBon> bonPlusCher = new List<MetierBon>();

                // Only return vouchers whose `GetBonPlusCher` is true are passed on to the promo
                // engine.
                foreach (ModReg modReg2 in modRegsRetour)
                {
                    MetierBon metierBon = modReg2.GetMetierRetourBon();
                    if (metierBon != null)
                    {
                        if (metierBon.GetBonPlusCher())
                        {
                            bonPlusCher.Add(metierBon);
                        }
                    }
                }

                // With no `filterRB`, every line that is not on sale or promo and has a positive
                // quantity and a positive total is voucher-eligible.
                if (_MetierJourneeVente.filterRB != null)
                {
                    Filters.Extractor.Filter f = _MetierJourneeVente.filterRB.GetRawFilter("RFS");
                    if (f != null)
                    {
                        // In Exclude mode, sub-families listed in the filter keys are barred; in
                        // the other mode, only listed sub-families qualify. Keys are compared as
                        // strings, and a line with no sub-family is looked up as "0". For example,
                        // sub-family 12 is matched against key "12".
                        if (f.SaveMode == Filters.Extractor.Filter.FilterMode.Exclude)
                        {
                            foreach (DetVte detVte in GetDetVtes())
                            {
                                detVte.IsBonPossible = false;
                                // Beyond the filter, a line also needs to be off sale or promo,
                                // with quantity above zero and PVT above zero.
                                if (!f.Datas.Keys.Contains(detVte.GetNoSousFamille().GetValueOrDefault().ToString()) && !detVte.IsSoldeOrPromo && detVte.QT_Vte > 0 && detVte.PVT > 0)
                                {
                                    detVte.IsBonPossible = true;
                                }
                            }
                        }
                        else
                        {
                            foreach (DetVte detVte in GetDetVtes())
                            {
                                detVte.IsBonPossible = false;
                                if (f.Datas.Keys.Contains(detVte.GetNoSousFamille().GetValueOrDefault().ToString()) && !detVte.IsSoldeOrPromo && !detVte.isPromoEnsemble && detVte.QT_Vte > 0 && detVte.PVT > 0)
                                {
                                    detVte.IsBonPossible = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (DetVte detVte in GetDetVtes())
                    {
                        detVte.IsBonPossible = false;
                        if (!detVte.IsSoldeOrPromo && detVte.QT_Vte > 0 && detVte.PVT > 0)
                        {
                            detVte.IsBonPossible = true;
                        }
                    }
                }

                 // The promo engine runs on every non-stopped call, whichever filter branch was
                 // taken above.
                 _MetierJourneeVente._Promo.ValidePromo(bonPlusCher, modReg);
            }
        }

        /// <summary>
        /// Same conditions as `ArretAutoTraitement` except `Importation`, so fidelity processing
        /// still stops on annulation, a persisted row or an active save, but not during imports.
        /// </summary>
        internal bool ArretAutoFid()
        {
            return GetAnnulation() || this._LigVte["no_ligvte"] != null || ArretAutoFinDebit();
        }

        /// <summary>
        /// `FinDebit` is true only inside `Sauvegarde`, which resets it in a finally block.
        /// </summary>
        internal bool ArretAutoFinDebit()
        {
            return FinDebit;
        }

        internal void SetAnnulation(bool activationAnnulation)
        {
            _Annulation = activationAnnulation;
        }

        /// <summary>
        /// Chains to the parameterless constructor. With a null sale day, params, accounts,
        /// vouchers and card list all stay unset. `EnComptes` and `ListeBons` need the day's
        /// `DateVte`, so they are built only when it is set.
        /// </summary>
        internal MetierDebit(MetierJourneeVente MetierJourneeVente)
            : this()
        { 
            _MetierJourneeVente=MetierJourneeVente;
            if (MetierJourneeVente != null)
            {
                _ParamsValues = MetierJourneeVente._ParamsValues;
                lock(this)
                {
                    if (MetierJourneeVente.DateVte != null)
                    {
                        _EnComptes = new EnComptes(MetierJourneeVente.DateVte.Value);
                        _ListeBons = new ListeBons(MetierJourneeVente.DateVte.Value);
                    }
                    _ListeCPCarte = new List<MetierCPCarte>();
                }
                 
            }
        }

        /// <summary>
        /// Checks run in a fixed order and collect codes in a list. Codes 24, 3, 2 and 1 end
        /// validation immediately, so the card, point, prepaid-card, end-of-day and software checks
        /// only run on balanced debits without EP or cash-fee payments.
        /// </summary>
        [ErreurAttribut(@"1 : Erreur sur les frais de caisse 
                         2 : Débit déséquilibré
                         3 : Débit vide
                         4 : La remise accordée est trop importante (Obsolète)
                         5 : Les soldes, les promotion ou les remises articles est trop importante (Obsolète) 
                         6 : La carte prépayée à recharger n'existe pas
                         7 : La carte prépayée à recharger n'est pas rechargeable 
                         8 : La carte prépayée à recharger n'a jamais été vendue 
                         9 : La carte prépayée à recharger n'est pas encore valide
                         10 : La carte prépayée à recharger n'est plus valide
                         11 : La carte prépayée est utilisée deux fois dans le même débit 
                         12 : La fin de journée est déjà faite
                         13 : Le nombre de points de fidélité dépensé dépasse celui acquit
                         14 : Le règlement EB ne plus être utilisé
                         15 : Il n'est pas possible d'acheter en point
                         16 : Un des articles achetés en point a un prix insuffisant
                         17 : Le nombre de points cumulé est insuffisant pour autoriser une vente en point
                         18 : La valeur quantitative et monétaire est trop importante
                         19 : Le nom du logiciel n'est pas renseigné
                         20 : La classification n'est pas saisie sur une vente d'un code-barres inconnu
                         21 : L'achat de carte de fidélité n'est pas valide
                         22 : Un seul achat de carte de fidélité est possible.
                         23 : Le client est obligatoire sur les documents suivants : acompte, avoir et arrhes.
                         24 : L'acompte doit être émis de manière distincte.")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        { //on stock les erreurs dans une Liste et on la retourne en fin de fonction
            DescriptionError(1);
            List<int> ListError = new List<int>();

            // Details, payments and both totals are read once up front and reused by every check
            // below.
            List<DetVte> DetVtes = GetDetVtes();
            List<ModReg> ModRegs = GetModRegs(true);
            decimal Total = GetTotalDetail();
            decimal TotalReg = GetTotalReg();

            // The cash-fee payment is found by behaviour, while the five deposit or credit kinds
            // are found by their type codes.
            ModReg RegFraisCaisse = RechercherReg(ComportementReglement.FraisCaisse);
            ModReg RegEA = RechercherReg("ea");
            ModReg RegEP = RechercherReg("ep");
            ModReg RegEPA = RechercherReg("epa");
            ModReg RegERA = RechercherReg("era");
            ModReg RegER = RechercherReg("er");

            // Any of the ea, epa, era, ep or er payments with a non-zero amount needs a client
            // card, unless an auto-cancellation or an import is running, in which case 23 is not
            // raised.
            if (((RegEA != null) && (RegEA.Rg != 0m)) || ((RegEPA != null) && (RegEPA.Rg != 0m)) || ((RegERA != null) && (RegERA.Rg != 0m)) || ((RegEP != null) && (RegEP.Rg != 0m)) || ((RegER != null) && (RegER.Rg != 0m)))
            {
                if (!IsAnnulationEnCours && !_MetierJourneeVente.Importation && !IsCarte())
                {
                    ListError.Add(23);
                }
            }

            // An EP payment outside cancellation or import returns here in every case, adding 24
            // only when detail lines exist. For example, EP with no lines returns at most [23].
            if (RegEP != null && !IsAnnulationEnCours && !_MetierJourneeVente.Importation)
            {
                int nbModif = 0;
                if (DetVtes.Count != 0)
                {
                    nbModif++;
                }
                if (nbModif > 0)
                {
                    ListError.Add(24);
                }

                return ListError;
            }

            // Counts payments that carry a non-zero amount or link to a customer order
            // (`no_si_entcdecli`), so such a payment alone keeps the debit from counting as empty.
            int nbMagic = 0;

            foreach (ModReg modreg in ModRegs)
            {
                if (modreg.Rg != 0 || modreg._ModReg["no_si_entcdecli"] != null)
                    nbMagic++;
            }


            // A debit with no lines and no counted payment is rejected as empty (3), except for
            // annulation or `MetaFonction` debits.
            if ((DetVtes.Count + nbMagic) == 0 && !_Annulation && !MetaFonction)
            {
                ListError.Add(3);
                return ListError;
            }

            // Detail total and payment total must match exactly. For example, 100.00 against 99.50
            // returns [2] at once. On imports the whole `InfoVente` text is logged as a warning so
            // the rejected sale can be inspected.
            if (Total != TotalReg)
            {
                ListError.Add(2);
                if (_MetierJourneeVente.Importation)
                {
                    ContexteMetier.AddLogWarning(InfoVente().ToString());
                }
                return ListError;
            }
            
            // For a cash-fee debit, typevente becomes 1 unless it is already 2. Such a debit must
            // have no lines, no card, exactly two payments and a change-return payment, otherwise
            // 1 is added; validation ends here either way.
            if (RegFraisCaisse != null)
            {
                if (((int)_LigVte["typevente"])!=2)
                    _LigVte["typevente"] = 1;

                int nbModif = 0;
                if (DetVtes.Count != 0)
                {
                    nbModif++;
                }
                if (_LigVte["no_carte"] != null)
                {
                    nbModif++;
                }
                if (ModRegs.Count != 2)
                {
                    nbModif++;
                }
                if (RechercherReg(ComportementReglement.RendreMonnaies) == null)
                {
                    nbModif++;
                }
                if (nbModif > 0)
                {
                    ListError.Add(1);
                }
                return ListError;
            }
            else
            {
                // Ordinary debits get typevente 0, again leaving an existing value of 2 untouched.
                if (((int)_LigVte["typevente"]) != 2)
                    _LigVte["typevente"] = 0;
            }
            
            bool ptsfidecarte = false;
            int FidPoints = 0;

            // Point-purchase lines set the flag and add their gift points, which the point checks
            // below use.
            foreach (DetVte detvte in DetVtes)
            {
                if (detvte.VenteEnPoint == true)
                {
                    ptsfidecarte = true;
                    FidPoints += detvte.PointCadeaux;
                }

                // Quantity times price beyond 50,000,000 in absolute value adds 18. It can be
                // added once per offending line, and again for points or payments.
                if (Math.Abs(detvte.QT_Vte*detvte.PV) > 50000000)
                {
                    ListError.Add(18);
                }
                // When the `ParamsRFSInconnue` user setting is on, a line with a non-empty code
                // that is not `IsCritMod` must have a sub-family, except during cancellation or
                // import.
                if (ContexteMetier.UserParams.GetBool("ParamsRFSInconnue") && !IsAnnulationEnCours && !_MetierJourneeVente.Importation && !detvte.IsCritMod && (detvte.Code != null && detvte.Code != ""))
                {
                    if (!detvte.GetNoSousFamille().HasValue)
                    {
                        ListError.Add(20);
                    }
                }
            }

            if (Math.Abs(FidPoints) > 50000000)
            {
                ListError.Add(18);
            }


            // Point purchases need a card whose type acts as FidPoint and whose point options
            // allow `VenteEnPoint`; each missing condition yields 15.
            if (ptsfidecarte == true && !IsAnnulationEnCours)
            {
                if (IsCarte())
                {
                    if (MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte == TypeCarte.FidPoint)
                    {
                        TPoint pointconf = MetierCarteClient.MetierTypeCarteClient.GetOptionPoint();
                        if (pointconf.VenteEnPoint)
                        {
                            // For example, a total of 40 points against a `PointMin` of 50, with
                            // points being spent, adds 17.
                            if (GetTotalPoint() < pointconf.PointMin && FidPoints > 0)
                            {
                                ListError.Add(17);
                            }

                            int nbAchat = 0;
                            int nbRecharge = 0;

                            foreach (DetVte detvte in DetVtes)
                            {
                                // Each point-purchased line must carry at least `CptMin` gift
                                // points in absolute value, otherwise 16 is added.
                                if (detvte.VenteEnPoint == true && Math.Abs(detvte.PointCadeaux) < pointconf.CptMin)
                                {
                                    ListError.Add(16);
                                }

                                int nbMois = 0;
                                // `IsAchatCarte` returning -1 adds 21, and 1 marks a loyalty-card
                                // purchase line whose month count must lie within 0 to 3. Positive
                                // quantities add to purchases and negative ones add to recharges
                                // through the subtraction. These card-purchase checks only run
                                // inside the point-sale branch.
                                int checkCarte = detvte.IsAchatCarte(ref nbMois);
                                if (checkCarte != -1)
                                {
                                    if (checkCarte == 1)
                                    {
                                        if (detvte.QT_Vte > 0)
                                            nbAchat += detvte.QT_Vte;
                                        if (detvte.QT_Vte<0)
                                            nbRecharge -= detvte.QT_Vte;

                                        if (nbMois < 0 || nbMois > 3)
                                        {
                                            ListError.Add(21);
                                        }
                                    }
                                }
                                else
                                {
                                    ListError.Add(21);
                                }

                            }

                            // More than one card bought or recharged adds 22. For example, a
                            // single line with quantity 2 gives nbAchat 2.
                            if (nbAchat > 1 || nbRecharge>1)
                            {
                                ListError.Add(22);
                            }
                        }
                        else
                        {
                            ListError.Add(15);
                        }
                    }
                    else
                    {
                        ListError.Add(15);
                    }
                }
                else
                {
                    ListError.Add(15);
                }
            }

            // One set covers both prepaid payment and prepaid loading, so a card number seen twice
            // across either kind adds 11.
            HashSet<long> CPCarteHashSet = new HashSet<long>();
            foreach (ModReg myrg in ModRegs)
            {
                if (Math.Abs(myrg.Rg) > 50000000)
                {
                    ListError.Add(18);
                }
                if (myrg.TypeReglement == ComportementReglement.PayementCarteP)
                {
                    if (!MetaFonction)
                    {
                        MetierCPCarte CPCarte = myrg.MetierCPCarte;

                        // The card and its number are read with `.Value`, so a prepaid payment is
                        // expected to carry a loaded card with a number.
                        if (CPCarteHashSet.Contains(CPCarte.GetCPCarteNoCPCarte().Value))
                        {
                            ListError.Add(11);
                        }
                        else
                        {
                            CPCarteHashSet.Add(CPCarte.GetCPCarteNoCPCarte().Value);
                        }
                    }
                }
                else if (myrg.TypeReglement == ComportementReglement.ChargementCarteP)
                {
                    if (!MetaFonction)
                    {
                        //creation d'une nouvelle carte
                        if (!myrg.IsCreationCPCarte)
                        {
                            // Reloading an existing card runs an else-chain, so only the first
                            // failure is reported: not rechargeable (7, skipped during
                            // annulation), never sold (8), start date after the sale date (9),
                            // then expired without `RecalculValidite` (10).
                            MetierCPCarte CPCarte = myrg.MetierCPCarte;
                            MetierCPParam CPParam = CPCarte.MetierCPParam;

                            if (CPCarteHashSet.Contains(CPCarte.GetCPCarteNoCPCarte().Value))
                            {
                                ListError.Add(11);
                            }
                            else
                            {
                                CPCarteHashSet.Add(CPCarte.GetCPCarteNoCPCarte().Value);

                                if (CPParam.OptionCP.Rechargeable == false && _Annulation == false)
                                {
                                    ListError.Add(7);
                                }
                                else
                                {
                                    if (CPCarte.GetCPCarteVendue() == false)
                                    {
                                        ListError.Add(8);
                                    }
                                    else
                                    {
                                        if (CPCarte.GetCPCarteDateDepart() > _MetierJourneeVente.GetEntVteDateVte())
                                        {
                                            ListError.Add(9);
                                        }
                                        else
                                        {
                                            if (CPCarte.GetCPCarteDateValidite() != null &&
                                                CPCarte.GetCPCarteDateValidite() < _MetierJourneeVente.GetEntVteDateVte() &&
                                                !CPParam.OptionCP.RecalculValidite)
                                            {
                                                ListError.Add(10);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // When a new card is being created, only the presence of the card
                            // object is checked (6).
                            if (myrg.MetierCPCarte == null)
                            {
                                ListError.Add(6);
                            } 
                        }
                    }
                }

                // An "eb" payment, matched case-insensitively, is refused with 14 while automatic
                // processing is active.
                if (!ArretAutoTraitement() && myrg.Type_Reg.ToLower() == "eb")
                    ListError.Add(14);
            }

            // The day counts as closed when either the in-memory flag or the database
            // `findejournee` column is set. `COALESCE` turns a null column into false.
            if (_MetierJourneeVente.IsFinDeJournee)
            {
                ListError.Add(12);
            }
            else
            {
                if (_MetierJourneeVente.GetEntVteNoEntVte() != null &&
                    (bool)ContexteMetier.SQLReader(String.Format("SELECT COALESCE(findejournee, false) FROM entvte WHERE no_entvte = {0}",
                                                                 _MetierJourneeVente.GetEntVteNoEntVte())))
                {
                    ListError.Add(12);
                }
            }

            // Points spent may not exceed points held. For example, 150 spent against 120 held
            // gives -30 and adds 13.
            int ptsdepensenec = GetTotalPointUse();
            if (ptsdepensenec > 0 && (GetTotalPoint() - ptsdepensenec < 0))
            {
                ListError.Add(13);
            }

            // Null or empty `nomlogiciel` adds 19. `SetNomLogiciel` fills the column with a
            // default.
            if(_LigVte["nomlogiciel"]==null || (string)_LigVte["nomlogiciel"]==""){
                ListError.Add(19);
            }

            return ListError;
        }

        /// <summary>
        /// The debit owns a single root table, and detail and payment tables hang below `_LigVte`.
        /// </summary>
        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _LigVte = new TClassTable(Parent, new Ref_LigVte(), ContexteCMetier);
            return new TClassTable[] { _LigVte };
        }

        /// <summary>
        /// `Convert.ToInt64` throws on non-numeric text before any loading takes place.
        /// </summary>
        public static MetierDebit LoadLigVte(ContexteMetier ContexteMetier, string No_Ligvte, bool VteExterieur = true, bool Importation = true)
        {
            return LoadLigVte(ContexteMetier, Convert.ToInt64(No_Ligvte), VteExterieur, Importation);
        }

        /// <summary>
        /// The sale day is built from the same ligvte number first, so the debit's constructor gets
        /// its params and date before `Load` reads the row.
        /// </summary>
        public static MetierDebit LoadLigVte(ContexteMetier ContexteMetier, long No_Ligvte, bool VteExterieur = true, bool Importation = true)
        {
            MetierDebit MetierDebit = new MetierDebit(MetierJourneeVente.LoadLigVte(ContexteMetier, No_Ligvte, VteExterieur, Importation));
            MetierDebit.Load(ContexteMetier, new ChampWhere("ligvte", "ligvte.no_ligvte = " + No_Ligvte));
            return MetierDebit;
        }

        /// <summary>
        /// A "%" anywhere in the value switches to LIKE matching. Each matching row is then loaded
        /// with its own `LoadLigVte` call, so N matches mean N separate loads.
        /// </summary>
        public static List<MetierDebit> LoadTagMeta(ContexteMetier ContexteMetier, string TagMeta, bool VteExterieur = true, bool Importation = true)
        {
            List<MetierDebit> ligvtes = new List<MetierDebit>();
            string sqlText;
            if (TagMeta.Contains("%"))
            {
                sqlText = string.Format("SELECT no_ligvte FROM ligvte WHERE tagmeta LIKE '{0}'", FormatString.SqlEscape(TagMeta));
            }
            else
            {
                sqlText = string.Format("SELECT no_ligvte FROM ligvte WHERE tagmeta = '{0}'", FormatString.SqlEscape(TagMeta));
            }
            foreach (long no_ligvte in ContexteMetier.SqlList<long>(sqlText))
            {
                ligvtes.Add(LoadLigVte(ContexteMetier, no_ligvte, VteExterieur, Importation));
            }
            return ligvtes;
        }

        /// <summary>
        /// Same as `LoadTagMeta` but matches on the `tag` column.
        /// </summary>
        public static List<MetierDebit> LoadTag(ContexteMetier ContexteMetier, string Tag, bool VteExterieur = true, bool Importation = true)
        {
            List<MetierDebit> ligvtes = new List<MetierDebit>();
            string sqlText;
            if (Tag.Contains("%"))
            {
                sqlText = string.Format("SELECT no_ligvte FROM ligvte WHERE tag LIKE '{0}'", FormatString.SqlEscape(Tag));
            }
            else
            {
                sqlText = string.Format("SELECT no_ligvte FROM ligvte WHERE tag = '{0}'", FormatString.SqlEscape(Tag));
            }
            foreach (long no_ligvte in ContexteMetier.SqlList<long>(sqlText))
            {
                ligvtes.Add(LoadLigVte(ContexteMetier, no_ligvte, VteExterieur, Importation));
            }
            return ligvtes;
        }

        /// <summary>
        /// Finds the debit owning a payment row, and returns null when the query yields no ligvte
        /// number.
        /// </summary>
        public static MetierDebit LoadModReg(ContexteMetier ContexteMetier, long No_ModReg, bool VteExterieur = true, bool Importation = true)
        {
            long? No_Ligvte = (long?)ContexteMetier.SQLReader("SELECT no_ligvte FROM modreg WHERE no_modreg = " + No_ModReg);
            if (No_Ligvte != null)
            {
                MetierDebit MetierDebit = new MetierDebit(MetierJourneeVente.LoadLigVte(ContexteMetier, No_Ligvte.Value, VteExterieur, Importation));
                MetierDebit.Load(ContexteMetier, new ChampWhere("ligvte", "ligvte.no_ligvte = " + No_Ligvte));
                return MetierDebit;
            }
            return null;
        }

        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            // `FinDebit` stays true for the whole save so that automatic promo and fidelity logic
            // stays off, and the finally block clears it even on exceptions.
            FinDebit = true;
            try
            {
                //peut être créée car nouveau et pas encore sauvegardé
                if (!IsCreation() || (int)_MetierJourneeVente.IsAutoriseSaisie(ContexteMetier) < 0)
                {
                    // Raised when the debit is not a new record or when the sale day refuses input
                    // with a negative result; no transaction has been opened yet at this point.
                    throw new UEG_Exception(16777388);
                }

                // The base save runs in its own transaction and is rolled back and rethrown on
                // failure. The commit comes before the task below, so the task save is not part of
                // this transaction.
                ContexteMetier.Transaction(true);
                try
                {
                    base.Sauvegarde(ContexteMetier, true);
                    ContexteMetier.Commit();
                }
                catch
                {
                    ContexteMetier.RollBack();
                    throw;
                }

                //envoie de vente service via task
                if (TypeVenteInternet != null && TypeVenteInternet != RepCommon.TypeVenteInternet.Null && IsMembre())
                {
                    // A task is saved only for internet sales with a member card, carrying the
                    // sale number, shop and current time.
                    MetierTask task = new MetierTask();
                    task.NoLigVte = GetLigVteNoLigVte();
                    task.NoMagasin = _MetierJourneeVente.GetEntVteNoMagasin();

                    // The task label includes the tag when it is non-empty, for example "Vente
                    // internet : ABC".
                    if (GetLigVteTag() != "")
                        task.Libelle = "Vente internet : " + GetLigVteTag();
                    else
                        task.Libelle = "Vente internet";

                    task.DateModif = System.DateTime.Now;

                    // Internet sale types other than the two handled here leave `Typeent` at its
                    // default.
                    if (TypeVenteInternet != null)
                        switch ((RepCommon.TypeVenteInternet)TypeVenteInternet)
                        {
                            case RepCommon.TypeVenteInternet.Click_and_Collect:
                                task.Typeent = MetierTask.TypeTask.ReservationMrl;
                                break;
                            case RepCommon.TypeVenteInternet.Click_and_Reserve:
                                task.Typeent = MetierTask.TypeTask.ReservationProduit;
                                break;
                        }
                    
                    ((CMetier)task).Sauvegarde(ContexteMetier, false);
                }
            }
            finally
            {
                FinDebit = false;
            }
        }

        public void SetNomLogiciel(string nomLogiciel = "")
        {
            // Null or empty input falls back to `LoadPack.Nomlogiciel`. The stored value is
            // trimmed and lowercased, so it always satisfies check 19 unless the fallback itself
            // is blank.
            if (nomLogiciel == "" || nomLogiciel == null)
                nomLogiciel = LoadPack.Nomlogiciel;
            _LigVte["nomlogiciel"] = nomLogiciel.Trim().ToLower();
        }

        public string GetNomLogiciel()
        {
            // A null column is returned as an empty string.
            return (string)_LigVte["nomlogiciel"] ?? "";
        }
        public object GetVariableLocal(string nom)
        {
            return _LigVte[nom];
        }

        public void SetVariableLocal(string nom, object obj)
        {
            // The setter lowercases the column name but `GetVariableLocal` does not, so readers
            // must pass the lowercase name to find the value.
            _LigVte[nom.ToLower()] = obj;
        }
        
        public long? GetLigVteCompteCarte()
        {
            return (long?)_LigVte["no_carte_compte"];
        }

        /// <summary>
        /// Sets `_GroupeEdit` to one more than the highest `GroupeEdit` among the lines, or to 0
        /// when there are none. For example, groups 0, 2 and 1 give 3.
        /// </summary>
        public void AddGroupeEdit()
        {
            //on cherche le plus grand group were et on inc
            int count = 0;
            byte max = 0;
            foreach (DetVte det in GetDetVtes())
            {
                count++;
                if (max < det.GroupeEdit)
                    max = det.GroupeEdit;
            }
            if (count == 0)
                _GroupeEdit = 0;
            else
            {
                // `max` is a byte, so in the default unchecked context a maximum of 255 wraps to
                // 0.
                max++;
                _GroupeEdit = max;
            }
        }

        /// <summary>
        /// Clears both automatic discount amounts on every line, presumably so they can be
        /// recomputed from zero.
        /// </summary>
        public void ResetRemiseAuto()
        {
            foreach (DetVte det in GetDetVtes())
            {
                det.RemiseAutoArticle = 0m;
                det.RemiseAutoRu = 0m;
            }
        }

        public MagicNumber MagicNumber
        {
            get
            {
                return this._LigVte.MagicNumber;
            }
        }
        internal bool IsPrimaryKey
        {
            get
            {
                return this._LigVte.IsPrimaryKey;
            }
        }

        public MetierJourneeVente MetierJourneeVente
        { 
            get
            {
                return _MetierJourneeVente;
            }
            set
            {
                 _MetierJourneeVente=value;
            }
        }

       

        /// <summary>
        /// A debit with a card counts as entered even with no rows, since a card reload needs no
        /// detail or payment. Otherwise any detail or payment row is enough.
        /// </summary>
        public bool IsSaisie()
        {
            if (IsCarte())//c'est un rechargement de carte
            {
                return true;
            }
            else
            {
                return this._LigVte.GetTable("detvte").Count!=0 || this._LigVte.GetTable("modreg").Count!=0;
            }
        }

        /// <summary>
        /// A debit is a correction exactly when it points back to the auto-cancelled sale number.
        /// </summary>
        public bool IsCorrection()
        {
            return this._LigVte["autoannule_no_ligvte"]!=null;
        }

        /// <summary>
        /// Returns the card type's end-of-ticket message with its placeholders filled in, or an
        /// empty string when the message is blank.
        /// </summary>
        public string GetTextTicketFidelite(System.Globalization.NumberFormatInfo NumberFormatInfo)
        {
            string message = MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().MessageFin;

            if (message.Trim().Length > 0)
            {
                string palier = "";
                // For FidPoint cards, the next tier is the first threshold above the remaining
                // points in each of the amount, percentage and selector lists, taken in list
                // order, and the smallest gap wins. For example, with 80 points left and
                // thresholds 50, 100 / 150 / none, the gaps are 20, 70 and `MaxValue`, so 20 is
                // shown.
                if (MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte == TypeCarte.FidPoint)
                {
                    TPoint pointconf = MetierCarteClient.MetierTypeCarteClient.GetOptionPoint();
                    int pointrestant = MetierCarteClient.GetMetaCartePointFlottantRestant(MetierJourneeVente.GetEntVteDateVte());
                    int firstpalier = int.MaxValue;

                    foreach (List<decimal> vals in pointconf.ListMontant)
                    {
                        if (vals[1] > pointrestant)
                        {
                            firstpalier = (int)vals[1] - pointrestant;
                            break;
                        }
                    }

                    int firstpalier2 = int.MaxValue;

                    foreach (List<decimal> vals in pointconf.ListPourcentage)
                    {
                        if (vals[1] > pointrestant)
                        {
                            firstpalier2 = (int)vals[1] - pointrestant;
                            break;
                        }
                    }

                    int firstpalier3 = int.MaxValue;

                    foreach (MetierTypeCarteClient.Selecteur select in MetierCarteClient.MetierTypeCarteClient.GetSelecteurs())
                    {
                        if (select.Donnee > pointrestant)
                        {
                            firstpalier3 = (int)select.Donnee - pointrestant;
                            break;
                        }
                    }

                    if (firstpalier > firstpalier2)
                    {
                        firstpalier = firstpalier2;
                    }

                    if (firstpalier > firstpalier3)
                    {
                        firstpalier = firstpalier3;
                    }

                    // No threshold above the remaining points leaves `int.MaxValue`, shown as the
                    // translated "Palier Max".
                    if (firstpalier == int.MaxValue)
                    {
                        palier = LoadPack.Translate("Palier Max");
                    }
                    else
                    {
                        palier = firstpalier.ToString();
                    }
                }

                // Translated placeholder tags are swapped for composite-format slots. The discount
                // percentage is divided by 100 because the "p" format multiplies by 100, so 15
                // prints as 15 %. For non-FidPoint cards the tier slot receives an empty string.
                message = message.Replace(LoadPack.Translate("<NombresPassages>"), "{0}");
                message = message.Replace(LoadPack.Translate("<NombresArticles>"), "{1}");
                message = message.Replace(LoadPack.Translate("<MontantVentes>"), "{2:c}");
                message = message.Replace(LoadPack.Translate("<PourcentageRemise>"), "{3:p}");
                message = message.Replace(LoadPack.Translate("<NombresPoints>"), "{4}");
                message = message.Replace(LoadPack.Translate("<RestPointsPalier>"), "{5}");

                message = string.Format(NumberFormatInfo, message, MetierCarteClient.GetMetaCarteNPassage(),
                    MetierCarteClient.GetMetaCarteNArticle(),
                    MetierCarteClient.GetMetaCarteVente(),
                    MetierCarteClient.GetCarteClientPRemise() / 100,
                    MetierCarteClient.GetMetaCartePointFlottantRestant(MetierJourneeVente.GetEntVteDateVte()), palier);

                return message;
            }
            return "";
        }

        /// <summary>
        /// Builds a display name from shop, sale date and the NF525-formatted internal number.
        /// </summary>
        public string GetName()
        {
            return String.Format("Ticket {0} du {1:d}, {2}", MetierJourneeVente.GetNomMagasin(), MetierJourneeVente.GetEntVteDateVte(),
                ProcedureFormatage.PFormatNF525DocumentNoInterne(null, null, this.GetLigVteNoLigVte()));
        }
        /// <summary>
        /// For a debit that already has a number and non-zero change, the negated previous change
        /// is shown. Otherwise the given total is shown. Decimals come from `ParamTailleDecimal`,
        /// for example 2 builds "{0:n2} {1}", and a rendu of -5 prints as "Précédent rendu 5.00"
        /// followed by the currency symbol.
        /// </summary>
        public string StringTotal(ContexteMetier ctx, decimal TotalDebit)
        {

            decimal rendu = GetRenduMonnaies();

            if (this.NoLigVte != null && rendu != 0)
            {

                string format = "Précédent rendu {0:n" + ctx.UserParams.GetInt32("ParamTailleDecimal").ToString() + "} {1}";
                return String.Format(format
                    , -rendu, MetierJourneeVente.GetSymboleMonnaire()).Trim(); // precedent rendu de monnaie
            }
            else
            {
                string format = "{0:n" + ctx.UserParams.GetInt32("ParamTailleDecimal").ToString() + "} {1}";
                return String.Format(format
                    , TotalDebit, MetierJourneeVente.GetSymboleMonnaire());
            }
        }
    }
}
