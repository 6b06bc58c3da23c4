/*
 * Works out the loyalty result of a sale, loads the gifts a customer card can redeem, and wraps
 * one payment line of that sale. StandardIFid reads the sale lines and card settings of a
 * MetierDebit, updates the sale's loyalty counters and returns the card-update instructions. Gift
 * lists are built from the card type's amount, percentage and article selectors, then cached on
 * the card. ModReg keeps its values, including its event handlers and a reentry flag, in the
 * TClassTable row it wraps, so every wrapper built on the same row shares that state. Reading Rg
 * fires the EvRg handlers, which is why TagValide, InfoCadeaux and RgSaisie refresh the line
 * through it. Writing Rg applies store-specific rounding or stamp duty and then updates loyalty.
 */
using norteRo.QueVeuxTu;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using TemplateObjet.API;
using System.Text;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using RepCommon;
using norroZo;
using System.Linq.Expressions;
using Filters;
using PlugIns;
using norteRo;
using norteRo.Metier.Vente;
using ralrifen_Clients;

namespace evroBex
{
    /// <summary>
    /// C'est le Metier de la vente (qui est connu et stocké par le MetierJourneeVente )
    /// Spécialisation du métier de caisse pour le produit vente, chargé de gérer les informations des articles et des chaînes
    /// </summary>
    public partial class MetierDebit : CMetier
    {
        /// <summary>
        /// Comportement standard de calcul des cadeaux et création des instructions de modification des fiches clients
        /// </summary>
        internal partial class StandardIFid : IFid
        {
            /// <summary>
            /// Calcul de la position fidelité d'une vente
            /// </summary>
            /// <param name="MetierDebit"> Le metier vente à traiter pour le calcule fidelité</param>
            /// <returns> Les instructions de mise à jour de la carte client </returns>
            public Instructions FinFidelite(MetierDebit MetierDebit)
            {
                // Returned to the caller, and holds at most one instruction. It stays empty when
                // no valid card is processed or when card updates are off for the sales day.
                Instructions ret = new Instructions();

                // Units bought and units returned are counted separately, so a cancellation can
                // report the returned units instead of the bought ones.
                int SommeQte = 0, SommeQteRETOUR = 0;
                decimal totalvte;
                totalvte = 0;
                // Every detail line is visited. A line with zero quantity adds nothing to either
                // count but still adds its price to the total.
                foreach (TClassTable ligvte in MetierDebit._LigVte.GetTables("detvte"))
                {
                    DetVte Det = new DetVte(MetierDebit, ligvte);
                    if (Det.QT_Vte > 0)
                    {
                        // A line with IsCritMod and a SystemeMetrique other than Aucun counts as
                        // one article whatever its quantity. For example, an ordinary line of 3
                        // adds 3, while such a line with quantity 2 adds only 1. Lines without
                        // IsCritMod always add their quantity.
                        if (Det.IsCritMod)
                        {
                            if (Det.SystemeMetrique != SystemeMetrique.Aucun)
                                SommeQte ++;
                            else
                                SommeQte += Det.QT_Vte;
                        }
                        else
                            SommeQte += Det.QT_Vte;
                    }
                    else if (Det.QT_Vte < 0)
                    {
                        // Returns follow the same rule with a negative sign: a measured return
                        // line subtracts exactly 1, and any other return line subtracts its full
                        // (negative) quantity.
                        if (Det.IsCritMod)
                        {
                            if (Det.SystemeMetrique != SystemeMetrique.Aucun)
                                SommeQteRETOUR--;
                            else
                                SommeQteRETOUR += Det.QT_Vte;
                        }
                        else
                            SommeQteRETOUR += Det.QT_Vte;
                    }

                    // The total is net of both automatic discounts and includes return lines. A
                    // purchase line worth 50 and a return line worth -20 therefore give 30.
                    totalvte += Det.PVT - Det.RemiseAutoArticle - Det.RemiseAutoRu;

                }

                // Set only when the card branch runs. It decides whether the counters are zeroed
                // at the end, so a card that IsCarteValide rejects is treated like no card at all.
                bool TraiteCarte = false;
                if (MetierDebit.IsCarte() && MetierDebit.IsCarteValide())
                {
                    TraiteCarte = true;
                    // The card options read here drive the validity-date rules further down.
                    TOptionCarte TOCarte = MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionCarte();

                    // Préparation de l'instruction de modification de la position fidélité de la fiche client
                    InstMajCarte Inst = new InstMajCarte(MetierDebit.MetierCarteClient.GetCarteClientNoCarte()?.ToString());
                    // The instruction carries whether the card record must be left unchanged,
                    // taken from the sales day's MajCarte setting.
                    Inst.SansMiseAJour = !MetierDebit.MetierJourneeVente.MajCarte;

                    // A missing autoannulation value counts as a normal sale. Only an explicit
                    // true takes the cancellation branch, which neither spends points nor updates
                    // soldepoint.
                    if (MetierDebit._LigVte["autoannulation"] == null || !(bool)MetierDebit._LigVte["autoannulation"])
                    {
                        if (MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte == TypeCarte.Point)
                        {
                            //On retire au solde actuel les point utilisé sur la vente
                            int NbPointUse = MetierDebit.GetTotalPointUse();
                            // With ResetPoint on and at least one point spent, GetTotalPoint is
                            // taken off N_PointFull; otherwise only the spent points are. Example:
                            // N_PointFull 120, 30 points used, GetTotalPoint 100 gives 20 with
                            // reset and 90 without.
                            if (MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionPoint().ResetPoint && NbPointUse > 0)
                                MetierDebit.SetNPoint(MetierDebit.N_PointFull - MetierDebit.GetTotalPoint());
                            else
                                MetierDebit.SetNPoint(MetierDebit.N_PointFull - NbPointUse);
                        }

                        // A normal sale counts one visit and the units bought.
                        Inst.TotalArticle = SommeQte;
                        Inst.TotalPassage = 1;
                    }
                    else
                    {
                        // A cancellation removes one visit and reports the returned units, which
                        // are zero or negative.
                        Inst.TotalArticle = SommeQteRETOUR;
                        Inst.TotalPassage = -1;
                    }


                    // The net total goes out in both cases, so for a cancellation it is normally
                    // negative.
                    Inst.TotalVente = totalvte;

                    Inst.ModeBonus = 0;
                    // IsFidActive is tried first, so when both states could hold, the active-bonus
                    // branch wins.
                    decimal Param = 0;
                    if (MetierDebit.IsFidActive(ref Param))
                    {
                        // Active bonus: the current counters are sent and CptBonus 1 marks the
                        // bonus as used on this sale.
                        Inst.N_Point = MetierDebit.N_Point;
                        Inst.N_Passage = MetierDebit.N_Passage;
                        Inst.N_Article = MetierDebit.N_Article;
                        Inst.Vente = MetierDebit.Vente;
                        Inst.CptBonus = 1;
                        Inst.MontantCadeaux = MetierDebit.MontantCadeaux;
                    }
                    else if (MetierDebit.IsFidDesActive(ref Param))
                    {
                        // Deactivated bonus: the Tmp snapshots replace passages, articles, sales
                        // amount and gift amount, while points stay current. The same snapshots
                        // are written back onto MetierDebit so its state matches what the card
                        // receives.
                        Inst.N_Point = MetierDebit.N_Point;
                        Inst.N_Passage = MetierDebit.TmpN_Passage;
                        Inst.N_Article = MetierDebit.TmpN_Article;
                        Inst.Vente = MetierDebit.TmpVente;
                        Inst.MontantCadeaux = MetierDebit.TmpMontantCadeaux;
                        Inst.CptBonus = 0;

                        // Dans le cas de la désactivation du bonus on recrédite alors le client
                        MetierDebit.N_Passage = MetierDebit.TmpN_Passage;
                        MetierDebit.N_Article = MetierDebit.TmpN_Article;
                        MetierDebit.Vente = MetierDebit.TmpVente;
                        MetierDebit.MontantCadeaux = MetierDebit.TmpMontantCadeaux;
                    }
                    else
                    {
                        // Neither state: the current counters are sent with no bonus counted.
                        Inst.N_Point = MetierDebit.N_Point;
                        Inst.N_Passage = MetierDebit.N_Passage;
                        Inst.N_Article = MetierDebit.N_Article;
                        Inst.Vente = MetierDebit.Vente;
                        Inst.MontantCadeaux = MetierDebit.MontantCadeaux;
                        Inst.CptBonus = 0;
                    }

                    // The sale date comes from the sales day's header, not from the clock.
                    Inst.Date_Vte = MetierDebit._MetierJourneeVente.GetEntVteDateVte();

                    TPoint TOPoint = MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionPoint();

                    // The floating-point settings are copied only when the card type has point
                    // options. Otherwise the instruction keeps its defaults.
                    if (TOPoint != null)
                    {
                        Inst.PointFlottant = TOPoint.PointFlottant;
                        Inst.NMoisPointFlottant = TOPoint.NMoisPointFlottant;
                    }

                    // Frontiere validity always asks for a change of NbJour days from a non-fixed
                    // date, passing on the card's own Reset flag.
                    if (TOCarte.Validite == Validite.Frontiere)
                    {
                        Inst.ModifDateValidite = true;
                        Inst.NBJour = TOCarte.NbJour;
                        Inst.IsDateFix = false;
                        Inst.Reset = MetierDebit.MetierCarteClient.Reset;
                    }
                    else if (TOCarte.Validite == Validite.Periode && TOCarte.AutoModifValidite && MetierDebit.MetierCarteClient.Reset)
                    {
                        // Periode validity changes only when automatic change is on and the card
                        // is reset. The fixed date is the card's stored validity date when it has
                        // one, and Reset is forced true.
                        Inst.ModifDateValidite = true;
                        Inst.IsDateFix = true;
                        if (MetierDebit.MetierCarteClient.GetMetaCarteDateValidite() != null)
                            Inst.DateFix = MetierDebit.MetierCarteClient.GetMetaCarteDateValidite().Value;
                        Inst.Reset = true;
                    }
                    else if (TOCarte.Validite == Validite.Duree && TOCarte.AutoModifValidite && MetierDebit.MetierCarteClient.Reset)
                    {
                        // Duree validity, under the same conditions, moves by NbJour days from a
                        // non-fixed date. DateFix is still filled from the stored validity date
                        // when present.
                        Inst.ModifDateValidite = true;
                        Inst.NBJour = TOCarte.NbJour;
                        Inst.IsDateFix = false;
                        if (MetierDebit.MetierCarteClient.GetMetaCarteDateValidite() != null)
                            Inst.DateFix = MetierDebit.MetierCarteClient.GetMetaCarteDateValidite().Value;
                        Inst.Reset = MetierDebit.MetierCarteClient.Reset;
                    }

                    // The instruction is returned only when card updates are enabled for the day.
                    // The counters already written onto MetierDebit above stay there either way.
                    if (MetierDebit.MetierJourneeVente.MajCarte)
                        ret.Add(Inst);

                    // After a normal sale, the sale's soldepoint becomes the card's stored points
                    // plus this sale's N_PointFull. A cancellation leaves soldepoint untouched.
                    if (MetierDebit._LigVte["autoannulation"] == null || !(bool)MetierDebit._LigVte["autoannulation"])
                        MetierDebit._LigVte["soldepoint"] = MetierDebit.MetierCarteClient.GetMetaCarteNPoint() + MetierDebit.N_PointFull;
                }


                // This also covers a card that is present but rejected by IsCarteValide. All five
                // counters and the shown point balance go to zero, and no instruction is returned.
                if (!TraiteCarte) // il n'y a pas de carte on calcule les chiffres dans le cas de vente non fidélité
                {
                    MetierDebit.N_Point = 0;
                    MetierDebit.N_Passage = 0;
                    MetierDebit.N_Article = 0;
                    MetierDebit.Vente = 0;
                    MetierDebit.MontantCadeaux = 0;
                    MetierDebit._LigVte["soldepoint"] = 0;
                }

                return ret;
            }

