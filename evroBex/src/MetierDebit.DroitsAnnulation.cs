/*
 * Works out which user rights a sale ticket needs, checks whether it is balanced, counts ticket
 * prints, and builds cancellation (refund) tickets from an existing sale. Most methods read or
 * write the ticket row `_LigVte`, its detail lines from `GetDetVtes` and its payment lines from
 * `GetModRegs`, inside the sale day `_MetierJourneeVente`. The Canadian and Algerian balance
 * checks add, update or disable a payment line coded "aes" that absorbs a small difference or a
 * correction. `Annulation` runs in a fixed order: it loads the original ticket, clones it through
 * `CloneNew` or `CreateCloneDebit`, and then negates every amount and counter. The signature
 * accessors read tab-separated parts of the "signature" field, and the internet-sale marker is one
 * bit of the "flag" field.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using RepCommon;
using logger;

using RepGestionBase;

using RepGestionSQL;
using IOLicence;

using TemplateObjet;
using TemplateObjet.ParamsControl;

using norteRo;
using norteRo.QueVeuxTu;
using norteRo.Metier.Vente;
using norteRo.Metier.Mouvement;

using evroBex;
using norroZo;
using ralrifen_Clients;

using RepMetier;
using LoadResources;
#endregion


namespace evroBex {
    public partial class MetierDebit : CMetier {

        /// <summary>
        /// Méthode de récupération des droits nécessaires
        /// Prend en compte les règles métiers paramétrées
        /// </summary>
        /// <returns>Les droits nécessaires</returns>
        public List<QDroit> GetDroit() {
            // Rights go into a set and are checked with `Contains` before `Add`, so a right
            // triggered by several lines is meant to be listed once. The list built from the set
            // at the end has no meaningful order.
            HashSet<QDroit> _lDroit = new HashSet<QDroit>();

            // Each detail line is tested against every rule below on its own, so one line can
            // require several rights.
            foreach (DetVte _oDetVte in this.GetDetVtes()) {
                // A line sold under the RFS scheme needs the right to modify a member's RFS.
                if (_oDetVte.IsVteRFS) {
                    QDroit _oDroit = new QDroit(CSTRights.VENTES__MEMBRE_MODIFIER_RFS_ACCESS,
                        CSTRights.VENTES__MEMBRE_MODIFIER_RFS_JUSTIFY);
                    if (!_lDroit.Contains(_oDroit))
                        _lDroit.Add(_oDroit);
                }

                // A line that is neither an article nor an RFS sale, and has no "retourfreepry"
                // value, needs the right to sell without a price.
                if (!_oDetVte.IsArticle() && !_oDetVte.IsVteRFS && _oDetVte._DetVte["retourfreepry"] == null) {
                    QDroit _oDroit = new QDroit(CSTRights.ARTICLE_VENDRE_SANS_PRIX_ACCESS,
                        CSTRights.ARTICLE_VENDRE_SANS_PRIX_JUSTIFY);
                    if (!_lDroit.Contains(_oDroit))
                        _lDroit.Add(_oDroit);
                }

                // Selling an item whose line reports quarantine needs a specific right.
                if (_oDetVte.GetQuarantaine() == TypeQuarantaine.Quarantaine) {
                    QDroit _oDroit = new QDroit(CSTRights.VENTES__VENTE_ARTICLE_QUARANTAINE_ACCESS,
                        CSTRights.VENTES__VENTE_ARTICLE_QUARANTAINE_JUSTIFY);
                    if (!_lDroit.Contains(_oDroit))
                        _lDroit.Add(_oDroit);
                }

                // Negative stock needs a right only for non-defective lines with a non-negative
                // quantity. For example, stock -2 with `QT_Vte` 1 requires it, but a return with
                // `QT_Vte` -1 does not.
                if (_oDetVte.GetStock() < 0 && !_oDetVte.Defectueux && _oDetVte.QT_Vte >= 0) {
                    QDroit _oDroit = new QDroit(CSTRights.ARTICLE_VENDRE_STOCK_NEGATIF_ACCESS,
                        CSTRights.ARTICLE_VENDRE_STOCK_NEGATIF_JUSTIFY);
                    if (!_lDroit.Contains(_oDroit))
                        _lDroit.Add(_oDroit);
                }

                // Droits sur PVT
                if (_oDetVte.IsSoldeOrPromo) {
                    // A markdown needs the right if it was entered by hand, or if it is automatic
                    // but the absolute price is below the automatic markdown price. For example,
                    // `PvSoldeAuto` 20 with `PVT` -15 gives 15 < 20, so the right is required.
                    if (!_oDetVte.IsSoldeAuto || Math.Abs(_oDetVte.PVT) < _oDetVte.PvSoldeAuto) {
                        QDroit _oDroit = new QDroit(CSTRights.VENTE_AJOUTER_SOLDE_ACCESS,
                            CSTRights.VENTE_AJOUTER_SOLDE_JUSTIFY);
                        if (!_lDroit.Contains(_oDroit))
                            _lDroit.Add(_oDroit);
                    }
                }

                // Changing the unit price needs the price-modification right.
                if (_oDetVte.IsPVUModifier) {
                    QDroit _oDroit = new QDroit(CSTRights.VENTE_MODIFIER_PVT_ACCESS, CSTRights.VENTE_MODIFIER_PVT_JUSTIFY);
                    if (!_lDroit.Contains(_oDroit))
                        _lDroit.Add(_oDroit);
                }
            }

            // `_DroitReglement` maps each payment to an access/justify pair. A pair whose access
            // is `NODROIT` means the payment needs no right and is skipped.
            foreach (ModReg _oModReg in this.GetModRegs()) {
                CSTRights AccessRight;
                CSTRights JustifyRight;
                _DroitReglement(_oModReg, out AccessRight, out JustifyRight);
                QDroit _oDroit = new QDroit(AccessRight, JustifyRight);
                if (!_lDroit.Contains(_oDroit) && AccessRight != CSTRights.NODROIT) //on ajoute pas le droit nul
                    _lDroit.Add(_oDroit);

                // A voucher linked to the payment needs the voucher-modification right in any of
                // these cases: its return number is non-zero, its validity date is before the sale
                // date, it was issued after the sale date, or it is quarantined.
                MetierBon nBon = _oModReg.GetMetierRetourBon();
                if (nBon != null && (nBon.GetBonNRetour() != 0 ||
                    (nBon.GetBonDateValidite() != null && nBon.GetBonDateValidite() < _MetierJourneeVente.GetEntVteDateVte()) ||
                    nBon.GetBonDateEmis() > _MetierJourneeVente.GetEntVteDateVte() ||
                    nBon.GetBonQuarantaine() == TypeQuarantaine.Quarantaine)) {
                    QDroit _oDroitBon = new QDroit(CSTRights.GESTIONSTOCK__BON_MODIFIER_ACCESS,
                        CSTRights.GESTIONSTOCK__BON_MODIFIER_JUSTIFY);
                    if (!_lDroit.Contains(_oDroitBon))
                        _lDroit.Add(_oDroitBon);
                }
            }

            // When `_ControleRemboursement` finds an unbalanced refund, the refund right is
            // required. The ACCESS constant is passed for both parameters here.
            if (_ControleRemboursement()) {
                QDroit _oDroit = new QDroit(CSTRights.REMBOURSER_ENCAISSE_AU_PLUS_ACCESS, CSTRights.REMBOURSER_ENCAISSE_AU_PLUS_ACCESS);
                if (!_lDroit.Contains(_oDroit))
                    _lDroit.Add(_oDroit);
            }

            //s'il y a des remises sur les sous-totaux,vérifier si l'on peut les accepter
            decimal incalcrem = 0;
            // Adds up every discount except types "ru", "rf" and "rb", compared
            // case-insensitively.
            foreach (ModReg _oModReg in GetRemises()) {
                if (_oModReg.Type_Reg.ToLower() != "ru" && _oModReg.Type_Reg.ToLower() != "rf" && _oModReg.Type_Reg.ToLower() != "rb")
                    incalcrem += _oModReg.Rg;
            }
            // A non-zero discount total on a ticket with an empty label needs the right to accept
            // a discount without a label.
            if (incalcrem != 0 && string.IsNullOrEmpty(GetLigVteLibelle())) {
                QDroit _oDroit = new QDroit(CSTRights.VENTE_ACCEPTER_REMISE_SANS_LIBELLE_ACCESS,
                    CSTRights.VENTE_ACCEPTER_REMISE_SANS_LIBELLE_ACCESS);
                if (!_lDroit.Contains(_oDroit))
                    _lDroit.Add(_oDroit);
            }

            // When the markdown-percentage limit is on, `P100Solde` is a fraction and is scaled by
            // 100 before comparison. For example, 0.35 becomes 35; with a limit of 30 it adds
            // `QDroit(35, -1)`. These entries are added without the `Contains` check.
            if (_ParamsValues.LocalComportement.OptionVente.BP100Solde) {
                foreach (DetVte _oDetVte in GetDetVtes())
                    if (_oDetVte.IsSoldeOrPromo && !_oDetVte.IsSoldeAuto &&
                        (_oDetVte.P100Solde * 100) > _ParamsValues.LocalComportement.OptionVente.P100Solde)
                        _lDroit.Add(new QDroit(_oDetVte.P100Solde * 100, -1));
            }

            // The discount percentage is the absolute manual discount divided by the detail total.
            // For example, `Rg` -12 on a total of 80 gives 15, which is over a limit of 10 and
            // adds `QDroit(-1, 15)`. Imports are skipped, and a zero total always adds `QDroit(-1,
            // 0)`.
            if (_ParamsValues.LocalComportement.OptionVente.BP100Remise) {
                decimal total = GetTotalDetail();

                foreach (ModReg _oModReg in GetModRegs()) {
                    if (_oModReg.IsRemiseManuel && !MetierJourneeVente.Importation) {
                        if (total != 0) {
                            Decimal remise = Math.Abs(_oModReg.Rg / total);
                            if (remise * 100 > _ParamsValues.LocalComportement.OptionVente.P100Remise)
                                _lDroit.Add(new QDroit(-1, remise * 100));
                        }
                        else
                            _lDroit.Add(new QDroit(-1, 0));
                    }
                }
            }

            return _lDroit.ToList<QDroit>();
        }

        /// <summary>
        /// Returns true when a `Remb_au_plus` payment found with "-" is not offset. If an `SdE`
        /// payment exists, the test is whether its amount is the exact opposite: -50 against 50 is
        /// balanced, -50 against 40 is not. Without `SdE`, the result is true when the "+"
        /// `Remb_au_plus` payment is missing or smaller than the "-" one. If there is no "-"
        /// payment, the result is false.
        /// </summary>
        private bool _ControleRemboursement() {
            //cas spécial - s‘il y a un modereg liste rouge, le rembourser en petite coupure
            bool result = false;
            ModReg moderegliste = RechercherReg(ComportementReglement.Remb_au_plus, "-");
            if (moderegliste != null) {
                ModReg moderegSd = RechercherReg(ComportementReglement.SdE, null);
                if (moderegSd != null) {
                    if (moderegliste.Rg != -moderegSd.Rg)
                        result = true;
                }
                else {
                    ModReg modereg = RechercherReg(ComportementReglement.Remb_au_plus, "+");
                    if (modereg != null) {
                        if (modereg.Rg < moderegliste.Rg)
                            result = true;
                    }
                    else
                        result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// A utiliser pour ne pas commencer l'enregistrement de transactions
        /// </summary>
        public bool IsEquilibrer() {
            List<DetVte> LDetVtes = GetDetVtes();
            List<ModReg> LModReg = GetModRegs();

            // A ticket with no lines and no payments is never treated as balanced.
            if (LDetVtes.Count != 0 || LModReg.Count != 0) {
                // Canadian stores use their own check, which may round the cash difference into
                // the "aes" line.
                if (_MetierJourneeVente._MetierMagasin.IsCanada())
                    return _PrixAESCanada();
                if (this._MetierJourneeVente._MetierMagasin.IsAlgerie()) {
                    Boolean fAES = false;
                    // For each positive cash payment, adds an "aes" line carrying the negated
                    // "correction" value; a null correction counts as 0. `fAES` is overwritten on
                    // every such payment, so it reflects the last one.
                    foreach (ModReg _oModReg in GetModRegs()) {
                        if (_oModReg.TypeReglement == ComportementReglement.Espece && _oModReg.Rg > 0) {
                            string a = "aes";
                            AddModReg(a, (-(decimal?)_oModReg._ModReg["correction"]).GetValueOrDefault(), null, null);
                            fAES = ((decimal?)_oModReg._ModReg["correction"]).GetValueOrDefault() != 0;
                        }
                    }
                    // With no correction to carry, an existing "aes" line is zeroed and marked
                    // invalid rather than removed.
                    if (!fAES) { // pas de tag
                        ModReg removedModReg = RechercherReg("aes");
                        if (removedModReg != null) {
                            removedModReg.Rg = 0;
                            removedModReg.TagValide = false;
                        }
                    }
                }
                // Balanced means the detail total minus the payment total is exactly zero.
                if (GetTotalDetail() - GetTotalReg() == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Runs under a lock on this object because it reads and changes the "aes" line. The flags
        /// accumulate across payments, and the totals are re-evaluated after each non-discount
        /// payment, so the method can return early.
        /// </summary>
        private bool _PrixAESCanada() {
            lock (this) {
                bool fEspece = false;
                bool fSdE = false;
                bool fAutre = false;
                ModReg aes = RechercherReg("aes");
                foreach (ModReg _oModReg in GetModRegs(true, aes)) {
                    if (!_oModReg.IsRemise) {
                        switch (_oModReg.TypeReglement) {
                            case ComportementReglement.Espece:
                                fEspece = true;
                                break;
                            case ComportementReglement.SdE:
                                fSdE = true;
                                break;
                            case ComportementReglement.EspeceDevise:
                            case ComportementReglement.EspeceSdE:
                                fAutre = true;
                                break;
                        }
                        // Once an `SdE` payment has been seen, `fSdE` is never cleared, so cash
                        // rounding stays disabled for the rest of the loop.
                        if (fSdE)
                            fEspece = false;

                        decimal total = GetTotalDetail();
                        decimal totalReg = GetTotalReg(aes);
                        // Rounding applies only to plain cash. An exact match disables "aes". A
                        // gap of 0.02 or less is absorbed into "aes": a total of 10.02 against
                        // payments of 10.00 sets "aes" to 0.02. A larger gap moves on to the next
                        // payment without returning.
                        if (fEspece && !fAutre) {
                            if (Math.Abs(total - totalReg) == 0) {
                                if (aes != null) {
                                    aes.Rg = 0;
                                    aes.TagValide = false;
                                }
                                return true;
                            }
                            if (Math.Abs(total - totalReg) <= 0.02m) {
                                if (aes == null)
                                    AddModReg("aes", total - totalReg, null, null);
                                else {
                                    aes.TagValide = true;
                                    aes.Rg = total - totalReg;
                                }
                                return true;
                            }
                        }
                        else {
                            // When other payment types are involved, "aes" is disabled and only an
                            // exact match counts as balanced.
                            if (aes != null)
                                aes.TagValide = false;
                            if (total - totalReg == 0)
                                return true;
                        }
                    }
                }
                // If no payment produced a balance, "aes" is disabled and the ticket is reported
                // as unbalanced.
                if (aes != null)
                    aes.TagValide = false;
                return false;
            }
        }

        public bool IsVide() {
            List<DetVte> LDetVtes = GetDetVtes();
            // Empty means both no payments and no detail lines.
            if (GetModRegs().Count == 0 && LDetVtes.Count == 0)
                return true;

            return false;
        }

        public void SetVersionProgramme() {
            // Stores the running program version in its long form in "version".
            _LigVte["version"] = LoadPack.GetVersionLong();
        }
        public Version GetVersionProgramme() {
            // A ticket with no stored version is stamped with the current one first, so the cast
            // below has a value.
            if (_LigVte["version"] == null)
                SetVersionProgramme();

            return LoadPack.GetVersion((long)_LigVte["version"]);
        }

        /// <summary>
        /// Records a ticket print for a stored ticket. The store and the current print count are
        /// read with one query; if no row matches, both stay 0.
        /// </summary>
        public static void CompteTicket(ContexteMetier ContexteMetier, long no_ligvte, string Motif) {
            long no_magasin = 0, ticket = 0;

            ContexteMetier.SQLReader($"SELECT no_magasin, ticket FROM magasin LEFT JOIN entvte USING(no_magasin) LEFT JOIN ligvte USING(no_entvte) WHERE no_ligvte = {no_ligvte}",
                data => {
                    no_magasin = data.DataReader.GetInt64(0);
                    ticket = data.DataReader.GetInt64(1);
                });

            RepGestionBase.Replication.Instructions _Duplicata = new RepGestionBase.Replication.Instructions();

            //int.MaxValue = 2147483647
            //utilise plutôt un compteur
            _Duplicata.Add(new RepGestionBase.Replication.InsUpdateMagic("ligvte", new RepGestionBase.Replication.UField("ticket", 1, "+"), no_ligvte.ToString()));

            // A ticket already printed at least once gets a duplicate record. It holds the user's
            // revision, the print time in UTC, the program version and the reason; `Motif` must
            // not be null here because it is trimmed.
            if (ticket > 0) {
                long no_rev_user = Convert.ToInt64(ContexteMetier.SQLReader($"SELECT no_rev_user FROM profil WHERE no_profil = {ContexteMetier.UserParams.No_Profil}"));
                // The same `MagicField` is given to both the insert and the signature instruction,
                // so the signature targets the row just inserted.
                RepGestionBase.Replication.MagicField id = new RepGestionBase.Replication.MagicField("no_duplicata");
                _Duplicata.Add(new RepGestionBase.Replication.InsInsertMagic("duplicata",
                    id,
                    new RepGestionBase.Replication.Field("ticket", ticket),
                    new RepGestionBase.Replication.Field("no_ligvte", no_ligvte),
                    new RepGestionBase.Replication.Field("heure", StringSQL.FormatSQLDateTime(DateTime.UtcNow)), // en UTC pour la réplication
                    new RepGestionBase.Replication.Field("type_impression", 0),
                    new RepGestionBase.Replication.Field("no_rev_user", no_rev_user),
                    new RepGestionBase.Replication.Field("version", LoadPack.GetVersionLong()),
                    new RepGestionBase.Replication.Field("motif", Motif.Trim())));

                _Duplicata.Add(new RepGestionBase.Replication.InsSignerVente("duplicata", id));
            }

            // The instructions go to the replicator as a medium-priority store job for the store
            // read above.
            ContexteMetier.SendToReplicateur(_Duplicata, Constantes.RepPriorities.Medium, Constantes.JobTypes.Magasin, new string[] { no_magasin.ToString() }, false);

        }

        /// <summary>
        /// Unboxes "ticket" directly, so it assumes the field is set; the instance `CompteTicket`
        /// sets it to 1 on first use.
        /// </summary>
        public int GetLigVteTicket() { return (int)_LigVte["ticket"]; }
        /// <summary>
        /// In-memory print counter: null becomes 1, otherwise it is incremented by one.
        /// </summary>
        public void CompteTicket() {
            if (_LigVte["ticket"] == null)
                _LigVte["ticket"] = 1;
            else
                _LigVte["ticket"] = GetLigVteTicket() + 1;
        }

        /// <summary>
        /// Prepares a copy for re-entry. With a client card, the lines are filtered first so the
        /// clone starts from the filtered set.
        /// </summary>
        public void CloneNew(ContexteMetier ContexteMetier, string libelle) {
            if (_MetierCarteClient != null) {
                Filtrage(ContexteMetier, GetDetVtes());
            }

            CloneNew();

            //enlever les remises fidélité RFS et les adhésions de la clone
            List<DetVte> Ldv = new List<DetVte>();
            // Matching lines are collected first and deleted in a second loop, so the list being
            // enumerated is not changed during the loop.
            foreach (DetVte d in GetDetVtes()) {
                if (d.IsVteRFS && d.GetNoSousFamille() == 16384)
                    Ldv.Add(d);
            }
            foreach (DetVte d in Ldv) {
                d._DetVte.Delete();
            }

            // After cloning, the label is stored, and for a card ticket the loyalty handler is
            // created if needed before gifts and loyalty are recomputed on the copy.
            _LigVte["annulationlibelle"] = libelle;
            if (IsCarte()) {
                if (MetierJourneeVente._IFid == null)
                    MetierJourneeVente._IFid = ChoixIFid();

                MetierJourneeVente._IFid.SetCadeaux(ContexteMetier, this);
                MetierJourneeVente._IFid.AddFidelite(this);
            }
        }

        /// <summary>
        /// A utiliser pour préparer le recopie d'un débit. (commande R);
        /// </summary>
        public override void CloneNew() {
            // Only the first clone records the original ticket number. Cloning a clone keeps the
            // link to the first original and leaves "autoannulation" as it was.
            if (_LigVte["autoannule_no_ligvte"] == null) {
                _LigVte["autoannulation"] = false;
                _LigVte["autoannule_no_ligvte"] = _LigVte["no_ligvte"];
            }

            base.CloneNew();

            // Tag, tag metadata and "keytlr" are cleared after the base clone, so the copy carries
            // none of the original's values.
            _LigVte["tag"] = null;
            _LigVte["tagmeta"] = null;
            _LigVte["keytlr"] = null;

            foreach (DetVte d in GetDetVtes()) {
                d.Clone();
            }

            // The reversals below run only for a ticket not flagged as a cancellation.
            if (_LigVte["annulation"] == null || (bool)_LigVte["annulation"] == false) {
                foreach (ModReg _oModReg in GetModRegs()) {
                    _oModReg.CloneBon();

                    if (_oModReg.MetierCPCarte != null) {
                        // Adds each payment amount back to its card's value, and to the matching
                        // entry with the same card number in `LCPCarte`. For example, a value of
                        // 30 with `Rg` 10 becomes 40.
                        _oModReg.MetierCPCarte.SetCPCarteValeurAbsolue(_oModReg.MetierCPCarte.GetCPCarteValeur() + _oModReg.Rg);

                        foreach (MetierCPCarte _oCPCarte in LCPCarte) {
                            if (_oCPCarte.GetCPCarteNoCPCarte() == _oModReg.MetierCPCarte.GetCPCarteNoCPCarte()) {
                                _oCPCarte.SetCPCarteValeurAbsolue(_oCPCarte.GetCPCarteValeur() + _oModReg.Rg);
                            }
                        }
                    }
                }

                // Removes this ticket's own contribution from the card's counters before
                // `AddFidelite` counts it again. For example, 120 card points minus 20 on the
                // ticket leaves 100. A null "cptbonus" counts as 0.
                if (IsCarte()) {
                    TClassTable carte = _LigVte.GetTable("carte");
                    carte["n_point"] = (int)carte["n_point"] - (int)_LigVte["n_point"];
                    carte["n_passage"] = (int)carte["n_passage"] - (int)_LigVte["n_passage"];
                    carte["n_article"] = (int)carte["n_article"] - (int)_LigVte["n_article"];
                    carte["vente"] = (decimal)carte["vente"] - (decimal)_LigVte["vente"];
                    carte["montant_cadeaux"] = (decimal)carte["montant_cadeaux"] - (decimal)_LigVte["montant_cadeaux"];
                    carte["cptbonus"] = ((int?)carte["cptbonus"]).GetValueOrDefault() - ((int?)_LigVte["cptbonus"]).GetValueOrDefault();
                    AddFidelite();
                }
                DateTime now = DateTime.UtcNow; // en UTC pour la réplication
                _LigVte["heureutc"] = now;
            }
        }


        /// <summary>
        /// Cancels this ticket, using its own ticket number.
        /// </summary>
        public MetierDebit Annulation(ContexteMetier ContexteMetier, string libelle, List<ModReg> ModReg) {
            return Annulation(ContexteMetier, GetLigVteNoLigVte(), libelle, ModReg);
        }

        /// <summary>
        /// Builds the refund ticket for the given ticket number; a null number returns null. An
        /// invoice that has a last invoice number is cancelled first.
        /// </summary>
        MetierDebit Annulation(ContexteMetier ContexteMetier, long? No_LigVte, string libelle, List<ModReg> ModReg) {
            MetierDebit X = null;

            if (No_LigVte != null) {
                MetierFacture facture = MetierFacture.ModifyFromNoLigVte(ContexteMetier, Convert.ToString(No_LigVte.Value));

                var NoLast = facture.GetFactureNoLastFacture();
                if (NoLast != null)
                    facture.AnnulationFacture(ContexteMetier, false);

                X = _MetierJourneeVente.LoadAnnulationDebit(ContexteMetier, No_LigVte.Value);
                X.SetLigVteLibelle(ContexteMetier, libelle);
                // Cancelling a ticket that is already a cancellation throws.
                if (X._LigVte["annulation"] != null && (bool)X._LigVte["annulation"]) {
                    throw new UEG_Exception(16777396);
                }
                MetierJourneeVente m = _MetierJourneeVente;
                // When the loaded ticket is not in this day, the other open days are searched and
                // the ticket is reloaded from the day found.
                if (!X.IsPrimaryKey) // le document d'annulation ne se trouve pas dans la jounrée du docement original
                {
                    bool vteExterieur = _MetierJourneeVente.VteExterieur;
                    m = MetierJourneeVente.LoadLigVte(ContexteMetier, No_LigVte.Value, vteExterieur); // on le recherche dans les autres journées ouvertes
                    X = m.LoadAnnulationDebit(ContexteMetier, No_LigVte.Value); // on le recharge à partir de la journée trouvée
                }
                // When entry is not allowed in that day, the refund goes into an automatically
                // created day. Its date is clamped to at most one month before the user limit
                // date, and the day is marked external if the date changed or is not today.
                if (m.IsAutoriseSaisie(ContexteMetier) < 0) {                    //m.IsAutoriseSaisie n'est pas sauvegardé dans la table       
                    //si date utilisateur est non dans les limites on la mets à la jounee de la date reference
                    DateTime? newDate = X.MetierJourneeVente.GetEntVteDateVte();
                    Boolean newDateExterieur = X.MetierJourneeVente.VteExterieur;
                    if (newDate < ContexteMetier.UserParams.LimitDate.AddMonths(-1))
                        newDate = ContexteMetier.UserParams.LimitDate.AddMonths(-1);
                    if (newDate != X.MetierJourneeVente.GetEntVteDateVte() || X.MetierJourneeVente.GetEntVteDateVte() != DateTime.Now.Date) {
                        newDateExterieur = true;
                    }

                    // Maps the till number into its own range: 3 gives 103, 105 gives 105, and -2
                    // gives -102. The new day is saved before the ticket is cloned into it.
                    m = MetierJourneeVente.AutoCreateVente(ContexteMetier, newDate.Value, m.GetEntVteNoMagasin(), (short)(m.GetEntVteCaisse() >= 0 ? m.GetEntVteCaisse() % 100 + 100 : m.GetEntVteCaisse() % 100 - 100), newDateExterieur);
                    m.Sauvegarde(ContexteMetier, true);
                    X = m.CreateCloneDebit(ContexteMetier, X);
                }
                else
                    X.CloneNew();

                // From here the clone becomes a refund: it links back to the original, is flagged
                // as a cancellation, and every amount is negated.
                X._LigVte["autoannulation"] = true;
                X._LigVte["no_ligvteann"] = No_LigVte;

                X._LigVte["annulation"] = true;
                X.SetAnnulation(true);
                X.SetLigVteLibelle(ContexteMetier, libelle);

                DateTime time = DateTime.Now;

                // All line amounts take the opposite sign and get the current time. Null tax
                // values and a null card discount become 0, and gift and sale info are cleared.
                foreach (TClassTable _detvte in X._LigVte.GetTables("detvte")) {
                    _detvte["heure"] = time;
                    _detvte["qt_vte"] = 0 - (int)_detvte["qt_vte"];
                    _detvte["pvt"] = 0 - (decimal)_detvte["pvt"];
                    _detvte["pvtht"] = 0 - (decimal)_detvte["pvtht"];
                    _detvte["pvtttc"] = 0 - (decimal)_detvte["pvtttc"];
                    _detvte["tva"] = 0 - (decimal)_detvte["tva"];
                    _detvte["valeur_taxe1_1"] = _detvte["valeur_taxe1_1"] != null ? 0 - (decimal)_detvte["valeur_taxe1_1"] : 0;
                    _detvte["valeur_taxe1_2"] = _detvte["valeur_taxe1_2"] != null ? 0 - (decimal)_detvte["valeur_taxe1_2"] : 0;
                    _detvte["remise"] = 0 - (decimal)_detvte["remise"];
                    _detvte["remiseht"] = 0 - (decimal)_detvte["remiseht"];
                    _detvte["remiseartttc"] = 0 - (decimal)_detvte["remiseartttc"];
                    _detvte["remiseartht"] = 0 - (decimal)_detvte["remiseartht"];
                    _detvte["ecotaxeht"] = 0 - (decimal)_detvte["ecotaxeht"];
                    _detvte["ecotaxettc"] = 0 - (decimal)_detvte["ecotaxettc"];
                    _detvte["infocadeaux"] = null;
                    _detvte["infovte"] = null;
                    _detvte["remisecarte"] = 0 - ((decimal?)_detvte["remisecarte"]).GetValueOrDefault();
                }

                foreach (TClassTable _tvavte in X._LigVte.GetTables("tvavte")) {
                    _tvavte["remisettc"] = 0 - (decimal)_tvavte["remisettc"];
                    _tvavte["remiseht"] = 0 - (decimal)_tvavte["remiseht"];
                    _tvavte["remiseartttc"] = 0 - (decimal)_tvavte["remiseartttc"];
                    _tvavte["remiseartht"] = 0 - (decimal)_tvavte["remiseartht"];
                    _tvavte["tva"] = 0 - (decimal)_tvavte["tva"];
                    _tvavte["pvtttc"] = 0 - (decimal)_tvavte["pvtttc"];
                    _tvavte["pvtht"] = 0 - (decimal)_tvavte["pvtht"];
                    _tvavte["ecotaxeht"] = 0 - (decimal)_tvavte["ecotaxeht"];
                    _tvavte["ecotaxettc"] = 0 - (decimal)_tvavte["ecotaxettc"];
                }
                // le journal NF
                List<ModReg> oldmodregs = new List<ModReg>();
                // `oldmodregs` starts with all the payments passed in. Whatever is still in it
                // after matching is logged as removed.
                if (ModReg != null)
                    oldmodregs.AddRange(ModReg);
                StringBuilder modifs = new StringBuilder();

                foreach (TClassTable _modreg in X._LigVte.GetTables("modreg")) {
                    if (ModReg != null) {
                        //recup du modreg associé
                        ModReg found = null;
                        // on cherche une correspondance sur le type de regllt et sur sens du montant comparé à l'original
                        foreach (ModReg mr in ModReg) {
                            // A clone payment matches a passed payment with the same payment
                            // number and the same sign, tested before negation. For example, 50
                            // against 50 gives a ratio of 1 and matches; against -50 the ratio is
                            // -1, and a zero amount gives 0, so neither matches.
                            if (mr.No_Reglement == (long)_modreg["no_reglement"]) {
                                //on compare le rapport par rapport à l'opération de départ
                                decimal rapport = mr.Rg != 0 ? (decimal)_modreg["rg"] / mr.Rg : 0;
                                if (rapport > 0) {
                                    found = mr;
                                    oldmodregs.Remove(found);
                                    break;
                                }
                            }
                        }
                        // le mod reg n'est pas assigné (indémodifiable, chèque)
                        if (found == null) {
                            ModReg newmodreg = new ModReg(X, _modreg);
                            if (newmodreg.Rg != 0)
                                modifs.AppendLine("Ajoute du règlement " + newmodreg.LibelleLongReg + " " + newmodreg.Rg);
                        }
                    }
                    // Negation happens after matching, so matching compares the original signs.
                    _modreg["rg"] = 0 - (decimal)_modreg["rg"];
                    if (_modreg["valeurdevise"] != null)
                        _modreg["valeurdevise"] = 0 - (decimal)_modreg["valeurdevise"];
                    _modreg["infocadeaux"] = null;
                    _modreg["infovte"] = null;
                }

                foreach (ModReg oldmodreg in oldmodregs)
                    modifs.AppendLine("Suppression du règlement " + oldmodreg.LibelleLongReg + " " + oldmodreg.Rg);

                // Changes are written to the NF525 audit journal only when there is at least one.
                if (modifs.Length > 0)
                    ContexteMetier.Logs.NF525.Audit420_ChangementModeReg("Modification du débit " + RepGestionBase.Signature.FormatNF525DocumentTicket((long)No_LigVte),
                        modifs.ToString(), null);

                X._LigVte["heure"] = time;
                // Ticket totals and loyalty counters are negated. "soldepoint" takes the card's
                // current points, or 0 without a card, and a null "cptbonus" becomes 0.
                X._LigVte["pvtht"] = 0 - (decimal)X._LigVte["pvtht"];
                X._LigVte["pvtttc"] = 0 - (decimal)X._LigVte["pvtttc"];
                X._LigVte["remisettc"] = 0 - (decimal)X._LigVte["remisettc"];
                X._LigVte["remiseht"] = 0 - (decimal)X._LigVte["remiseht"];
                X._LigVte["ecotaxeht"] = 0 - (decimal)X._LigVte["ecotaxeht"];
                X._LigVte["ecotaxettc"] = 0 - (decimal)X._LigVte["ecotaxettc"];


                if (X.MetierCarteClient != null)
                    X._LigVte["soldepoint"] = X.MetierCarteClient.GetMetaCarteNPoint();
                else
                    X._LigVte["soldepoint"] = 0;

                X._LigVte["n_point"] = 0 - (int)X._LigVte["n_point"];
                X._LigVte["cptbonus"] = X._LigVte["cptbonus"] == null ? 0 : 0 - (int)X._LigVte["cptbonus"];
                X._LigVte["n_passage"] = 0 - (int)X._LigVte["n_passage"];
                X._LigVte["n_article"] = 0 - (int)X._LigVte["n_article"];
                X._LigVte["vente"] = 0 - (decimal)X._LigVte["vente"];
                X._LigVte["montant_cadeaux"] = 0 - (decimal)X._LigVte["montant_cadeaux"];

                // Marks the ticket as a refund.
                X._LigVte["typevente"] = 2; // 2	Remboursement	
            }
            return X;
        }

        public string GetCodeCleDebit() {
            // The "signature" field is tab-separated with at least three parts. This code key is
            // derived from part 2 through `Crypte.CodeCleDebit`.
            return Crypte.CodeCleDebit(((string)_LigVte["signature"]).Split(new char[] { '\t' })[2]);
        }
        public string GetCodeCleAvantDebit() {
            // Same derivation, applied to part 1.
            return Crypte.CodeCleDebit(((string)_LigVte["signature"]).Split(new char[] { '\t' })[1]);
        }
        public string GetSignatureDebit() {
            // Returns part 2 of the signature as stored.
            return ((string)_LigVte["signature"]).Split(new char[] { '\t' })[2];
        }
        public string GetSignatureAvantDebit() {
            // Returns part 1 of the signature as stored.
            return ((string)_LigVte["signature"]).Split(new char[] { '\t' })[1];
        }
        public bool GetCodeCleFirstDebit() {
            // True when part 0 of the signature is exactly "O".
            return ((string)_LigVte["signature"]).Split(new char[] { '\t' })[0] == "O";
        }


        /// <summary>
        /// Unboxes "flag" directly, so the field must be set before it is read or combined.
        /// </summary>
        int Flag {
            get { return (int)_LigVte["flag"]; }
            set { _LigVte["flag"] = value; }
        }

        /// <summary>
        /// Pour le site e-commerce - Le document est issu d'une vente sur internet
        /// </summary>
        /// <returns></returns>
        public bool GetVenteInternet() {
            // Bit 4 of the flag marks a document that comes from an internet sale.
            return (Flag & 4) == 4;
        }

        /// <summary>
        /// Pour le site e-commerce - Le document est issu d'une vente sur internet
        /// </summary>        
        public void SetVenteInternet(bool vi) {
            // Sets or clears only bit 4 and leaves the other bits as they are. For example, flag 5
            // cleared gives 1, and flag 1 set gives 5.
            if (vi)
                Flag |= 4;
            else
                Flag &= ~4;
        }


        public bool IsCadeaux(string code) {
            // True when any line with that code has an entered price of 0.
            foreach (DetVte _oDetVte in RetourDetvteArticle(code))
                if (_oDetVte.PVTSaisie == 0)
                    return true;

            return false;
        }


        public List<DetVte> RetourDetvteArticle(string code) {
            // The code is lowercased and trimmed, but the comparison below is exact, so it only
            // matches lines whose `Code` is stored the same way.
            code = code.ToLower().Trim();
            List<DetVte> LDetVte = new List<DetVte>();
            foreach (DetVte _oDetVte in this.GetDetVtes()) {
                if (_oDetVte.Code == code)
                    LDetVte.Add(_oDetVte);
            }

            return LDetVte;
        }


        /// <summary>
        /// Verrou permettant d'empécher l'utilisatuer de reporter le verrou d'un TPE sur un chèque pour éviter un return PayBox
        /// Le verrou est posé à la fin de la transaction PayBox
        /// </summary>
        /// <returns></returns>
        public bool IsVerrouTPE() {
            Boolean _return = false;
            // True as soon as any payment carries the payment-terminal lock, and it stays true for
            // the rest of the loop.
            foreach (ModReg _oModReg in GetModRegs())
                _return = _return || _oModReg.IsVerrouTPE;

            return _return;
        }

        public bool IsPostEMail {
            get {
                // True only for a member whose card has mail enabled and whose member record
                // accepts mail.
                if (IsMembre() && this.MetierCarteClient.IsMail && this.MetierCarteClient.GetMembreOkMail())
                    return true;

                return false;
            }
        }

        #region Retour
        /// <summary>
        /// Links a returned line to the first source line with the same article number, through the
        /// overload taking a line. With no match, a null line or no article number, the given line
        /// is returned unchanged.
        /// </summary>
        public DetVte AddRetourLien(ContexteMetier ContexteMetier, MetierDebit debitSource, DetVte detVte, Boolean ForceDefecteux = false) {
            if (detVte != null) {
                if (detVte.GetNoArticle() != null) {
                    foreach (DetVte dv in debitSource.GetDetVtes()) {
                        if (dv.GetNoArticle() != null) {
                            if (dv.GetNoArticle() == detVte.GetNoArticle()) {
                                return AddRetourLien(ContexteMetier, dv, ForceDefecteux);
                            }
                        }
                    }
                }
            }
            return detVte;
        }

        public DetVte AddRetourLien(ContexteMetier ContexteMetier, MetierDebit debitSource, string SKU, Boolean ForceDefecteux = false) {
            if (SKU != null) {
                foreach (DetVte dv in debitSource.GetDetVtes()) {
                    // The SKU is trimmed and stripped of leading zeros before comparison; for
                    // example, "000123 " becomes "123". Without a match, or with a null SKU, the
                    // result is null.
                    if (dv.GetNoArticle() != null && dv.Code.Trim() == SKU.Trim().TrimStart('0')) {
                        return AddRetourLien(ContexteMetier, dv, ForceDefecteux);
                    }
                }
            }
            return null;
        }
        #endregion



    }
}
