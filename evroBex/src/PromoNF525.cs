/*
 * Computes automatic promotion discounts for the current sale. Load reads the promotion groups and
 * units that are active on the sale's date and in its shop, and resolves each unit's filter into
 * sets of model criterion numbers and subfamily numbers. After SetDebit has supplied the sale,
 * ValidePromo resets the lines' automatic discounts. When modReg is set or the Promotion option is
 * off, it also lets Recolte match sale lines, plus one synthetic group per voucher, to compatible
 * units. PromoValide then drops groups that cannot be satisfied and, through _Max and _MaxGroup,
 * searches for the sequence of group applications with the largest total discount. The chosen
 * applications are spread over the lines by _RepartitionPromo or _CalculRemiseAuto, and an
 * optional return credit is split between the lines and a voucher.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet.ParamsControl;

namespace evroBex
{
    /// <summary>
    /// <para>Version avec les promo NF525</para>
    /// <para>- Possibilité de rajouter plusieurs articles dans une promotion.</para>
    /// </summary>
    public class PromoNF525
    {
        /// <summary>
        /// Supplies the sale date, the shop number, the decimal count and the option flags that are
        /// read throughout.
        /// </summary>
        private MetierJourneeVente _MetierJourneeVente;
        /// <summary>
        /// The sale being processed. It is null until SetDebit runs, and Recolte and ValidePromo
        /// return at once while it is null.
        /// </summary>
        private MetierDebit _MetierDebit;
        /// <summary>
        /// Session XML filter handed to every UserFilterComponent built in Load.
        /// </summary>
        private readonly string _XMLFilterSession = "";
        /// <summary>
        /// Base query listing critmod numbers. It has no WHERE clause, so Load appends " WHERE "
        /// followed by a unit's filter condition.
        /// </summary>
        private readonly string _QueryArticle = "";
        /// <summary>
        /// Base query listing subfamily numbers, completed the same way as _QueryArticle for groups
        /// that allow subfamily sales.
        /// </summary>
        private readonly string _QueryRFS = "";
        /// <summary>
        /// Groups from the last Load, keyed by no_promogroup. Only the end of Load assigns the
        /// dictionary, replacing it as a whole.
        /// </summary>
        private Dictionary<string, PGroup> _PGroups = new Dictionary<string, PGroup>();
        /// <summary>
        /// Sale lines grouped by match key ("A" plus a critmod number, or "F" plus a subfamily
        /// number), each with the units it matched. Recolte rebuilds it; SetDebit and ValidePromo
        /// empty it.
        /// </summary>
        private Dictionary<string, GVente> _GVentes = new Dictionary<string, GVente>();

        /// <summary>
        /// Only stores the arguments and builds the two base queries; nothing is read from the
        /// database here. Until Load runs, _PGroups is empty, so only the voucher groups added in
        /// Recolte can match.
        /// </summary>
        public PromoNF525(MetierJourneeVente MetierJourneeVente, string XMLFilter)
        {
            _MetierJourneeVente = MetierJourneeVente;
            _XMLFilterSession = XMLFilter;

            // Recherche des modèles dans la promo
            var QryCritMod = new StringBuilder();

            QryCritMod.Append("SELECT ");
            QryCritMod.Append("no_critmod ");
            QryCritMod.Append("FROM critmod AS c ");
            QryCritMod.Append("LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) ");

            _QueryArticle = QryCritMod.ToString();

            StringBuilder QryRFSWin = new StringBuilder();
            QryRFSWin.Append("SELECT ");
            QryRFSWin.Append("no_sous_famille ");
            QryRFSWin.Append("FROM sous_famille AS sf ");
            _QueryRFS = QryRFSWin.ToString();
        }

        /// <summary>
        /// Works in three passes. One query returns a row per unit joined to its group, and rows
        /// with the same group number share one PGroup. Then each unit's article query, and its
        /// subfamily query when the group allows subfamily sales, fills the unit's number sets.
        /// Finally the built dictionary replaces _PGroups.
        /// </summary>
        public void Load(ContexteMetier ContexteMetier)
        {
            StringBuilder QryGro = new StringBuilder();
            QryGro.Append("SELECT  ");
            QryGro.Append("pg.no_promogroup, pg.pourcentage, pg.libelle, pg.vterfs, pg.solde, pu.no_promounite, pu.qte, pu.filtrexml,pg.isnonlimite, pg.isfixe, pg.pvfixe, pg.isdernier, pg.IsRoundEuro, COALESCE(pg.remisemontant, false), COALESCE(pg.montantbase ,0), COALESCE(pg.montantremise, 0), COALESCE(pg.Tousles , false) ");
            QryGro.Append("FROM promounite AS pu ");
            QryGro.Append("LEFT JOIN promogroup AS pg ON(pu.no_promogroup = pg.no_promogroup) ");
            QryGro.Append("LEFT JOIN lotplan AS lp ON(lp.no_lotplan = pg.no_lotplan) ");
            QryGro.Append("LEFT JOIN lotplanmagasin AS lpm ON(lp.no_lotplan = lpm.no_lotplan) ");

            // A lot plan whose start or end date is null is open on that side. Only plans linked
            // to the sale's shop through lotplanmagasin are kept, and the date compared is the
            // sale date.
            QryGro.AppendFormat("WHERE (lp.datedebut IS NULL OR lp.datedebut <= '{0}') AND (lp.datefin IS NULL OR lp.datefin >= '{0}') AND lpm.no_magasin = '{1}' ",
                StringSQL.FormatSQLDate(_MetierJourneeVente.GetEntVteDateVte()), _MetierJourneeVente.GetEntVteNoMagasin());

            // Filtre des groupes de promo selon le filtre de la session
            Filters.FilterComponent _FilterGro = new Filters.UserFilterComponent(ContexteMetier, _XMLFilterSession, QryGro.ToString());
            // The group filter is derived from the session XML against the promotion query, and
            // any condition it yields is ANDed onto the WHERE clause above.
            _FilterGro.FilterQuery(QryGro.ToString());
            var xml_filterPromo = _FilterGro.SQLFilter;
            if (xml_filterPromo != "")
            {
                QryGro.AppendFormat("AND {0} ", xml_filterPromo);
            }
            // These two components are prepared once on the base queries and then reused for every
            // row; only their XMLFilter changes, set to that row's filtrexml column.
            Filters.FilterComponent _filterpromArticle = new Filters.UserFilterComponent(ContexteMetier, _XMLFilterSession);
            _filterpromArticle.FilterQuery(_QueryArticle);

            Filters.FilterComponent _filterpromRFS = new Filters.UserFilterComponent(ContexteMetier, _XMLFilterSession);
            _filterpromRFS.FilterQuery(_QueryRFS);

            // Garder trace des promos
            var Init_promoGroups = new Dictionary<string, PGroup>();
            // Columns are read by position, so the SELECT list and these indexes must change
            // together. COALESCE gives columns 13 to 16 a value even when the group leaves them
            // empty, so those GetBoolean and GetDecimal calls never receive NULL.
            ContexteMetier.SQLReader(QryGro.ToString(), delegate(RepGestionSQL.SQLReaderResult data)
            {
                string idxpub = data.DataReader.GetString(0);

                // Each unit of a group arrives as its own row. The group object is built from the
                // first row and reused for the rest.
                if (!Init_promoGroups.ContainsKey(idxpub))
                {
                    var PGro = new PGroup();
                    PGro.Pourcentage = data.DataReader.GetDecimal(1);
                    // Both fields start from the same column. PourcentageFixe keeps the configured
                    // rate, while PEncours.Remise may later overwrite Pourcentage with a rate
                    // derived from a discount.
                    PGro.PourcentageFixe = data.DataReader.GetDecimal(1);
                    PGro.Libelle = data.DataReader.GetString(2);
                    PGro.VteRFS = data.DataReader.GetBoolean(3);
                    PGro.Solde = data.DataReader.GetBoolean(4);
                    PGro.IsFixe = data.DataReader.GetBoolean(9);
                    PGro.PvFixe = data.DataReader.GetDecimal(10);
                    PGro.IsNonLimite = data.DataReader.GetBoolean(8);
                    PGro.IsDernier = data.DataReader.GetBoolean(11);
                    PGro.IsRoundEuro = data.DataReader.GetBoolean(12);
                    PGro.RemiseMontant = data.DataReader.GetBoolean(13);
                    PGro.MontantBase = data.DataReader.GetDecimal(14);
                    PGro.MontantRemise = data.DataReader.GetDecimal(15);
                    PGro.Tousles = data.DataReader.GetBoolean(16);
                    Init_promoGroups.Add(idxpub, PGro);
                }

                // Each row produces its own unit attached to the group; Qte is the number of sale
                // units that the unit requires.
                PUnite PUni = new PUnite(Init_promoGroups[idxpub]);
                PUni.No_PUnite = data.DataReader.GetString(5);
                PUni.Qte = data.DataReader.GetInt32(6);
                _filterpromArticle.XMLFilter = data.DataReader.GetString(7);
                // An empty condition leaves the bare query, which returns every critmod row.
                if (_filterpromArticle.SQLFilter == "")
                {
                    PUni.RequeteArticle = _QueryArticle;
                }
                else
                {
                    PUni.RequeteArticle = string.Format("{0} WHERE {1}", _QueryArticle, _filterpromArticle.SQLFilter);
                }
                // Subfamily numbers are resolved only for groups that allow subfamily sales. Other
                // units keep an empty RequeteRFS and an empty subfamily set.
                if (Init_promoGroups[idxpub].VteRFS)
                {
                    _filterpromRFS.XMLFilter = data.DataReader.GetString(7);

                    if (_filterpromRFS.SQLFilter == "")
                    {
                        PUni.RequeteRFS = _QueryRFS;
                    }
                    else
                    {
                        PUni.RequeteRFS = string.Format("{0} WHERE {1}", _QueryRFS, _filterpromRFS.SQLFilter);
                    }

                }
                Init_promoGroups[idxpub].PUnites.Add(PUni);
            });

            //Recupere les artilces de la promo
            foreach (var PGro in Init_promoGroups.Values)
            {
                foreach (var PromoUnite in PGro.PUnites)
                {
                    // Runs one query per unit. Each returned number is added to the unit's set
                    // once, and duplicates are ignored.
                    ContexteMetier.SQLReader(PromoUnite.RequeteArticle, delegate(RepGestionSQL.SQLReaderResult data)
                    {
                        PromoUnite.AddCritMod(data.DataReader.GetInt64(0));
                    });

                    if (PGro.VteRFS)
                    {
                        ContexteMetier.SQLReader(PromoUnite.RequeteRFS, delegate(RepGestionSQL.SQLReaderResult data)
                        {
                            PromoUnite.AddSousFamille(data.DataReader.GetInt64(0));
                        });
                    }

                }
            }

            // The new dictionary is published only after every unit has been filled.
            lock (this)
            {
                _PGroups = Init_promoGroups;
            }
        }

        /// <summary>
        /// Builds _GVentes for the current sale by matching each line's subfamily or criterion
        /// against the units of the loaded groups and of one synthetic group per voucher.
        /// </summary>
        internal void Recolte(System.Collections.Generic.List<norteRo.Metier.Vente.MetierBon> bons)
        {
            if (_MetierDebit == null) return;
            var promolistetempo = new List<PGroup>();
            // The list is a copy, so the voucher groups added below stay local to this call and
            // never enter _PGroups.
            promolistetempo.AddRange(_PGroups.Values);

            foreach (var bon in bons)
            {
                // Each voucher becomes a one-unit group with no criteria. It matches any line
                // whose IsBonPossible is true, accepts subfamily sales, and is treated as an
                // amount discount whose base is the voucher's threshold.
                var promoBON = new PGroup();
                promoBON.VteRFS = true;
                promoBON.MetierBon = bon;

                promoBON.IsFixe = false;
                promoBON.Pourcentage = 0;
                promoBON.PourcentageFixe = 0;
                promoBON.IsDernier = false;
                promoBON.RemiseMontant = true;
                promoBON.MontantBase = bon.GetSeuil();
                promoBON.Tousles = false;
                promoBON.Solde = false;
                promoBON.PvDernier = 0;
                promoBON.PvMoinsChere = 0;
                promoBON.PvFixe = 0; //montantremise

                var puniteBON = new PUnite(promoBON);

                promoBON.PUnites.Add(puniteBON);
                promolistetempo.Add(promoBON);
            }
            foreach (MetierDebit.DetVte detVte in _MetierDebit.GetDetVtes())
            {
                // Lines in FactureOuBlocker quarantine never take part in promotions; the same
                // test is repeated in PromoValide and _MaxGroup.
                if (detVte.GetQuarantaine() != TypeQuarantaine.FactureOuBlocker)
                {
                    // Subfamily sale lines are keyed by subfamily and the other lines by model
                    // criterion. For example, critmod 42 gives the key "A42". Lines with neither
                    // are skipped.
                    var key = "";
                    if (detVte.IsVteRFS)
                    {
                        key = "F" + detVte.GetNoSousFamille().Value.ToString();
                    }
                    else if (detVte.IsCritMod)
                    {
                        key = "A" + detVte.GetNoCritMod().Value.ToString();
                    }
                    else
                    {
                        continue;
                    }

                    // Lines that share a key reuse the units matched for the first such line, so
                    // the group scan runs once per key. A key that matched no unit is not stored,
                    // so later lines with that key are scanned again.
                    if (_GVentes.ContainsKey(key))
                    {
                        _GVentes[key].AddDetVte(detVte);
                        continue;
                    }
                    foreach (PGroup pgroup in promolistetempo)
                    {
                        // A line that is already on sale or promotion joins only groups flagged
                        // Solde, and a subfamily line joins only groups flagged VteRFS.
                        if (detVte.IsSoldeOrPromo && !pgroup.Solde)
                        {
                            continue;
                        }
                        if (detVte.IsVteRFS && !pgroup.VteRFS)
                        {
                            continue;
                        }
                        foreach (var punite in pgroup.PUnites)
                        {
                            bool isCompatible = false;
                            // Voucher groups test whether the line is eligible for a voucher.
                            // Other groups test whether the line's subfamily or criterion is in
                            // the unit's resolved set.
                            if (pgroup.MetierBon != null)
                            {
                                if (detVte.IsBonPossible) isCompatible = true;
                            }
                            else if (detVte.IsVteRFS)
                            {
                                isCompatible = punite.ExisteRFS(detVte.GetNoSousFamille().Value);
                            }
                            else if (detVte.IsCritMod)
                            {
                                isCompatible = punite.ExisteCritMod(detVte.GetNoCritMod().Value);
                            }
                            else
                            {
                                continue;
                            }

                            //Verification si infos trouvées
                            if (isCompatible)
                            {
                                // A line compatible with units of several groups is recorded under
                                // each of them, so those groups later compete for the same sale
                                // units.
                                if (!_GVentes.ContainsKey(key))
                                {
                                    GVente gvente = new GVente(key);
                                    _GVentes.Add(key, gvente);
                                }
                                _GVentes[key].PUnites.Add(punite);
                                _GVentes[key].AddDetVte(detVte);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Switches to another sale. Clearing _GVentes keeps matches from the previous sale out of
        /// the next one.
        /// </summary>
        public void SetDebit(MetierDebit MetierDebit)
        {
            _GVentes.Clear();
            _MetierDebit = MetierDebit;
        }

        /// <summary>
        /// Turns _GVentes into candidates per group and per unit, expanding each line into single
        /// sale units. It discards groups that cannot be satisfied even with every candidate, and
        /// hands the rest to _Max. It returns null when no combination gives a positive discount.
        /// </summary>
        private List<PEncours> PromoValide()
        {
            Dictionary<string, GVente> dicGVente = _GVentes;

            Dictionary<PGroup, Dictionary<PUnite, PossibleGroup>> possibles =
                new Dictionary<PGroup, Dictionary<PUnite, PossibleGroup>>();
            foreach (GVente vente in dicGVente.Values)
            {
                foreach (PUnite unite in vente.PUnites)
                {
                    PGroup pGroup = unite.Parent;
                    // AddDetVte expands each line into one Indice per unit of quantity, so a line
                    // of quantity 3 gives this unit three candidates.
                    foreach (MetierDebit.DetVte detvte in vente.DetVtes.Keys)
                    {
                        if (detvte.GetQuarantaine() != TypeQuarantaine.FactureOuBlocker)
                        {
                            if (detvte.IsSoldeOrPromo && !pGroup.Solde) continue;
                            if (detvte.IsVteRFS && !pGroup.VteRFS) continue;

                            if (!possibles.ContainsKey(pGroup))
                            {
                                possibles.Add(pGroup, new Dictionary<PUnite, PossibleGroup>());
                            }
                            if (!possibles[pGroup].ContainsKey(unite))
                            {
                                var possibleGroup = new PossibleGroup(unite);
                                possibles[pGroup].Add(unite, possibleGroup);
                            }
                            possibles[pGroup][unite].AddDetVte(detvte);

                        }
                    }
                }
            }

            //On vire les groupes qui n'ont pas de possibilités
            var ToRemove = new List<PGroup>();
            foreach (var PossibleGroup in possibles)
            {
                // A group survives only if every one of its units has at least one candidate.
                if (PossibleGroup.Key.PUnites.Count != PossibleGroup.Value.Count)
                {
                    ToRemove.Add(PossibleGroup.Key);
                }
                else
                {
                    foreach (PUnite unite in PossibleGroup.Key.PUnites)
                    {
                        if (!PossibleGroup.Value.ContainsKey(unite))
                        {
                            ToRemove.Add(PossibleGroup.Key);
                            break;
                        }

                        // Candidates are sorted by descending PV once per PossibleGroup, and
                        // _MaxGroup depends on that order.
                        if (!PossibleGroup.Value[unite].Trier)
                        {
                            PossibleGroup.Value[unite].Indices.Sort(_SortIndice);
                            PossibleGroup.Value[unite].Trier = true;
                        }

                        //Verif si les quantite de l'unité est bon
                        int Qte = 0;
                        decimal Tot = 0;
                        foreach (var indice in PossibleGroup.Value[unite].Indices)
                        {
                            if (indice.DetVte.GetQuarantaine() != TypeQuarantaine.FactureOuBlocker)
                            {
                                Qte += indice.Qte;
                                Tot += indice.PV * indice.Qte;
                            }
                        }
                        // Voucher and amount groups need the candidate value to reach their
                        // threshold. For example, with MontantBase 100, candidates worth 80 drop
                        // the group.
                        if (unite.Parent.MetierBon != null)
                        {
                            if (Tot < unite.Parent.MetierBon.GetSeuil()) // bon en pourcent ou fixe
                            {
                                ToRemove.Add(PossibleGroup.Key);
                                break;
                            }
                        }
                        else if (unite.Parent.RemiseMontant)
                        {
                            if (Tot < unite.Parent.MontantBase)
                            {
                                ToRemove.Add(PossibleGroup.Key);
                                break;
                            }
                        }
                        else if (unite.Parent.Tousles)
                        {
                            // Tousles groups and ordinary groups need at least unit.Qte candidate
                            // units, and a unit requiring zero or fewer makes the group invalid.
                            if (Qte >= unite.Qte && unite.Qte > 0)
                            {
                                continue;
                            }
                            ToRemove.Add(PossibleGroup.Key);
                            break;
                        }
                        else if (Qte < unite.Qte || unite.Qte <= 0)
                        {
                            ToRemove.Add(PossibleGroup.Key);
                            break;
                        }

                    }
                }
            }
            foreach (var r in ToRemove)
            {
                possibles.Remove(r);
            }

            // The search starts with no sale unit used and no accumulated discount.
            var very = new Dictionary<PossibleGroup.Key, bool>();
            decimal Remise = 0;
            return _Max(possibles, very, null, ref Remise);
        }

        /// <summary>
        /// Depth-first search. At each level, every group that can still be filled from unused sale
        /// units is applied, and the search recurses with those units marked as used. Remises
        /// carries in the discount of the caller's application and carries out the best chain total
        /// found below it; for example, applications worth 5 then 3 return 8 to the top. The method
        /// returns null, leaving Remises untouched, when no total at this level exceeds zero.
        /// </summary>
        private List<PEncours> _Max(Dictionary<PGroup, Dictionary<PUnite, PossibleGroup>> DicPossible, Dictionary<PossibleGroup.Key, bool> DejaUtiliser, List<PEncours> PEncourss, ref decimal Remises)
        {
            bool Ajout = false;
            decimal _Remise = 0;
            List<PEncours> _PEncours = PEncourss;

            foreach (var Enregistrement in DicPossible)
            {
                // 1) Récupérer la meilleur promo parmi les différentes promo
                var _PEncour = _MaxGroup(Enregistrement, DejaUtiliser);
                if (_PEncour != null)
                {
                    // Each branch gets a fresh used-set, so units taken here are excluded only
                    // below this application and sibling branches stay independent.
                    var NDejaUtiliser = new Dictionary<PossibleGroup.Key, bool>();
                    foreach (var _DejaUtiliser in DejaUtiliser.Keys)
                    {
                        NDejaUtiliser.Add(_DejaUtiliser, true);
                    }
                    _PEncour.AddDeja(NDejaUtiliser);
                    // Besides returning the discount, Remise rewrites the group's Pourcentage,
                    // PvFixe and related fields for this particular set of units.
                    decimal Remise = _PEncour.Remise(_MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);

                    List<PEncours> _Max2 = null;
                    if (PEncourss != null)
                    {
                        // Copier la liste pour éviter des effets de bords
                        _Max2 = new List<PEncours>();
                        foreach (var _PEncours2 in PEncourss)
                        {
                            _Max2.Add(_PEncours2);
                        }
                    }
                    else
                    {
                        _Max2 = new List<PEncours>();
                    }
                    _Max2.Add(_PEncour);
                    // The comparison is strict, so when two totals are equal the chain found first
                    // is kept.
                    if (_Remise < Remise + Remises)
                    {
                        Ajout = true;
                        _PEncours = _Max2;
                        _Remise = Remise + Remises;
                    }

                    // After the call, Remise holds this application's discount plus the best chain
                    // found below it. It stays unchanged when nothing below could be applied.
                    _Max2 = _Max(DicPossible, NDejaUtiliser, _Max2, ref Remise);



                    // _Max2 is null when nothing could follow this application; the single
                    // application already weighed above then stands.
                    if (_Remise < Remise + Remises && _Max2 != null)
                    {
                        _PEncours = _Max2;
                        _Remise = Remise + Remises;
                    }
                }
            }

            if (!Ajout) return null;

            Remises = _Remise;
            return _PEncours;
        }

        /// <summary>
        /// Tries to fill every unit of one group from candidates not yet in DejaUtiliser. It
        /// returns the filled PEncours, or null as soon as one unit cannot be filled under the
        /// group's rule.
        /// </summary>
        private PEncours _MaxGroup(KeyValuePair<PGroup, Dictionary<PUnite, PossibleGroup>> Enregistrement, Dictionary<PossibleGroup.Key, bool> DejaUtiliser)
        {
            PGroup PGroup = Enregistrement.Key;
            PEncours PEncours = new PEncours(PGroup);

            //Vérification si le groupe est valide
            foreach (var PUnite in PGroup.PUnites)
            {
                var Indices = new List<PossibleGroup.Indice>();

                PossibleGroup Possible = Enregistrement.Value[PUnite];

                int CptIndices = 0; //Index du Result
                //Extraction des index OK

                var PossForPos = new List<PossibleGroup.Indice>();
                foreach (var ind in Possible.Indices)
                {
                    if (ind.DetVte.GetQuarantaine() != TypeQuarantaine.FactureOuBlocker)
                    {
                        // Because candidates are sorted by PV, the scan ends at the first one with
                        // negative quantity, dropping it and every candidate after it.
                        if (ind.Qte <= 0) break;
                        PossForPos.Add(ind);
                    }
                }

                //Réordonnancement des indices pour être le plus proche possibles

                var PossForPos2 = new List<PossibleGroup.Indice>();

                // Except in Tousles and voucher groups, candidates are taken alternately from the
                // expensive end and the cheap end. For example, PVs 50, 40, 30, 20, 10 are
                // reordered as 50, 10, 40, 20, 30.
                if (PUnite.Parent.Tousles || PUnite.Parent.MetierBon != null)
                {
                    PossForPos2.AddRange(PossForPos);
                }
                else
                {
                    int ip1 = 0;
                    int ip2 = PossForPos.Count - 1;
                    for (int i = 0; i < PossForPos.Count; i++)
                    {
                        if ((i & 1) == 0)
                        {
                            PossForPos2.Add(PossForPos[ip1++]);
                        }
                        else
                        {
                            PossForPos2.Add(PossForPos[ip2--]);
                        }
                    }
                }

                decimal Total = 0;
                var SortirPromo = new List<PossibleGroup.Indice>();
                bool Succes = false;
                foreach (var PInd in PossForPos2)
                {
                    if (!DejaUtiliser.ContainsKey(PInd.Key))
                    {
                        // Indices grows on demand so that position CptIndices exists before it is
                        // written.
                        if (Indices.Count <= CptIndices)
                        {
                            Indices.Add(new PossibleGroup.Indice());
                        }
                        Indices[CptIndices] = PInd;

                        CptIndices++;

                        Total += PInd.PV * PInd.Qte;


                        // A voucher group needs only one eligible unit.
                        if (PUnite.Parent.MetierBon != null)
                        {
                            Succes = true;
                            break;
                        }
                        // Once the base is reached, the picked units are scanned backwards, and
                        // any unit whose removal still leaves the base reached is set aside. With
                        // MontantBase 100 and picks 80, 10, 60 (total 150), the 10 is set aside
                        // and 80 and 60 remain.
                        if (PUnite.Parent.RemiseMontant)
                        {
                            if (Total >= PUnite.Parent.MontantBase)
                            {
                                decimal a_Tot = Total;
                                for (int i = CptIndices - 1; i >= 0; i--)
                                {
                                    var Ind = Indices[i];
                                    if (a_Tot - Ind.PV * Ind.Qte >= PUnite.Parent.MontantBase)
                                    {
                                        a_Tot = a_Tot - Ind.PV * Ind.Qte;
                                        SortirPromo.Add(Indices[i]);
                                    }
                                }
                                break;
                            }
                        }
                        else if (PUnite.Parent.Tousles)
                        {
                            if (CptIndices == PUnite.Qte)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Ordinary groups stop at exactly unit.Qte units, unless IsNonLimite
                            // is set, in which case every unused candidate is kept.
                            if (!PUnite.Parent.IsNonLimite && CptIndices == PUnite.Qte)
                            {
                                break;
                            }
                        }

                    }
                }

                foreach (PossibleGroup.Indice s_ind in SortirPromo)
                {
                    Indices.Remove(s_ind);
                }

                // The picked unit's voucher tag is cleared first. The group is then rejected if an
                // already-used candidate carries this same voucher, and the picked unit is tagged
                // only when one was found.
                if (PUnite.Parent.MetierBon != null)
                {
                    foreach (var ind in Indices)
                    {
                        ind.MetierBon = null;
                    }
                    foreach (var ind in PossForPos2)
                    {
                        if (DejaUtiliser.ContainsKey(ind.Key) && ind.MetierBon == PUnite.Parent.MetierBon)
                        {
                            return null;
                        }
                    }

                    if (!Succes)
                    {
                        return null;
                    }

                    foreach (var ind in Indices)
                    {
                        ind.MetierBon = PUnite.Parent.MetierBon;
                    }
                }
                else if (PUnite.Parent.RemiseMontant)
                {
                    // These final checks mirror the stopping rules: amount groups need the base,
                    // Tousles groups at least Qte units, limited groups exactly Qte units, and
                    // unlimited groups at least Qte units.
                    if (Total < PUnite.Parent.MontantBase)
                    {
                        return null;
                    }
                }
                else if (PUnite.Parent.Tousles)
                {
                    if (CptIndices < PUnite.Qte)
                    {
                        return null;
                    }
                }
                else if (!PUnite.Parent.IsNonLimite)
                {
                    if (CptIndices != PUnite.Qte)
                    {
                        return null;
                    }
                }
                else if (CptIndices < PUnite.Qte)
                {
                    return null;
                }

                // The picks for all of the group's units accumulate in one PEncours, and its total
                // and cheapest PV come from them.
                PEncours.AddIndice(Indices.ToArray());
            }

            return PEncours;
        }

        /// <summary>
        /// Orders candidates from the highest PV to the lowest by negating the ascending
        /// comparison.
        /// </summary>
        private int _SortIndice(PossibleGroup.Indice X, PossibleGroup.Indice Y)
        {
            return -X.PV.CompareTo(Y.PV);
        }

        /// <summary>
        /// Recomputes everything for the current sale while holding a lock on it. Automatic
        /// discounts are reset, matching and the search are rerun, and the discounts are
        /// distributed. Then an optional return credit is applied.
        /// </summary>
        public void ValidePromo(List<norteRo.Metier.Vente.MetierBon> bons, bool modReg = false)
        {
            if (_MetierDebit == null) return;
            lock (_MetierDebit)
            {
                _MetierDebit.ResetRemiseAuto();
                _GVentes.Clear();
                // When the Promotion option is on and modReg is false, Recolte is skipped and
                // _GVentes stays empty after the Clear above, so PromoValide finds nothing.
                if (modReg || !_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
                {
                    Recolte(bons);
                }
                var Promos = PromoValide();
                MetierDebit.ModReg Remise = _MetierDebit.RechercherRemise(ComportementReglement.ModeRemiseFin);
                if (Remise != null)
                {
                    // The end-of-sale discount is zeroed before recomputation. It is marked valid
                    // only when the Promotion option is off and at least one promotion was found.
                    Remise._ModReg["rg"] = System.Decimal.Zero;
                    if (Promos == null || Promos.Count == 0 || _MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
                    {
                        Remise.TagValide = false;
                    }
                    else if (!_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion && Promos != null && Promos.Count != 0)
                    {
                        Remise.TagValide = true;
                    }
                }
                if (Promos != null)
                {
                    // With the Promotion option off, discounts go through the end-of-sale
                    // discount, which must exist; with it on, they are spread directly onto the
                    // lines.
                    if (!_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
                    {
                        if (Remise != null) _CalculRemiseAuto(Remise, Promos);
                    }
                    else
                    {
                        _RepartitionPromo(Promos);
                    }
                }

                Remise = _MetierDebit.RechercherRemise(ComportementReglement.ModeRemiseFin);

                // The return credit below applies only when an end-of-sale discount exists and the
                // user parameter AutoRBsurRemise is set.
                if (Remise != null && _MetierDebit.MetierJourneeVente.UserParams.GetBool("AutoRBsurRemise"))
                {
                    decimal _RetourArticle = 0;
                    decimal _RetourBon = 0;


                    decimal remiseRetour = Remise.MetierDebit.remiseRetour();

                    if (remiseRetour != 0)
                    {
                        // Reste is what the lines still total after the typed discount. The credit
                        // covers at most that amount and any excess goes to the voucher; for
                        // example, remiseRetour 30 and Reste 20 put 20 on the lines and 10 on the
                        // voucher.
                        decimal Reste = Remise.MetierDebit.GetTotalDetail() - Remise.RgSaisie;

                        if (Reste > 0 && remiseRetour > 0)
                        {
                            decimal Dispo = 0;
                            if (remiseRetour > Reste)
                            {
                                Dispo = Reste;
                                _RetourBon = remiseRetour - Reste;
                            }
                            else
                            {
                                Dispo = remiseRetour;
                            }
                            _RetourArticle += Dispo;
                        }
                        else if (Reste < 0 && remiseRetour < 0)
                        {
                            // Negative amounts get the same split, comparing magnitudes. When the
                            // two signs differ, the whole credit goes to the voucher.
                            decimal Dispo = 0;
                            if (-remiseRetour > -Reste)
                            {
                                Dispo = Reste;
                                _RetourBon = remiseRetour - Reste;
                            }
                            else
                            {
                                Dispo = remiseRetour;
                            }
                            _RetourArticle += Dispo;
                        }
                        else
                        {
                            _RetourBon = remiseRetour;
                        }
                    }

                    // Called in every case, with 0 when nothing goes to the voucher.
                    Remise.MetierDebit.SetBonRemise(_RetourBon);

                    if (_RetourArticle != 0)
                    {
                        var Sum = Remise.Rg + _RetourArticle;
                        Remise.Rg = Sum;
                        Remise.TagValide = true;
                        decimal SumArticle = 0;
                        decimal _cpt;
                        _cpt = _RetourArticle;
                        int compteur = 0;
                        // The line share is divided in proportion to PVT over the lines with
                        // positive quantity, and the last such line receives the remainder so that
                        // the rounded shares add up exactly. For example, 10 over lines of 20 and
                        // 10 with 2 decimals gives 6.67 and then 3.33.
                        foreach (MetierDebit.DetVte Det in _MetierDebit.GetDetVtes())
                        {
                            if (Det.GetQuarantaine() != TypeQuarantaine.FactureOuBlocker && Det.QT_Vte > 0)
                            {
                                SumArticle += Det.PVT;
                                compteur += 1;
                            }
                        }
                        int _Calcul = 0;
                        foreach (MetierDebit.DetVte Det in _MetierDebit.GetDetVtes())
                        {
                            if (Det.GetQuarantaine() != TypeQuarantaine.FactureOuBlocker && Det.QT_Vte > 0 && Det.PVT > 0)
                            {
                                var rgArt = Math.Round(_RetourArticle * Det.PVT / SumArticle, _MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);

                                _Calcul += 1;
                                if (_Calcul == compteur)
                                {
                                    rgArt = _cpt;
                                }
                                else
                                {
                                    _cpt -= rgArt;
                                }
                                if (!_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
                                {
                                    Det.RemiseAutoRu += rgArt;
                                }
                                else
                                {
                                    Det.RemiseAutoArticle += rgArt;
                                }
                            }
                        }
                        Remise.MetierDebit.Calcule_Remise_Article(false);
                    }
                    else if (Remise.Rg == 0)
                    {
                        Remise.TagValide = false;
                        return;
                    }
                }


            }
        }

        /// <summary>
        /// Spreads each non-voucher application's discount over its units at the group's
        /// Pourcentage, rounding per unit, while the last unit absorbs the rounding difference.
        /// From ValidePromo this method is reached only with the Promotion option on.
        /// </summary>
        private void _RepartitionPromo(List<PEncours> Promos)
        {
            // During an import, the lines' existing promotion flags and automatic discounts are
            // kept; otherwise they are cleared before the redistribution.
            if (!_MetierJourneeVente.Importation)
            {
                foreach (MetierDebit.DetVte detVte in _MetierDebit.GetDetVtes())
                {
                    detVte.SetIsPromoEnsemble(false, "");
                    detVte.RemiseAutoRu = 0;
                    detVte.RemiseAutoArticle = 0;
                }
            }

            foreach (PEncours Pens in Promos)
            {
                if (Pens.PGroup.MetierBon == null)
                {
                    // Remise is called again here because for most kinds of group it also sets the
                    // Pourcentage that the loop below reads for this application's units.
                    decimal RemiseTot = RoundEuro(Pens.PGroup.IsRoundEuro, Pens.Remise(_MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal));

                    // For example, 20 % over PVs 10, 10, 10 gives a total of 6. The first two
                    // units get 2 each, and the last unit gets the remaining 2.
                    for (int i = 0; i < Pens.Indices.Count - 1; i++)
                    {
                        PossibleGroup.Indice Ind = Pens.Indices[i];
                        Ind.DetVte.SetIsPromoEnsemble(true, Pens.PGroup.Libelle);
                        decimal Div = 0;
                        Div = RoundEuro(Pens.PGroup.IsRoundEuro, Ind.PV * Pens.PGroup.Pourcentage);
                        RemiseTot -= Div;
                        if (!_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
                        {
                            Ind.DetVte.RemiseAutoRu += Div;
                        }
                        else
                        {
                            Ind.DetVte.RemiseAutoArticle += Div;
                        }
                    }
                    PossibleGroup.Indice Ind2 = Pens.Indices[Pens.Indices.Count - 1];
                    Ind2.DetVte.SetIsPromoEnsemble(true, Pens.PGroup.Libelle);
                    if (!_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
                    {
                        // The last unit takes the remaining total, unless the group rounds to
                        // whole euros and is not a non-Tousles IsDernier group. In that case it
                        // gets its own rounded share.
                        if (Pens.PGroup.IsDernier && !Pens.PGroup.Tousles)
                        {
                            Ind2.DetVte.RemiseAutoRu += RemiseTot;
                        }
                        else if (!Pens.PGroup.IsRoundEuro)
                        {
                            Ind2.DetVte.RemiseAutoRu += RemiseTot;
                        }
                        else
                        {
                            Ind2.DetVte.RemiseAutoRu += RoundEuro(Pens.PGroup.IsRoundEuro, Ind2.PV * Pens.PGroup.Pourcentage);
                        }

                    }
                    else
                    {
                        if (Pens.PGroup.IsDernier && !Pens.PGroup.Tousles)
                        {
                            Ind2.DetVte.RemiseAutoArticle += RemiseTot;
                        }
                        else if (!Pens.PGroup.IsRoundEuro)
                        {
                            Ind2.DetVte.RemiseAutoArticle += RemiseTot;
                        }
                        else
                        {
                            Ind2.DetVte.RemiseAutoArticle += RoundEuro(Pens.PGroup.IsRoundEuro, Ind2.PV * Pens.PGroup.Pourcentage);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used when the Promotion option is off. Shares are spread the same way but with
        /// RoundEuro(false), so the ArrondiRemise rounding applies, and the sum of all group
        /// discounts becomes the end-of-sale discount's typed amount. Voucher applications unmark
        /// their lines and add nothing here.
        /// </summary>
        private void _CalculRemiseAuto(MetierDebit.ModReg Remise, List<PEncours> Promos)
        {
            decimal CumulRemise = 0;

            if (!_MetierJourneeVente.Importation)
            {
                foreach (MetierDebit.DetVte _DetVte in _MetierDebit.GetDetVtes())
                {
                    _DetVte.SetIsPromoEnsemble(false, "");
                    _DetVte.RemiseAutoRu = 0;
                    _DetVte.RemiseAutoArticle = 0;
                }
            }

            foreach (PEncours promo in Promos)
            {
                foreach (PossibleGroup.Indice Indice in promo.Indices)
                {
                    if (promo.PGroup.MetierBon == null)
                    {
                        Indice.DetVte.SetIsPromoEnsemble(true, promo.PGroup.Libelle);
                    }
                    else
                    {
                        Indice.DetVte.SetIsPromoEnsemble(false, "");
                    }
                }

                if (promo.PGroup.MetierBon == null)
                {
                    decimal Remi = RoundEuro(promo.PGroup.IsRoundEuro, promo.Remise(_MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal));
                    CumulRemise += Remi;
                    for (int i = 0; i < promo.Indices.Count - 1; i++)
                    {
                        PossibleGroup.Indice Ind = promo.Indices[i];
                        decimal Ccc = 0.0m;
                        if (promo.PGroup.RemiseMontant)
                        {
                            Ccc = RoundEuro(false, Ind.PV * promo.PGroup.Pourcentage);
                        }
                        else
                        {
                            Ccc = RoundEuro(false, Ind.PV * promo.PGroup.Pourcentage);
                        }

                        Remi -= Ccc;
                        if (!_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
                        {
                            Ind.DetVte.RemiseAutoRu += Ccc;
                        }
                        else
                        {
                            Ind.DetVte.RemiseAutoArticle += Ccc;
                        }
                    }
                    PossibleGroup.Indice Ind2 = promo.Indices[promo.Indices.Count - 1];
                    if (!_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
                    {
                        Ind2.DetVte.RemiseAutoRu += Remi;
                    }
                    else
                    {
                        Ind2.DetVte.RemiseAutoArticle += Remi;
                    }
                }
            }
            // When there is no discount at all, the end-of-sale discount is invalidated rather
            // than set to a zero amount.
            if (CumulRemise != 0)
            {
                Remise.RgSaisie = CumulRemise;
            }
            else
            {
                Remise.TagValide = false;
            }
        }

        #region encours

        /// <summary>
        /// With IsRoundEuro, any fractional value moves away from zero to the next whole unit (2.3
        /// gives 3 and -2.3 gives -3). Whole values, zero included, take the first branch, which
        /// also avoids dividing by zero. Otherwise the shop's discount rounding or sale rounding
        /// applies, chosen by the Promotion option.
        /// </summary>
        public decimal RoundEuro(bool IsRoundEuro, decimal Valeur)
        {
            if (IsRoundEuro)
            {
                if (Valeur == Math.Truncate(Valeur))
                {
                    return Math.Round(Valeur, 0, MidpointRounding.ToEven);
                }
                else
                {
                    return Math.Truncate(Valeur) + decimal.One * Valeur / Math.Abs(Valeur);
                }
            }
            else if (!_MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.Promotion)
            {
                return _MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.ArrondiRemise.Round(Valeur,
                    _MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
            }
            else
            {
                return _MetierJourneeVente._ParamsValues.LocalComportement.OptionVente.ArrondiSolde.Round(Valeur,
                    _MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
            }
        }

        #endregion

        /// <summary>
        /// One requirement of a group: a quantity, plus the criterion and subfamily numbers a sale
        /// line may match. The two dictionaries serve as sets.
        /// </summary>
        sealed class PUnite
        {
            private Dictionary<long, bool> _CritMod = new Dictionary<long, bool>();
            private Dictionary<long, bool> _SousFamille = new Dictionary<long, bool>();

            public PUnite()
            {
            }

            public PUnite(PGroup Parent)
            {
                this.Parent = Parent;
            }

            public bool ExisteCritMod(long No_CritMod)
            {
                return _CritMod.ContainsKey(No_CritMod);
            }

            public bool ExisteRFS(long No_Sous_Famille)
            {
                return _SousFamille.ContainsKey(No_Sous_Famille);
            }

            internal void AddCritMod(long No_CritMod)
            {
                if (!_CritMod.ContainsKey(No_CritMod))
                {
                    _CritMod.Add(No_CritMod, true);
                }
            }

            internal void AddSousFamille(long No_SousFamille)
            {
                if (!_SousFamille.ContainsKey(No_SousFamille))
                {
                    _SousFamille.Add(No_SousFamille, true);
                }
            }

            /// <summary>
            /// Lets the matching code reach the group's rules from a unit.
            /// </summary>
            public readonly PGroup Parent;
            public string No_PUnite = "";
            internal string RequeteArticle = "";
            internal string RequeteRFS = "";
            /// <summary>
            /// Voucher units keep this default of 1.
            /// </summary>
            public int Qte = 1;
        }

        /// <summary>
        /// Rules of one group. Pourcentage, PvFixe, PvMoinsChere and PvDernier are overwritten by
        /// PEncours.Remise whenever a discount is computed. MetierBon is set only on the voucher
        /// groups built in Recolte.
        /// </summary>
        sealed class PGroup
        {
            public decimal Pourcentage;
            public string Libelle = "";
            public decimal PourcentageFixe;
            public decimal PvFixe;
            public bool IsFixe;
            public bool VteRFS;
            public bool Solde;
            public string No_PGroup = "";
            public bool IsNonLimite;
            public bool IsDernier;
            public List<PUnite> PUnites = new List<PUnite>();
            public bool IsRoundEuro;
            public decimal PvMoinsChere;
            public decimal PvDernier;
            public bool RemiseMontant;
            public decimal MontantBase;
            public decimal MontantRemise;
            public bool Tousles;
            public norteRo.Metier.Vente.MetierBon MetierBon;
        }

        /// <summary>
        /// One application of a group to specific sale units. It keeps their PV total and their
        /// cheapest PV, from which Remise derives the discount.
        /// </summary>
        sealed class PEncours
        {
            private decimal _TotalBonus;
            /// <summary>
            /// All 96 mantissa bits are set with scale 0, which is decimal.MaxValue, so the first
            /// lower PV replaces it.
            /// </summary>
            private decimal _MoinsChere = new decimal(-1, -1, -1, false, 0);

            public PEncours()
            {
            }

            public PEncours(PGroup PGroup)
            {
                this.PGroup = PGroup;
            }

            public void AddIndice(PossibleGroup.Indice[] Indices)
            {
                this.Indices.AddRange(Indices);
                foreach (var i in Indices)
                {
                    _TotalBonus += i.PV;
                    if (_MoinsChere > i.PV)
                    {
                        _MoinsChere = i.PV;
                    }
                }
            }

            /// <summary>
            /// Adds this application's sale units to the given used-set, skipping units already
            /// present.
            /// </summary>
            public void AddDeja(Dictionary<PossibleGroup.Key, bool> Deja)
            {
                foreach (var i in Indices)
                {
                    if (!Deja.ContainsKey(i.Key))
                    {
                        Deja.Add(i.Key, true);
                    }
                }
            }

            internal List<PossibleGroup.Indice> Indices = new List<PossibleGroup.Indice>();
            public readonly PGroup PGroup;

            public decimal Remise(int TailleDecimal)
            {
                // Each branch returns the discount and, where it sets Pourcentage, makes it the
                // discount divided by the total; a zero total gives a zero rate. For a voucher,
                // GetBonMontant decides the amount from the total.
                if (PGroup.MetierBon != null)
                {
                    decimal d = PGroup.MetierBon.GetBonMontant(_TotalBonus, TypeParametre.Arrondi.Empty(), TailleDecimal);

                    PGroup.Pourcentage = 0;
                    PGroup.PvFixe = d;
                    if (_TotalBonus != 0)
                    {
                        PGroup.Pourcentage = 1 - ((_TotalBonus - PGroup.PvFixe) / _TotalBonus);
                    }
                    else
                    {
                        PGroup.Pourcentage = 0;
                    }
                    return d;
                }
                else if (PGroup.RemiseMontant)
                {
                    // Fixed amount off: the rate is MontantRemise divided by the total, so 15 off
                    // 60 gives 0.25.
                    PGroup.Pourcentage = 0;
                    PGroup.PvFixe = PGroup.MontantRemise;
                    if (_TotalBonus != 0)
                    {
                        PGroup.Pourcentage = 1 - ((_TotalBonus - PGroup.PvFixe) / _TotalBonus);
                    }
                    else
                    {
                        PGroup.Pourcentage = 0;
                    }
                    return PGroup.MontantRemise;
                }
                else if (PGroup.Tousles)
                {
                    // The cheapest unit is sold at PvFixe. PVs 30, 20, 10 with PvFixe 0 give a
                    // discount of 10 and a rate of 1/6.
                    PGroup.PvMoinsChere = _MoinsChere;
                    PGroup.PvDernier = PGroup.PvFixe;
                    if (_TotalBonus != 0)
                    {
                        PGroup.Pourcentage = 1 - ((_TotalBonus - _MoinsChere + PGroup.PvDernier) / _TotalBonus);
                    }
                    else
                    {
                        PGroup.Pourcentage = 0;
                    }
                    return _MoinsChere - PGroup.PvDernier;
                }
                else if (PGroup.IsDernier)
                {
                    // The cheapest unit is sold at PvFixe, or discounted by PourcentageFixe. PVs
                    // 30, 20, 10 at 0.5 give PvDernier 5, a discount of 5 and a rate of 1/12.
                    PGroup.PvMoinsChere = _MoinsChere;
                    if (PGroup.IsFixe)
                    {
                        PGroup.PvDernier = PGroup.PvFixe;
                    }
                    else
                    {
                        PGroup.PvDernier = Math.Round(_MoinsChere * (Decimal.One - PGroup.PourcentageFixe), TailleDecimal);
                    }
                    if (_TotalBonus != 0)
                    {
                        PGroup.Pourcentage = 1 - ((_TotalBonus - _MoinsChere + PGroup.PvDernier) / _TotalBonus);
                    }
                    else
                    {
                        PGroup.Pourcentage = 0;
                    }
                    return _MoinsChere - PGroup.PvDernier;
                }
                else
                {
                    if (PGroup.IsFixe)
                    {
                        // Bundle at a fixed price: a total of 60 with PvFixe 50 gives 10 off.
                        if (_TotalBonus != 0)
                        {
                            PGroup.Pourcentage = (_TotalBonus - PGroup.PvFixe) / _TotalBonus;
                        }
                        else
                        {
                            PGroup.Pourcentage = 0;
                        }
                        return _TotalBonus - PGroup.PvFixe;
                    }

                    // A plain rate on the total, using the configured PourcentageFixe and rounded
                    // to TailleDecimal.
                    return Math.Round(_TotalBonus * PGroup.PourcentageFixe, TailleDecimal);
                }
            }
        }

        /// <summary>
        /// Candidate sale units for one unit of one group, where each unit of a line's quantity
        /// becomes one Indice. Trier records that Indices has already been sorted.
        /// </summary>
        sealed class PossibleGroup
        {
            public PossibleGroup()
            {

            }

            public PossibleGroup(PUnite PUnite)
            {
                this.PUnite = PUnite;
            }

            public void AddDetVte(MetierDebit.DetVte DetVte)
            {
                // A line of quantity 3 or -3 gives indices with Cpt 0, 1 and 2; a quantity of 0
                // gives none.
                for (int i = 0; i < Math.Abs(DetVte.QT_Vte); i++)
                {
                    Indices.Add(new Indice(i, DetVte));
                }
            }

            public bool Trier;
            public readonly PUnite PUnite;
            public List<Indice> Indices = new List<Indice>();

            /// <summary>
            /// Identifies one unit of quantity of one line. As a struct it compares by its two
            /// fields, which is what the DejaUtiliser lookups rely on.
            /// </summary>
            public struct Key
            {
                internal Key(int Cpt, MetierDebit.DetVte DetVte)
                {
                    this.Cpt = Cpt;
                    this.DetVte = DetVte;
                }

                internal readonly int Cpt;
                internal readonly MetierDebit.DetVte DetVte;
            }

            public sealed class Indice
            {
                public Indice() { }

                /// <summary>
                /// Qte is the sign of the line quantity, and PV is the per-unit price, excluding
                /// tax when the shop prices without tax. For example, PVT 30 on quantity 3 gives PV
                /// 10 and Qte 1.
                /// </summary>
                public Indice(int Cpt, MetierDebit.DetVte DetVte)
                {
                    this.Key = new Key(Cpt, DetVte);
                    this.DetVte = DetVte;
                    if (DetVte.QT_Vte != 0)
                    {
                        Qte = DetVte.QT_Vte / Math.Abs(DetVte.QT_Vte);
                        if (DetVte.MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                        {
                            PV = DetVte.PVTHT_Reel / Math.Abs(DetVte.QT_Vte);
                        }
                        else
                        {
                            PV = DetVte.PVT / Math.Abs(DetVte.QT_Vte);
                        }

                    }
                }

                public readonly Key Key;
                public readonly int Qte;
                public readonly MetierDebit.DetVte DetVte;
                public readonly decimal PV;
                /// <summary>
                /// Tag set by _MaxGroup with the voucher this unit is used for.
                /// </summary>
                public norteRo.Metier.Vente.MetierBon MetierBon;
            }
        }

        /// <summary>
        /// Sale lines that share a match key, together with the units they matched; the dictionary
        /// serves as a set of lines.
        /// </summary>
        sealed class GVente
        {
            public readonly string Key;
            public Dictionary<MetierDebit.DetVte, bool> DetVtes = new Dictionary<MetierDebit.DetVte, bool>();
            public List<PUnite> PUnites = new List<PUnite>();

            public GVente()
            {
            }

            public GVente(string Key)
            {
                this.Key = Key;
            }

            public void AddDetVte(MetierDebit.DetVte DetVte)
            {
                if (!DetVtes.ContainsKey(DetVte))
                {
                    DetVtes.Add(DetVte, false);
                }
            }
        }
    }
}