            int _MinPoint = int.MaxValue;

            /// <summary>
            /// Returns the gifts of the current card, optionally limited to those affordable with
            /// Point. The list is cached on MetierCarteClient.Cadeaux.
            /// </summary>
            internal List<MetierCarteClient.InfoCadeaux> LoadCadeaux(ContexteMetier ContexteMetier, MetierDebit MetierDebit, int? Point = null)
            {
                // With no card there is nothing to load, so a fresh empty list is returned and
                // nothing is cached.
                if (MetierDebit.MetierCarteClient == null)
                    return new List<MetierCarteClient.InfoCadeaux>();

                // The list is built through _LoadCadeaux only while the card's IsCadeaux is false.
                // Otherwise the cached Cadeaux list is reused as is.
                if (!MetierDebit.MetierCarteClient.IsCadeaux)
                    MetierDebit.MetierCarteClient.Cadeaux = _LoadCadeaux(ContexteMetier, MetierDebit);

                // Without a point limit, the cached list instance itself is returned, so any
                // change made by the caller also changes the card's list.
                if (Point == null)
                    return MetierDebit.MetierCarteClient.Cadeaux;

                List<MetierCarteClient.InfoCadeaux> cadeaux = new List<MetierCarteClient.InfoCadeaux>();

                foreach(var c in MetierDebit.MetierCarteClient.Cadeaux)
                {
                    // Gifts costing at most the given points are kept, in cache order. For
                    // example, with 100 points, gifts at 50 and 100 stay and one at 150 is
                    // dropped.
                    if(c.Point <= Point.Value)
                        cadeaux.Add(c);
                }

                return cadeaux;
            }

