/*
 * Wraps one sales-detail row (_DetVte) and exposes its prices, taxes, statuses and card data as
 * properties that read and write the row's fields. The store's pricing mode, from
 * GetMagasinEnPvht, decides the direction of every calculation. In tax-exclusive (HT) mode pvuht
 * and pvtht are the entered values and the tax-inclusive figures are derived from them. In the
 * other mode pv and pvt are entered and the HT figures are derived backwards. Price setters
 * (PvUHT, PVTHT_Reel, PVS, Taxe1) write raw fields and then call CalCulSurModification, which
 * rebuilds discounts, eco-tax, VAT and totals and asks the owning MetierDebit to refresh loyalty.
 * Discount flows go SetSolde → GetCalculSolde → PVS → recalculation → Statut → ValidePromo, and
 * prepaid-card helpers tie the line to a negative "rpp" payment line.
 */
using System;
using System.Collections.Generic;
using Filters;
using RepCommon;
using RepGestionBase;
using RepMetier;
using System.Data;

using norroZo;
using norteRo;
using ralrifen_Clients;
using TemplateObjet;

namespace evroBex
{
	public partial class MetierDebit : CMetier
	{
		public partial class DetVte : MetierData
        {
			#region _DetVte
            /// <summary>
            /// Unit price excluding tax, stored in "pvuht". The setter does nothing unless the
            /// store works in HT mode, and it also does nothing when the value is unchanged.
            /// </summary>
            public decimal PvUHT {
                get 
                {
                    return (decimal)_DetVte["pvuht"];
                }
                set 
                {
                    if (!(MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht()))
                    {
                        return;
                    }
                    if (_DetVte["pvuht"] == null || (decimal)_DetVte["pvuht"] != value)
                    {
                        // Truncates rather than rounds, so with TailleDecimal 2 the value 12.349
                        // becomes 12.34.
                        value = _RoundTruncate(value);
                        _DetVte["pvuht"] = value;
                        // The total is rebuilt from PVS, which falls back to PvUHT when no sale
                        // price is stored, so an existing clearance price still wins over the new
                        // list price.
                        _DetVte["pvtht"] = _RoundTruncate(PVS * QT_Vte);

                        // For a loyalty-points sale the line costs points, not money. Points are
                        // the unit price rounded up times the quantity, the HT total is forced to
                        // 0, and the status code is written straight to the row, bypassing the
                        // Statut setter and its label reset.
                        if (VenteEnPoint)
                        {
                            PointCadeaux = _CalculPoint(PvUHT) * QT_Vte;
                            _DetVte["pvtht"] = 0;
                            _DetVte["statutvte"] = 3;
                            InfoCadeaux = new MetierCarteClient.InfoCadeaux();
                            InfoCadeaux.Point = PointCadeaux;
                            InfoCadeaux.code_barre = Code;
                        }
                        
                        // Runs last so that taxes, totals and loyalty see the final pvuht/pvtht
                        // values.
                        CalCulSurModification();
                    }
                }
            }
            /// <summary>
            /// Recomputes every derived amount of the line from the entered prices for the current
            /// pricing mode. When CalFid is false the loyalty refresh at the end is skipped, so
            /// callers that batch several changes can refresh loyalty once themselves.
            /// </summary>
            internal void CalCulSurModification(bool CalFid = true)
            {
                if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                {
                    // Nothing is recalculated until both the total and the tax rate exist on the
                    // row.
                    if ((_DetVte["pvtht"] != null)&& (_DetVte["taxe1"]!= null))
                    {
                        // Rebuilds a missing unit price from the real total, e.g. a real total of
                        // -30 for quantity -3 gives 10, because Math.Abs keeps unit prices
                        // positive.
                        if (_DetVte["pvuht"] == null && QT_Vte != 0)
                        {
                            PvUHT = Math.Abs(PVTHT_Reel / QT_Vte);
                        }

                        #region TVA article/ecotaxe sur taux 1 et 2
                        // Tax rates are stored as coefficients, so (coefficient - 1) times an HT
                        // amount gives the tax. For example, 10.00 at 1.20 gives 2.00. Each amount
                        // is rounded to TailleDecimal separately before being summed.
                        decimal taxevaluearticlehtouttc = Math.Round(PvUHT * (Taxe1_1 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                        decimal taxevalueremisearticlehtouttc = Math.Round(PvUHT * (Taxe1_2 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                        decimal taxevalueecotaxehtouttc = Math.Round(EcoTaxeHtSurModele * (Taxe1_1 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                        decimal taxevalueremisesecotaxehtouttc = Math.Round(EcoTaxeHtSurModele * (Taxe1_2 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);

                        // Unit tax-inclusive price = HT unit price plus the tax of both rates on
                        // the article and the tax of both rates on the model's eco-tax.
                        _DetVte["pv"] = PvUHT + taxevaluearticlehtouttc + taxevalueremisearticlehtouttc + taxevalueecotaxehtouttc + taxevalueremisesecotaxehtouttc;

                        // A discount exists only when the full-price total exceeds the real total
                        // in absolute value. For example, quantity 3 at 10.00 gives 30.00 against
                        // a real total of 27.00, so RemiseArtHT is 3.00; at coefficients 1.20 and
                        // 1.00, RemiseArtTTC is 3.60.
                        if (Math.Abs(QT_Vte * PvUHT) > Math.Abs(PVTHT_Reel))
                        {
                            RemiseArtHT = QT_Vte * PvUHT - PVTHT_Reel;

                            decimal taxevalueremiseht1 = Math.Round(RemiseArtHT * (Taxe1_1 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                            decimal taxevalueremiseht2 = Math.Round(RemiseArtHT * (Taxe1_2 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);

                            RemiseArtTTC = RemiseArtHT + taxevalueremiseht1 + taxevalueremiseht2;
                        }
                        else
                        {
                            RemiseArtTTC = 0;
                            RemiseArtHT = 0;
                        }

                        // Eco-tax scales with quantity. Its setter also refreshes ecotaxettc,
                        // which is read by the tax-inclusive branch.
                        EcoTaxeHT = EcoTaxeHtSurModele * QT_Vte;

                        // Line taxes are taken on the real total, after discounts, not on quantity
                        // times list price.
                        decimal taxearticleht1 = Math.Round(PVTHT_Reel * (Taxe1_1 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                        decimal taxearticleht2 = Math.Round(PVTHT_Reel * (Taxe1_2 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);

                        decimal taxeecotaxeht1 = Math.Round(EcoTaxeHT * (Taxe1_1 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                        decimal taxeecotaxeht2 = Math.Round(EcoTaxeHT * (Taxe1_2 - 1), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);


                        // TVA sums article and eco-tax VAT over both rates, and valeur_taxe1_1 and
                        // valeur_taxe1_2 below split the same four amounts by rate.
                        TVA = taxearticleht1 + taxearticleht2 + taxeecotaxeht1 + taxeecotaxeht2;

                        // pvtttc holds the article only, without eco-tax, while pvt adds the HT
                        // eco-tax and all VAT, including the eco-tax VAT.
                        _DetVte["pvtttc"] = (decimal)_DetVte["pvtht"] + taxearticleht1 + taxearticleht2;
                        _DetVte["valeur_taxe1_1"] = taxearticleht1 + taxeecotaxeht1;
                        _DetVte["valeur_taxe1_2"] = taxearticleht2 + taxeecotaxeht2;
                        _DetVte["pvt"] = (decimal)_DetVte["pvtht"] + EcoTaxeHT + TVA;
                        #endregion

                        // The loyalty refresh is skipped for sub-family 16384 on lines with no
                        // article code (IsVteRFS), and whenever CalFid is false.
                        long? _ssfam = GetNoSousFamille();
                        if ( !( (_ssfam == 16384L) && IsVteRFS ) && CalFid)
                            MetierDebit.AddFidelite();
                    }
                }
                else
                {
                    // Tax-inclusive mode: pv and pvt are the entered values, and the HT figures
                    // are derived from them.
                    if ((_DetVte["pvt"] != null) && (_DetVte["taxe1"] != null))
                    {
                        // Same fallback as the HT branch: with no unit price, the unit price is
                        // rebuilt as |PVT / quantity|.
                        if (_DetVte["pv"] == null && QT_Vte != 0)
                        {
                            PV = Math.Abs(PVT / QT_Vte);
                        }
                        // Removes the tax share from a tax-inclusive price: PV * (T - 1) / T. For
                        // example, 12.00 at 1.20 gives 2.00, so pvuht becomes 10.00 minus the
                        // model's HT eco-tax.
                        decimal taxearticlehtouttc = Math.Round(PV * (Taxe1 - 1) / Taxe1, MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                        
                        decimal taxeecotaxehtouttc = EcoTaxeHtSurModele;
                        _DetVte["pvuht"] = (decimal)(PV - taxearticlehtouttc - taxeecotaxehtouttc);

                        // The discount is measured tax-inclusive first, and its HT part is
                        // obtained by stripping the tax share the same way as the unit price.
                        if (Math.Abs(QT_Vte * PV) > Math.Abs(PVT))
                        {   
                            RemiseArtTTC = QT_Vte * PV - PVT;
                            decimal taxeremisesarticlehtouttc = Math.Round(RemiseArtTTC * (Taxe1 - 1) / Taxe1, MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                            RemiseArtHT = RemiseArtTTC - taxeremisesarticlehtouttc;
                        }
                        else
                        {  
                            RemiseArtTTC = 0;
                            RemiseArtHT = 0;
                        }

                        EcoTaxeHT = EcoTaxeHtSurModele * QT_Vte;

                        _DetVte["pvtttc"] = (decimal)_DetVte["pvt"] - RemiseTTC;//pvtttc: PV article toutes taxes; RemiseTTC: Remise en sus apres calcul de toutes les remises sur n'importe quel currentdetvte 
                        // VAT is taken on the tax-inclusive total minus the tax-inclusive eco-tax,
                        // and the eco-tax's own VAT is then added back separately.
                        decimal taxevaluettc1 = Math.Round(((decimal)_DetVte["pvtttc"] - EcoTaxeTTC) * (Taxe1 - 1) / Taxe1, MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                        TVA = taxevaluettc1 + EcoTaxeTVA;
                        // In this mode all VAT is booked on the first rate, and the second-rate
                        // amount is always 0.
                        _DetVte["valeur_taxe1_1"] = TVA;
                        _DetVte["valeur_taxe1_2"] = 0;
                        // The HT total is derived backwards, which keeps pvtht consistent with
                        // pvtttc after any extra discount (RemiseTTC).
                        _DetVte["pvtht"] = (decimal)_DetVte["pvtttc"] - TVA - EcoTaxeHT;
                        long? _ssfam = GetNoSousFamille();
                        if (!((_ssfam == 16384L)  && IsVteRFS ) && CalFid)
                            MetierDebit.AddFidelite();
                    }
                }
            }
            /// <summary>
            /// Total minus the model eco-tax for the whole quantity, e.g. PVT 25 with eco-tax 0.50
            /// and quantity 2 gives 24.
            /// </summary>
            public decimal PVTSansEcoTaxe()
            {
                return PVT - EcoTaxeHtSurModele * QT_Vte;
            }
            /// <summary>
            /// HT eco-tax per unit, read from the model reached through the line's critmod record.
            /// It is 0 for non-article lines or when the model has no value.
            /// </summary>
            private decimal EcoTaxeHtSurModele
            {
                get
                {
                    if (IsArticle())
                    {

                        var _cmod = _DetVte.GetTable("critmod");
                        var _mod = _cmod.GetTable("modele");
                        var _ecotax = _mod["ecotaxeht"];
                        if (_ecotax != null)
                        {
                            return (decimal)_ecotax;
                        }
                    }
                    return 0;
                }
            }
			public decimal EcoTaxeHT
			{
				get
				{
					return (decimal)_DetVte["ecotaxeht"];
				}
				internal set
				{
					// ecotaxeht is written before ecotaxettc is computed, because EcoTaxeTVA reads
					// the new HT value back from the row.
					_DetVte["ecotaxeht"] = value;
					_DetVte["ecotaxettc"] = EcoTaxeHT + EcoTaxeTVA;
				}
			}
			public decimal EcoTaxeTVA
			{
				get
				{
					// Eco-tax VAT always uses the single rate Taxe1, never Taxe1_2.
					return Math.Round(EcoTaxeHT * (Taxe1 - 1) , MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
				}
			}
			public decimal EcoTaxeTTC
			{
				get
				{
					return (decimal)_DetVte["ecotaxettc"];
				}
			}
			public decimal TVA
			{
				get
				{
					// A missing tva field reads as 0 instead of failing the cast.
					return (decimal)(_DetVte["tva"]??0M);
				}
				internal set
				{
					_DetVte["tva"] = value;
				}
			}
            /// <summary>
            /// Gives the real total in the unit the store prices in: HT in HT mode, tax-inclusive
            /// otherwise.
            /// </summary>
            public decimal PVT_Reel
            {
                get
                {
                    if (!(MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht()))
                    {
                        return PVTTTC_Reel;
                    }
                    return PVTHT_Reel;
                }
            }
            public decimal PVTTTC_Reel
            {
                get
                {
                    return (decimal)_DetVte["pvtttc"];
                }
                internal set
                {
                    _DetVte["pvtttc"] = value;
                }
            }
            public decimal PVTHT_Reel
            {
                get
                {
                    if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                    {
                        // In HT mode the real total is the smaller of two figures in absolute
                        // value: quantity × entered unit price minus the loyalty-card discount,
                        // and the stored total minus the automatic article discount. For example,
                        // 2 × 10 − 1 = 19 against 20 − 0 = 20 gives 19.
                        if (Math.Abs(QT_Vte * PVUSaisie - RemiseCarte) > Math.Abs((decimal)_DetVte["pvtht"] - RemiseAutoArticle))
                        {
                            return (decimal)_DetVte["pvtht"] - RemiseAutoArticle;
                        }
                        else
                        {
                            return QT_Vte * PVUSaisie - RemiseCarte;
                        }
                    }
                    return (decimal)_DetVte["pvtht"];
                }
                // Setting the real HT total is ignored outside HT mode. Otherwise it adjusts the
                // unit price, re-applies the current discount ratio as a clearance, and
                // recalculates.
                set
                {
                    if (!(MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht()))
                    {
                        return;
                    }
                    if ((decimal)_DetVte["pvtht"] != value)
                    {
                        value = _RoundTruncate(value);
                        // A zero quantity is turned into 1 so that the divisions below stay
                        // defined.
                        if (QT_Vte == 0)
                        {
                            QT_Vte = 1;
                        }
                        if (!IsCritMod)
                        {
                            // For ordinary lines the unit price is replaced only when it is unset
                            // or when the new per-unit value is above PV, so lowering the total
                            // shows up as a discount rather than a new list price.
                            if ((PvUHT == 0) || (Math.Abs(value / (decimal)QT_Vte) > PV))
                            {
                                PvUHT = Math.Abs(value / (decimal)QT_Vte);
                            }
                        }
                        if (IsCritMod && PV == 0)//pour retour de Carte Prepaye
                        { 
                            PvUHT = Math.Abs(value / (decimal)QT_Vte);
                        }

                        // The stored total takes the sign of the quantity, e.g. a value of 30 with
                        // quantity -3 gives -30.
                        _DetVte["pvtht"] = Math.Abs(value)  * QT_Vte / Math.Abs(QT_Vte);

                        // SetSolde goes through the PVS setter, which rewrites pvtht from the sale
                        // price. When a discount ratio exists, the entered total is then written
                        // back so that it is not replaced by that rounded figure.
                        SetSolde(PourcentageDeRemiseArticle, StatutVte.vsNormal);

                        if (PourcentageDeRemiseArticle != 0 )
                        {
                            _DetVte["pvtht"] = Math.Abs(value) * QT_Vte / Math.Abs(QT_Vte);
                        }
                        
                        CalCulSurModification();
                    }
                }
            }
            #endregion

            #region PAMP
            /// <summary>
            /// Purchase cost of the line. Writes are accepted only when GetLigVteExterieur is true.
            /// </summary>
            public decimal? PAMP
			{
				get
				{
					return (decimal?)_DetVte["pamp"];
				}
				set
				{
					if (MetierDebit.GetLigVteExterieur())
					{
						_DetVte["pamp"] = value;
					}
				}
			}
			#endregion

			#region Maj
			public OpMaj Maj
			{
				get
				{
					return (OpMaj)_DetVte["maj"];
				}
				// Like PAMP, Maj can only be changed when GetLigVteExterieur is true, and it is
				// stored as an int.
				set 
				{
					if (MetierDebit.GetLigVteExterieur())
					{
						_DetVte["maj"] = (int)value;
					}
				}
            }
            /// <summary>
            /// Resets maj and qteres to 0 on this row. It does not copy anything itself.
            /// </summary>
            internal void Clone()
            {
				_DetVte["maj"] = 0;
                _DetVte["qteres"] = 0;
            }
            #endregion
            #region Taxe1, Taxe1_1, Taxe1_2, Taxe2
            /// <summary>
            /// Bit field of the line: bits 8–15 hold GroupeEdit, bit value 2 marks a points sale
            /// and bit value 4 marks a Freepry sale.
            /// </summary>
            int _Flag
            {
                get
                {
                    return (int)_DetVte["flag"];
                }
            }
            decimal Taxe2
            {
                get
                {
                    return (decimal)_DetVte["taxe2"];
                }
            }
            public decimal Taxe1
            {
                get
                {
                    return (decimal)_DetVte["taxe1"];
                }
                // Writes both taxe1 and taxe1_1 so that the single rate and the first rate stay
                // equal, but only when GetLigVteExterieur allows it.
                set 
                {
                    if (MetierDebit.GetLigVteExterieur())
                    {
                        _DetVte["taxe1"] = value;
                        _DetVte["taxe1_1"] = value;
                        CalCulSurModification();
                    }
                }
            }
            /// <summary>
            /// Same as the Taxe1 setter without the GetLigVteExterieur check, for use inside the
            /// assembly.
            /// </summary>
            internal void setTaxe1(decimal value)
            {
                _DetVte["taxe1"] = value;
                _DetVte["taxe1_1"] = value;
                CalCulSurModification();
            }
            public decimal Taxe1_1
            {
                get
                {
                    return (decimal)_DetVte["taxe1_1"];
                }
            }
            public decimal Taxe1_2
            {
                get
                {
                    return (decimal)_DetVte["taxe1_2"];
                }
            }
            public byte GroupeEdit
            {
                get
                {
                    // Extracts bits 8–15, e.g. flag 0x0305 gives 3.
                    return (byte)((_Flag >> 8) & 0xFF);
                }
                set
                {
                    if (GroupeEdit != value)
                    {
                        // Clears bits 8–15 and then adds the new byte, e.g. flag 0x0305 with value
                        // 7 becomes 0x0705, so the other bits are kept.
                        _DetVte["flag"] = (_Flag & ~(0x000000FF << 8)) + (value << 8);
                    }
                }
            }
            #endregion
            /// <summary>
            /// True when the line has no article code: an empty string, null, or the literal
            /// "%nil%".
            /// </summary>
            public bool IsVteRFS {
                get { 
                    return ((string)_DetVte["code"] == "" 
                        || (string)_DetVte["code"] == null 
                        || (string)_DetVte["code"] == "%nil%"); 
                } 
            }
            #region Propriété Référnecée Par en Vente
            /// <summary>
            /// True when the critmod record linked to the row carries a primary key.
            /// </summary>
            public bool IsCritMod
            {
                get
                {
                    return _DetVte.GetTable("critmod").IsPrimaryKey;
                }
            }
            /// <summary>
            /// Remembers the last status other than normal, so that GetAutoStatut can restore it. A
            /// missing value reads as normal.
            /// </summary>
            StatutVte _OldStatutVte
            {
                get
                {
                    if( _DetVte["oldstatutvte"] == null)
                        return StatutVte.vsNormal;
                    return (StatutVte)_DetVte["oldstatutvte"];
                }
                set
                {
                    _DetVte["oldstatutvte"] = value;                                        
                }
            }
            public StatutVte Statut
            {
                get 
                {
                    // Derived statuses take precedence over the stored one. A loyalty-card
                    // discount that does not push the entered total above PVT gives
                    // vsCarteFidelite, and any automatic article discount gives vsPromo_Fixe.
                    if (RemiseCarte != 0 && Math.Abs(QT_Vte * PVUSaisie - RemiseCarte) <= Math.Abs(PVT))
                    {
                        return StatutVte.vsCarteFidelite;
                    }
                    if (RemiseAutoArticle != 0)
                    {
                        return StatutVte.vsPromo_Fixe;
                    }
                    return (StatutVte)_DetVte["statutvte"]; 
                }
                set
                {
                    // The comparison uses the stored field, not the derived getter, so setting a
                    // value equal to a derived status still writes it.
                    if ( (StatutVte)_DetVte["statutvte"] != value)
                    {
                        _DetVte["statutvte"] = (int)value;
                        // A normal status never overwrites the remembered one, so a later discount
                        // can bring the earlier status back.
                        if ((StatutVte)_DetVte["statutvte"] != StatutVte.vsNormal)
                        {
                            _OldStatutVte = (StatutVte)_DetVte["statutvte"];
                        }
                       
                        resetLibelle();
                    }
                }
            }
            private void resetLibelle()
            {
                // The label is kept for loyalty-card lines and defective lines, because those
                // carry a message, and it is cleared in every other case.
                if (Statut != StatutVte.vsCarteFidelite && !Defectueux)
                    Libelle = "";
            }
            public DateTime Heure
            {
                get { return (DateTime)_DetVte["heure"]; }
                internal set { _DetVte["heure"] = value; }
            }
            #endregion
            #region Tools
            /// <summary>
            /// The row is given to both the base class and the _DetVte field, and MetierDebit gives
            /// access to the store, sale-day and parameter settings used everywhere here.
            /// </summary>
            internal DetVte(MetierDebit MetierDebit, TClassTable DetVte)
                : base(DetVte)
            {
                this.MetierDebit = MetierDebit;
                _DetVte = DetVte;
            }
            decimal _RoundTruncate(decimal valeur)
            {
                // Math.Truncate cuts toward zero, so with 2 decimals both 1.239 and -1.239 lose
                // their third digit (1.23 and -1.23).
                decimal lArrondir = (decimal)Math.Pow(10, MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                return Math.Truncate(valeur * lArrondir) / lArrondir;        
            }
            public bool IsMessageDefectueux
            {
                // A defect message is shown only when the line is defective and has a non-empty
                // label.
                get { return Libelle != "" && Defectueux; }
            }
            /// <summary>
            /// Peut contenir la prom
            /// </summary>
            public string Libelle
            {
                get { 
                    // A null label is replaced by "" in the row, so this getter never returns
                    // null.
                    if (_DetVte["libelle"] == null) 
                        _DetVte["libelle"] = "";
                    return (string)_DetVte["libelle"]; 
                }
                set { _DetVte["libelle"] = value; }
            }
            /// <summary>
            /// Sera mis en forme en ajoutant un message défecteux et sera afficher dans le ticket et le jrl
            /// </summary>
            public bool Defectueux
            {
                get { return (bool)_DetVte["defectueux"]; }
                // Changing the defect flag re-runs the label reset, which clears the label unless
                // the line is defective or under loyalty-card status.
                set { _DetVte["defectueux"] = value; resetLibelle(); }
            }
            public decimal PourcentageDeRemiseArticle
            {
                get
                {
                    // Discount fraction of the line, e.g. PV 10, quantity 3, PVT 24 gives 1 −
                    // 24/30 = 0.20. It is 0 when PV × quantity is 0, to avoid dividing by zero.
                    if (PV * QT_Vte != 0)
                        return 1 - _RoundTruncate(Math.Abs(PVT)) / Math.Abs(_RoundTruncate(PV * QT_Vte));
                    return 0;
                }
            }
            public decimal PVSD
            {
                get
                {
                    // The entered total converted to the store's second currency. It stays 0 when
                    // no such currency is set.
                    decimal lresult = 0;
                    if (MetierDebit._MetierJourneeVente.MonnaiesSDMagasin != null)
                        lresult = MetierDebit._MetierJourneeVente.MonnaiesSDMagasin.ToConvert(PVTSaisie, MetierDebit._MetierJourneeVente.MonnaiesMagasin, MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                    return lresult;
                }
            }
            public decimal P100Solde
            {
                get
                {
                    // Same ratio as PourcentageDeRemiseArticle but built from the entered unit
                    // price and entered total, e.g. 2 × 15 with PVTSaisie 24 gives 0.20.
                    if (_RoundTruncate(PVUSaisie * QT_Vte) != 0)
                        return 1 - (Math.Abs(PVTSaisie / _RoundTruncate(PVUSaisie * QT_Vte)));
                    return 0;
                }
            }
            public bool IsSoldeOrPromo
            {
                get
                {
                    // A line counts as discounted when truncated list price × quantity exceeds the
                    // stored total in absolute value, using HT or tax-inclusive fields according
                    // to the store's mode.
                    if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                    {
                        return Math.Abs(_RoundTruncate(PvUHT * QT_Vte)) > Math.Abs((decimal)_DetVte["pvtht"]);
                    }
                    else
                    {
                        return Math.Abs(_RoundTruncate(PV * QT_Vte)) > Math.Abs(PVT);
                    }
                }
            }
            public bool IsSoldeOrPromoTotal
            {
                get
                {
                    // Adds automatic article discounts, automatic RU discounts and bundle
                    // promotions to the price-based test above.
                    return IsSoldeOrPromo || RemiseAutoArticle != 0 || RemiseAutoRu != 0 || isPromoEnsemble;
                }
            }
            public decimal PVHS
            {
                get { return _RoundTruncate(QT_Vte * PVUSaisie); }
            }
            /// <summary>
            /// Sale unit price after clearance. When no pvs is stored it falls back to the list
            /// unit price of the current mode.
            /// </summary>
            public decimal PVS
            {
                get 
                {
                    if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                    {
                        return _DetVte["pvs"] == null ? PvUHT : (decimal)_DetVte["pvs"];
                    }
                    return _DetVte["pvs"] == null ? PV : (decimal)_DetVte["pvs"];
                }
                set
                {
                    if (PVS != value)
                    {
                        // The sale price is kept positive, and the sign of the total comes from
                        // the quantity.
                        _DetVte["pvs"] = Math.Abs(value);
                        if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                        {
                            _DetVte["pvtht"] = _RoundTruncate(PVS * QT_Vte);
                            // When the sale price equals the list price again, the status goes
                            // back to normal through the Statut setter, which also resets the
                            // label.
                            if (PvUHT == PVS)
                            {
                                Statut = StatutVte.vsNormal;
                            }
                        }
                        else
                        {
                            _DetVte["pvt"] = _RoundTruncate(PVS * QT_Vte);
                            if (PV == PVS)
                            {
                                Statut = StatutVte.vsNormal;
                            }
                        }
                        CalCulSurModification();
                    }
                }
            }
            /// <summary>
            /// Applies a discount fraction to a unit price. The fraction is taken in absolute value
            /// and capped at 1, so 1.5 gives a price of 0.
            /// </summary>
            public decimal GetCalculSolde(decimal Pv, decimal P100)
            {
                P100 = Math.Abs(P100);
                if (P100 > 1)
                {
                    P100 = 1;
                }

                if (P100 != 0)
                {
                    // If Pv has more decimals than TailleDecimal (its rounded formatting differs
                    // from Pv), the result is rounded to 4 decimals. Otherwise the store's
                    // clearance rounding is used, e.g. 20.00 at 0.25 gives 15.00 passed to that
                    // rounding.
                    if (Convert.ToDecimal(Pv.ToString("n" + MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal.ToString())) != Pv)
                    {
                        return Math.Round(Pv * (1 - P100), 4);
                    }
                    else
                    {
                        return MetierDebit._MetierJourneeVente.GetArrondiSolde().Round(Pv * (1 - P100), MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                    }
                }
                else
                    return Pv;
            }
            /// <summary>
            /// Sets the sale price from the entered unit price and the fraction, then chooses the
            /// status. With no explicit status a non-zero fraction uses GetAutoStatut, and a zero
            /// fraction always means normal. Promotions are revalidated last because the line total
            /// has changed.
            /// </summary>
            public void SetSolde(decimal P100, StatutVte StatutVte = StatutVte.vsNormal)
            {
                PVS = GetCalculSolde(PVUSaisie, P100);
                if (StatutVte == StatutVte.vsNormal)
                {
                    if (P100 != 0)
                        Statut = GetAutoStatut();
                    else
                        Statut = StatutVte.vsNormal;
                }
                else
                {
                    if (P100 != 0)
                        Statut = StatutVte;
                    else
                        Statut = StatutVte.vsNormal;
                    
                }
                MetierDebit.ValidePromo(false);
            }
            #region Cadeaux et CP Carte
            /// <summary>
            /// si BIT_FLAG = 2 vente en point
            /// </summary>
            public bool VenteEnPoint
            {
                // Tests the bit of value 2 in flag.
                get { return (((int)_DetVte["flag"] & 0x00000002) == 0x00000002); }
                set
                {
                    if (VenteEnPoint != value)
                    {
                        // Clears the bit of value 2 and then adds it back when true, leaving the
                        // low bits, including the Freepry bit, as they were.
                        _DetVte["flag"] = ((int)_DetVte["flag"] & 0x7FFFFFFD) + (value ? 0x00000002 : 0);
                        // Only switching on does work: points = entered unit price rounded up ×
                        // quantity, the entered total is zeroed, the status becomes loyalty card
                        // and InfoCadeaux is rebuilt. Switching off only clears the bit.
                        if (VenteEnPoint)
                        {
                            PointCadeaux = _CalculPoint(PVUSaisie) * QT_Vte;
                            PVTSaisie = 0;
                            Statut = StatutVte.vsCarteFidelite;
                            InfoCadeaux = new MetierCarteClient.InfoCadeaux();
                            InfoCadeaux.Point = PointCadeaux;
                            InfoCadeaux.code_barre = Code;
                        }
                    }
                }
            }
            /// <summary>
            /// si BIT_FLAG = 4 vente via Freepry
            /// </summary>
            public bool VenteFreepry
            {
                get { return (((int)_DetVte["flag"] & 0x00000004) == 0x00000004); }
                set
                {
                    if (VenteFreepry != value)
                    {
                        // Same clear-then-add pattern for the bit of value 4. No price or status
                        // is touched.
                        _DetVte["flag"] = ((int)_DetVte["flag"] & 0x7FFFFFFB) + (value ? 0x00000004 : 0);
                        
                    }
                }
            }
            public MetierCarteClient.InfoCadeaux InfoCadeaux
            {
                get
                {
                    return (MetierCarteClient.InfoCadeaux)_DetVte["infocadeaux"];
                }
                internal set
                {
                    _DetVte["infocadeaux"] = value;
                }
            }

            public QueVeuxTu.RetourFreepry RetourFreepry
            {
                get
                {
                    return (QueVeuxTu.RetourFreepry)_DetVte["retourfreepry"];
                }
                internal set
                {
                    _DetVte["retourfreepry"] = value;
                }
            }

            public decimal? remiseretour
            {
                get
                {
                    return (decimal?)_DetVte["remiseretour"];
                }
                internal set
                {
                    _DetVte["remiseretour"] = value;
                }
            }

            public int PointCadeaux
            {
                get
                {
                    return (int)_DetVte["pointcadeaux"];
                }
                set
                {   
                    _DetVte["pointcadeaux"] = value;
                }
            }

            /// <summary>
            /// Rounds fractional prices up, e.g. 12.30 gives 13 and 12.00 gives 12. For negatives
            /// it adds one to the truncated value, so -2.5 gives -1.
            /// </summary>
            int _CalculPoint(decimal Pv)
            {
                if (Math.Truncate(Pv) == Pv)
                    return (int)Pv;
                return (int)Math.Truncate(Pv) + 1;   
            }
            /// <summary>
            /// facteur is a percentage: 30 becomes 0.30 for SetSolde, and each action picks the
            /// status to apply. A zero factor restores the sale price to the entered unit price,
            /// except for VSD.
            /// </summary>
            public void SetSolde(int facteur, QueVeuxTu.TAction Action)
            {
                switch (Action)
                {
                    case QueVeuxTu.TAction.VSP:
                        {
                            if (facteur == 0)
                            {
                                PVS = PVUSaisie;
                            }
                            else
                            {
                                SetSolde(facteur / 100M);
                            }
                            break;
                        }
                    case QueVeuxTu.TAction.VSS:
                        {
                            if (facteur == 0)
                            {
                                PVS = PVUSaisie;
                            }
                            else
                            {
                                SetSolde(facteur / 100M, StatutVte.vsPromo_Fixe);
                            }
                            break;
                        }
                    case QueVeuxTu.TAction.VSD:
                        {
                            if (facteur == 0)
                            {
                                // For VSD a zero factor only toggles the defect flag and leaves
                                // the price alone.
                                Defectueux = !Defectueux;
                            }
                            else
                            {
                                SetSolde(facteur / 100M, StatutVte.vsPromo_Fixe);
                                // Defectueux is set after the discount, so its label reset sees
                                // the new status.
                                Defectueux = true;
                            }
                            break;
                        }
                    case QueVeuxTu.TAction.VSM:
                        {
                            if (facteur == 0)
                            {
                                PVS = PVUSaisie;
                            }
                            else
                            {
                                SetSolde(facteur / 100M, StatutVte.vsSoldeDeStock);
                            }
                            break;
                        }
                    case QueVeuxTu.TAction.VSPUBP:
                        {
                            if (facteur == 0)
                            {
                                PVS = PVUSaisie;
                            }
                            else
                            {
                                SetSolde(facteur / 100M, StatutVte.vsCarteFidelite);
                            }
                            break;
                        }
                    case QueVeuxTu.TAction.VSF:
                        {
                            if (facteur == 0)
                            {
                                PVS = PVUSaisie;
                            }
                            else
                            {
                                SetSolde(facteur / 100M, StatutVte.vsPromo_Fixe);
                            }
                            break;
                        }
                    case QueVeuxTu.TAction.VSPFL:
                        {
                            if (facteur == 0)
                            {
                                PVS = PVUSaisie;
                            }
                            else
                            {
                                SetSolde(facteur / 100M, StatutVte.vsCarteFidelite);
                            }
                            break;
                        }
                }
            }
            /// <summary>
            /// A status remembered from before a buyback wins. Otherwise a normal line becomes
            /// clearance when the sale date falls within ParamDateSoleDebut..ParamDateSoleFin
            /// (dates only, both ends included) and fixed promotion outside it. Any other current
            /// status is kept.
            /// </summary>
            private StatutVte GetAutoStatut()
            {
                if (_OldStatutVte != StatutVte.vsNormal)
                { // version rachat on remet le statut comme avant le rachat.
                    return _OldStatutVte;
                }
                else if (Statut == StatutVte.vsNormal)
                {
                    if (MetierDebit._ParamsValues.GetDateTime("ParamDateSoleDebut").Date <= MetierDebit._MetierJourneeVente.GetEntVteDateVte()
                        && MetierDebit._ParamsValues.GetDateTime("ParamDateSoleFin").Date >= MetierDebit._MetierJourneeVente.GetEntVteDateVte())
                        return StatutVte.vsSoldeDeStock;
                    return StatutVte.vsPromo_Fixe;
                }
                return Statut;
            }
            public bool IsDonneeCarteInterne
            {
                // True when prepaid-card data is attached to the line.
                get { return DonneeCartePrePayer != null; }
            }
            public DonneeCartePrePayer DonneeCartePrePayer
            {
                get { return (DonneeCartePrePayer)_DetVte["donneecarteprepayer"]; }
                internal set { _DetVte["donneecarteprepayer"] = value; }
            }
            /// <summary>
            /// With a card number, the existing card is loaded and linked only when its critmod
            /// parameter applies to this store; otherwise the result is null. Without a number,
            /// GetCPCarte builds a new card or returns the attached one.
            /// </summary>
            public MetierCPCarte CreateOrLoadCPCarte(ContexteMetier ContexteMetier, long? No_Cp_Carte)
            {
                if (No_Cp_Carte.HasValue)
                {
                    MetierCPCarte lresult = MetierCPCarte.LoadFromCPCarte(ContexteMetier, No_Cp_Carte.Value);
                    long criteremodele =(long)GetNoCritMod();
                    if (MetierDebit.MetierJourneeVente._DicCritModParam[criteremodele].IsMagasin(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin()))
                    {
                        return CPCarteInitModReg(lresult);
                    }
                    return null;
                }
                else
                {
                    return GetCPCarte();
                }
            }

            public MetierCPCarte GetCPCarte()
            {
                lock (this)
                {
                    // A card already attached to the line is returned as is, so repeated calls do
                    // not create a second payment line.
                    if (DonneeCartePrePayer != null)
                    {
                        return DonneeCartePrePayer.MetierCPCarte;
                    }
                    else if (QT_Vte > 0 && IsArticle())
                    {
                        long criteremodele = (long)GetNoCritMod();
                        if (MetierDebit.MetierJourneeVente._DicCritModParam.ContainsKey(criteremodele) &&
                            MetierDebit.MetierJourneeVente._DicCritModParam[criteremodele].IsMagasin(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin()))
                        {
                            MetierCPCarte lresult = new MetierCPCarte();
                            lresult.SetMetierCPParam(MetierDebit.MetierJourneeVente._DicCritModParam[criteremodele]);
                            lresult.SetCPCarteValeur(PVUSaisie);
                            lresult.SetCPCarteDateEmit(MetierDebit.MetierJourneeVente.GetEntVteDateVte());
                            if (MetierDebit.IsMembre())
                            {
                                lresult.SetCPCarteNoMembre(MetierDebit.MetierCarteClient.GetCarteClientNoMembre());
                            }
                            return CPCarteInitModReg(lresult);
                        }
                    }
                }
                return null;
            }
            /// <summary>
            /// Moves the card's value from the sale line to a payment line. The entered prices are
            /// zeroed, an "rpp" payment is added with Rg equal to minus the card value (a 50 card
            /// gives -50), and line, card and payment are cross-linked.
            /// </summary>
            MetierCPCarte CPCarteInitModReg(MetierCPCarte metiercpcarte)
            {
                metiercpcarte.SetCPCarteDateDepart(MetierDebit.MetierJourneeVente.GetEntVteDateVte());
                PVUSaisie = 0;
                PVTSaisie = 0;

                MetierDebit.ModReg lMdrl = MetierDebit.AddModReg("rpp", null, null, null, null);
                lMdrl.MetierCPCarte = metiercpcarte;
                DonneeCartePrePayer = new DonneeCartePrePayer(metiercpcarte, lMdrl);
                lMdrl.Rg = -metiercpcarte.GetCPCarteValeur();
                lMdrl._ModReg["detvte"] = this; 
                metiercpcarte._CPCarte["modreg"] = lMdrl;
                return metiercpcarte;
            }
            /// <summary>
            /// Three-way result: 1 when the critmod is a prepaid-card parameter for this store, 0
            /// when it belongs to another store, and -1 when the line is not a positive-quantity
            /// article or has no such parameter.
            /// </summary>
            public int IsCPCarte()
            {
                lock (this)
                {
                    if (QT_Vte > 0 && IsArticle())
                    {
                        long criteremodele = (long)GetNoCritMod();
                        if (MetierDebit.MetierJourneeVente._DicCritModParam.ContainsKey(criteremodele))
                        {
                            if (MetierDebit.MetierJourneeVente._DicCritModParam[criteremodele].IsMagasin(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin()))
                            {
                                return 1;
                            }
                            else
                            {
                                return 0;
                            }
                        }
                    }
                }
                return -1;
            }
            public int IsAchatCarte(ref int niveau)
            {
                lock (this)
                {
                    // niveau is reset to -1 first, so it stays -1 whenever the method returns -1
                    // or 0.
                    niveau = -1;
                    if (IsArticle())
                    {
                        long _Crit_Mod = (long)GetNoCritMod();
                        if (MetierDebit.MetierJourneeVente._DicCritModTypeCarteClient.ContainsKey(_Crit_Mod))
                        {
                            if (MetierDebit.MetierJourneeVente._DicCritModTypeCarteClient[_Crit_Mod].IsMagasin(MetierDebit.MetierJourneeVente.GetEntVteNoMagasin()))
                            {

                                TOptionCarte t_Option = MetierDebit.MetierJourneeVente._DicCritModTypeCarteClient[_Crit_Mod].GetOptionCarte();
                                // The level is the option slot (1–3) that holds this critmod. If
                                // no slot matches, niveau stays -1 even though 1 is returned.
                                if (t_Option.NoCritmod1 == _Crit_Mod)
                                {
                                    niveau = 1;
                                }
                                else if (t_Option.NoCritmod2 == _Crit_Mod)
                                {
                                    niveau = 2;
                                }
                                else if (t_Option.NoCritmod3 == _Crit_Mod)
                                {
                                    niveau = 3;
                                }

                                // A zero or negative quantity (return) forces level 0 after the
                                // slot lookup.
                                if (QT_Vte <= 0)
                                    niveau = 0;

                                return 1;
                            }
                            else
                                return 0;
                        }
                    }
                }
                return -1;
            }
            #endregion
            #region Solde Auto
            public bool IsSoldeAuto
            {
                get
                {
                    // A missing issoldeauto field counts as false.
                    return _DetVte["issoldeauto"] != null && (bool)_DetVte["issoldeauto"];
                }
            }
            public decimal PvSoldeAuto
            {
                get
                {
                    // A missing automatic clearance price reads as 0.
                    if (_DetVte["pvsauto"] == null)
                        return 0;
                    return (decimal)_DetVte["pvsauto"];
                }
            }
            #endregion
            #region Ajouter Enlever
            /// <summary>
            /// The order matters. The linked prepaid payment is removed first, and the audit entry
            /// is written while the row still exists, since it describes the line. The row is then
            /// removed and any linked line unlinked, and promotions and loyalty are recomputed last
            /// on the remaining lines.
            /// </summary>
            public void Remove()
            {
                if (DonneeCartePrePayer != null && DonneeCartePrePayer.ModReg != null)
                    MetierDebit._LigVte.GetTables("modreg").Remove(DonneeCartePrePayer.ModReg._ModReg);

                MetierDebit.Logs.NF525.Audit323_AnnulationArticle(MetierDebit.InfoVente().ToString(), "Suppression de : " + _FormatDescriptif(true, null));

                MetierDebit._LigVte.GetTables("detvte").Remove(_DetVte);
                if (_DetVte["ligvtelien"] != null)
                {
                    MetierDebit.RemouveNoDetVteLien((long)_DetVte["ligvtelien"]);
                }
                MetierDebit.ValidePromo(false);
                MetierDebit.AddFidelite();
            }
            /// <summary>
            /// The quantity is set through QT_Vte, then promotions are revalidated because
            /// quantity-based offers may change.
            /// </summary>
            public void SetFacteur(int Qte)
            {
                QT_Vte = Qte;
                MetierDebit.ValidePromo(false);
            }
            #endregion
            public bool IsService()
            {
                // Only critmod lines with positive quantity can be services, and only when the
                // sale day has a service manager. Everything else returns false.
                if (IsCritMod && QT_Vte > 0 && MetierDebit._MetierJourneeVente._MetierTicketServiceGestionVente != null)
                {
                    return MetierDebit._MetierJourneeVente._MetierTicketServiceGestionVente.IsService((long)GetNoCritMod());
                }
                return false;
            }
            #endregion
        }
	}
}
