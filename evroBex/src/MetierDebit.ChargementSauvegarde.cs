/*
 * Wires the handlers that turn a till sale line (_LigVte) into consistent stored data. After a
 * load, it rebuilds the card, the bons, the payment modes, the detail flags, the linked orders and
 * the service follow-ups, and it makes sure the discount and loyalty payment modes exist. Before a
 * save, it either recomputes line prices, VAT summary rows, totals and generated bons, or, for an
 * automatic cancellation, only reapplies card discounts and prunes empty payment modes. The block
 * and pre-commit handlers cancel the referenced ticket, save the bons and cards, and collect
 * replication instructions in the shared Ins list. That list is filled during the before-save
 * handler and the pre-commit handler, then sent once at the end of the pre-commit handler, so the
 * before-save handler must run first.
 */
using logger;
using LoadResources;
using norteRo;
using norteRo.Metier.Vente;
using norteRo.QueVeuxTu;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TemplateObjet;

namespace evroBex
{
    /// <summary>
    /// Logique du métier
    /// Les méthodes sont PUBLIQUES, mais on a envie de sortir du métier débit le moins d'éléments possibles
    /// => Seul ce qui concerne spécifiquement le débit ou plus trop difficile à réaliser autrement
    /// => Toutes les informations de base doivent être dans MetierTicketDeCaisse
    /// => Les modes de règlements doivent arriver à l'aide d'un objet ModRegTP
    /// </summary>
    public partial class MetierDebit
        : CMetier
    {
        /// <summary>
        /// Les données de contexte
        /// </summary>

        private Dictionary<long, int> _DicVte = new Dictionary<long, int>();
        /// <summary>
        /// Bons tied to this sale. On load it is filled with the bons whose no_ligvte is this line.
        /// Before a save, Freepry credit notes, automatic loyalty cheques and the bon for a return
        /// discount are added. Every entry is saved in the pre-commit handler, except when the sale
        /// is an automatic cancellation.
        /// </summary>
        private List<MetierBon> _Listbon = new List<MetierBon>();
        /// <summary>
        /// Numbers of the bons that this sale debits, taken from GetBonDebit on load. They are only
        /// used when the sale is an automatic cancellation, where each one is put into quarantine.
        /// </summary>
        private List<long> _ListbonRemove = new List<long>();
        /// <summary>
        /// Service follow-ups linked to this sale's details, loaded after each load. On an
        /// automatic cancellation, each one that is not newly created is put into quarantine.
        /// </summary>
        private List<MetierSuiviService> _ListSuiviService = new List<MetierSuiviService>();

        /// <summary>
        /// liste des no_si_entcdecli s'éval que l'on valide à la caissse.
        /// </summary>
        private HashSet<long> _NoEntcdeclis = new HashSet<long>();

        /// <summary>
        /// Private constructor. It sets the behaviour flags and subscribes every load and save
        /// handler of this sale. The handlers share the fields above and the local Ins list through
        /// their closures.
        /// </summary>
        private MetierDebit()
        {
            // Client transaction and store segmentation are switched on. RepPriorities is reused
            // by every replicator call made in the handlers below.
            TransactionClient = true;
            SegmentationMagasin = true;
            RepPriorities = Constantes.RepPriorities.Generic;

            // Runs after the sale line and its child tables are read. It rebuilds in-memory state
            // that the stored rows only hold in serialized or linked form.
            EvApresLoad += (object sender, ContexteMetierForLoadEventArgs e) =>
            {
                // The card, its bons and the gifts are rebuilt only when the sale has a card
                // number. Otherwise _MetierCarteClient keeps its current value, which is why the
                // later call on it uses ?. to tolerate null.
                if (_LigVte["no_carte"] != null)
                {
                    // Pour alimenter les bons et la carte
                    _MetierCarteClient = new MetierCarteClientInterne(e.ContexteMetier, _LigVte.GetTable("carte"));

                    // Chargement des Bons de la carte
                    _LectureBonEtCarteCP(e.ContexteMetier, _MetierCarteClient, _MetierJourneeVente.GetEntVteDateVte());

                    // Si on a des cadeaux, on les relit pour quelque chose de propre
                    SetCadeaux(e.ContexteMetier);
                }

                #region Champs utilisés pour l'édition des tickets de caisse

                // These two fields default to zero so that ticket printing never reads null for
                // the bonus counter or the card index.
                if (_LigVte["cptbonus"] == null) { _LigVte["cptbonus"] = 0; }
                if (_LigVte["carteindex"] == null) { _LigVte["carteindex"] = 0; }

                #endregion

                // A sale without an issuing entity cannot be loaded and fails with DEBIT_ENTITE.
                // The value is refreshed from the magasin table again before each normal save.
                if (_LigVte["no_rev_entite"] == null) { throw new UEG_Exception((int)CodeErreurMetierDebit.DEBIT_ENTITE, null); }

                #region Chargement des modreg

                // Receives the bon numbers read further down by the query on bon.no_ligvte.
                List<long> bons = new List<long>();

                ((TClassTable)_LigVte.GetTables("modreg")).Sort((TClassTable t1, TClassTable t2) => ((long)t1["no_modreg"]).CompareTo((long)t2["no_modreg"]));

                ((TClassTable)_LigVte.GetTables("detvte")).Sort((TClassTable t1, TClassTable t2) => ((long)t1["no_detvte"]).CompareTo((long)t2["no_detvte"]));

                // The payment modes and the details were just sorted by their ascending numbers,
                // so both loops below, and the code_ligne numbering done before a save, follow
                // that order.
                foreach (TClassTable mr in (TClassTable)_LigVte.GetTables("modreg"))
                {
                    // SOmme à mettre à jour en fonction du bon
                    if (mr["no_bon"] != null)
                    {
                        // A payment mode tied to a bon whose linked bonlie row has no montant gets
                        // that row reread from the database for this bon.
                        TClassTable t = mr.GetTable("bonlie");
                        if (t["montant"] == null)
                        {
                            // Modification sans que le montant soit consommé
                            t.Read(e.ContexteMetier, new ChampWhere("bonlie", String.Format("bonlie.no_bon = {0}", mr["no_bon"])));

                            // Wrapping mr and subscribing to EvRg means that every later change of
                            // this mode's amount calls RecalculMontantBon with the changed mode as
                            // sender.
                            ModReg imr = new ModReg(this, mr);
                            imr.EvRg += (object sender2, EventArgs e2) =>
                            {
                                ModReg mr2 = (ModReg)sender2;
                                RecalculMontantBon(mr2);
                            };
                        }
                    }
                    
                    // The serialized infovte XML of a payment mode is parsed only to copy its gift
                    // information into infocadeaux. Any parse failure is swallowed, and the row is
                    // then left without infocadeaux.
                    if (mr["infovte"] != null)
                    {
                        try { 
                        InfoVte infoVte = SerializableXml<InfoVte>.LoadFromXML((string)mr["infovte"]); 
                                if(infoVte.InfoCadeaux != null)
                            {
                                mr["infocadeaux"] = infoVte.InfoCadeaux;
                            }
                            
                        }
                        catch
                        {
                        }
                    }

                    #region Ajout des modreg sur les détails concernés

                    // The stored lienmodregdetvte links are turned back into a DetVtes list, each
                    // detail being found by its no_detvte through GetNo. The pre-commit handler
                    // then rewrites one link row for each entry of that list.
                    if (((TClassTable)mr.GetTables("lienmodregdetvte")).Count > 0)
                    {
                        List<DetVte> l = new List<DetVte>();
                        var dv = _LigVte.GetTables("detvte");
                        foreach (TClassTable tclassloop in (TClassTable)mr.GetTables("lienmodregdetvte"))
                        {
                            l.Add(new DetVte(this, ((TClassTable)dv).GetNo((long)tclassloop["no_detvte"])));
                        }

                        if (l.Count > 0)
                        {
                            // On le transforme en ModReg
                            ModReg imr = new ModReg(this, mr);
                            imr.DetVtes = l;
                        }
                    }
                    #endregion
                }
                #endregion
                #region Détails - Fixation du pvt s'il est inférieur au pvpht
                // Restores the per-line data derived from infovte, then corrects prices for card
                // discounts and for the automatic sale or promotion price.
                foreach (TClassTable dv in (TClassTable)_LigVte.GetTables("detvte"))
                {
                    #region Info sur le details 
                    // Lines with an empty or null infovte are skipped. Otherwise the gift
                    // information, the Freepry return and the return discount are copied onto the
                    // row when present, and parse errors are ignored.
                    if ((string)dv["infovte"] != "" && (string)dv["infovte"] != null)
                    {
                        try
                        {
                            InfoVte infoVte = SerializableXml<InfoVte>.LoadFromXML((string)dv["infovte"]);
                            if(infoVte.InfoCadeaux != null)
                            {
                                dv["infocadeaux"] = infoVte.InfoCadeaux;
                            }

                            if(infoVte.RetourFreepry != null)
                            {
                                dv["retourfreepry"] = infoVte.RetourFreepry;
                            }

                            if(infoVte.remiseretour != null)
                            {
                                dv["remiseretour"] = infoVte.remiseretour;
                            }

                        }
                        catch
                        {
                        }
                    }
                    #endregion

                    // DetVte is a wrapper over the row dv. Setting its properties and writing dv
                    // fields both act on the same detail line.
                    DetVte detVte = new DetVte(this, dv);

                    // Suppression du tagave si c'est un retour carte et que c'est l'ancien stock
                    int result = -1;
                    // When IsAchatCarte returns 1 for a line with a positive quantity, the card's
                    // previous index is restored. The ref result holds the call's extra output and
                    // is not read afterwards.
                    if(detVte.IsAchatCarte(ref result) ==1 && detVte.QT_Vte > 0)
                    {
                        _MetierCarteClient?.RestaureCarteIndexOld();
                    }

                    // Si on a une une remise carte
                    if (detVte.RemiseCarte != 0)
                    {
                        // On recalcule le PVT
                        dv["pvt"] = detVte.QT_Vte * detVte.PVUSaisie;
                        // A line with a card discount gets its pvt and pvtht reset to the gross
                        // amount, quantity times the entered unit price. For example, 2 × 15.00
                        // gives 30.00 in both fields. The discount is applied again before the
                        // next save.
                        dv["pvtht"] = detVte.QT_Vte * detVte.PVUSaisie;

                    }

                    // Si le pvt est inférieuur à la remise article et que le PVT de détail est égale à PVS
                    if (detVte.IsSoldeOrPromo && dv["no_article"] != null)
                    {
                        // PVS and PVP are each capped at the entered unit price. If the entered
                        // total equals a capped price times the quantity, the line is flagged as
                        // an automatic sale at that price. PVS is tested first and wins a tie.
                        // Example: PVS 8, entered price 10, quantity 3, entered total 24 gives
                        // issoldeauto true and pvsauto 8.
                        decimal PVS = P_PVS(e.ContexteMetier, (long)dv["no_article"]);
                        if (PVS > detVte.PVUSaisie)
                        {
                            PVS = detVte.PVUSaisie;
                        }

                        decimal PVP = P_PVP(e.ContexteMetier, (long)dv["no_article"]);
                        if (PVP > detVte.PVUSaisie)
                        {
                            PVP = detVte.PVUSaisie;
                        }

                        // Suivant le PVU SAisie on active les soldes auto si PVS ou PVP
                        if (detVte.PVTSaisie == PVS * detVte.QT_Vte)
                        {
                            dv["issoldeauto"] = true;
                            dv["pvsauto"] = PVS;
                        }
                        else if (detVte.PVTSaisie == PVP * detVte.QT_Vte)
                        {
                            dv["issoldeauto"] = true;
                            dv["pvsauto"] = PVP;
                        }
                    }
                }
                #endregion
                #region Liens avec une commande.
                //Pour chaque liens avec une commmande, on véfinie la liste des commandes liés.
                foreach (TClassTable tclassloop in (TClassTable)_LigVte.GetTables("si_lienvte"))
                {
                    // Collects each distinct linked order number. The pre-commit handler then
                    // sends one order update per number, unless MetaFonction is set.
                    long no = (long)tclassloop["no_si_entcdecli"];
                    if (!_NoEntcdeclis.Contains(no))
                    {
                        _NoEntcdeclis.Add(no);
                    }
                }
                #endregion
                #region Liens vers des bons
                // Reads every bon whose no_ligvte is this sale and loads each one into _Listbon
                // through MetierBon.LoadFromBon.
                e.ContexteMetier.SQLReader(String.Format("SELECT no_bon FROM bon WHERE no_ligvte = {0}", GetLigVteNoLigVte()), delegate (SQLReaderResult data) { bons.Add(data.DataReader.GetInt64(0)); });

                foreach (Int64 no_bon in bons)
                {
                    _Listbon.Add(MetierBon.LoadFromBon(e.ContexteMetier, no_bon));
                }
                #endregion
                #region On ajoute tous les bons s'il sont débités
                // Only the debited bons that have a number are recorded, because quarantine needs
                // that number.
                List<MetierBon> l2 = GetBonDebit(e.ContexteMetier);

                foreach (MetierBon b in l2)
                {
                    if (b.GetBonNoBon().HasValue)
                    {
                        _ListbonRemove.Add(b.GetBonNoBon().Value);
                    }
                }
                #endregion

                #region Suivi en service
                // Service follow-ups are found through their detail line, by joining detvte on
                // this sale's no_ligvte.
                List<long> ts_suivis = new List<long>();
                e.ContexteMetier.SQLReader(String.Format("SELECT no_ts_suivis FROM ts_suivis " +
                    "LEFT JOIN detvte USING(no_detvte) " +
                    "WHERE no_ligvte = {0}", GetLigVteNoLigVte()), delegate (SQLReaderResult data) { ts_suivis.Add(data.DataReader.GetInt64(0)); });

                foreach (Int64 no_suiviservice in ts_suivis)
                {
                    _ListSuiviService.Add(MetierSuiviService.LoadFromSuiviService(e.ContexteMetier, no_suiviservice));
                }
                #endregion

                #region Vendeurs
                // The seller is restored from no_vendeur. The cast requires this field to be
                // non-null on every loaded sale.
                SetVendeur(e.ContexteMetier, (long)_LigVte["no_vendeur"]);
                #endregion

                #region Recherche ou création du ModReg RG Remise
                // Makes sure a CREDIT|REMISE payment mode exists. A newly added one gets TagValide
                // false, so the pruning before the save deletes it unless it is validated.
                // RfCalcul runs on every later change of its amount, whether the mode is new or
                // was found.
                ModReg mrrg = RechercherRemise(ComportementReglement.CREDIT | ComportementReglement.REMISE);

                if (mrrg == null)
                {
                    mrrg = AddModReg(ComportementReglement.CREDIT | ComportementReglement.REMISE);
                    mrrg.TagValide = false;
                }

                mrrg.EvRg += new EventHandler(RfCalcul);
                #endregion

                #region Recherche ou création du RG LGA
                // The same lookup-or-create is done for the CREDIT|PROPRIO_FIDELITE mode, but no
                // amount handler is attached to it.
                ModReg mrrgnouveau = RechercherRemise(ComportementReglement.CREDIT | ComportementReglement.PROPRIO_FIDELITE);

                if (mrrgnouveau == null)
                {
                    mrrgnouveau = AddModReg(ComportementReglement.CREDIT | ComportementReglement.PROPRIO_FIDELITE);

                    mrrgnouveau.TagValide = false;
                }

                #endregion

                #region Recherche le règlement AES sur le ticket pour :
                //- Mofidier la correction du montant de la carte
                ModReg mrAES = RechercherReg("aes");
                // When an "aes" payment exists, every individual card payment with a positive
                // amount gets a correction equal to minus the aes amount. For example, an aes
                // payment of 5 next to a card payment of 20 stores a correction of -5.
                if (mrAES != null)
                {
                    foreach (ModReg mr in GetModRegs(true))
                    {
                        if (mr.TypeReglement == ComportementReglement.CartiIndividulle && mr.Rg > 0)
                        {
                            //On retire la valeur du mode de règlement aes de la valeur de la carte
                            mr._ModReg["correction"] = -mrAES.Rg;
                        }
                    }
                }
                #endregion
            };


            // Before the block save, the save context is bound to the store of the sale day.
            EvAvantSauvegardeBlock += (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e) =>
            {
                e.ContexteDeSauvegarde.SetMagasin(_MetierJourneeVente.GetEntVteNoMagasin());
            };


            // Replication instructions collected across the before-save and pre-commit handlers of
            // this instance. They are sent together in one call at the end of the pre-commit
            // handler.
            Instructions Ins = new Instructions();

            // Prepares the sale line before it is written: it checks the context, recomputes
            // prices, VAT rows and totals, prunes payment modes and creates the generated bons.
            EvAvantSauvegarde += (object sender, ContexteMetierEventArgs e) =>
            {
                #region Assure que le client est en mode mono poste
                // A sale may not be saved in isolated mode unless the sale day is an import.
                // Otherwise the save fails with DEBIT_REQUISTRANSACTIONCLIENT.
                if (e.ContexteMetier.IsolatedMode && !MetierJourneeVente.Importation)
                {
                    throw new UEG_Exception((int)CodeErreurMetierDebit.DEBIT_REQUISTRANSACTIONCLIENT, null);
                }
                #endregion

                #region Info no_rev_user
                // No_Rev_User n'est plus positionne dans MetierProfil
                long no_rev_profil = Convert.ToInt64(e.ContexteMetier.SQLReader(String.Format("SELECT no_rev_user FROM profil WHERE no_profil = {0}", e.ContexteMetier.UserParams.No_Profil)));
                // The revision user of the current profile is read directly from the profil table
                // and stored on the sale.
                _LigVte["no_rev_profil"] = no_rev_profil;
                #endregion

                #region Calcul des remises sur articles
                // Article discounts are computed before the detail loop below sums the line
                // totals.
                Calcule_Remise_Article();
                #endregion

                // The stored local hour is heureforce when it is set, and the current time
                // otherwise. The UTC hour is always the current time.
                DateTime HeureForce = DateTime.Now;
                if (_LigVte["heureforce"] != null)
                {
                    HeureForce = (DateTime)_LigVte["heureforce"];
                }
                DateTime HeureUtcForce = DateTime.UtcNow;
                // This branch handles a normal save, where autoannulation is null or false.
                // Automatic cancellations and an école mode mismatch are handled by the branches
                // further down.
                if (_LigVte["autoannulation"] == null || !(bool)_LigVte["autoannulation"])
                {
                    _LigVte["heure"] = HeureForce;
                    _LigVte["heureutc"] = HeureUtcForce;

                    #region Les CLassTables et les DetVte
                    // All VAT summary rows are deleted and then rebuilt from the displayed
                    // details, so their totals never carry over from an earlier save.
                    TClassTables tablestva = _LigVte.GetTables("tvavte");
                    foreach (TClassTable tctv in (TClassTable)tablestva)
                    {
                        tctv.Delete();
                    }

                    // Maps each VAT code to its summary row, so that every code gets exactly one
                    // row.
                    Dictionary<string, TClassTable> tctvs = new Dictionary<string, TClassTable>();

                    // On supprime les detvtes sur certains contextes
                    // Métier Vente Séparée
                    List<DetVte> dvs = new List<DetVte>();
                    // Previously generated lines that are RFS sales in the BONS_DE_REDUCTION
                    // subfamily are collected first and deleted afterwards, so the detail table is
                    // not changed while it is being iterated. These lines are regenerated from the
                    // payment modes just below, which keeps repeated saves from stacking them.
                    foreach (TClassTable tclassloop in (TClassTable)_LigVte.GetTables("detvte"))
                    {
                        DetVte dv = new DetVte(this, tclassloop);
                        if (dv.IsVteRFS)
                        {
                            long? no_sousfamille = dv.GetNoSousFamille();
                            if (no_sousfamille == (long?)ArticleSpecial.BONS_DE_REDUCTION)
                            {
                                dvs.Add(dv);
                            }
                        }
                    }

                    foreach (DetVte dv in dvs)
                    {
                        dv._DetVte.Delete();
                    }

                    // Only payment modes with a nonzero amount can generate anticipated VAT lines
                    // or VAT refund lines.
                    foreach (ModReg mr in GetModRegs(true))
                    {
                        if (mr.Rg != 0)
                        {
                            // A created bon of type VENTE gets an anticipated VAT line at the rate
                            // of MaxNoTVA.
                            if (!mr.IsBonRetour)
                            {
                                // TVA sur listes d'envies
                                MetierBon mbe = mr.GetMetierCreateBon(e.ContexteMetier);
                                if (mbe != null)
                                {
                                    if (mbe.GetBonTypeBon() == TType_Bon.VENTE)
                                    {
                                        // GetTaxe1 returns a multiplier, so subtracting 1 gives
                                        // the rate. For example, 1.20 gives 0.20, which the label
                                        // shows as "20.00%".
                                        int noTVA = _MetierJourneeVente.GetCodeTva(_MetierJourneeVente.MaxNoTVA);
                                        decimal txTVA = _MetierJourneeVente.GetTaxe1(_MetierJourneeVente.MaxNoTVA) - 1;

                                        // addTVA records the VAT on the bon and returns its
                                        // amount, which is copied onto the generated line.
                                        decimal TVA = mbe.addTVA(noTVA, txTVA, mbe.GetBonMontant(), e.ContexteMetier.UserParams);

                                        // The generated line has quantity 1, and its entered price
                                        // and total both equal the bon amount.
                                        DetVte dv = AddDetail(e.ContexteMetier, (long)ArticleSpecial.BONS_DE_REDUCTION, 1);
                                        dv.QT_Vte = 1;
                                        dv.LibelleRFS = "TVA anticipée de " + (txTVA * 100).ToString("0.00", CultureInfo.InvariantCulture) + "% de " + TVA.ToString("n2") + " " + _MetierJourneeVente.GetSymboleMonnaire();
                                        dv.PVUSaisie = mbe.GetBonMontant();
                                        dv.PVT = mbe.GetBonMontant();
                                        dv.setTaxe1(txTVA + 1);
                                        dv.TVA = TVA;
                                        // VAT numbers map to letters starting at A: 1 gives "A", 2
                                        // gives "B", 3 gives "C".
                                        dv.CodeTva = ((char)('A' + noTVA - 1)).ToString();
                                        dv._AffecteLibelleProduit(e.ContexteMetier, dv.LibelleRFS);
                                    }
                                }
                            }
                            


                            // A returned bon of type VENTE gets one refund line for each VAT entry
                            // it holds. Each refund line has quantity -1, a negative total and a
                            // negative VAT, which reverses the anticipated VAT it recorded.
                            MetierBon mb2 = mr.GetMetierRetourBon();
                            if (mb2 != null)
                            {
                                if (mb2.GetBonTypeBon() == TType_Bon.VENTE)
                                {
                                    foreach (MetierBon.infoTVA infoTVA in mb2.GetListTVA())
                                    {
                                        DetVte dv = AddDetail(e.ContexteMetier, (long)ArticleSpecial.BONS_DE_REDUCTION, 1);
                                        dv.QT_Vte = -1;
                                        dv.LibelleRFS = "Remboursement TVA anticipée de " + (infoTVA.TauxTVA * 100).ToString("0.00", CultureInfo.InvariantCulture) + "% de " + infoTVA.MontantTVA.ToString("n2") + " " + _MetierJourneeVente.GetSymboleMonnaire();
                                        dv.PVUSaisie = mb2.GetBonMontant();
                                        dv.PVT = -mb2.GetBonMontant();
                                        dv.setTaxe1(infoTVA.TauxTVA + 1);
                                        dv.TVA = -infoTVA.MontantTVA;
                                        dv.CodeTva = ((char)('A' + infoTVA.CodeTva - 1)).ToString();
                                        dv._AffecteLibelleProduit(e.ContexteMetier, dv.LibelleRFS);
                                    }
                                }
                            }
                        }
                    }

                    // Running totals over the displayed details, written onto the sale line after
                    // the loop.
                    decimal PVT_HT = 0;
                    decimal PVT_TTC = 0;
                    decimal Ecotaxe_HT = 0;
                    decimal Ecotaxe_TTC = 0;
                    decimal Remise_HT = 0;
                    decimal Remise_TTC = 0;

                    #region Fixer le code_ligne dans detail

                    // Displayed detail lines are numbered from 1 in the order of the table, which
                    // was sorted by no_detvte after load.
                    int CodeLigne = 0;

                    // Only displayed lines are priced, numbered and summed here. Hidden lines are
                    // left untouched.
                    foreach (TClassTable dv in ((TClassTable)_LigVte.GetTables("detvte")).A_Afficher)
                    {
                        DetVte t = new DetVte(this, dv);
                        // Stores priced net of tax adjust pvtht, and other stores adjust pvt. The
                        // card discount is applied when gross minus card discount is smaller in
                        // absolute value than the current total minus the automatic article
                        // discount. Otherwise, any automatic discount is subtracted. Example:
                        // quantity 2, unit price 15, card discount 6 gives 24. With a total of 30
                        // and an automatic discount of 3, that gives 27. Since 24 < 27, the card
                        // discount wins, the total becomes 24 and the status becomes
                        // RemisePourcentageAgent.
                        if (_MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                        {
                            if (t.RemiseCarte != 0 && Math.Abs(t.QT_Vte * t.PVUSaisie - t.RemiseCarte) < Math.Abs((decimal)t._DetVte["pvtht"] - t.RemiseAutoArticle))
                            {
                                t.Statut = StatutVte.RemisePourcentageAgent;
                                dv["pvtht"] = t.QT_Vte * t.PVUSaisie - t.RemiseCarte;
                            }
                            else if (t.RemiseAutoArticle != 0)
                            {
                                t.Statut = StatutVte.SoldeBon;
                                dv["pvtht"] = (decimal)dv["pvtht"] - t.RemiseAutoArticle;
                            }
                        }
                        else
                        {
                            if (t.RemiseCarte != 0 && Math.Abs(t.QT_Vte * t.PVUSaisie - t.RemiseCarte) < Math.Abs((decimal)t._DetVte["pvt"] - t.RemiseAutoArticle))
                            {
                                t.Statut = StatutVte.RemisePourcentageAgent;
                                dv["pvt"] = t.QT_Vte * t.PVUSaisie - t.RemiseCarte;
                            }
                            else if (t.RemiseAutoArticle != 0)
                            {
                                t.Statut = StatutVte.SoldeBon;
                                dv["pvt"] = (decimal)dv["pvt"] - t.RemiseAutoArticle;
                            }
                        }

                        // The automatic article discount is cleared once it has been applied, so
                        // it cannot be subtracted again on a later save. CalCulSurModification
                        // then recomputes the dependent values of the line.
                        t.RemiseAutoArticle = 0;

                        t.CalCulSurModification(false);

                        dv["heure"] = HeureForce;

                        dv["code_ligne"] = ++CodeLigne;

                        // A fresh wrapper is used to read the recomputed real totals, eco-tax and
                        // VAT of the line.
                        DetVte dv2 = new DetVte(this, dv);

                        PVT_HT += dv2.PVTHT_Reel;
                        PVT_TTC += dv2.PVTTTC_Reel;
                        Ecotaxe_HT += dv2.EcoTaxeHT;
                        Ecotaxe_TTC += dv2.EcoTaxeTTC;

                        TClassTable TvaVente = null;
                        // The first line of a VAT code creates the summary row with that line's
                        // rate, and later lines with the same code add to it. The decimal casts
                        // require these numeric fields to be non-null on a newly added row.
                        if (!tctvs.ContainsKey(dv2.CodeTva))
                        {
                            TvaVente = tablestva.AddNewClassTable();
                            TvaVente["taxe1"] = dv2.Taxe1;
                            TvaVente["code_tva"] = dv2.CodeTva;
                            tctvs.Add(dv2.CodeTva, TvaVente);
                        }
                        else
                        {
                            TvaVente = tctvs[dv2.CodeTva];
                        }

                        TvaVente["remisettc"] = (decimal)TvaVente["remisettc"] + dv2.RemiseTTC;
                        TvaVente["remiseht"] = (decimal)TvaVente["remiseht"] + dv2.RemiseHT;
                        TvaVente["remiseartttc"] = (decimal)TvaVente["remiseartttc"] + dv2.RemiseArtTTC;
                        TvaVente["remiseartht"] = (decimal)TvaVente["remiseartht"] + dv2.RemiseArtHT;
                        TvaVente["tva"] = (decimal)TvaVente["tva"] + dv2.TVA;
                        TvaVente["ecotaxeht"] = (decimal)TvaVente["ecotaxeht"] + dv2.EcoTaxeHT;
                        TvaVente["ecotaxettc"] = (decimal)TvaVente["ecotaxettc"] + dv2.EcoTaxeTTC;
                        TvaVente["pvtttc"] = (decimal)TvaVente["pvtttc"] + dv2.PVTTTC_Reel;
                        TvaVente["pvtht"] = (decimal)TvaVente["pvtht"] + dv2.PVTHT_Reel;

                        // The sale's discount totals include both the global discount and the
                        // article discount of each line.
                        Remise_HT += dv2.RemiseHT + dv2.RemiseArtHT;
                        Remise_TTC += dv2.RemiseTTC + dv2.RemiseArtTTC;

                        // Cas de VRFS on met tout à zéro
                        if (dv2.IsVteRFS)
                        {
                            // Generated VAT lines for bons have already been added to the totals
                            // and the VAT rows above. Their stored price, discount and VAT columns
                            // are then cleared. The VAT is read first and written back through
                            // dv2.TVA after the tva column is set to 0.
                            long? no_sousfamille = dv2.GetNoSousFamille();
                            if (no_sousfamille == (long?)ArticleSpecial.BONS_DE_REDUCTION)
                            {
                                decimal TVA = dv2.TVA;

                                dv2.PVT = 0;
                                dv2.PAMP = 0;
                                dv2.PVUSaisie = 0;
                                dv["pvtht"] = 0;
                                dv["pvuht"] = 0;
                                dv["pvtttc"] = 0;
                                dv["pvt"] = 0;
                                dv["remiseartttc"] = 0;
                                dv["remiseartht"] = 0;
                                dv["remise"] = 0;
                                dv["remiseht"] = 0;
                                dv["valeur_taxe1_2"] = 0;
                                dv["tva"] = 0;

                                dv2.TVA = TVA;
                            }
                        }

                        // Called on each displayed line once its prices and status are final.
                        dv2.CalculInfoVte();

                        // A Freepry return creates a credit note (AVOIR) for MontantCh, issued to
                        // the return's member, flagged RFREEPRY and linked to this sale. The bon
                        // is saved later from _Listbon. The Freepry sales counter goes up by 1 and
                        // the detail's maj counter by 2, through instructions in Ins.
                        if (dv2.RetourFreepry != null)
                        {
                            MetierBon mf = new MetierBon();
                            mf.SetBonDateEmis(e.ContexteMetier, _MetierJourneeVente.GetEntVteDateVte());
                            mf.SetBonNoMonnaies(_MetierJourneeVente.MonnaiesMagasin.GetPariteNoMonnaies());
                            RetourFreepry rf = dv2.RetourFreepry;
                            mf.SetBonTypeBon(e.ContexteMetier, TType_Bon.AVOIR);
                            mf.SetBonMontant(rf.MontantCh);
                            mf.SetBonNoMembre(rf.No_Membre);
                            mf.SetBonLibelle(rf.Libelle);
                            mf.SetBonNoLigVte(_LigVte.GetMagicField("no_ligvte"));
                            mf.SetBonFlag((int)BonFlag.RFREEPRY | mf.GetBonFlag());

                            // A positive ParamsFreepryNJ sets the validity to the sale date plus
                            // that many days, for example plus 30. Zero or less gives a bon with
                            // no validity date.
                            int SoirDateFreepry = e.ContexteMetier.UserParams.GetInt32("ParamsFreepryNJ");
                            if (SoirDateFreepry > 0)
                            {
                                mf.SetBonDateValidite(_MetierJourneeVente.GetEntVteDateVte().AddDays(SoirDateFreepry));
                            }
                            else
                            {
                                mf.SetBonDateValidite(null);
                            }

                            _Listbon.Add(mf);
                            Ins.Add(new InsUpdateMagic("freepry", new Field[] { new UField("cptvte", 1, "+") }, dv2.RetourFreepry.No_Freepry));
                            Ins.Add(new InsUpdateMagic("detvte", new Field[] { new UField("maj", 2, "+") }, dv2.GetMagicField));


                        }

                        // Si le nombre d'article achete = 0 Pour le no membre cp
                        if (dv2.PVTTTC_Reel == 0 && dv2.IsCPCarte() == -1 && !_MetierJourneeVente.Recuperation)
                        {
                            //pas d'audit si c'est un Ch CAd
                            long? no_sousfamille = dv2.GetNoSousFamille();
                            // A line with a zero total and an IsCPCarte result of -1, outside
                            // recovery, is logged in the NF525 audit as an offered article.
                            // Generated RFS bon lines are excluded.
                            if (no_sousfamille == (long?)ArticleSpecial.BONS_DE_REDUCTION && dv2.IsVteRFS)
                            {
                                //pass
                            }
                            else
                            {
                                e.ContexteMetier.Logs.NF525.Audit328_PassageArticleOfferte(InfoVente().ToString(), "Article offert : " + dv2._FormatDescriptif(true));
                            }
                        }
                    }

                    //Fix pour decaler les numeros de lignes
                    ((TClassTable)tablestva).Sort((x, y) => ((decimal)x["taxe1"]).CompareTo((decimal)y["taxe1"]));
                    // VAT summary rows are sorted by ascending rate, then numbered from 1 in that
                    // order.
                    CodeLigne = 0;
                    foreach (TClassTable tva in (TClassTable)tablestva)
                    {
                        tva["code_ligne"] = ++CodeLigne;
                    }

                    // The detail totals are written onto the sale line. n_ligne counts every
                    // detail row, hidden ones included, while the sums cover displayed lines only.
                    _LigVte["pvtht"] = PVT_HT;
                    _LigVte["pvtttc"] = PVT_TTC;
                    _LigVte["ecotaxeht"] = Ecotaxe_HT;
                    _LigVte["ecotaxettc"] = Ecotaxe_TTC;
                    _LigVte["remiseht"] = Remise_HT;
                    _LigVte["remisettc"] = Remise_TTC;
                    _LigVte["n_ligne"] = ((TClassTable)_LigVte.GetTables("detvte")).Count; // Prévu pour les annulations mouvements.
                    _LigVte["soldepoint"] = 0;

                    // Identification de la carte utilisée
                    if (IsCarte())
                    {
                        // The account number of the card used is recorded only when the sale uses
                        // a card.
                        _LigVte["no_carte_compte"] = MetierCarteClient.GetCarteClientNoCarte();
                    }

                    #endregion
                    #region Mode de règlement
                    // A payment mode is deleted when its amount is null. It is also deleted when
                    // its amount is zero and it has no transaction id, no tax-free tag and no
                    // linked order. Finally, it is deleted when it is not validated or is
                    // deactivated. A zero-amount mode that carries a transaction id is kept.
                    // CalculInfoVte is called on every mode, including deleted ones.
                    foreach (TClassTable mr in (TClassTable)_LigVte.GetTables("modreg"))
                    {
                        if (mr["rg"] == null ||
                            (((decimal)mr["rg"] == 0) &&
                            ((mr["transacid"] == null || (string)mr["transacid"] == "") && (mr["tagdetaxe"] == null) &&
                             (mr["no_si_entcdecli"] == null))) || ((mr["tagvalide"] != null && !(bool)mr["tagvalide"]) || (mr["desactivation"] != null && (bool)mr["desactivation"])))
                        { // On ne met pas de solde à 0
                            mr.Delete();
                        }

                        ModReg imr = new ModReg(this, mr);
                        imr.CalculInfoVte();
                    }
                    #endregion
                    #region Info sur magasin
                    // The issuing entity is refreshed from the store of the sale day, overwriting
                    // the value that was checked at load.
                    e.ContexteMetier.SQLReader(String.Format("SELECT no_rev_entite FROM magasin WHERE no_magasin = {0}", _MetierJourneeVente.GetEntVteNoMagasin())
                        , delegate (SQLReaderResult data) { _LigVte["no_rev_entite"] = data.DataReader.GetInt64(0); }); ;
                    #endregion
                    #region Création automatique de cheques fidélité en fin de ticket
                    // Automatic loyalty cheques produced for the end of the ticket are added to
                    // the bons saved before commit.
                    _Listbon.AddRange(ChequeAutoFinDeTicket(e.ContexteMetier));
                    #endregion
                    #region Création du bon de remise pour les retours articles PEL0004439
                    // A positive bonremise creates a loyalty bon for that amount, dated on the
                    // sale day and flagged IMPORTVENTE. It is given to the card's member when the
                    // customer is a member, and is linked to this sale through no_ligvte.
                    if (_LigVte["bonremise"] != null && ((decimal?)_LigVte["bonremise"]) > 0)
                    {
                        MetierBon mb = new MetierBon();
                        mb.SetBonDateEmis(e.ContexteMetier, _MetierJourneeVente.GetEntVteDateVte());
                        mb.SetBonNoMonnaies(_MetierJourneeVente.MonnaiesMagasin.GetPariteNoMonnaies());
                        mb.SetBonMontant((decimal)_LigVte["bonremise"]);
                        mb.SetBonTypeBon(e.ContexteMetier, TType_Bon.FIDELITE);
                        mb.SetBonLibelle(LoadPack.StringFormat("Bon de fidélité sur retour : {0:d}", mb.GetBonDateEmis()));
                        mb.SetBonFlag((int)BonFlag.IMPORTVENTE | mb.GetBonFlag());
                        
                        if (IsMembre())
                        {
                            mb.SetBonNoMembre(MetierCarteClient.GetCarteClientNoMembre());
                        }

                        _Listbon.Add(mb);
                        _LigVte.LienTClassTable("no_ligvte", mb, 0);
                    }
                    #endregion
                }
                else if ((bool)_LigVte["modeecole"] != e.ContexteMetier.ModeEcoleCaisse)
                {
                    // An automatic cancellation whose stored école mode differs from the till's
                    // mode is rejected with DEBIT_MODEECOLE.
                    throw new UEG_Exception((int)CodeErreurMetierDebit.DEBIT_MODEECOLE, null);
                }
                else
                {
                    #region Annulation auto
                    #region Détails - Fixation du pvt s'il est inférieur au pvpht
                    // For an automatic cancellation, only the card discount is reapplied to line
                    // totals. Automatic article discounts, VAT rows and sale totals are not
                    // recomputed.
                    foreach (TClassTable dv in (TClassTable)_LigVte.GetTables("detvte"))
                    {
                        DetVte t = new DetVte(this, dv);
                        if (_MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                        {
                            if (t.RemiseCarte != 0 && Math.Abs(t.QT_Vte * t.PVUSaisie - t.RemiseCarte) < Math.Abs((decimal)t._DetVte["pvtht"] - t.RemiseAutoArticle))
                            {
                                t.Statut = StatutVte.RemisePourcentageAgent;
                                dv["pvtht"] = t.QT_Vte * t.PVUSaisie - t.RemiseCarte;
                            }
                        }
                        else
                        {
                            if (t.RemiseCarte != 0 && Math.Abs(t.QT_Vte * t.PVUSaisie - t.RemiseCarte) < Math.Abs((decimal)t._DetVte["pvt"] - t.RemiseAutoArticle))
                            {
                                t.Statut = StatutVte.RemisePourcentageAgent;
                                dv["pvt"] = t.QT_Vte * t.PVUSaisie - t.RemiseCarte;
                            }
                        }
                    }
                    #endregion
                    #region Mode de règlement
                    // Uses the same pruning rule as the normal save, but without recomputing the
                    // info of each payment mode.
                    foreach (TClassTable mr in (TClassTable)_LigVte.GetTables("modreg"))
                    {
                        if (mr["rg"] == null ||
                            (((decimal)mr["rg"] == 0) &&
                            ((mr["transacid"] == null || (string)mr["transacid"] == "") && (mr["tagdetaxe"] == null) &&
                             (mr["no_si_entcdecli"] == null))) || ((mr["tagvalide"] != null && !(bool)mr["tagvalide"]) || (mr["desactivation"] != null && (bool)mr["desactivation"])))
                        { // On ne met pas de solde à 0
                            mr.Delete();
                        }
                    }
                    #endregion
                    #endregion
                }

                // On every save path, the école mode of the sale day must match the till's mode.
                // Otherwise the save fails with DEBIT_MODEECOLE.
                if ((bool)MetierJourneeVente._EntVte["modeecole"] != e.ContexteMetier.ModeEcoleCaisse)
                {
                    throw new UEG_Exception((int)CodeErreurMetierDebit.DEBIT_MODEECOLE, null);
                }


                _LigVte["modeecole"] = e.ContexteMetier.ModeEcoleCaisse;
                // The instruction returned by FinFidelite is queued in Ins and sent with the other
                // instructions before commit.
                Ins.Add(FinFidelite());
                #endregion
                #region Promenons nous dans les API du DEBIT

                SetVersionProgramme();

                #endregion
            };

            // Handles the ticket that this sale refers to through autoannule_no_ligvte. When
            // autoannulation is true, that ticket is marked as cancelled by a direct replicator
            // update, separate from Ins. When it is false, this sale becomes a modification of
            // that ticket, and a cancelling sale built by Annulation from the current payment
            // modes is saved inside the same transaction.
            EvAvantSauvegardeBlock += (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e) =>
            {
                if (_LigVte["autoannulation"] != null)
                {
                    if ((bool)_LigVte["autoannulation"])
                    {
                        e.ContexteMetier.SendToReplicateur(new InstructionUpdate("ligvte", new Field[]  { new Field("annulation", true) }, Convert.ToString(_LigVte["autoannule_no_ligvte"])), RepPriorities, Constantes.JobTypes.SimpleUpdate, new string[] { _MetierJourneeVente.GetEntVteNoMagasin().ToString() });
                    }
                    else
                    {
                        _LigVte["no_ligvteann"] = null;
                        _LigVte["no_ligvtemodif"] = _LigVte["autoannule_no_ligvte"];

                        MetierDebit mddelete = Annulation(e.ContexteMetier, (long?)_LigVte["autoannule_no_ligvte"], (string)_LigVte["annulationlibelle"], GetModRegs(true));
                        // The cancelling sale must share the till's école mode, just like this
                        // one.
                        if ((bool)mddelete._LigVte["modeecole"] != e.ContexteMetier.ModeEcoleCaisse)
                        {
                            throw new UEG_Exception((int)CodeErreurMetierDebit.DEBIT_MODEECOLE, null);
                        }

                        mddelete.SetNomLogiciel("");
                        if (mddelete != null)
                        {
                            // The cancelling sale is saved with false as the second argument,
                            // while every other nested save in these handlers passes true.
                            mddelete.Sauvegarde(e.ContexteMetier, false);
                        }
                    }
                    if (_LigVte["autoannule_no_ligvte"] != null)
                    {
                        // Each ticket that is cancelled or modified this way is logged in the
                        // NF525 audit under its formatted document reference.
                        e.ContexteMetier.Logs.NF525.Audit190_AnnulationComptableTicket(Signature.FormatNF525DocumentTicket((long)_LigVte["autoannule_no_ligvte"]));
                    }
                }
            };

            // Runs after the sale rows are written and before the commit. It saves the dependent
            // bons and cards and queues every replication instruction, then sends Ins.
            EvApresSauvegardeAvantCommit += (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e) =>
            {
                // Each displayed detail gets an update instruction that carries the stock setting
                // of the sale day.
                foreach (TClassTable dv in ((TClassTable)_LigVte.GetTables("detvte")).A_Afficher)
                {
                    InstMajDetvteMagic iiv = new InstMajDetvteMagic(dv.GetMagicField("no_detvte"));
                    iiv.StockFixe = _MetierJourneeVente.StockFixe;
                    Ins.Add(iiv);
                }

                #region PEL0002346
                // When MetaFonction is not set, each linked order is updated with the number of
                // this sale.
                if (!MetaFonction)
                {
                    foreach (long no_si_entcdecli in _NoEntcdeclis)
                    {
                        Ins.Add(new InstMajCdeCliMagic(no_si_entcdecli.ToString(), _LigVte.GetMagicField("no_ligvte")));
                    }
                }
                #endregion

                #region Liens vers des détails pour les annulations de modreg
                if (!MetaFonction)
                {
                    bool freepryReduit = false;
                    // For each payment mode: its detail links are rewritten, its created bon is
                    // saved and linked, returned or issued bons are updated, and prepaid cards are
                    // charged, debited or locked.
                    foreach (ModReg mr in GetModRegs(true))
                    {
                        if (mr.DetVtes != null && mr.DetVtes.Count > 0)
                        {
                            foreach (DetVte dv in mr.DetVtes)
                            {
                                Ins.Add(new InsInsertMagic("lienmodregdetvte", new Field[] { mr._ModReg.GetMagicField("no_modreg"), dv._DetVte.GetMagicField("no_detvte") }));
                            }
                        }


                        MetierBon mbe = mr.GetMetierCreateBon(e.ContexteMetier);
                        if (mbe != null)
                        {
                            // The created bon belongs to the card's member only when the customer
                            // is a member and the bon is not a credit note. In every other case,
                            // the member is cleared.
                            if (IsMembre() && mbe.GetBonTypeBon() != TType_Bon.AVOIR)
                            {
                                mbe.SetBonNoMembre(MetierCarteClient.GetCarteClientNoMembre());
                            }
                            else
                            {
                                mbe.SetBonNoMembre(null);
                            }


                            mbe.Sauvegarde(e.ContexteMetier, true);
                            // After the bon is saved, the payment mode's no_bon is set to the
                            // number the new bon received.
                            Ins.Add(new InsUpdateMagic("modreg", new Field[] { mbe.GetPrincipalMagicField("no_bon") }, mr._ModReg.GetMagicField("no_modreg")));

                            long? no_si_entcdecli = mbe.GetBonNoSiEntCdeCli();
                            if (no_si_entcdecli.HasValue)
                            {
                                #region Une création vente complémentaire équilibre le reste à payer de la commande liée
                                // A bon tied to an order marks that order as TERMINEE. Every
                                // detail line of the order then gets qte_annul set to 0.
                                Ins.Add(new InsUpdateMagic("si_entcdecli", new Field[] {
                                    new Field("etat", (int)StatutCommande.TERMINEE),

                                }, mbe.GetBonNoSiEntCdeCli()));



                                e.ContexteMetier.SQLReader(String.Format("SELECT no_si_detcdecli, qte_cde - qte_exp FROM si_detcdecli LEFT JOIN si_ligcdecli USING(no_si_ligcdecli) WHERE no_si_entcdecli = {0}", mbe.GetBonNoSiEntCdeCli())
                                    , delegate (SQLReaderResult data) { Ins.Add(new InsUpdateMagic("si_detcdecli", new Field[]
                        {
                            new Field("qte_annul", 0),
                        }, data.DataReader.GetInt32(0))); });

                                #endregion
                            }


                        }

                        MetierBon mb2 = mr.GetMetierRetourBon();
                        if (mb2 != null)
                        {
                            // A returned bon gets an update whose flag is true for a normal sale
                            // and false for an automatic cancellation.
                            Ins.Add(new InstMajBon(mb2.GetBonNoBon().Value, _LigVte["autoannulation"] == null || (!(bool)_LigVte["autoannulation"])));
                        }
                        else if (_LigVte["autoannulation"] != null && (bool)_LigVte["autoannulation"])
                        {
                            // Annulation de bon d'émission que l'on passe en quarantaine
                            MetierBon mb3 = mr.GetMetierEmissionBon();
                            if (mb3 != null && !mb3.IsCreation())
                            {
                                // On an automatic cancellation, a bon issued by an existing
                                // payment mode is put into quarantine. Its order, if any, goes
                                // back to NON_VALIDEE with the current time as cancellation date,
                                // and each detail's qte_annul becomes ordered minus shipped,
                                // floored at 0. For example, 5 ordered and 2 shipped gives 3,
                                // while 2 ordered and 4 shipped gives 0.
                                Ins.Add(new InstructionQuarantaine("bon", mb3.GetBonNoBon().ToString(), TypeQuarantaine.INCOMPLETE));

                                long? no_si_entcdecli = mb3.GetBonNoSiEntCdeCli();
                                if (no_si_entcdecli.HasValue)
                                {
                                    #region On inverse tous les statuts pour la commande
                                    Ins.Add(new InsUpdateMagic("si_entcdecli", new Field[] {
                                    new Field("etat", (int)StatutCommande.NON_VALIDEE),
                                    new Field("date_annulation", DateTime.Now),
                                }, mb3.GetBonNoSiEntCdeCli()));

                                    e.ContexteMetier.SQLReader(String.Format("SELECT no_si_detcdecli, qte_cde - qte_exp FROM si_detcdecli LEFT JOIN si_ligcdecli USING(no_si_ligcdecli) WHERE no_si_entcdecli = {0}", mb3.GetBonNoSiEntCdeCli())
                                    , delegate (SQLReaderResult data)
                                    {
                                        Ins.Add(new InsUpdateMagic("si_detcdecli", new Field[]
                                        {
                                            new Field("qte_annul", Math.Max(0, data.DataReader.GetInt32(1))),
                                        }, data.DataReader.GetInt32(0)));
                                    });
                                    #endregion
                                }
                            }
                        }

                        #region Réduction compteur Freepry
                        // The Freepry counters go down by 1 per Freepry return line, once per save
                        // thanks to the freepryReduit flag. Because this sits inside the payment
                        // mode loop, it runs only when there is at least one payment mode.
                        if (!freepryReduit && _LigVte["autoannulation"] != null && (bool)_LigVte["autoannulation"])
                        {
                            freepryReduit = true;
                            // On réduit le compteur de FreePry si annulation
                            foreach (TClassTable dv in (TClassTable)_LigVte.GetTables("detvte"))
                            {
                                DetVte dvinfos = new DetVte(this, dv);

                                if (dvinfos.RetourFreepry != null)
                                {
                                    Ins.Add(new InsUpdateMagic("freepry", new Field[]
                                    {
                                    new UField("cptvte", 1, "-")
                                    }, dvinfos.RetourFreepry.No_Freepry));
                                }
                            }
                        }
                        #endregion

                        #region [MCP] Création du num CP carte pour le mode de règlement CPCarte
                        // Une carte existante perd ce qu'elle paie et gagne ce qu'on y charge (règlement négatif)
                        if ((mr.TypeReglement == ComportementReglement.ChargementCarteP || mr.TypeReglement == ComportementReglement.PayementCarteP) && !mr.IsCreationCPCarte)
                        {
                            // For an existing prepaid card, the value changes by minus the payment
                            // amount. A charge of Rg -50 adds 50, and a payment of Rg 20 removes
                            // 20.
                            Ins.Add(new InsUpdateMagic("cp_carte", new Field[] { new UField("valeur", -mr.Rg, "+") }, mr.MetierCPCarte.GetPrincipalMagicField("no_cp_carte")));
                        }

                        if (mr.TypeReglement == ComportementReglement.ChargementCarteP)
                        {
                            MetierCPCarte imrck = mr.MetierCPCarte;
                            // A newly sold card is saved with its offline amount and its sold
                            // flag, and the payment mode's no_cp_carte is then set to the card's
                            // new number.
                            if (mr.IsCreationCPCarte)
                            {
                                imrck.SauveMontantOFF();
                                imrck.SetCPCarteVendue(true);

                                imrck.Sauvegarde(e.ContexteMetier, true);
                                Ins.Add(new InsUpdateMagic("modreg", new Field[] { imrck.GetPrincipalMagicField("no_cp_carte") },
                                    mr._ModReg.GetMagicField("no_modreg")));
                            }
                            else if (imrck.MetierCPParam.OptionCP.Rechargeable)
                            {
                                // Une recherche dans le param pour dire si c'est un renouvellement automatique
                                if (imrck.MetierCPParam.OptionCP.ResetMontantSiRechercheDatePerime)
                                {
                                    if (imrck.GetCPCarteDateValidite() != null)
                                    {
                                        // A rechargeable card whose validity ended before the sale
                                        // date also gets its previous value subtracted, after the
                                        // charge queued above. For example, an expired value of 30
                                        // with a charge of 50 gives +50 then -30, leaving 50.
                                        if (imrck.GetCPCarteDateValidite() < _MetierJourneeVente.GetEntVteDateVte())
                                        {
                                            Ins.Add(new InsUpdateMagic("cp_carte", new Field[]
                                            {
                                        new UField("valeur", 0 - imrck.GetCPCarteValeur(), "+")
                                            }, imrck.GetPrincipalMagicField("no_cp_carte")));
                                        }
                                    }
                                }

                                if (imrck.MetierCPParam.OptionCP.RecalculValidite)
                                {
                                    // When the validity is recalculated from the sale date, a null
                                    // result clears date_validite through the "%nil%" value.
                                    DateTime? datevalidite = imrck.GetCalculDateValidite(_MetierJourneeVente.GetEntVteDateVte());
                                    if (datevalidite != null)
                                    {
                                        Ins.Add(new InsUpdateMagic("cp_carte", new Field[]
                                        {
                                            new Field("date_validite", StringSQL.FormatSQLDate(datevalidite.Value))
                                        }, imrck.GetPrincipalMagicField("no_cp_carte")));
                                    }
                                    else
                                    {
                                        Ins.Add(new InsUpdateMagic("cp_carte", new Field[]
                                        {
                                            new Field("date_validite", "%nil%")
                                        }, imrck.GetPrincipalMagicField("no_cp_carte")));
                                    }
                                }
                            }

                            // The bonus applies when it is enabled and the sale date lies within
                            // the optional start and end dates. It adds minus Rg × P100 / 100,
                            // rounded to TailleDecimal. For example, Rg -50 with P100 10 and 2
                            // decimals adds 5.00. This holds for new cards as well as for
                            // recharges.
                            if (imrck.MetierCPParam.OptionCP.ActiverBonus
                                && (!imrck.MetierCPParam.OptionCP.ADateDebut
                                    || imrck.MetierCPParam.OptionCP.DateDebut <= _MetierJourneeVente.GetEntVteDateVte())
                                && (!imrck.MetierCPParam.OptionCP.ADateFin
                                    || imrck.MetierCPParam.OptionCP.DateFin >= _MetierJourneeVente.GetEntVteDateVte()))
                            {
                                // On ajoute le bonus à la ligne
                                Ins.Add(new InsUpdateMagic("cp_carte", new Field[]
                                {
                                        new UField("valeur", Math.Round(-mr.Rg * imrck.MetierCPParam.OptionCP.P100 / 100, e.ContexteMetier.UserParams.LocalComportement.TailleDecimal), "+")
                                }, imrck.GetPrincipalMagicField("no_cp_carte")));
                            }
                        }
                        else if (mr.TypeReglement == ComportementReglement.PayementCarteP)
                        {
                            // On passe la carte précédemment utilisée à verrouillée
                            MetierCPCarte imrck = mr.MetierCPCarte;
                            // A single-use card used as payment is locked.
                            if (imrck.MetierCPParam.OptionCP.UtilisableUneFois)
                            {
                                Ins.Add(new InsUpdateMagic("cp_carte", new Field[]
                                {
                                        new Field("verrou", true)
                                }, imrck.GetPrincipalMagicField("no_cp_carte")));
                            }
                        }
                        #endregion
                    }
                }
                #endregion

                // An automatic cancellation puts into quarantine the debited bons, the existing
                // service follow-ups and the floating points of the cancelled ticket, instead of
                // saving new bons.
                if (_LigVte["autoannulation"] != null && (bool)_LigVte["autoannulation"])
                {
                    #region Liens vers des bons annulés

                    if (!MetaFonction)
                    {
                        foreach (long no_bon in _ListbonRemove)
                        {
                            Ins.Add(new InstructionQuarantaine("bon", no_bon.ToString(), TypeQuarantaine.INCOMPLETE));
                        }
                    }
                    #endregion

                    #region Suivi en service
                    if (!MetaFonction)
                    {
                        foreach (MetierSuiviService ms in _ListSuiviService)
                        {
                            if (!ms.IsCreation())
                            {
                                Ins.Add(new InstructionQuarantaine("ts_suivis", ms.GetTSSuivieNoTSSuivis().ToString(), TypeQuarantaine.INCOMPLETE));

                            }
                        }
                    }
                    #endregion

                    #region Point flottant suppression
                    // The quarantine of floating points is queued from the row callback, so
                    // nothing is queued when the cancelled ticket has no cartepointflottant row.
                    e.ContexteMetier.SQLReader(String.Format("SELECT point FROM cartepointflottant WHERE no_ligvte = {0}", Convert.ToString((object)_LigVte["autoannule_no_ligvte"])), delegate (SQLReaderResult Data)
                    {
                        Data.DataReader.GetInt32(0);
                        Ins.Add(new InstQuanrantaineWithCondition("cartepointflottant", "cartepointflottant.no_ligvte = {0}", TypeQuarantaine.INCOMPLETE, new Field[] { new Field("no_ligvte", Convert.ToString(_LigVte["autoannule_no_ligvte"])) }, false));
                        Ins.Add(new InstQuanrantaineWithCondition("cartepointflottant", "cartepointflottant.no_ligvte = {0}", TypeQuarantaine.INCOMPLETE, new Field[] { new Field("no_ligvte", Convert.ToString(_LigVte["autoannule_no_ligvte"])) }, false));
                    });
                    #endregion
                }
                else
                {
                    // In a normal save, a nonzero pointflottant inserts a floating-point row with
                    // the points, the card number, the sale date and a link to this sale.
                    Instruction iiipointfin = null;
                    #region Point flottant
                    if (_LigVte["pointflottant"] != null && (int)_LigVte["pointflottant"] != 0)
                    {
                        iiipointfin = new InsInsertMagic("cartepointflottant", new Field("point", (int)_LigVte["pointflottant"])
                                                                        , new Field("no_carte", MetierCarteClient.GetCarteClientNoCarte()?.ToString())
                                                                        , new Field("datecreation", _MetierJourneeVente.GetEntVteDateVte())
                                                                        , _LigVte.GetMagicField("no_ligvte"));



                        Ins.Add(iiipointfin);

                    }
                    #endregion

                    #region Sauvegarde des bons ... Inclus les bons de cadeaux et les chèques cadeaux
                    // Saves every bon gathered in _Listbon: the loaded ones, the Freepry credit
                    // notes, the automatic cheques and the return discount bon.
                    foreach (MetierBon mb in _Listbon)
                    {
                        mb.Sauvegarde(e.ContexteMetier, true);
                    }

                    // A CREDIT|CHEQUE_CADEAU payment whose gift info asks for a cheque creates a
                    // loyalty bon. It uses the fixed amount when Montant is set, and otherwise the
                    // percentage together with the PlusCher choice. The bon also gets the
                    // threshold, the member when there is one, and the link to this sale, and it
                    // is saved immediately.
                    ModReg mr = RechercherReg(ComportementReglement.CREDIT | ComportementReglement.CHEQUE_CADEAU);
                    if (mr != null && mr.InfoCadeaux != null && mr.InfoCadeaux.cheque)
                    {
                        MetierBon mbccadeaux = new MetierBon();
                        mbccadeaux.SetBonTypeBon(e.ContexteMetier, TType_Bon.FIDELITE);
                        mbccadeaux.SetBonDateEmis(e.ContexteMetier, _MetierJourneeVente.GetEntVteDateVte());
                        mbccadeaux.SetBonNoMonnaies(_MetierJourneeVente.MonnaiesMagasin.GetPariteNoMonnaies());
                        mbccadeaux.SetBonLibelle(LoadPack.StringFormat("Création Automatique (RF) : {0:d}", mbccadeaux.GetBonDateEmis()));

                        if (mr.InfoCadeaux.Montant != null)
                        {
                            mbccadeaux.SetBonMontant((decimal)mr.InfoCadeaux.Montant);

                        }
                        else if (mr.InfoCadeaux.Pourcentage != null)
                        {
                            mbccadeaux.SetBonPourcentage((decimal)mr.InfoCadeaux.Pourcentage);
                            mbccadeaux.SetBonPlusCher(mr.InfoCadeaux.PlusCher);
                        }

                        if (IsMembre())
                        {
                            mbccadeaux.SetBonNoMembre(MetierCarteClient.GetCarteClientNoMembre());
                        }

                        mbccadeaux.SetSeuil(mr.InfoCadeaux.Seuil);
                        mbccadeaux.SetBonNoLigVte(_LigVte.GetMagicField("no_ligvte"));
                        mbccadeaux.TypeRb = 1;
                        mbccadeaux.Sauvegarde(e.ContexteMetier, true);

                    }

                    #endregion
                }

                // On every save path, the signing instruction and the large-ticket instruction are
                // the last ones queued.
                Ins.Add(new InsSignerVente("ligvte", _LigVte.GetMagicField("no_ligvte")));
                Ins.Add(new InsGrandTicket(_LigVte.GetMagicField("no_ligvte")));



                // The whole Ins list is sent in one replicator call, targeted at the store of the
                // sale day.
                e.ContexteMetier.SendToReplicateur(Ins, RepPriorities, Constantes.JobTypes.SimpleUpdate, new string[] { _MetierJourneeVente.GetEntVteNoMagasin().ToString() });

            };

            // After the save, outside recovery, the sale summary is written to the "Vte" log.
            EvApresSauvegarde += (object sender, ContexteMetierNoReturnsEventArgs e) =>
            {
                if (!_MetierJourneeVente.Recuperation)
                {
                    using (e.ContexteMetier.UseLog("Vte"))
                    {
                        ULog log = e.ContexteMetier.Logs;
                        StringBuilder sb = InfoVente();
                        log.Info(sb.ToString());
                    }
                }

            };
        }
    }
}