            /// <summary>
            /// Chargement des cadeaux du paramétrage de la carte client courante
            /// </summary>
            /// <param name="ContexteMetier"> Contexte metier courant dans lequel est effectué l'appel </param>
            /// <param name="MetierDebit"> Métier débit à traiter</param>
            /// <returns>Chargement de la liste des cadeaux </returns>
            private List<ralrifen_Clients.MetierCarteClient.InfoCadeaux> _LoadCadeaux(ContexteMetier ContexteMetier, MetierDebit MetierDebit)
            {
                // Création liste des cadeaux
                List<ralrifen_Clients.MetierCarteClient.InfoCadeaux> cadeaux = new List<ralrifen_Clients.MetierCarteClient.InfoCadeaux>();
                // Only the Fidelite and Point card actions can enable article gifts. Any other
                // ActionCarte leaves both the flag and the list empty.
                bool isCadeau = false;
                // Chargement des cadeaux / montant / pourcentage 
                switch (MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte)
                {
                    case ralrifen_Clients.TypeCarte.Fidelite:
                        TDeclancheur DLeclancheur = MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionFidelite();
                        isCadeau = DLeclancheur.Cadeau;
                        break;
                    case ralrifen_Clients.TypeCarte.Point:

                        TPoint PPoint = MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionPoint();
                        isCadeau = PPoint.Cadeau;
                        if (PPoint.Montant)
                        {
                            // Each ListMontant entry is read as [amount, points]. The point cost
                            // is cast to int, dropping any decimals, so [10, 250] becomes a 10
                            // amount gift costing 250 points.
                            foreach (List<decimal> Montant in PPoint.ListMontant)
                            {
                                MetierCarteClient.InfoCadeaux co = new MetierCarteClient.InfoCadeaux();
                                co.Montant = Montant[0];
                                co.Point = (int)Montant[1];
                                co.cheque = PPoint.Cheque;
                                cadeaux.Add(co);
                            }
                        }
                        if (PPoint.Pourcentage)
                        {
                            // Percentage gifts use the same layout, [percentage, points]. Like
                            // amounts, they are added even when article gifts are off.
                            foreach (List<decimal> Pourcentage in PPoint.ListPourcentage)
                            {
                                ralrifen_Clients.MetierCarteClient.InfoCadeaux co = new ralrifen_Clients.MetierCarteClient.InfoCadeaux();
                                co.Pourcentage = Pourcentage[0];
                                co.Point = (int)Pourcentage[1];
                                co.cheque = PPoint.Cheque;
                                cadeaux.Add(co);
                            }
                        }
                        break;
                }

                /* Chargement des cadeaux
                 * Selecteur est un formaté!!!
                 * %Variété%_%Nom%, description_etage1
                 * %SelcteurC1% | %SelcteurC2% | %SelcteurA1% | %SelcteurA2%
                 */
                if (isCadeau)
                {
                    // Built as a UNION of one select per eligible selector. It stays empty when no
                    // selector applies, and then no query runs.
                    string sql = "";

                    // One filter component serves every selector; only its XMLFilter changes on
                    // each pass of the loop.
                    UserFilterComponent UFC = ContexteMetier.CreateFilter("");

                    UFC.FilterQuery($"SELECT distinct m.code_modele, m.libelle, c.libelle, n1.libelle, n2.libelle, n3.libelle, n3.libelle, lt.libelle, 0, {0}, c.no_critmod, lt.no_libtaille FROM critmod AS c LEFT JOIN critcode USING(no_critmod) LEFT JOIN libtaille AS lt USING(no_libtaille) LEFT JOIN modele AS m USING(no_modele) LEFT JOIN niveau1 AS n1 USING (no_niveau1) LEFT JOIN niveau2 AS n2 USING (no_niveau2) LEFT JOIN niveau3 AS n3 USING(no_niveau3) LEFT JOIN niveau4 AS n4 USING (no_niveau4)"); //où la requete est le select du controle articleentete de la cible du filtre

                    foreach (ralrifen_Clients.MetierTypeCarteClient.Selecteur Selecteur in MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetSelecteurs())
                    {
                        /* ATTENTION 
                         * Les cadeaux en quarantaine ne sont pas pris en compte
                         * SEUL les cadeaux articles sont pris en compte
                         */
                        if (Selecteur.Quarantaine == TypeQuarantaine.Non && Selecteur.Type == TypeSelecteur.Filtre)
                        {
                            // XMLFilter must be set before SQLFilter is read, because the WHERE
                            // text obtained next is derived from this selector's parameters.
                            UFC.XMLFilter = Selecteur.ParamSelecteur;
                            string where = UFC.SQLFilter;
                            string sc = "";
                            // The selector's Donnee, converted to int, is placed in the tenth
                            // column and becomes the gift's point cost. When the filter yields no
                            // WHERE, every article of the joined tables is selected.
                            if (where != "")
                                sc = $"{string.Format("SELECT distinct m.code_modele, m.libelle, c.libelle, n1.libelle, n2.libelle, n3.libelle, n3.libelle, lt.libelle, 0, {0}, c.no_critmod, lt.no_libtaille FROM critmod AS c LEFT JOIN critcode USING(no_critmod) LEFT JOIN libtaille AS lt USING(no_libtaille) LEFT JOIN modele AS m USING(no_modele) LEFT JOIN niveau1 AS n1 USING (no_niveau1) LEFT JOIN niveau2 AS n2 USING (no_niveau2) LEFT JOIN niveau3 AS n3 USING(no_niveau3) LEFT JOIN niveau4 AS n4 USING (no_niveau4)", Convert.ToInt32(Selecteur.Donnee))} WHERE {where}";
                            else
                                sc = string.Format(//match 4 elements article
                                                   $"SELECT distinct m.code_modele, m.libelle, c.libelle, n1.libelle, n2.libelle, n3.libelle, n3.libelle, lt.libelle, 0, {Convert.ToInt32(Selecteur.Donnee)}, c.no_critmod, lt.no_libtaille FROM critmod AS c LEFT JOIN critcode USING(no_critmod) LEFT JOIN libtaille AS lt USING(no_libtaille) LEFT JOIN modele AS m USING(no_modele) LEFT JOIN niveau1 AS n1 USING (no_niveau1) LEFT JOIN niveau2 AS n2 USING (no_niveau2) LEFT JOIN niveau3 AS n3 USING(no_niveau3) LEFT JOIN niveau4 AS n4 USING (no_niveau4)");


                            if (sql == "")
                                sql = sc;
                            else
                                sql += " UNION " + sc;
                        }
                    }
                    if (sql != "")
                    {
                        // LIMIT applies to the whole union. The callback also stops adding once
                        // the list reaches 50, and that count already includes any amount and
                        // percentage gifts.
                        ContexteMetier.SQLReader(sql + " LIMIT 50 ", data =>
                        {
                            if (cadeaux.Count >= 50)
                                return;

                            List<string> sLibelle = new List<string>();

                            // %Marque%_%Nom%, description_etage1
                            sLibelle.Add(data.DataReader.GetString(0).ToUpper());
                            sLibelle.Add((
                                TemplateObjet.API.FormatString.SansChaineVide(new string[] {
                                    FormatString.Style(data.DataReader.GetString(3)),
                                    FormatString.Style(data.DataReader.GetString(4)),
                                    FormatString.Style(data.DataReader.GetString(5)),
                                    FormatString.Style(data.DataReader.GetString(6))
                            })));
                            sLibelle.Add(string.Format("({0})", data.DataReader.GetString(7).ToUpper()));

                            ralrifen_Clients.MetierCarteClient.InfoCadeaux C = new ralrifen_Clients.MetierCarteClient.InfoCadeaux();
                            C.Libelle = TemplateObjet.API.FormatString.SansChaineVide(sLibelle);
                            // Column 9 carries the selector's Donnee from the select. It is read
                            // as a string and converted back to int to give the gift's point cost.
                            C.Point = Convert.ToInt32(data.DataReader.GetString(9));
                            // The critmod and libtaille ids identify the exact article and size
                            // that the gift represents.
                            C.No_CritMod = data.DataReader.GetInt64(10);
                            C.No_LibTaille = data.DataReader.GetInt64(11);

                            cadeaux.Add(C);
                        });
                    }
                }
                return cadeaux;
            }

