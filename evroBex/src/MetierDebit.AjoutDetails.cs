/*
 * Builds and totals the detail lines of a sale. Each AddDetail overload adds a row to the "detvte"
 * table of _LigVte, wraps it in a DetVte, and sets its tax columns from a tax group. The overloads
 * differ in how they find that group and the price: by model and article, by sub-family alone, or
 * from a Freepry return. The article overload also works out automatic sale or promo prices from
 * database functions, then applies the status and quantity sign that the TAction calls for. Every
 * line added runs through Filtrage and ValidePromo. The remaining methods read the stored lines to
 * total amounts and quantities, to compute the discount base filtered by sub-family, and to spread
 * a global discount across lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RepMetier;
using RepGestionBase;
using TemplateObjet.ParamsControl;
using RepCommon;
using RepGestionSQL;
using System.Data;
using norroZo;
using norteRo.QueVeuxTu;
using norteRo.Metier.Vente;
using Filters.Extractor;
using norteRo;
using System.Windows.Forms;


namespace evroBex
{
    public partial class MetierDebit : CMetier
    {
        /// <summary>
        /// Needs either No_Critmod (model path: article, critmod, modele and vterfs are read and
        /// the tax group comes from the model) or neither, in which case the default tax group is
        /// used. Qte and Pv override the article's quantity and price. Action picks the sale or
        /// promo prices and the final status.
        /// </summary>
        private DetVte AddDetail(ContexteMetier ContexteMetier, long? No_Critmod, long? No_LibTaille, long? no_article, string Code = null, TAction Action = TAction.Vente, int Qte = 1, decimal? Pv = null)
        {
            var vt = _LigVte.GetTables("detvte").AddNewClassTable();
            long Taxe = 0;
            decimal pvsProchain = 0;
            decimal pvsAncien = 0;
            if (No_Critmod != null)
            {
                // With a size but no article, the article is found by shop, model and size,
                // keeping only codes whose type is at most 1 or at least 14. The callback runs
                // once per row, so if several articles match, the last one is kept. Code is set
                // only from the first row, lowercased, and only if the caller gave none.
                if ((No_LibTaille != null) && (no_article == null))
                {
                    ContexteMetier.SQLReader(string.Format("SELECT a.no_article, min(co.code) FROM article as a LEFT JOIN critcode AS c ON(a.no_critmod = c.no_critmod and a.no_libtaille = c.no_libtaille) LEFT JOIN code as co USING(no_code) WHERE a.no_magasin = {0} AND a.no_critmod = {1} AND a.no_libtaille = {2} and (co.type <= 1 or co.type >= 14) GROUP BY a.no_article", _MetierJourneeVente.GetEntVteNoMagasin(), No_Critmod, No_LibTaille), data =>
                    {
                        no_article = data.DataReader.GetInt64(0);

                        if (Code == null)
                            Code = data.DataReader.GetString(1).ToLower();
                    });
                }

                // If the article is still unknown, only the size under the article table is
                // loaded, so the label can still use the size.
                if (no_article != null)
                    vt.GetTable("article").Read(ContexteMetier, new ChampWhere("article", string.Format("article.no_article = {0}", no_article.Value)));
                else if (No_LibTaille != null)
                    vt.GetTable("article").GetTable("libtaille").Read(ContexteMetier, new ChampWhere("libtaille", string.Format("libtaille.no_libtaille = {0}", No_LibTaille.Value)));

                TClassTable critmod = vt.GetTable("critmod");
                critmod.Read(ContexteMetier, new ChampWhere("critmod", string.Format("critmod.no_critmod = {0}", No_Critmod)));
                TClassTable modele = critmod.GetTable("modele");
                // The model must carry no_sous_famille and no_groupe_taxe. Unboxing a null column
                // into long throws here.
                vt.GetTable("vterfs").Read(ContexteMetier, new ChampWhere("vterfs", string.Format("vterfs.no_sous_famille = {0}", (long)modele["no_sous_famille"])));
                Taxe = (long)modele["no_groupe_taxe"];

                vt["no_collection"] = (long)critmod["no_collection"];
                decimal EcoTaxe = modele["ecotaxeht"] == null ? 0.00m : (decimal)modele["ecotaxeht"];
            }
            else
            {
                // Any failure converting the configured default, including a missing or
                // non-numeric value, falls back to group 16384.
                try
                {
                    Taxe = Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.TaxeDefault);
                }
                catch
                {
                    Taxe = 16384;
                }
            }

            DetVte vte = new DetVte(this, vt);
            vte.SetVendeur(GetVendeur());

            // All five tax columns come from the same group, so the coefficients and the VAT code
            // of the line stay consistent.
            vt["taxe1"] = _MetierJourneeVente.GetTaxe(Taxe);
            vt["taxe1_1"] = _MetierJourneeVente.GetTaxe1(Taxe);
            vt["taxe1_2"] = _MetierJourneeVente.GetTaxe1_2(Taxe);
            vt["taxe2"] = _MetierJourneeVente.GetTaxe2(Taxe);
            vt["code_tva"] = _MetierJourneeVente.GetCodeTva(Taxe).ToString();


            // Starts at Qte. The Filtre and Annule actions below overwrite it with -1.
            vte.QT_Vte = Qte;

            // Resets the status and the automatic-sale flags. Only the automatic-sale block below
            // sets them back to true.
            vte.Statut = StatutVte.Inconnu;
            vte.Defectueux = false;
            vt["issoldeauto"] = false;
            vt["pvsauto"] = 0m;

            int indexCarte = -1;
            // When the new line is a card purchase, the whole ticket is filtered again and loyalty
            // is added. Otherwise only this line is filtered.
            if (vte.IsAchatCarte(ref indexCarte) != -1)
            {
                Filtrage(ContexteMetier, vte.MetierDebit.GetDetVtes());
                AddFidelite();
            }
            else
            {
                Filtrage(ContexteMetier, vte);
            }

            if (no_article != null)
            {
                vt.GetTable("article").Read(ContexteMetier, new ChampWhere("article", string.Format("article.no_article = {0}", no_article)));

                // In an HT shop the unit price comes from pvaht, with null taken as 0. Otherwise
                // it comes from pva, which must not be null because it is unboxed directly.
                if (_MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                {
                    if (vt.GetTable("article")[@"pvaht"] != null)
                    {
                        vte.PvUHT = (decimal)vt.GetTable("article")[@"pvaht"];
                    }
                    else
                    {
                        vte.PvUHT = 0;
                    }
                }
                else
                {
                    vte.PV = (decimal)vt.GetTable("article")[@"pva"];
                }

                // HasFlag means a combined Action value picks the first matching branch in this
                // order: sale, then promo, then label printing.
                if (Action.HasFlag(TAction.ValiderPrixSolde))
                {
                    pvsProchain = PVS_P(ContexteMetier, (long)no_article, false);
                    pvsAncien = PVS_A(ContexteMetier, (long)no_article, false);
                }
                else if (Action.HasFlag(TAction.ValiderPrixPromo))
                {
                    pvsProchain = PVS_P(ContexteMetier, (long)no_article, true);
                    pvsAncien = PVS_A(ContexteMetier, (long)no_article, true);
                }
                else if (Action.HasFlag(TAction.ImpressionEtiquette))
                {
                    vte.Statut = StatutVte.AucunSolde;
                    vte.PVS = 0;
                }
                else
                {
                    //le prix est en soldé ou promo si le pv saisie est inferieur à ces prix
                    decimal pvs_a = P_PVS(ContexteMetier, (long)no_article);
                    // Each automatic price is capped at the entered unit price. For example, a
                    // sale price of 30 against an entered price of 25 becomes 25.
                    if (pvs_a > vte.PVUSaisie)
                        pvs_a = vte.PVUSaisie;

                    decimal pvp_a = P_PVP(ContexteMetier, (long)no_article);
                    if (pvp_a > vte.PVUSaisie)
                        pvp_a = vte.PVUSaisie;

                    // When both a sale and a promo price apply, only the lower one is kept, and a
                    // tie goes to the sale. Example: sale 20 and promo 25 zero the promo, so the
                    // line ends up Soldé at 20.
                    if (pvs_a != decimal.Zero && pvp_a != decimal.Zero)
                    {
                        if (pvs_a <= pvp_a)
                        {
                            pvp_a = 0;
                        }
                        else
                        {
                            pvs_a = 0;
                        }
                    }

                    #region SOLDES AUTOMATIQUE
                    // issoldeauto and pvsauto record that the reduced price was applied
                    // automatically and what it was.
                    if (pvs_a != decimal.Zero)
                    {
                        vte.Statut = StatutVte.Soldé;
                        vte.PVS = pvs_a;
                        vt["issoldeauto"] = true;
                        vt["pvsauto"] = pvs_a;
                    }
                    else if (pvp_a != decimal.Zero)
                    {
                        vte.Statut = StatutVte.PromoNN;
                        vte.PVS = pvp_a;
                        vt["issoldeauto"] = true;
                        vt["pvsauto"] = pvp_a;
                    }
                    #endregion
                }
            }
            else
            {
                // A line without an article gets a status only when printing a label.
                if (Action.HasFlag(TAction.ImpressionEtiquette))
                {
                    vte.Statut = StatutVte.AucunSolde;
                    vte.PVS = 0;
                }
            }

            // A null Code stays null. Otherwise surrounding spaces are removed before storing.
            vt["code"] = Code?.Trim();

            // These values stay 0 unless Action carried ValiderPrixSolde or ValiderPrixPromo. They
            // are capped at the entered price, like the automatic prices.
            if (pvsProchain > vte.PVUSaisie)
                pvsProchain = vte.PVUSaisie;
            if (pvsAncien > vte.PVUSaisie)
                pvsAncien = vte.PVUSaisie;
            vt["pvs_p"] = pvsProchain;
            vt["pvs_a"] = pvsAncien;

            // This runs after the automatic prices were capped, so those caps used the article
            // price, not Pv.
            if (Pv != null)
            {
                //Verifie si on est en pvht
                if (_MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                {
                    vte.PvUHT = (decimal)Pv;
                }
                else
                {
                    vte.PV = (decimal)Pv;
                }
            }

            vt["heure"] = DateTime.UtcNow;

            vte.GroupeEdit = _GroupeEdit;
            // Exact comparison: a combined Action value matches no case, and then only the steps
            // above apply. The Filtre, Annule and FiltreVenteEnPoint cases set the quantity to -1.
            switch (Action)
            {
                case TAction.FiltreNormal:
                    {
                        vte.QT_Vte = -1;
                        break;
                    }
                case TAction.ValiderPrixSolde:
                    {
                        // An existing reduced price is kept. Otherwise the Valider cases try the
                        // next sale price first and then the previous one, while the Filtre cases
                        // below try the previous price first.
                        if (!vte.IsSoldeOrPromo)
                        {
                            if (pvsProchain != decimal.Zero)
                                vte.PVS = pvsProchain;
                            else if (pvsAncien != decimal.Zero)
                                vte.PVS = pvsAncien;
                        }
                        vte.Statut = StatutVte.Soldé;
                        break;
                    }
                case TAction.FiltreSolde:
                    {
                        if (!vte.IsSoldeOrPromo)
                        {
                            if (pvsAncien != decimal.Zero)
                                vte.PVS = pvsAncien;
                            else if (pvsProchain != decimal.Zero)
                                vte.PVS = pvsProchain;
                        }
                        vte.QT_Vte = -1;
                        vte.Statut = StatutVte.Soldé;
                        break;
                    }
                case TAction.ValiderPrixPromo:
                    {
                        if (!vte.IsSoldeOrPromo)
                        {
                            if (pvsProchain != decimal.Zero)
                                vte.PVS = pvsProchain;
                            else if (pvsAncien != decimal.Zero)
                                vte.PVS = pvsAncien;
                        }
                        vte.Statut = StatutVte.PromoNN;
                        break;
                    }
                case TAction.FiltrePromo:
                    {
                        if (!vte.IsSoldeOrPromo)
                        {
                            if (pvsAncien != decimal.Zero)
                                vte.PVS = pvsAncien;
                            else if (pvsProchain != decimal.Zero)
                                vte.PVS = pvsProchain;
                        }
                        vte.QT_Vte = -1;
                        vte.Statut = StatutVte.PromoNN;
                        break;
                    }
                case TAction.FiltreNormalDefectueux:
                    {
                        vte.QT_Vte = -1;
                        vte.Defectueux = true;
                        break;
                    }
                case TAction.FiltreSoldeDefectueux:
                    {
                        if (!vte.IsSoldeOrPromo)
                        {
                            if (pvsAncien != decimal.Zero)
                                vte.PVS = pvsAncien;
                            else if (pvsProchain != decimal.Zero)
                                vte.PVS = pvsProchain;
                        }
                        vte.QT_Vte = -1;
                        vte.Statut = StatutVte.Soldé;
                        vte.Defectueux = true;
                        break;
                    }
                case TAction.FiltrePromoDefectueux:
                    {
                        if (!vte.IsSoldeOrPromo)
                        {
                            if (pvsAncien != decimal.Zero)
                                vte.PVS = pvsAncien;
                            else if (pvsProchain != decimal.Zero)
                                vte.PVS = pvsProchain;
                        }
                        vte.QT_Vte = -1;
                        vte.Statut = StatutVte.PromoNN;
                        vte.Defectueux = true;
                        break;
                    }
                case TAction.ValiderPrixNormal:
                    {
                        vte.Statut = StatutVte.AucunSolde;
                        break;
                    }
                case TAction.Annule:
                    {
                        vte.QT_Vte = -1;
                        vte.Statut = StatutVte.AucunSolde;
                        break;
                    }
                case TAction.AnnuleDefectueux:
                    {
                        vte.QT_Vte = -1;
                        vte.Statut = StatutVte.AucunSolde;
                        vte.Defectueux = true;
                        break;
                    }
                case TAction.VenteEnPoint:
                    {
                        vte.VenteEnPoint = true;
                        break;
                    }
                case TAction.FiltreVenteEnPoint:
                    {
                        vte.QT_Vte = -1;
                        vte.VenteEnPoint = true;
                        break;
                    }
            }

            // The label is set after status and prices, then promotions are checked again across
            // the ticket.
            vte._AffecteLibelleProduit(ContexteMetier, null);
            ValidePromo();
            return vte;
        }

        /// <summary>
        /// Normalizes rf.Code in place, for example " 00AB12 " becomes "ab12". If a line with that
        /// code already exists, it is returned unchanged and nothing is added.
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, RetourFreepry rf)
        {
            rf.Code = rf.Code.Trim().ToLower().TrimStart('0');
            foreach (DetVte _dv in GetDetVtes())
            {
                if (_dv.Code == rf.Code)
                {
                    return _dv;
                }
            }

            // Adds a line with quantity 1 and the TTC price, classified under the return's
            // sub-family.
            DetVte dv = AddDetail(ContexteMetier, rf.No_Classification, 1, rf.PvTTC, rf.Code, rf.Libelle);
            // pamp is MontantCh without its tax share. With MontantCh 120 and Taxe1 1.2: 120 -
            // round(120 × 0.2 / 1.2, 2) = 100.
            dv._DetVte["pamp"] = rf.MontantCh - System.Math.Round(rf.MontantCh * (dv.Taxe1 - 1) / dv.Taxe1, 2);
            dv.RetourFreepry = rf; dv.VenteFreepry = true;
            return dv;
        }


        /// <summary>
        /// Adds a line with no article: the tax group comes from the sub-family, and the price,
        /// code, label and purchase price come straight from the arguments.
        /// </summary>
        public DetVte AddDetail(ContexteMetier ContexteMetier, long? No_Sous_Famille, int Qte = 1, decimal? Pv = null, string code = null, string libelle = null, decimal? pa = null)
        {
            var vt = _LigVte.GetTables("detvte").AddNewClassTable();

            long? Taxe = null;
            if (No_Sous_Famille != null)
            {
                vt.GetTable("vterfs").Read(ContexteMetier, new ChampWhere("vterfs", string.Format("vterfs.no_sous_famille = {0}", No_Sous_Famille)));
                // A sub-family that is unknown or has no tax group leaves Taxe null, which leads
                // to the default below.
                Taxe = (long?)vt.GetTable("vterfs")["no_groupe_taxe"];
            }

            if (Taxe == null)
            {
                try
                {
                    Taxe = Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.TaxeDefault);
                }
                catch
                {
                    Taxe = 16384;
                }
            }

            DetVte vte = new DetVte(this, vt);
            vte.SetVendeur(GetVendeur());
            vt["taxe1"] = _MetierJourneeVente.GetTaxe((long)Taxe);
            vt["taxe1_1"] = _MetierJourneeVente.GetTaxe1((long)Taxe);
            vt["taxe1_2"] = _MetierJourneeVente.GetTaxe1_2((long)Taxe);
            vt["taxe2"] = _MetierJourneeVente.GetTaxe2((long)Taxe);
            vt["code_tva"] = _MetierJourneeVente.GetCodeTva((long)Taxe).ToString();

            vte.QT_Vte = Qte;
            // Sets the entered price directly, whatever the shop's HT or TTC mode.
            if (Pv != null)
            {
                vte.PVUSaisie = (decimal)Pv;
            }
            vte.Statut = StatutVte.Inconnu;
            vte.Defectueux = false;
            vt["issoldeauto"] = false;
            vt["pvsauto"] = 0m;

            // An empty code is stored as null, so it matches the other overload, which never
            // stores an empty code.
            if (code == "") code = null;
            vt["code"] = code;
            // Null here, whereas the article overload always writes numbers, 0 included.
            vt["pvs_p"] = null;
            vt["pvs_a"] = null;
            if (pa != null)
            {
                vt["pa"] = pa;
            }

            // Unlike the article overload, filtering runs after the label and ValidePromo.
            vte.GroupeEdit = _GroupeEdit;
            vte._AffecteLibelleProduit(ContexteMetier, libelle);
            ValidePromo();
            Filtrage(ContexteMetier, vte);
            return vte;
        }

        /// <summary>
        /// Asks the database function returnprochainsolde for the article at the sale date. Promo
        /// flips the two flags: false means sale prices only, true means promo prices only. Returns
        /// 0 when no row is read.
        /// </summary>
        private decimal PVS_P(ContexteMetier ContexteMetier, long no_article, bool Promo, bool ReadFull = false)
        {
            var sql =
                $@"SELECT returnprochainsolde({no_article}, '{StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}' :: date, { !Promo}, {Promo}, {ReadFull}, true)";
            decimal pvs = 0;
            ContexteMetier.SQLReader(sql, data => pvs = data.DataReader.GetDecimal(0));

            return pvs;
        }

        /// <summary>
        /// Same call pattern as PVS_P, using returnanciensolde.
        /// </summary>
        private decimal PVS_A(ContexteMetier ContexteMetier, long no_article, bool Promo, bool ReadFull = false)
        {
            var sql =
                $@"SELECT returnanciensolde({no_article}, '{StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}' :: date, { !Promo}, {Promo}, {ReadFull}, true)";
            
            decimal pvs = 0;
            ContexteMetier.SQLReader(sql, data => pvs = data.DataReader.GetDecimal(0));

            return pvs;
        }

        /// <summary>
        /// returnsolde with the flags true,false selects sale pricing. P_PVP passes false,true for
        /// promo pricing.
        /// </summary>
        private decimal P_PVS(ContexteMetier ContexteMetier, long no_article, bool ReadFull = false)
        {
            var sql = $@"SELECT returnsolde({no_article}, '{StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}' :: date, true, false, {ReadFull}, true, '')";
            decimal pvs = 0;
            ContexteMetier.SQLReader(sql, data => pvs = data.DataReader.GetDecimal(0));

            return pvs;
        }

        private decimal P_PVP(ContexteMetier ContexteMetier, long no_article, bool ReadFull = false)
        {
            var sql = $@"SELECT returnsolde({no_article}, '{StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte())}' :: date, false, true, {ReadFull}, true, '')";
            decimal pvs = 0;
            ContexteMetier.SQLReader(sql, data => pvs = data.DataReader.GetDecimal(0));

            return pvs;
        }

        /// <summary>
        /// Sums the line totals. Lines with quantity -1 lower the total.
        /// </summary>
        public decimal GetTotalDetail()
        {
            decimal tot = 0;
            foreach (DetVte det in GetDetVtes())
            {
                tot += det.PVT;
            }
            return tot;
        }
        /// <summary>
        /// Total des détails : en enlevant les soldes et promotion
        /// </summary>
        /// <returns></returns>
        public decimal GetTotalDetailRB(bool RF)
        {
            // When set, sale, promo and grouped-promo lines are left out of the discount base.
            // With RF and ParamsSeuilRbRF both on, they are counted again.
            bool resetperso = _MetierJourneeVente._ParamsValues.GetBool("ParamsSeuilRbHorsSolde");
            if (RF && _MetierJourneeVente._ParamsValues.GetBool("ParamsSeuilRbRF"))
            {
                resetperso = false;
            }

            decimal total = 0;
            // Each counted line adds PVT minus its automatic article and RU discounts. A null
            // sub-family is matched as "0".
            if (_MetierJourneeVente.filterRB != null)
            { 
                // If filterRB exists but has no RFS filter, nothing is summed and the total stays
                // 0.
                Filter fil = _MetierJourneeVente.filterRB.GetRawFilter("RFS");
                if (fil != null)
                {
                // In inclusion mode, lines whose sub-family is listed are skipped. In the other
                // mode, only listed sub-families count.
                if (fil.SaveMode == Filter.FilterMode.MODE_INCLUSION)
                    {

                        foreach (DetVte det in GetDetVtes())
                        {
                        if (!resetperso || (!det.isPromoEnsemble && !det.IsSoldeOrPromo))
                            {               
                                if (!fil.Datas.Keys.Contains((det.GetNoSousFamille() ?? 0).ToString()))
                                {
                                total += det.PVT - det.RemiseAutoArticle - det.RemiseAutoRu;
                                }
                            }
                    }

                }
                else
                {
                    foreach (DetVte det in GetDetVtes())
                    {
                        if (!resetperso ||( !det.isPromoEnsemble && !det.IsSoldeOrPromo))
                        {
                                if (fil.Datas.Keys.Contains((det.GetNoSousFamille() ?? 0).ToString()))
                                {
                                total += det.PVT - det.RemiseAutoArticle - det.RemiseAutoRu;
                                }
                        }
                    }

                }
            }
        }
            else
            {
                foreach (DetVte det in GetDetVtes())
                {
                    if (!resetperso || (!det.isPromoEnsemble && !det.IsSoldeOrPromo))
                    {
                        total += det.PVT - det.RemiseAutoArticle - det.RemiseAutoRu;
                    }
                }
            }
            return total;
        }

        /// <summary>
        /// Returns with -1 subtract, so a sale line and its return cancel out.
        /// </summary>
        public int GetTotalArticle()
        {
            int tot = 0;

            foreach (DetVte det in GetDetVtes())
            {
                tot += det.QT_Vte;
            }

            return tot;
        }


        #region Cadeaux

        /// <summary>
        /// Permet après une modification de la qte de detail de supprimer le type d'historique cadeau
        /// </summary>
        private void ResetCadeaux()
        {
            //remove detail cadeaux
            foreach (DetVte detail in GetDetVtes())
            {
                // Lines with gift information are removed, and the gift payment's link to them is
                // cleared.
                if (detail.InfoCadeaux != null)
                    detail.Remove();
            }

            ModReg ri = RechercherReg(ComportementReglement.Cadeau);
            if (ri != null)
                ri.InfoCadeaux = null;
        }
        #endregion

        /// <summary>
        /// Only runs on a sale being created and not cancelled. Both the RE share and the global
        /// discount are computed again from scratch each call.
        /// </summary>
        public void Calcule_Remise_Article(bool sansRF = false)
        {
            if (!IsCreation() || _Annulation)
                return;

            int vBdd_LocalComportement_TailleDecimal = _MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal;

            // With sansRF, the "rf" payment is passed to RechercherRemise. Otherwise null is
            // passed.
            decimal remise = RechercherRemise(sansRF ? RechercherReg("rf") : null);            

            foreach (DetVte det in GetDetVtes())
            {
                det.RemiseRE = 0;

                // A zero-value line has all its discounts cleared.
                if (det.PVT == 0)
                {
                    det.RemiseAutoRu = 0;
                    det.RemiseTTC = 0;
                    det.RemiseRE = 0;
                }
            }

            foreach (ModReg _mr in GetModRegs(true))
            {
                var _met = _mr.GetMetierRetourBon();
                // Only manual discounts, or bon returns that are both "plus cher" and carry a
                // percentage, are spread over their own lines.
                if (!_mr.IsRemiseManuel && (_met == null || !_met.GetBonPlusCher() || !_met.GetBonP100().HasValue))
                    continue;
                if (_mr.DetVtes != null)
                    _RepartitionRE(_mr.RgSaisie, _mr.DetVtes);
            }

            // With no global discount, each line's discount is just its RU and RE parts.
            if (remise == 0)
            {
                foreach (DetVte det in GetDetVtes())
                {
                    det.RemiseTTC = det.RemiseAutoRu + det.RemiseRE;
                }
            }
            else
            {
                decimal totalPV = 0;
                List<DetVte> listeDetail = new List<DetVte>();

                foreach (DetVte dv in GetDetVtes())
                {
                    totalPV += dv.PVT;
                    listeDetail.Add(dv);
                }

                // Example: a discount of 10 on lines of 30 and 70 gives a rate of 0.1. Lines are
                // sorted by absolute PVT, so the 30 line gets 3 and the largest line takes the
                // rest, 7. Rounding gaps therefore always land on the last line.
                decimal taux;
                if (totalPV != 0)
                    taux = remise/totalPV;
                else
                    taux = 0;

                {
                    decimal totPrRemise = 0;

                    listeDetail.Sort((x1, x2) => System.Math.Abs(x1.PVT).CompareTo(System.Math.Abs(x2.PVT)));
                    foreach (DetVte d in listeDetail)
                    {
                        // The line is compared by reference with the last one in the sorted list.
                        if (d != listeDetail[listeDetail.Count - 1])
                        {
                            d.RemiseTTC = System.Math.Round(d.PVT*taux, vBdd_LocalComportement_TailleDecimal);
                            totPrRemise += d.RemiseTTC;
                            d.RemiseTTC = d.RemiseTTC + d.RemiseAutoRu + d.RemiseRE;
                        }
                        else
                        {
                            d.RemiseTTC = remise - totPrRemise;
                            d.RemiseTTC = d.RemiseTTC + d.RemiseAutoRu + d.RemiseRE;
                        }
                    }
                }  
            }
        }

        /// <summary>
        /// Article and TTC discounts as a percentage of PV times quantity. Example: 20 against 200
        /// gives 10. An empty or zero total returns 0.
        /// </summary>
        public decimal PourcentageRemiseTotal()
        {
            // Remise normal
            decimal remiseT = 0;

            // Prix total
            decimal totalPV = 0;

            // Obtiens le prix en total de la vente
            foreach (DetVte dv in GetDetVtes())
            {
                totalPV += (dv.PV * dv.QT_Vte);
                remiseT += dv.RemiseArtTTC + dv.RemiseTTC;                
            }

            // Vérifie qu'on n'as pas deux 0
            if(totalPV != 0)
            {
                return (remiseT / totalPV) * 100;
            }
            else
            {
                return 0;
            }           
        }

        /// <summary>
        /// Permet de récupéré les bon utilisé en démat ou les listés lors de l'init Double validation
        /// </summary>
        public List<MetierBon> Listbon
        {
            get { return _Listbon; }
        }


        /// <summary>
        /// Permet de récupéré les services souscrits
        /// </summary>
        public List<MetierSuiviService> ListSuiviService
        {
            get { return _ListSuiviService; }
        }

        public TypeVenteInternet? TypeVenteInternet
        {
            get
            {
                // The column holds the enum's integer. Null maps to null in both directions, and
                // the setter writes straight to the sale row.
                var f = (int?)_LigVte["typeventeinternet"];
                return f == null ? (TypeVenteInternet?)null : (TypeVenteInternet)f;
            }
            set
            {
                _LigVte["typeventeinternet"] = value == null ? (int?)null : (int)value;
            }
        }

    }
}
