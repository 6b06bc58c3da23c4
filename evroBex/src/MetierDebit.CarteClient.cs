/*
 * Part of the sales-debit business class. It covers attaching a loyalty client card, computing the
 * amounts of settlement lines paid by vouchers, totalling gift points and gifts, and listing and
 * adding article detail lines. Attaching a card goes through LoadFromCarteClient, then
 * AddCarte(ContexteMetier, MetierCarteClient). LoadFromCarteClient clears the client data and
 * reloads vouchers, accounts, recent tickets and loyalty cards. AddCarte then drops settlements
 * tied to the previous client and rescans gifts. The card and related lists are shared state, and
 * the code that changes them mostly holds lock(this). RecalculMontantBon guards its heavy branch
 * with the _reentrance counter.
 */
using logger;
using ralrifen_Clients;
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
using System.Data;
using System.Linq;
using System.Text;

namespace evroBex
{
    public partial class MetierDebit : CMetier
    {
        #region Methode

        /// <summary>
        /// Met à jour le montant du bon si type RB ou RBM en fonction du reste à payer du debit
        /// </summary>
        /// <param name="modreg"></param>
        private void RecalculMontantBon(MetierDebit.ModReg modreg)
        {
            // Nothing is recalculated when the sale is cancelled, when the sale line already has a
            // stored no_ligvte, or when ArretAutoFinDebit reports true.
            if(GetAnnulation()||this._LigVte["no_ligvte"]!=null|| ArretAutoFinDebit()) return;

            // The voucher behind this settlement line decides which branch runs: fixed-type
            // vouchers are taken at face value, and discount vouchers are spread over the sale.
            MetierBon BonRetour = modreg.GetMetierRetourBon();

            // BP, credit-note (Avoir) and BS vouchers are always settled for their full amount.
            if (BonRetour.GetBonTypeBon()==TemplateObjet.TType_Bon.BonBP || BonRetour.GetBonTypeBon() == TemplateObjet.TType_Bon.BonAvoir || BonRetour.GetBonTypeBon() == TemplateObjet.TType_Bon.BonBS)
            {
                // "rg" holds the settlement amount of the line.
                modreg._ModReg["rg"] = BonRetour.GetBonMontant();
            }
            else if (BonRetour.GetBonTypeBon() == TemplateObjet.TType_Bon.BonChequeCadeaux && _ParamsValues.GetBool("ParamsChequecadeauNonSecable")==false)
            {
                // A gift cheque is taken at full value when ParamsChequecadeauNonSecable is false;
                // when it is true, the cheque falls into the discount branch below.
                modreg._ModReg["rg"] = BonRetour.GetBonMontant();
            }

            else
            {
                // The counter check below lets the body run at most two levels deep. A call that
                // comes back in beyond that skips the recalculation but still reaches AddFidelite.
                lock (this)
                {

                    if (_reentrance < 2)
                    {
                        _reentrance += 1;

                        try
                        {

                            //On compte le nb de Bon RP
                            int nbBonRemise = 0;
                            // Pairs each discount-voucher settlement line with its voucher, so
                            // each line's amount can be set once the vouchers are sorted.
                            List<KeyValuePair<MetierDebit.ModReg, MetierBon>> liste = new List<KeyValuePair<MetierDebit.ModReg, MetierBon>>();

                            // Every "modreg" table of the sale line is wrapped in a ModReg,
                            // including the line being recalculated.
                            foreach (TClassTable tm in _LigVte.GetTables("modreg"))
                            {
                                MetierDebit.ModReg metierModreg = new MetierDebit.ModReg(this, tm);
                                MetierBon bonmod = metierModreg.GetMetierRetourBon();

                                // Only BonRemise vouchers take part. nbBonRemise counts those with
                                // a percentage that apply to the most expensive article
                                // (GetBonPlusCher).
                                if (bonmod != null && bonmod.GetBonTypeBon() == TemplateObjet.TType_Bon.BonRemise)
                                {
                                    liste.Add(new KeyValuePair<MetierDebit.ModReg, MetierBon>(metierModreg, bonmod));
                                    // These "most expensive article" vouchers are the only ones
                                    // that use the remiseMax0 list built below.
                                    if (bonmod.GetBonP100().HasValue == true && bonmod.GetBonPlusCher() == true) { nbBonRemise++; }
                                }
                            }

                            //Construction de la liste des remises P0 en vertu de la surchage de BonRemiseIntervalle
                            List<remsiemax> remiseMax0 = new List<remsiemax>();
                            // The unit-price list is built only when at least one "most expensive
                            // article" voucher is present. Otherwise it stays empty.
                            if(nbBonRemise > 0)
                            {
                                // With a journey-level filter, eligible lines come from its "RFS"
                                // entry. If the filter exists but has no "RFS" entry, the list
                                // stays empty and those vouchers get an amount of 0 below.
                                if (_MetierJourneeVente.filterRB != null)
                                {
                                    // The filter's Datas keys are sub-family numbers written as
                                    // strings and compared with GetNoSousFamille(). A line with no
                                    // sub-family is compared as "0".
                                    Filters.Extractor.Filter f = _MetierJourneeVente.filterRB.GetRawFilter("RFS");

                                    //s il y a une restriction
                                    if (f != null)
                                    {
                                        //restriction
                                        if (f.SaveMode == Filters.Extractor.Filter.FilterMode.Include)
                                        {
                                            //les lignes autorisées
                                            foreach (DetVte d in GetDetVtes())
                                            {
                                                // In Include mode, the code adds lines whose
                                                // sub-family is absent from the keys. Sale or promo
                                                // lines, set-promo lines, and lines with zero or
                                                // negative quantity or total are never added.
                                                if (f.Datas.Keys.Contains(d.GetNoSousFamille().GetValueOrDefault().ToString()) == false
                                                    && d.IsSoldeOrPromo == false && d.isPromoEnsemble == false && d.QT_Vte > 0 && d.PVT > 0)
                                                {
                                                    // Unit price of the line. For example, PVT 30 with
                                                    // QT_Vte 3 gives 10. Requiring QT_Vte > 0 keeps the
                                                    // division safe.
                                                    decimal p = d.PVT / (decimal)d.QT_Vte;
                                                    // The quantity is stored too, so one line can serve
                                                    // as many vouchers as it has units.
                                                    remiseMax0.Add(new remsiemax() { montant = p, qte = d.QT_Vte, detvte = d });
                                                }
                                            }
                                        }
                                        else
                                        {
                                            //les lignes interdites
                                            foreach (DetVte d in GetDetVtes())
                                            {
                                                // In the other filter mode, only lines whose
                                                // sub-family is among the keys are eligible, with
                                                // the same exclusions.
                                                if (f.Datas.Keys.Contains(d.GetNoSousFamille().GetValueOrDefault().ToString()) == true
                                                    && d.IsSoldeOrPromo == false && d.isPromoEnsemble == false && d.QT_Vte > 0 && d.PVT > 0)
                                                {
                                                    decimal p = d.PVT / (decimal)d.QT_Vte;
                                                    remiseMax0.Add(new remsiemax() { montant = p, qte = d.QT_Vte, detvte = d });
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Without a journey filter, every line that is not a sale,
                                    // promo or set-promo line and has positive quantity and total
                                    // is eligible.
                                    foreach (DetVte d in GetDetVtes())
                                    {
                                        if (d.IsSoldeOrPromo == false && d.isPromoEnsemble == false && d.QT_Vte > 0 && d.PVT > 0)
                                        {
                                            decimal p = d.PVT / (decimal)d.QT_Vte;
                                            remiseMax0.Add(new remsiemax() { montant = p, qte = d.QT_Vte, detvte = d });
                                        }
                                    }
                                }
                                // Sorts by unit price in descending order (the comparison is
                                // negated), so index 0 always holds the dearest remaining article.
                                // For example, prices 10, 25 and 5 become 25, 10, 5.
                                remiseMax0.Sort(delegate (remsiemax x, remsiemax y)
                                {
                                    return -x.montant.CompareTo(y.montant);
                                }
                               );
                            }
                            //tri des P100 par ordre décroissant
                            liste.Sort ( delegate (KeyValuePair<MetierDebit.ModReg, MetierBon> x, KeyValuePair<MetierDebit.ModReg, MetierBon> y) { return -x.Value.GetBonMontant(100, this._MetierJourneeVente.GetArrondiRemise(), this._ParamsValues.LocalComportement.TailleDecimal).CompareTo(y.Value.GetBonMontant(100, this._MetierJourneeVente.GetArrondiRemise(), this._ParamsValues.LocalComportement.TailleDecimal)); } );
                            
                            //calcul du solde
                            decimal solde = this.GetTotalDetailRB(BonRetour.IsRF());
                            // Negative settlements on the sale, excluding this line, are taken off
                            // the balance the vouchers can discount.
                            decimal SoldeNegatif = this.GetTotalRegNegatif(modreg);
                            //Remise P100 calculé uniquement sur 100% 
                            decimal solde100 = solde - SoldeNegatif - RechercherRemiseSansRremiseP100();
                            // solde2 is passed by ref to GetMontant, so each voucher's call can
                            // change the balance the next vouchers see. solde3 stays at the
                            // starting value.
                            decimal solde2 = solde - SoldeNegatif;
                            decimal solde3 = solde2; //suppresion ecard ne pas recuperer la totalité pour les remises P% | P-
                            //on prend en 1er les remises montant puis on pondère
                            foreach (KeyValuePair<MetierDebit.ModReg, MetierBon> p in liste)
                            {
                               // Copy of the settlement line. The next lines attach the article it
                               // discounts to this copy.
                               ModReg newModregRBmax0 = new ModReg(this, p.Key._ModReg);

                               //si on a cumul de remise on prend les bon max en premier
                               if (p.Value.GetBonP100().HasValue==true && p.Value.GetBonPlusCher() == true)
                               {
                                    // Each "most expensive article" voucher takes the unit price
                                    // at the head of the list as its base, and the threshold falls
                                    // back to OptionVente.SeuilRb when the voucher's own
                                    // GetSeuil() is 0.
                                    if (remiseMax0.Count > 0)
                                    {
                                        p.Key._ModReg["rg"] = p.Value.GetMontant(remiseMax0[0].montant, ref solde2, solde3, this._MetierJourneeVente.GetArrondiRemise(), this._ParamsValues.LocalComportement.TailleDecimal, this._ParamsValues.GetBool("ParamsChequecadeauNonSecable"), (p.Value.GetSeuil() == 0 ? this._ParamsValues.LocalComportement.OptionVente.SeuilRb : p.Value.GetSeuil()));

                                        // The copy's detail list is replaced, so the discount is
                                        // spread only over the single article this voucher took.
                                        newModregRBmax0.DetVtes?.Clear();
                                        List<DetVte> detvtes = new List<DetVte>();
                                        detvtes.Add(remiseMax0[0].detvte);
                                        newModregRBmax0.DetVtes = detvtes;

                                        //on gère la quantité pour avec vendu autant de remise que de rbP0
                                        remiseMax0[0].qte--;
                                        if (remiseMax0[0].qte <= 0)
                                        {
                                            // An article with no units left is removed, so the
                                            // next voucher moves to the next highest unit price.
                                            remiseMax0.RemoveAt(0);
                                        }
                                        // Spreads the entered amount of the copy over the one
                                        // article attached to it.
                                        this._RepartitionRE(newModregRBmax0.RgSaisie, newModregRBmax0.DetVtes);
                                    }
                                    else
                                    {
                                        // When no eligible article is left, the voucher is worth
                                        // nothing on this sale.
                                        p.Key._ModReg["rg"] = 0;
                                    }
                                }
                                else
                                {
                                    // Other discount vouchers work on the 100% base, with the same
                                    // threshold fallback as above.
                                    p.Key._ModReg["rg"] = p.Value.GetMontant(solde100, ref solde2, solde3, this._MetierJourneeVente.GetArrondiRemise(), this._ParamsValues.LocalComportement.TailleDecimal, this._ParamsValues.GetBool("ParamsChequecadeauNonSecable"), (p.Value.GetSeuil() == 0 ? this._ParamsValues.LocalComportement.OptionVente.SeuilRb : p.Value.GetSeuil()));
                                }

                                ModReg m = newModregRBmax0;

                                // A line is valid only when its computed amount is non-null and
                                // non-zero.
                                p.Key.TagValide = p.Key._ModReg["rg"] == null || (decimal)p.Key._ModReg["rg"] == 0 ? false : true;
                            }

                            //si rien des rmise montant pas d'abord pour le mode de réglement saisie alors définin le montant à la totalité du montant
                            if (liste.Count <= 0)
                            {
                                // With no discount voucher on the sale, the line being
                                // recalculated keeps its voucher's full amount.
                                modreg._ModReg["rg"] = BonRetour.GetBonMontant();
                            }
                        }
                        finally
                        {
                            // Runs even if a calculation throws, so the depth counter stays
                            // correct for later calls.
                            _reentrance -= 1;
                        }
                    }

                    //on gere les points et les cadeaux
                    AddFidelite();
                }
            }
        }

        /// <summary>
        /// Recupère les bons à créer sur le serveur
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <returns></returns>
        public List<MetierBon> GetBonDebit(ContexteMetier ContexteMetier)
        {
            // Collects the vouchers the settlement lines will create on the server, then adds the
            // vouchers held in _Listbon.
            List<MetierBon> liste = new List<MetierBon>();

            // Lines whose GetMetierCreateBon returns null are skipped.
            foreach (ModReg m in GetModRegs())
            {
                MetierBon mb = m.GetMetierCreateBon(ContexteMetier);
                if (mb != null)
                {
                    liste.Add(mb);
                }
            }

            liste.AddRange(this._Listbon);
            return liste;
        }

        /// <summary>
        /// Retour les bons d'avoir
        /// </summary>
        /// <returns></returns>
        public List<MetierBon> GetBonRetour()
        {
            // Same walk as GetBonDebit, but it gathers the vouchers each line redeems
            // (GetMetierRetourBon), again followed by _Listbon.
            List<MetierBon> liste = new List<MetierBon>();

            foreach (ModReg m in GetModRegs())
            {
                MetierBon mb = m.GetMetierRetourBon();
                if (mb != null)
                {
                    liste.Add(mb);
                }
            }
            liste.AddRange(this._Listbon);
            return liste;
        }

        /// <summary>
        /// Reports whether a card is attached to the sale, judged from the "no_carte" column.
        /// </summary>
        public bool IsCarte()
        {
            // Keeps the column in line with the card object. When no card object is held, the
            // stored card number is cleared before the test, so the method returns false.
            if (this.MetierCarteClient == null)
            {
                this._LigVte["no_carte"] = null;
            }

            return this._LigVte["no_carte"] != null;
        }

        /// <summary>
        /// True only when a card is held and that card reports a member.
        /// </summary>
        public bool IsMembre()
        {
            return this._MetierCarteClient != null && this._MetierCarteClient.IsMembre();
        }

        /// <summary>
        /// Reads the attached card under the same lock that AddCarte uses to replace it.
        /// </summary>
        public MetierCarteClient MetierCarteClient
        {
            get
            {
                lock (this)
                {
                    return this._MetierCarteClient;
                }
            }
        }

        /// <summary>
        /// Ajoute une carte client depuis son Numéro de carte physique
        /// </summary>
        /// <param name="No_Carte"></param>
        /// <returns></returns>
        public MetierCarteClient AddCarte(ContexteMetier ContexteMetier, long No_Carte)
        {
            // Loads the cards for the physical card number and attaches the first one in the
            // loaded list.
            return this.AddCarte(ContexteMetier, this.LoadFromCarteClient(ContexteMetier, No_Carte: No_Carte)[0]); 
        }

        /// <summary>
        /// Ajoute une nouvelle carte, chargement de la carte en utilisant en priorité les parametres donnés
        /// </summary>
        /// <param name="No_FamilleClient"></param>
        /// <param name="No_Membre"></param>
        /// <param name="No_Carte"></param>
        /// <param name="CodeCarte"></param>
        /// <param name="Mail"></param>
        public MetierCarteClient AddCarte(ContexteMetier ContexteMetier, long? No_FamilleClient = null, long? No_Membre = null, long? No_Carte = null, String CodeCarte = null, String Mail = null)
        {
            List<MetierCarteClient> CarteValide;
            List<MetierCarteClient> CarteMagasin;
            List<MetierCarteClient> AutreCarte;

            // LoadFromCarteClient uses only the first non-null search criterion, in its own order
            // of priority, and clears the current client data first.
            List<MetierCarteClient> Cartes = this.LoadFromCarteClient(ContexteMetier, No_FamilleClient, No_Membre, No_Carte, CodeCarte, Mail);

            // Splits the loaded cards into valid cards, cards for this store, and others, using
            // the sale's store and sale date.
            MetierCarteClient.TriDesCartes(ContexteMetier,Cartes, out CarteValide,out CarteMagasin, out AutreCarte, this._MetierJourneeVente.GetEntVteNoMagasin(), this._MetierJourneeVente.GetEntVteDateVte());

            // A card for this store is preferred over any other valid card. Cards in AutreCarte
            // are never attached.
            if (CarteMagasin.Count >= 1)
            {
                return this.AddCarte(ContexteMetier, CarteMagasin[0]);
            }
            else if (CarteValide.Count >= 1)
            {
                return this.AddCarte(ContexteMetier, CarteValide[0]);
            }

            // When no card qualifies, nothing is attached and the current card stays. Client lists
            // already cleared by LoadFromCarteClient stay empty.
            return null;
        }

        /// <summary>
        /// Ajoute la fiche client si celle ci n'est pas déjà reliée à la carte client
        /// </summary>
        /// <param name="MetierCarteClient"></param>
        public MetierCarteClient AddCarte(ContexteMetier ContexteMetier, MetierCarteClient MetierCarteClient)
        {
            // Replaces the attached card. Passing null detaches it. The returned value is always
            // the argument.
            lock (this)
            {
                //pas de nouvelles fiches client
                Boolean NouveauClient = false;

                //Verification si nouveau client
                if (this.IsCarte() == true && MetierCarteClient != null)
                {
                    // The same card is kept when both the card number and the MagicID of the
                    // "no_carte" field match. Otherwise the sale switches to the new card.
                    if (_MetierCarteClient.GetCarteNoCarte() != MetierCarteClient.GetCarteNoCarte()
                        || _MetierCarteClient.GetPrincipalMagicField("no_carte").MagicID != MetierCarteClient.GetPrincipalMagicField("no_carte").MagicID
                        )
                    {
                        _MetierCarteClient = MetierCarteClient;
                        NouveauClient = true;
                    }

                }
                else
                {
                    // With no current card, or with null passed, the argument always becomes the
                    // card and the change is treated as a new client.
                    _MetierCarteClient = MetierCarteClient;
                    NouveauClient = true;
                }

                if (NouveauClient == true)
                {
                    // Gifts and client-bound settlements from the previous client are removed
                    // before anything for the new one is applied.
                    this.ResetCadeaux();
                    this.SuppressionRegClient();

                    // Detaching clears the stored card number and the client lists.
                    if (this._MetierCarteClient == null)
                    {
                        this._LigVte["no_carte"] = null;
                        this.ClearClient();
                    }

                    //rebalayage des cadeaux avec nouvelle carte
                    this.SetCadeaux(ContexteMetier);

                    if (this._MetierCarteClient != null)
                    {
                        try
                        {
                            // The card number is written first, so IsCarte is already true for the
                            // filtering and gift scan below.
                            this._LigVte["no_carte"] = this._MetierCarteClient.GetCarteClientNoCarte();

                            SetLigVteCodePostal(MetierCarteClient.GetMembreCodePostal());

                            //force readFidelite
                            this.MetierJourneeVente._IFid = null;

                            //prise en charge des avantages
                            this.Filtrage(ContexteMetier, this.GetDetVtes());
                            // Gifts are scanned a second time, now that Filtrage has applied the
                            // card's benefits to the detail lines.
                            this.SetCadeaux(ContexteMetier);
                        }
                        catch
                        {
                            // If attaching fails, the sale falls back to having no card. IsCarte
                            // then returns false even though _MetierCarteClient still holds the
                            // object.
                            this._LigVte["no_carte"] = null;
                            this.ClearClient();
                        }
                    }
                    else
                    {
                        this._LigVte["no_carte"] = null;
                        this.ClearClient();
                    }

                }
            }

            return MetierCarteClient;
        }

        /// <summary>
        /// Empties every client-derived list, resets the counters, and blanks the sale line's
        /// postal code.
        /// </summary>
        private void ClearClient()
        {
            // The recent-tickets list may be null here, unlike the other lists, which are cleared
            // directly.
            if (this._ListRecent != null)
            {
                this._ListRecent.Clear();
            }
            this._ListeBons.Clear();
            this._EnComptes.Clear();
            this._ListeCPCarte.Clear();
            this.CompteurAZero();

            this.SetLigVteCodePostal("");
        }

        /// <summary>
        /// Supprime les règlements liés au client
        /// </summary>
        /// <param name="Force">Supprime automatiquement les règlements lié à la carte</param>
        internal void SuppressionRegClient(Boolean Force = false)
        {
            //reset des REs
            foreach (ModReg m in GetModRegs(false))
            {
                // GetModRegs is called with false. The flag's meaning is not shown here.
                MetierBon bonretour = m.GetMetierRetourBon();

                //suppression du des regs lié un client
                if (bonretour != null && (bonretour.GetBonNoMembre() != null || Force == true) && (this.IsMembre() == false || this.MetierCarteClient.GetCarteClientNoMembre() != bonretour.GetBonNoMembre() || Force == true))
                {
                    m.Remove();
                    // A removed line needs no further checks.
                    continue;
                }

                //suppression des regcadeaux lié a un membre
                if (m.MetierCPCarte != null && (IsMembre() == false || m.MetierCPCarte.GetCPCarteNoMembre() != MetierCarteClient.GetCarteClientNoMembre() || Force == true))
                {
                    m.Remove();
                    continue;
                }

                //reset des règlements cadeaux
                if (m.TypeReglement == ComportementReglement.Bon_cadeaux)
                {
                    // A gift-voucher line is kept but emptied: no gift, amount 0, not valid. The
                    // line object is locked while these three fields change together.
                    lock (m)
                    {
                        m.InfoCadeaux = null;
                        m.Rg = 0;
                        m.TagValide = false;
                    }
                }
            }
                  
            //reset des cadeaux
            foreach (DetVte d_tmp in GetDetVtes())
            {
                // Card discounts on articles are zeroed. The gift rescan done after this puts them
                // back.
                d_tmp.RemiseCarte = 0;
            }
        }

        /// <summary>
        /// Charge les infos client depuis la carte client
        /// </summary>
        public List<MetierCarteClient> LoadFromCarteClient(ContexteMetier ContexteMetier, long? No_FamilleClient = null, long? No_Membre = null, long? No_Carte = null, String CodeCarte = null, String Mail = null)
        {
            //reset des infos Metier client
            this.ClearClient();
            // Only one criterion is used, in this order: member, client family, card code, e-mail,
            // card number. For example, when both No_Membre and Mail are given, the e-mail is
            // ignored.
            List<ralrifen_Clients.MetierCarteClient> Cartes = null;
            if (No_Membre != null)
            {
                Cartes = ralrifen_Clients.MetierCarteClient.LoadFromCarteClient(ContexteMetier,null,  No_Membre, null, null);
            }
            else if (No_FamilleClient != null)
            {
                Cartes = ralrifen_Clients.MetierCarteClient.LoadFromCarteClient(ContexteMetier, No_FamilleClient, null, null, null);
            }
            else if (CodeCarte != null)
            {
                Cartes = ralrifen_Clients.MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, null, null, CodeCarte, null);
            }
            else if (Mail != null)
            {
                Cartes = ralrifen_Clients.MetierCarteClient.LoadFromCarteClient(ContexteMetier, null, null, null, null, Mail);
            }
            else if (No_Carte != null)
            {
                // A card-number lookup returns a single card, wrapped here in a one-element list.
                Cartes = new MetierCarteClient[] { ralrifen_Clients.MetierCarteClient.LoadFromCarteClient(ContexteMetier, (long)No_Carte) }.ToList();
            }

            // Only the first card's member data is loaded, whichever card the caller attaches
            // later.
            if (Cartes.Count > 0 )
            {
                //Recherche des informations bonRV et des cartes CP
                _LectureBonEtCarteCP(ContexteMetier, Cartes[0], this._MetierJourneeVente.GetEntVteDateVte());
            }

            return Cartes;
        }

        /// <summary>
        /// Lecture des informations sur les bonRV et les cartes CP
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="MetierCarteClient"></param>
        /// <param name="date_vte"></param>
        private void _LectureBonEtCarteCP(ContexteMetier ContexteMetier, ralrifen_Clients.MetierCarteClient MetierCarteClient, DateTime? date_vte)
        {
            // During an import, no voucher or card data is read.
            if (this.MetierJourneeVente.Importation == true)
            {
                return;
            }

            //Recherche des informations bonRV et des cartes CP
            if (MetierCarteClient.IsMembre() == true)
            {
                // The loyalty meta-cards are loaded only when a sale date is known, because they
                // are read as of that date.
                if (date_vte != null)
                {
                    //Recevoir les cartes du programme de fidélité
                    MetierCarteClient.LoadMetaCarte(ContexteMetier, (DateTime)date_vte);
                }

                //liste des bons
                MetierDebit.ListeBons listeBons = this.LoadListeBons(ContexteMetier, MetierCarteClient.GetMetaCartNoMembres());

                //liste des encomptes
                EnComptes listeEncomptes = this.LoadEnComptes(ContexteMetier, MetierCarteClient.GetMetaCartNoMembres());

                //Ticket récents
                List<MetierDebit.Recent> ticketRecent = this.LoadTicketRecent(ContexteMetier, date_vte, MetierCarteClient.GetMetaCartNoMembres());

                //liste des cartes CP
                List<MetierCPCarte> cpcarte = this.LoadListCPCarte(ContexteMetier, MetierCarteClient.GetMetaCartNoMembres());

                // The lists are loaded before taking the lock and assigned together inside it, so
                // code that locks this object sees all four from the same load.
                lock (this)
                {
                    this._ListeBons = listeBons;
                    this._EnComptes = listeEncomptes;
                    this._ListeCPCarte = cpcarte;
                    _ListRecent = ticketRecent;
                }
            }
        }

        /// <summary>
        /// retourne le total de point en compte pour la vente en cours 
        /// </summary>
        /// <returns></returns>
        public Int32 GetTotalPoint()
        {
            Int32 NbPoint = 0;

            if (this.IsCarte() == true)
            {
                switch (this.MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte)
                {
                    case TypeCarte.POINT:
                        // Plain point cards count only the points accumulated on the current sale.
                        NbPoint = this._Totalpoint;
                        break;

                    //Point fidélité
                    case TypeCarte.POINTMIXTE:
                        // Mixed cards add the floating points still remaining on the card at the
                        // sale date. For example, 40 sale points and 60 remaining give 100.
                        NbPoint = this._Totalpoint + this.MetierCarteClient.GetMetaCartePointFlottantRestant(this._MetierJourneeVente.GetEntVteDateVte());
                        break;

                    default:
                        NbPoint = 0;
                        break;
                }


            }

            return NbPoint;
        }

        /// <summary>
        /// Points spent on the sale: each gift line costs its points times its quantity, plus the
        /// gift voucher's points when that voucher counts.
        /// </summary>
        public int GetTotalPointUse()
        {
            int point = 0;

            if (IsCarte() == true)
            {
                foreach (MetierDebit.DetVte d in this.GetDetVtes())
                {
                    if (d.InfoCadeaux != null)
                    {
                        // For example, a gift worth 50 points on a line with quantity 2 uses 100
                        // points.
                        point +=  d.QT_Vte * d.InfoCadeaux.Point;
                    }
                }

                MetierDebit.ModReg m;

                m = this.RechercherReg(ComportementReglement.Bon_cadeaux);
                if(m!=null && m.InfoCadeaux != null)
                {
                    // The gift voucher's points count when it is a cheque, or when its line is
                    // active and valid.
                    if (m.InfoCadeaux.cheque == true || (m.Desactivation == false && m.TagValide == true))
                    {
                        point += m.InfoCadeaux.Point;
                    }
                }          
            }

            return point;
        }

        /// <summary>
        /// Retourne le nombre d'article remisé par un cadeaux
        /// </summary>
        /// <returns></returns>
        public int GetTotalArticleCadeaux()
        {
            // Counts units, not lines. A gift line with quantity 3 adds 3. No card check is made.
            int nb = 0;
            foreach (MetierDebit.DetVte d in this.GetDetVtes())
            {
                if (d.InfoCadeaux != null)
                {
                    nb += d.QT_Vte;
                }
            }

            return nb;
        }
        
        /// <summary>
        /// Amount of the gift voucher, or 0 when there is no gift-voucher line, no gift on it, no
        /// amount, or the line is not valid.
        /// </summary>
        public decimal GetTotalMontanBonCadeaux()
        {
            decimal montant = 0;

            MetierDebit.ModReg mod = RechercherReg(ComportementReglement.Bon_cadeaux);
            if (mod != null && mod.InfoCadeaux != null && mod.TagValide == true)
            {
                if (mod.InfoCadeaux.Montant != null)
                {
                    montant += (decimal)( mod.InfoCadeaux.Montant );
                }
            }

            return montant;
        }

        /// <summary>
        /// Percentage of the gift voucher, under the same conditions as the amount total: 0 unless
        /// the line is valid and has a percentage.
        /// </summary>
        public decimal GetTotalP100BonCadeaux()
        {
            decimal p100 = 0;

            MetierDebit.ModReg mod = RechercherReg(ComportementReglement.Bon_cadeaux);
            if (mod != null && mod.InfoCadeaux != null && mod.InfoCadeaux.Pourcentage != null && mod.TagValide == true)
            {
                p100 = (decimal)mod.InfoCadeaux.Pourcentage;
            }

           

            return p100;
        }

        /// <summary>
        /// Suprrimer les infos bon cadeaux
        /// </summary>
        public void RemoveCadeauBon()
        {
            MetierDebit.ModReg mod = RechercherReg(ComportementReglement.Bon_cadeaux);
            if (mod != null && mod.InfoCadeaux != null)
            {
                mod.InfoCadeaux = null;
            }
        }

      

        /// <summary>
        /// Ajout un bon cadeaux sur un règlement du bon cadeaux 
        /// </summary>
        /// <param name="montant"></param>
        /// <param name="P100"></param>
        public void AddCadeauBonEnFin(decimal? montant = null, decimal? P100 = null)
        {
            MetierCarteClient.InfoCadeaux cad = new MetierCarteClient.InfoCadeaux();

            MetierDebit.ModReg mod = RechercherReg(ComportementReglement.Bon_cadeaux);

            //si pas de reg bon cadeaux dans les ligne il faut en crééer un
            if(mod==null)
            {
                // Without a gift-voucher line on the sale, nothing is recorded.
                return;
            }

            if(montant!=null)
            {
                cad.Montant = montant;
                cad.cheque = true;
                mod.InfoCadeaux = cad;
                return;
            }

            if(P100!=null)
            {
                cad.Pourcentage = P100;
                cad.cheque = true;
                mod.InfoCadeaux = cad;
                return;
            }

            // With neither an amount nor a percentage, any gift on the line is cleared.
            mod.InfoCadeaux = null;
        }



        /// <summary>
        /// Indique s'il y a un cadeau en cours
        /// </summary>
        /// <returns></returns>
        public Boolean IsCadeauxEnCours()
        {
            if (this.IsCarte() == true)
            {
                foreach (MetierDebit.DetVte d in this.GetDetVtes())
                {
                    if (d.InfoCadeaux != null)
                    {
                        return true;
                    }
                }

                //bon cadeaux
                MetierDebit.ModReg mod = RechercherReg(ComportementReglement.Bon_cadeaux);
                if (mod != null && mod.InfoCadeaux != null && (mod.InfoCadeaux.Montant != null || mod.InfoCadeaux.Pourcentage!=null))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Détermine si le bon cadeaux en cours
        /// </summary>
        /// <returns></returns>
        public Boolean IsBonCadeaux()
        {
            MetierDebit.ModReg m = RechercherReg(ComportementReglement.Bon_cadeaux);
            if (m != null && m.InfoCadeaux != null && m.InfoCadeaux.cheque == true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// retourne la liste des cadeaux classé
        /// </summary>
        /// <returns></returns>
        public List<MetierCarteClient.InfoCadeaux> GetCadeaux()
        {
            List<MetierCarteClient.InfoCadeaux> Cadeaux = new List<MetierCarteClient.InfoCadeaux>();

            if (this.IsCarte() == true)
            {
                Cadeaux.AddRange(this.MetierCarteClient.Cadeaux);

                //Rajout des cadeaux pour les carte type point
                //besoin de les rajouter car c'est le bon cadeaux qui remise ils ne sont pas au niveau des articles
                if (this.MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte == TypeCarte.POINT)
                {
                    // For point cards, the gift is applied through the gift voucher rather than on
                    // articles. It is added here as an extra entry with Point -1, copying the
                    // voucher's amount and percentage.
                    ModReg m = RechercherReg(ComportementReglement.Bon_cadeaux);

                    if (m != null && m.InfoCadeaux != null && m.InfoCadeaux.cheque == true)
                    {
                       MetierCarteClient.InfoCadeaux cad = new MetierCarteClient.InfoCadeaux();

                        cad.Pourcentage = m.InfoCadeaux.Pourcentage;
                        cad.Montant = m.InfoCadeaux.Montant;
                        cad.Point = -1;
                        cad.cheque = true;
                        Cadeaux.Add(cad);
                    }
                }

            }
            return Cadeaux;
        }
        /// <summary>
        /// Trie des cartes par ordre de priorité
        /// </summary>
        /// <param name="Cartes"></param>
        /// <param name="CarteValide"></param>
        /// <param name="CarteMagasin"></param>
        /// <param name="AutreCarte"></param>
        public void TriDesCarte(ContexteMetier Contexte, List<MetierCarteClient> Cartes, out List<MetierCarteClient> CarteValide, out List<MetierCarteClient> CarteMagasin, out List<MetierCarteClient> AutreCarte)
        {
            MetierCarteClient.TriDesCartes(Contexte, Cartes, out CarteValide, out CarteMagasin, out AutreCarte, this._MetierJourneeVente.GetEntVteNoMagasin(), this._MetierJourneeVente.GetEntVteDateVte());
        }

        /// <summary>
        /// Indique si la carte est valide a une date
        /// </summary>
        /// <returns></returns>
        public Boolean IsCarteValide()
        {
            if (this.IsCarte() == false)
            {
                return false;
            }

            return MetierCarteClient.IsCarteValide(this.MetierJourneeVente.GetEntVteNoMagasin(), this.MetierJourneeVente.GetEntVteDateVte());
        }

        /// <summary>
        /// renvoi la liste des détails sous forme de Metier
        /// </summary>
        /// <returns></returns>
        public List<DetVte> GetDetVtes()
        {
            List<DetVte> listeDetVtes = new List<DetVte>();
            // _DicVte is rebuilt from scratch, so it always matches the lines returned by this
            // call.
            _DicVte.Clear();
            foreach (TClassTable t in _LigVte.GetTables("detvte").A_Afficher)
            {
                TClassTable c = t;

                // Only rows with quarantine status NORMAL become detail lines. Any other row is
                // deleted during this walk, so listing the lines also purges quarantined ones.
                if ((TypeQuarantaine)c["quarantaine"] == TypeQuarantaine.NORMAL)
                {
                    DetVte d = new DetVte(this, t);
                    listeDetVtes.Add(d);

                    TClassTable article = c.GetTable("article");
                    // Quantities count only rows with a keyed article whose update operation is
                    // not Delete. Such rows are still returned as lines.
                    if (article.IsPrimaryKey == true && (OpMaj)c["maj"] != OpMaj.Delete)
                    {
                        long No_Article = (long)article["no_article"];


                        //construction des quantités article
                        if (_DicVte.ContainsKey(No_Article))
                        {
                            // Several lines of the same article add up. For example, article 42 on
                            // lines with quantities 1 and 2 gives _DicVte[42] = 3.
                            _DicVte[No_Article] += d.QT_Vte;
                        }
                        else
                        {
                            _DicVte.Add(No_Article, d.QT_Vte);
                        }
                    }
                }
                else
                {
                    t.Delete();
                }
            }

            return listeDetVtes;
        }

        /// <summary>
        /// Finds the normal-status detail line with the given magic number, or returns null.
        /// </summary>
        public DetVte GetDetVte(MagicNumber magic)
        {
            foreach (TClassTable t in _LigVte.GetTables("detvte").A_Afficher)
            {
                TClassTable c = t;

                if ((TypeQuarantaine)c["quarantaine"] == TypeQuarantaine.NORMAL)
                {
                    // Quarantined rows met before the match are deleted, as in GetDetVtes. The
                    // loop stops at the first match, so rows after it are not checked.
                    if (c.MagicNumber.Magic != magic.Magic)
                    {
                        continue;
                    }
                    return new DetVte(this, t);
                }
                else
                {
                    t.Delete();
                }
            }

            return null;
        }

        /// <summary>
        /// Ajout une ligne d'article en fonction de son no article
        /// </summary>
        /// <param name="No_Article"></param>
        /// <param name="Action"></param>
        /// <param name="Qte"></param>
        /// <param name="Pv"></param>
        /// <returns></returns>
        public DetVte AddDetail(ContexteMetier ContexteMetier,long No_Article, TAction Action, int Qte = 1, decimal? Pv = null)
        {
            // These defaults stay as they are if the query returns no row, so the call below then
            // gets 0, 0 and a null code.
            long No_CritMod = 0;
            long No_LibTaille = 0;
            String code = null;
            // Looks up the article's criterion and size identifiers and its type-0 code, limited
            // to one row.
            ContexteMetier.SQLReader($@"SELECT a.no_critmod, a.no_libtaille, c.code 
                        FROM article as a LEFT JOIN critcode AS cc ON(a.no_critmod = cc.no_critmod and a.no_libtaille = cc.no_libtaille) LEFT JOIN code AS c USING(no_code) WHERE c.type = 0 and a.no_article = {No_Article} LIMIT 1", delegate (SQLReaderResult data)
            {
                No_CritMod = data.DataReader.GetInt64(0);
                No_LibTaille = data.DataReader.GetInt64(1);
                code = data.DataReader.GetString(2);
            });

            // Adding by article number comes down to the criterion and size overload, with the
            // code found above.
            return AddDetail(ContexteMetier, No_CritMod, No_LibTaille, code, Action, Qte, Pv);
        }

        /// <summary>
        /// Ajoute un article à la vente
        /// </summary>
        /// <param name="Code"></param>
        /// <param name="Action"></param>
        /// <param name="Qte"></param>
        /// <param name="Pv"></param>
        public DetVte AddDetail(ContexteMetier ContexteMetier,string Code, TAction Action, int Qte = 1, decimal? Pv = null)
        {
            // Surrounding blanks and leading zeros are dropped. For example, " 00123 " becomes
            // "123". A code made only of zeros becomes empty.
            Code = Code.Trim().TrimStart(new Char[] { '0' });

            if (Code == "")
            {
                // An empty code is rejected with an error before any query runs.
                throw new logger.UEG_Exception(16777397); //Code EXTID
            }

            long? No_CritMod = null;
            long? No_LibTaille = null;

            // Backslashes and single quotes are doubled before the code is placed inside the SQL
            // string literal below.
            String CodeSql = Code.Replace("\\", "\\\\").Replace("'", "''");

            // Matches the code among types up to 2 or from 14 upward. When nothing is found, both
            // identifiers stay null and the code alone goes to the next overload.
            ContexteMetier.SQLReader($@"SELECT a.no_critmod, a.no_libtaille, c.code 
                        FROM article as a LEFT JOIN critcode AS cc ON(a.no_critmod = cc.no_critmod and a.no_libtaille = cc.no_libtaille) LEFT JOIN code AS c USING(no_code) WHERE (c.type <= 2 or c.type >= 14) and c.code = '{CodeSql}' LIMIT 1", delegate (SQLReaderResult data)
            {
                No_CritMod = data.DataReader.GetInt64(0);
                No_LibTaille = data.DataReader.GetInt64(1);
            });

            // The trimmed code is passed on, not the raw input.
            return AddDetail(ContexteMetier, No_CritMod, No_LibTaille, Code, Action, Qte, Pv);
        }

        /// <summary>
        /// Ajoute un article via No_CritMod et No_LibTaille ou via le code
        /// </summary>
        /// <param name="No_Critmod"></param>
        /// <param name="No_LibTaille"></param>
        /// <param name="Code"></param>
        /// <param name="Action"></param>
        /// <param name="Qte"></param>
        /// <param name="Pv"></param>
        public DetVte AddDetail(ContexteMetier ContexteMetier, long? No_Critmod, long? No_LibTaille, String Code = null, TAction Action = TAction.VENTE, int Qte = 1, decimal? Pv = null)
        {
            // Forwards with a null in the position before the code. That overload's body does not
            // appear here.
            return AddDetail(ContexteMetier, No_Critmod, No_LibTaille, null, Code, Action, Qte, Pv);
        }
        #endregion
    }
}