            /// <summary>
            /// Met à jour les cadeaux d'une carte.
            /// </summary>
            public void SetCadeaux(ContexteMetier ContexteMetier, MetierDebit MetierDebit)
            {
                // Acts only when IsCarte holds and a card is loaded. No point limit is passed, so
                // the card receives the full list.
                if (MetierDebit.IsCarte() && MetierDebit.MetierCarteClient != null)
                    MetierDebit.MetierCarteClient.Cadeaux = LoadCadeaux(ContexteMetier, MetierDebit);
            }
        }

        /// <summary>
        /// Classe Metier Moyen Reglement(référence circulaire intérieure)
        /// </summary>
        public partial class ModReg : MetierData
        {
            /// <summary>
            /// The row holding this payment line's values. Properties read and write its named
            /// cells rather than fields, so several ModReg wrappers on one row share the same
            /// state.
            /// </summary>
            internal readonly TClassTable _ModReg;
            /// <summary>
            /// The sale owning this line. It supplies the store, the tax parameters and the loyalty
            /// update.
            /// </summary>
            readonly MetierDebit _MetierDebit;

            /// <summary>
            /// The detail lines tied to this payment, stored in the row's detvtes cell. The getter
            /// returns null until something sets it.
            /// </summary>
            internal List<DetVte> DetVtes
            {
                get { return (List<DetVte>)_ModReg["detvtes"]; }
                set { _ModReg["detvtes"] = value; }
            }

            /// <summary>
            /// Local copy of the handlers. The row's evrg cell is the copy that persists, and Rg
            /// reloads this field from the row before firing.
            /// </summary>
            event EventHandler evrg;

            /// <summary>
            /// Handlers live in the row so that every wrapper of the same payment line fires them
            /// when Rg is read.
            /// </summary>
            public event EventHandler EvRg
            {
                add
                {
                    // Adding combines with the local copy and then writes the result back to the
                    // row.
                    evrg += value;
                    _ModReg["evrg"] = evrg;
                }
                remove
                {
                    // Removing first reloads from the row, so a handler added through another
                    // wrapper of the same row can be removed here.
                    evrg = (EventHandler)_ModReg["evrg"];
                    evrg -= value;
                    _ModReg["evrg"] = evrg;
                }
            }
            public void CancelEvRg()
            {
                // Clears the handlers in both places, so neither this wrapper nor a later reload
                // from the row fires them again.
                evrg = null;
                _ModReg["evrg"] = null;
            }

            #region Constructeurs

            internal ModReg(MetierDebit MetierDebit, TClassTable ModReg) : base(ModReg)
            {
                this._ModReg = ModReg;
                this._MetierDebit = MetierDebit;
            }

            #endregion

            /// <summary>
            /// Retourne le métier debit associé au métier moyen de réglement tache1455
            /// </summary>
            public MetierDebit MetierDebit { get { return _MetierDebit; } }

            /// <summary>
            /// Retourne le numéro du moyen de réglement   tache1455
            /// </summary>
            public long? No_ModReg { get { return (long?)this._ModReg["no_modreg"]; } }

            /// <summary>
            /// Retourne le numéro du réglement   tache1455
            /// </summary>
            public long No_Reglement { get { return (long)this._ModReg["no_reglement"]; } }

            /// <summary>
            /// Retourne le numéro du commercial prescripteur commission carte Tâche 1754
            /// </summary>
            public long? No_CP_Carte { get { return (long?)this._ModReg["no_cp_carte"];  } }

            /// <summary>
            /// Retourne le numéro du monnaie associé au réglement   tache1455
            /// </summary>
            public long? No_Monnaies { get { return (long?)this._ModReg.GetTable("rev_reglement")["no_monnaies"]; } }

            /// <summary>
            /// Retourne les comportements associés au réglement   tache1455
            /// </summary>
            public ComportementReglement ComportementReglement { get { return (ComportementReglement?)((int?)this._ModReg.GetTable("rev_reglement")["flag"]) ?? ComportementReglement.Espece; } }

            /// <summary>
            /// Retourne le type de réglement d'aprés son comportement   tache1455
            /// </summary>
            public ComportementReglement TypeReglement { get { return ComportementReglement & ComportementReglement.Criteres; } }

            /// <summary>
            /// Indique si c'est une remise manuelle   tache1455
            /// </summary>
            public bool IsRemiseManuel { get { return ((ComportementReglement & ComportementReglement.AcceptRemise) == ComportementReglement.AcceptRemise) && !((ComportementReglement & ComportementReglement.RemiseAuto) == ComportementReglement.RemiseAuto); } }
            /// <summary>
            /// Indique si c'est une remise auto   tache1455
            /// </summary>
            public bool IsRemiseAuto { get { return ((ComportementReglement & ComportementReglement.AcceptRemise) == ComportementReglement.AcceptRemise) && ((ComportementReglement & ComportementReglement.RemiseAuto) == ComportementReglement.RemiseAuto); } }
            /// <summary>
            /// Indique si c'est une remise  tache1455
            /// </summary>
            public bool IsRemise { get { return (ComportementReglement & ComportementReglement.AcceptRemise) == ComportementReglement.AcceptRemise; } }
            #region remise gift card
            /// <summary>
            /// tag libre binding sur taxe
            /// </summary>
            public object TagDetaxe
            {
                get { return _ModReg["tagdetaxe"]; }
                set { _ModReg["tagdetaxe"] = value; }
            }

            /// <summary>
            /// Renvoi les infos liées au cadeau, si la cadeau est valide
            /// </summary>
            public ralrifen_Clients.MetierCarteClient.InfoCadeaux InfoCadeaux
            {
                get
                {
                    return (ralrifen_Clients.MetierCarteClient.InfoCadeaux)_ModReg["infocadeaux"];
                }
                internal set
                {
                    _ModReg["infocadeaux"] = value;

                    // Reading Rg runs the EvRg handlers and the HT recalculation, so the line
                    // reflects the new gift at once. The value read is discarded.
                    decimal rg = Rg; // appel de la méthode (qui met à jour les infos)
                }
            }
            #endregion

            /// <summary>
            /// Retourne True si le réglement a été verrouillé à partir du TPE
            /// </summary>
            public bool IsVerrouTPE
            {
                get
                {
                    // A missing verroutpe value counts as not locked.
                    return _ModReg["verroutpe"] != null && (bool)this._ModReg["verroutpe"];
                }
            }
            /// <summary>
            /// Retourne true si le réglement est sur un bon de retour
            /// </summary>
            public bool IsBonRetour
            {
                get
                {
                    return GetMetierRetourBon() != null;
                }
            }
            /// <summary>
            /// Retourne true si le retourne doit créer un avoir carte client
            /// </summary>
            public bool IsCreationCPCarte
            {
                get
                {
                    // A new card credit is needed when no MetierCPCarte can be built for the line,
                    // or when the existing one has no number yet.
                    return MetierCPCarte is null ? true : MetierCPCarte.GetCPCarteNoCPCarte() == null;
                }
            }
            /// <summary>
            /// Retourne le métier des avoirs sur les fiches clients.
            /// </summary>
            public MetierCPCarte MetierCPCarte
            {
                get
                {
                    // Built lazily and cached in the row. It stays null while the cp_carte table
                    // is absent or still being created, and is tried again on every read until
                    // then.
                    if (_ModReg["metiercpcarte"] is null)
                    {

                        var cpcarte = this._ModReg.GetTable("cp_carte");

                        if (cpcarte != null && !cpcarte.IsCreation())
                            _ModReg["metiercpcarte"] = MetierCPCarte.CreateCPCarte(cpcarte, _MetierDebit._MetierJourneeVente._DicParam);
                    }

                    return (MetierCPCarte)_ModReg["metiercpcarte"];
                }
                internal set
                {
                    // The cp_carte table is linked to the new object with PRODSS when it already
                    // has a number and REPSS otherwise; the object is then cached in the row.
                    _ModReg.GetTable("cp_carte").LienTClassTable(value, TypeMetier.Nul, value.GetCPCarteNoCPCarte() != null ? TypeRW.PRODSS : TypeRW.REPSS);
                    _ModReg["metiercpcarte"] = value;
                }
            }

            /// <summary>
            /// Indique si un reglement est d'un comportement donné
            /// </summary>
            /// <param name="CReglement">Le type de comportement à tester</param>
            /// <returns>true si le réglement contient le type de comportement</returns>
            public bool IsReg(ComportementReglement CReglement)
            {
                // Compares only the Criteres bits, and by equality. Other bits of the flag are
                // ignored, and a combined CReglement matches only when exactly those criteria bits
                // are set.
                return ((this.ComportementReglement & ComportementReglement.Criteres) == CReglement);
            }
            /// <summary>
            /// Donne ou retourne le reste à rendre au client.
            /// </summary>
            public decimal Rg
            {
                get
                {
                    // The stored value is kept so the code can detect whether a handler changed
                    // it.
                    decimal? rg = (decimal?)this._ModReg["rg"];
                    // Handlers are reloaded from the row, so those added through another wrapper
                    // of the same row fire too.
                    evrg = _ModReg["evrg"] as EventHandler;
                    if (evrg != null)
                    {
                        // lock(this) alone lets the same thread enter again, so the row's locking
                        // flag is what stops a handler that reads Rg from firing the handlers
                        // recursively. The finally block clears the flag even if a handler throws.
                        lock (this)
                        {
                            if (this._ModReg["locking"] == null || ((int)this._ModReg["locking"]) == 0)
                            {
                                this._ModReg["locking"] = 1;
                                try
                                {
                                    evrg?.Invoke(this, EventArgs.Empty);
                                }
                                finally
                                {
                                    this._ModReg["locking"] = 0;
                                }
                            }
                        }
                    }
                    // The HT value is recomputed only when a handler actually changed rg.
                    if ((decimal?)this._ModReg["rg"] != rg)
                    {
                        CalCuleRemiseHT();
                    }
                    // A null rg reads as 0.
                    return ((decimal?)this._ModReg["rg"]) ?? 0M;
                }
                set
                {
                    // Assigning the current value does nothing, so rounding, stamp duty and the
                    // loyalty update never run twice for the same amount.
                    if ((decimal?)this._ModReg["rg"] != value)
                    {
                        decimal mrg = value;

                        if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsCanada() && TypeReglement == ComportementReglement.CartiIndividulle)
                        {
                            // Canadian CartiIndividulle lines are rounded to 5 cents using the
                            // hundredths digit: 3 to 7 gives .05, 8 or 9 moves up to the next
                            // tenth, and 0 to 2 is dropped. Examples: 12.37 gives 12.35, 12.38
                            // gives 12.4, and -12.37 gives -12.35 via the sign.
                            decimal Reste = Math.Abs((mrg * 100) % 10);

                            mrg = Math.Truncate(mrg * 10) / 10;

                            if (Reste >= 3 && Reste <= 7)
                                mrg += 0.05M * Math.Sign(value);
                            else if (Reste >= 8)
                                mrg += 0.1M * Math.Sign(value);
                        }
                        else if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsAlgerie() && TypeReglement == ComportementReglement.CartiIndividulle && mrg > 0)
                        {
                            //Calcul timbre Algérie
                            decimal TotalVenteReglementSpece = _MetierDebit.GetTotalDetail() - _MetierDebit.GetTotalRegAutreQueEspece();
                            // TotalVenteReglementSpece is the sale total left after payments other
                            // than cash. When the amount exceeds it, the stamp is computed on that
                            // remainder and the amount stays as entered. Otherwise the stamp is
                            // computed on the amount and added to it: with a remainder of 2000 and
                            // an amount of 1000, the stamp is 10 and the amount becomes 1010.
                            decimal Correction = 0;

                            if (TotalVenteReglementSpece < mrg)
                            {
                                Correction = calculTimbre(TotalVenteReglementSpece);
                            }
                            else
                            {
                                Correction = calculTimbre(mrg);
                                mrg = mrg + Correction;
                            }

                            // The stamp is also booked on the sale as an aes payment line with the
                            // opposite sign, and kept in the row's correction cell.
                            _MetierDebit.AddModReg("aes", -Correction);

                            this._ModReg["correction"] = Correction;
                        }

                        this._ModReg["rg"] = mrg;

                        // The HT value and the sale's loyalty figures are refreshed after every
                        // real change of rg.
                        CalCuleRemiseHT();
                        _MetierDebit.AddFidelite();
                    }
                }

            }

            /// <summary>
            /// Ajout des frais de commissions d'espèces alégerie.
            /// </summary>
            private decimal calculTimbre(decimal montant)
            {
                decimal Correction = 0;
                // Amounts up to 300 pay nothing and also skip the minimum of 5 applied below.
                if (montant <= 300)
                {
                    return 0;
                }
                else if (montant > 300 && montant <= 30000)
                {
                    // One unit per full hundred: 1250 gives 12.
                    Correction = Math.Truncate(montant / 100);
                }
                else if (montant > 30000 && montant <= 100000)
                {
                    // Full hundreds times 1.5, truncated: 50000 gives 750, and 30150 gives 301 ×
                    // 1.5 = 451.5, so 451.
                    Correction = Math.Truncate(Math.Truncate(montant / 100) * 1.5M);
                }
                else if (montant > 100000)
                {
                    // One unit per full 50: 200000 gives 4000.
                    Correction = Math.Truncate(montant / 50);
                }

                // Any charged stamp is at least 5, so 350 first gives 3 and is then raised to 5.
                if (Correction < 5)
                {
                    Correction = 5;
                }

                return Correction;
            }

            /// <summary>
            /// Derives the tax-free part of rg for Canadian discount lines. Elsewhere rght keeps
            /// whatever it already held.
            /// </summary>
            private void CalCuleRemiseHT()
            {
                if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsCanada() && this.IsRemise)
                {
                    var taux = TaxeDefaut();

                    // Extracts the tax contained in a tax-included amount as rg × (taux − 1) /
                    // taux, rounded to the configured decimals. With taux 1.15 and rg 115, taxe is
                    // 15 and rght is 100; a null rg counts as 0.
                    var taxe = Math.Round((((decimal?)_ModReg["rg"]) ?? 0M) * (taux - 1) / taux, _MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                    _ModReg["rght"] = (((decimal?)this._ModReg["rg"]) ?? 0M) - taxe;
                }
            }
            /// <summary>
            /// Retourne ou calcul le reste en hors taxe, uniquement utilisée par le type de magasin canada.
            /// </summary>
            public decimal? RgHT
            {
                get
                {
                    return (decimal?)this._ModReg["rght"];
                }
                set
                {
                    if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsCanada())
                    {
                        // Only a real change recomputes rg from the HT value: rght 100 with taux
                        // 1.15 gives taxe 15 and rg 115. rg is written directly, so the Rg
                        // setter's rounding, stamp and loyalty steps do not run.
                        if ((decimal?)this._ModReg["rght"] != value)
                        {
                            decimal taux = TaxeDefaut();

                            this._ModReg["rght"] = value;
                            decimal taxe = Math.Round(((decimal)this._ModReg["rght"]) * (taux - 1), _MetierDebit._ParamsValues.LocalComportement.TailleDecimal);
                            _ModReg["rg"] = ((decimal)this._ModReg["rght"]) + taxe;
                        }
                    }
                    else
                    {
                        // Outside Canada the HT value is cleared whatever is assigned.
                        _ModReg["rght"] = null;
                    }
                }
            }
            /// <summary>
            /// retourne le taux de taxe pour le calculs automatique pour le canada
            /// </summary>
            private decimal TaxeDefaut()
            {
                long idtaxe = 0;
                // Any failure converting the store's TaxeDefault setting falls back to a fixed tax
                // id.
                try
                {
                    //On charge la taxe associé au magasin si elle est valide fonctionnel ou non 
                    idtaxe = Convert.ToInt64(_MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TaxeDefault);
                }
                catch
                {
                    idtaxe = 16384;
                }

                // The sales day resolves the id to a rate. Callers treat it as a multiplier where
                // taux − 1 is the tax share.
                return _MetierDebit._MetierJourneeVente.GetTaxe(idtaxe);
            }
            /// <summary>
            /// Donne ou retourner le reste à rendre en fonction du param columnliberenvvt, uniquemnt utilisé par le canada pour l'instant.
            /// </summary>
            public decimal RgSaisie
            {
                get
                {
                    // Canadian discount lines are entered and shown without tax. The HT value is
                    // computed on first read when missing.
                    if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsCanada() && this.IsRemise)
                    {
                        if (RgHT is null)
                            CalCuleRemiseHT();
                        return (decimal)RgHT;
                    }
                    // Everywhere else the entered amount is Rg itself, so reading it fires the
                    // handlers.
                    return Rg;
                }
                set
                {
                    if (_MetierDebit._MetierJourneeVente._MetierMagasin.IsCanada() && this.IsRemise)
                    {
                        // Goes through RgHT so that rg is rebuilt from the tax-free amount.
                        this.RgHT = value;
                    }
                    else
                    {
                        // Goes through the Rg setter, so the rounding, stamp and loyalty steps
                        // apply.
                        Rg = value;
                    }
                }
            }

            /// <summary>
            /// Donne ou retourne la date de différé pour les règelements de types différé.
            /// </summary>
            public DateTime? Date_Dif
            {
                get { return (DateTime?)this._ModReg["date_dif"]; }
                set { this._ModReg["date_dif"] = value; }
            }

            /// <summary>
            /// Retourne la valeur du réglement en devise (ne sert plus dans le temps...) Remplace par le taux
            /// </summary>
            public decimal? ValeurDevise
            {
                get { return (decimal?)this._ModReg["valeurdevise"]; }
                internal set { this._ModReg["valeurdevise"] = value; }
            }

            /// <summary>
            /// Donne ou retourne l'identifiant de la tansaction de du réglement 
            /// </summary>
            public string TransacId
            {
                get { return (string)this._ModReg["transacid"]; }
                set { this._ModReg["transacid"] = value; }
            }
            /// <summary>
            /// Donne ou retourne le taux de change de la devise utilisé lors du réglement.
            /// </summary>
            public decimal? Taux
            {
                get { return (decimal?)this._ModReg["taux"]; }
                internal set { this._ModReg["taux"] = value; }
            }

            /// <summary>
            /// Retourne le type du réglement 
            /// </summary>
            public string Type_Reg
            {
                // The type code of the payment type row, upper-cased; it prefixes both labels
                // below.
                get { return ((string)this._ModReg.GetTable("rev_reglement")["type_reg"]).ToUpper(); }
            }

            private string _LibelleCourtReg
            {
                get
                {
                    // The libellecourt text is styled and then used as a format string whose {0}
                    // receives the second currency name.
                    return string.Format(FormatString.Style((string)this._ModReg.GetTable("rev_reglement")["libellecourt"]), _MetierDebit._MetierJourneeVente.GetSecondeNomMonnaire());
                }
            }
            private string _LibelleLongReg
            {
                get
                {
                    // Same handling as the short label, using the long libelle text.
                    return string.Format(FormatString.Style((string)this._ModReg.GetTable("rev_reglement")["libelle"]), _MetierDebit._MetierJourneeVente.GetSecondeNomMonnaire());
                }
            }
            /// <summary>
            /// Retourne ou génère le libellé de la devise du moyen de réglement
            /// </summary>
            public string LibelleDevise
            {
                // Falls back to the second currency name when the payment type has no
                // libelledevise.
                get { return string.Format((string)this._ModReg.GetTable("rev_reglement")["libelledevise"] == null ? _MetierDebit._MetierJourneeVente.GetSecondeNomMonnaire() : (string)this._ModReg.GetTable("rev_reglement")["libelledevise"]); }
            }
            /// <summary>
            /// Retourne le libellé court du moyen de réglement
            /// </summary>
            public string LibelleCourtReg
            {
                get
                {
                    return this.Type_Reg + "-" + _LibelleCourtReg;
                }
            }
            /// <summary>
            /// Retourne le libellé long du moyen de réglement
            /// </summary>
            public string LibelleLongReg
            {
                get
                {
                    return this.Type_Reg + "-" + _LibelleLongReg;
                }
            }
            /// <summary>
            /// Retourne le code barre généré  api debit
            /// </summary>
            public object[] DataReg
            {
                get
                {
                    // The first matching case wins. The first two tests accept any of their bits,
                    // while the later ones need an exact Criteres match through IsReg. Each result
                    // is a two-item array: the value to encode, then the behaviour flags.
                    if ((this.ComportementReglement & (ComportementReglement.Didam | ComportementReglement.CarteInstructions)) != 0)
                        return new object[] { ValeurDevise, this.ComportementReglement };
                    else if ((this.ComportementReglement & ComportementReglement.FactureDifferee) != 0)
                        return new object[] { Date_Dif, this.ComportementReglement };
                    else if (IsReg(ComportementReglement.CarteCredit))
                    {
                        // Credit card payments encode the sale's label.
                        return new object[] { _MetierDebit.GetLigVteLibelle(), ComportementReglement };
                    }
                    else if (this.IsReg(ComportementReglement.AXReservationEnvoi) || this.IsReg(ComportementReglement.CheqKDO) || this.IsReg(ComportementReglement.CadeauxSoiree) || this.IsReg(ComportementReglement.BonEchange) || this.IsReg(ComportementReglement.BonAchat))
                    {
                        // On cherche un code bon
                        if (this.IsBonRetour)
                        {
                            // A return voucher encodes the code of the returned bon, while an
                            // issued voucher encodes the code of the bon being emitted. Without a
                            // bon, the transaction id is used.
                            var bon = this.GetMetierRetourBon();
                            return bon != null ? new object[] { ProcedureFormatage.PCodeBarreHumains(null, null, bon.GetBonCode()), this.ComportementReglement } : new object[] { TransacId, this.ComportementReglement };
                        }
                        else
                        {
                            var bon = this.GetMetierEmissionBon();
                            // The bon code is formatted through PCodeBarreHumains before being
                            // returned.
                            return bon != null ? new object[] { ProcedureFormatage.PCodeBarreHumains(null, null, bon.GetBonCode()), this.ComportementReglement } : new object[] { TransacId, this.ComportementReglement };
                        }
                    }
                    else if (this.IsReg(ComportementReglement.Challeng) || this.IsReg(ComportementReglement.CarteDonnee))
                    {
                        // On cherche un code cp_carte
                        return IsCreationCPCarte ? new object[] { TransacId, this.ComportementReglement } : new object[] { ProcedureFormatage.PCodeBarreHumains(null, null, MetierCPCarte.GetCodeCode()), this.ComportementReglement };
                    }
                    else if ((this.ComportementReglement & ComportementReglement.AcceptRemise) == ComportementReglement.AcceptRemise && (ComportementReglement & ComportementReglement.RemiseAuto) != ComportementReglement.RemiseAuto)
                        return new object[] { GetP100Remise(), this.ComportementReglement };
                    else
                        return new object[] { TransacId, this.ComportementReglement };
                }
            }
            /// <summary>
            /// Indique si un réglement est valide ou pas (Valide par défaut) tâche1555
            /// <para>Utilisé pour les chèques de façon à empêcher l'encaissement</para> 
            /// <para>Utilisé pour les réglement type avoir afin de ne pas créer les avoirs</para>
            /// </summary>
            public bool TagValide
            {
                get
                {
                    // A deactivated line is never valid, whatever tagvalide holds.
                    if (this.Desactivation)
                        return false;
                    else
                    {
                        // Reading Rg first lets the EvRg handlers update tagvalide before it is
                        // read.
                        decimal rg = Rg; // Test et recalcul de la ligne de réglement
                        return _TagValide;
                    }
                }
                internal set { _ModReg["tagvalide"] = value; }
            }

            internal bool _TagValide
            {
                get
                {
                    // Same check as TagValide but without firing the handlers; a missing tagvalide
                    // counts as valid.
                    if (this.Desactivation)
                        return false;
                    else
                        return this._ModReg["tagvalide"] == null || (bool)this._ModReg["tagvalide"];
                }
            }


            public bool Desactivation
            {
                get
                {
                    // A missing desactivation value counts as active.
                    return _ModReg["desactivation"] != null && (bool)this._ModReg["desactivation"];
                }
                internal set { _ModReg["desactivation"] = value; }
            }
        }
    }
}
