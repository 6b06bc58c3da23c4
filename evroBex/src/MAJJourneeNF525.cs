/*
 * Runs a sales update pass over a date, store and register range. It logs the scope and warns
 * about validated sale lines still pending as debits. It then queues stock-update instructions for
 * unprocessed sale details to the replicator and can close open sales days. Finally it can correct
 * negative stock by inter-store transfers, adjustments or both. MettreAJour is the only public
 * entry point and calls the private steps in a fixed order. The steps share three fields (the
 * register filter, the correction structure and the log), and MettreAJour sets all three before
 * any step uses them.
 */
using logger;
using norteRo.Metier.Mouvement;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using static RepGestionBase.Replication.InstMajDetvteMagic;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using norroZo.Parametre;
using static RepCommon.ParameCaisse;

namespace evroBex
{
    public class MAJJourneeNF525
    {
        /// <summary>
        /// SQL fragment starting with " AND" that is pasted right after the date condition in the
        /// update, debit and closing queries. It stays empty when every register is covered, so the
        /// queries then add no register condition.
        /// </summary>
        private string _WhereCaisse = "";
        /// <summary>
        /// Left null unless an automatic correction option is chosen. _QteVte attaches it to every
        /// queued instruction only when it is non-null.
        /// </summary>
        private StuctureCorrection _StuctureCorrection;
        private ParameCaisse _ParameCaisse;
        /// <summary>
        /// Assigned only in MettreAJour from the context's log scope. Every private step writes to
        /// it, so they must run from inside MettreAJour.
        /// </summary>
        private ULog _Ulog;
        /// <summary>
        /// Keeps the parameter object as given. Dates, stores, registers and options are all read
        /// from it later, during MettreAJour.
        /// </summary>
        public MAJJourneeNF525(ParameCaisse ParameCaisse)
        {
            _ParameCaisse = ParameCaisse;
        }
        public TemplateObjet.API.ULogInfo MettreAJour(ContexteReplicateur contextereplicateur)
        {
            // Sales days created on or before this exercise date are excluded by the update and
            // closing queries through their "datecreate >" condition.
            DateTime dateexercice = MetierParametre.DateExercice(contextereplicateur);
            // Everything logged until the end of this block goes to the "MAJ-VTE" log scope. The
            // returned ULogInfo is built from that scope.
            using (contextereplicateur.UseLog("MAJ-VTE"))
            {
                _Ulog = contextereplicateur.Logs;

                _Ulog.Info(LoadResources.LoadPack.StringFormat("Début des mises à jour des ventes du {0:d} au {1:d}", _ParameCaisse.DateDeb, _ParameCaisse.DateFin));
                _Ulog.Info(LoadResources.LoadPack.StringFormat("Date de fin d'exercice de référence pour les mises à jours : {0:d}",dateexercice));
                List<string> ListMag = new List<string>();
                // Store numbers are turned into display names only for the log line below. The SQL
                // uses the numbers themselves.
                foreach (string No_Mag in _ParameCaisse.ListMagasin)
                {
                    ListMag.Add(contextereplicateur.UserParams.SystemCache.Magasins.GetByNo(No_Mag).Nom.ToString());
                }
                if (ListMag.Count > 0)
                {
                    _Ulog.Info(LoadResources.LoadPack.StringFormat("Mise à jour de(s) magasin(s) : {0}", StringSQL.GenerationIN(ListMag)));
                }
                // The filter is inclusive on both ends and compares registers as quoted text. With
                // CaisseDeb 1 and CaisseFin 3, the fragment becomes " AND e.caisse >= '1' AND
                // e.caisse <= '3'".
                if (!_ParameCaisse.AllCaisse)
                {
                    _WhereCaisse = string.Format(" AND e.caisse >= '{0}' AND e.caisse <= '{1}'", _ParameCaisse.CaisseDeb, _ParameCaisse.CaisseFin);
                    _Ulog.Info(LoadResources.LoadPack.StringFormat("Mise à jour de la caisse {0} à la caisse {1}", _ParameCaisse.CaisseDeb, _ParameCaisse.CaisseFin));
                }
                else
                {
                    _Ulog.Info(LoadResources.LoadPack.StringFormat("Mise à jour de toutes les caisses"));
                }
                // Only logged as an error; processing continues. Transfer lines created later
                // still take NoCollectionDefaut as their collection.
                if (contextereplicateur.UserParams.LocalComportement.CollectionDefaut == "")
                {
                    _Ulog.Error(LoadResources.LoadPack.Translate("Attention la collection par défaut n'est pas saisie"));
                }
                // Runs after _WhereCaisse is set, because its query embeds the register filter.
                _DebitEnAttente(contextereplicateur);
                // Must be created before the _QteVte loop, because each queued update instruction
                // picks up this structure, and with it the chosen sub-family, while it is built.
                if (_ParameCaisse.OptionAuto != TOptionAuto.AUCUNE)
                {
                    _StuctureCorrection = new StuctureCorrection()
                    {
                        No_Sous_Famille = _ParameCaisse.No_SousFamille,
                        Actif = true
                    };
                }
                foreach (string No_Mag in _ParameCaisse.ListMagasin)
                {
                    _QteVte(contextereplicateur, No_Mag, dateexercice);
                }
                // Closing runs after the update instructions for every store have been queued and
                // before any automatic correction.
                if (_ParameCaisse.Cloture)
                {
                    _Cloture(contextereplicateur, _ParameCaisse.ListMagasin, dateexercice);
                }
                // Only the transfer and adjustment steps are inside this try. A failure in an
                // earlier step propagates to the caller, while a failure here is logged and the
                // method still returns the log summary.
                try
                {
                    if (_ParameCaisse.OptionAuto != TOptionAuto.AUCUNE)
                    {
                        // AUTO runs both corrections, transfer first and then adjustment.
                        // TRANSFERT or AJUSTEMENT runs only the matching one.
                        if (_ParameCaisse.OptionAuto == TOptionAuto.TRANSFERT || _ParameCaisse.OptionAuto == TOptionAuto.AUTO)
                        {
                            _Transfert(contextereplicateur, _ParameCaisse.ListMagasin);
                        }
                        if (_ParameCaisse.OptionAuto == TOptionAuto.AJUSTEMENT || _ParameCaisse.OptionAuto == TOptionAuto.AUTO)
                        {
                            foreach (string noMagasin in _ParameCaisse.ListMagasin)
                            {
                                _Ajustement(contextereplicateur, noMagasin);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Walks the whole InnerException chain so each nested cause gets its own error
                    // entry. Newlines become "<br/>" and the source and stack trace are wrapped in
                    // italics for display in the log.
                    for (Exception err = e; err != null; err = err.InnerException)
                    {
                        _Ulog.Error(err.Message.Replace("\n", "<br/>") + "<br/><br/><i>" + err.Source.Replace("\n", "<br/>") + err.StackTrace.Replace("\n", "<br/>") + "</i>");
                    }
                }
                _Ulog.Info(LoadResources.LoadPack.StringFormat("Fin des mises à jour"));

                return TemplateObjet.API.SUlogInfo.GetUlogInfo(_Ulog);


            }

        }

        /// <summary>
        /// Queues one InstMajDetvteMagic per sale detail of one store that still needs updating,
        /// then sends them to the replicator as a single high-priority export job addressed to that
        /// store.
        /// </summary>
        private void _QteVte(ContexteReplicateur contextereplicateur, string No_Magasin, DateTime dateexercice)
        {
            Instructions inst = new Instructions();

            // Collects the codes of every store in the parameters, not only No_Magasin, and uses
            // them only in the log line.
            List<string> ListMag = new List<string>();
            foreach (string No_Mag in _ParameCaisse.ListMagasin)
            {
                ListMag.Add(contextereplicateur.UserParams.SystemCache.Magasins.GetByNo(No_Mag).Code.ToString());
            }
            _Ulog.Info(LoadResources.LoadPack.StringFormat("Mise à jour des articles du magasin : {0}", StringSQL.GenerationIN(ListMag)));
            // A detail is selected when its day falls in the inclusive date range and register
            // filter and belongs to this store. Its maj step must differ from MAJ_FAIT, its line
            // must not have the LIGNE_VALIDEE bit, and the day must have been created after the
            // exercise date. Placeholder {3} is the register fragment.
            string sql = string.Format("SELECT d.no_detvte FROM detvte AS d LEFT JOIN ligvte AS l ON(l.no_ligvte = d.no_ligvte) " +
                "LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) WHERE e.date_vte >= '{0}' AND e.date_vte <= '{1}'{3} " +
                "AND e.no_magasin = '{2}' AND d.maj <> '{4}' AND (l.flag & {5}) = 0 and e.datecreate > '{6}'",
                StringSQL.FormatSQLDate(_ParameCaisse.DateDeb),
                StringSQL.FormatSQLDate(_ParameCaisse.DateFin),
                No_Magasin, _WhereCaisse, (int)Detvte.NF525_Etape.MAJ_FAIT, (int)Ligvte.Flag.LIGNE_VALIDEE, StringSQL.FormatSQLDate(dateexercice));
            // Each row carries only the detail id. The instruction is built from that id, so
            // nothing else from the row is needed.
            contextereplicateur.SQLReader(sql, (SQLReaderResult data) =>
          {
              InstMajDetvteMagic instMajMagic = new InstMajDetvteMagic(data.DataReader.GetInt64(0));
              if (_StuctureCorrection != null)
              {
                  instMajMagic._StuctureCorrection = _StuctureCorrection;
              }
              inst.Add(instMajMagic);
          });
            // Sent even when no row matched, in which case inst is empty.
            contextereplicateur.SendToReplicateur(100, inst, Constantes.RepPriorities.HIGH, Constantes.JobTypes.EXPORT, new string[] { No_Magasin });
        }
        /// <summary>
        /// Only reports, and changes nothing. It logs a warning for every sale line in range whose
        /// flag has the LIGNE_VALIDEE bit set, giving the day, register, store and formatted debit
        /// number.
        /// </summary>
        private void _DebitEnAttente(ContexteReplicateur contextereplicateur)
        {
            _Ulog.Info(LoadResources.LoadPack.Translate("Vérification des débits en attente (pour compatibilité)"));
            // The query is the reverse of the update filter in _QteVte: "(flag & LIGNE_VALIDEE) <>
            // 0" instead of "= 0". It covers all chosen stores at once through an IN list, and
            // applies the same date range and register fragment.
            string sql = string.Format("SELECT l.no_ligvte, e.date_vte, e.caisse, e.no_magasin, l.n_debit FROM ligvte AS l " +
                "LEFT JOIN entvte AS e ON(e.no_entvte = l.no_entvte) " +
                "WHERE e.date_vte >= '{0}' AND e.date_vte <= '{1}'{3} " +
                "AND e.no_magasin IN ({2}) " +
                "AND (l.flag & {5}) <> 0",
                StringSQL.FormatSQLDate(_ParameCaisse.DateDeb),
                StringSQL.FormatSQLDate(_ParameCaisse.DateFin),
                StringSQL.GenerationIN(_ParameCaisse.ListMagasin), _WhereCaisse, (int)Detvte.NF525_Etape.MAJ_FAIT, (int)Ligvte.Flag.LIGNE_VALIDEE);

            contextereplicateur.SQLReader(sql, (SQLReaderResult data) =>
          {
              _Ulog.Warning(
             LoadResources.LoadPack.StringFormat(
             "{0:d} {1} caisse {2} débit {3} : Débit en attente",
             data.DataReader.GetDateTime(1),
             data.DataReader.GetInt32(2),
             contextereplicateur.UserParams.SystemCache.Magasins.GetByNo(data.DataReader.GetString(3)),
             ProcedureFormatage.PCode(contextereplicateur.UserParams, null, data.DataReader.GetInt64(4))
             ));
          });


        }
        /// <summary>
        /// Groups the stocked candidate source articles that share one model (No_Critmod) and one
        /// size (No_LibTaille). _Transfert fills ListArtMag from its first query.
        /// </summary>
        public class InfoTraCrit
        {
            public string No_Critmod = "";
            public string No_LibTaille = "";
            public List<InfoTra> ListArtMag = new List<InfoTra>();
            /// <summary>
            /// Orders source articles by where their store code appears in the transfer store list,
            /// so transfers draw from the stores listed first. A code missing from the list gets
            /// IndexOf -1 and so sorts ahead of every listed one.
            /// </summary>
            public class SortTra : Comparer<InfoTra>
            {
                private List<int> _ListMag;
                public SortTra(List<int> ListMag)
                {
                    _ListMag = ListMag;
                }

                public override int Compare(MAJJourneeNF525.InfoTra x, MAJJourneeNF525.InfoTra y)
                {
                    return _ListMag.IndexOf(x.Code_Magasin).CompareTo(_ListMag.IndexOf(y.Code_Magasin));
                }
            }
        }
        /// <summary>
        /// Per-article row used by _Transfert. Stock starts as the article's positive stock and is
        /// reduced as quantities are assigned, so it holds what the article can still give.
        /// </summary>
        public class InfoTra
        {
            public string No_Article = "";
            public string No_Magasin = "";
            public decimal Pa = 0;
            public int Stock = 0;
            public decimal Pv = 0;
            public decimal Taux1 = 0;
            public decimal Taux2 = 0;
            public DateTime Date = DateTime.MinValue;
            public int Code_Magasin = 0;
        }
        /// <summary>
        /// Covers negative stock in the chosen stores with stock from the transfer stores. It
        /// builds one transfer line per model, receiving store, giving store and date, then has
        /// MetierMvt create and save the movements and logs each one created.
        /// </summary>
        private void _Transfert(ContexteReplicateur contextereplicateur, List<string> no_magasins)
        {
            _Ulog.Info(LoadResources.LoadPack.Translate("Correction par transfert"));
            string sql = "";
            Dictionary<string, MetierMvt.LigneTra> dicLignes = new Dictionary<string, MetierMvt.LigneTra>();
            Dictionary<string, MetierMvt> dicTra = new Dictionary<string, MetierMvt>();
            try
            {
                // Candidates are articles with positive stock in stores whose code is in
                // ListMagasinTra. Their size and their model must each appear among negative-stock
                // articles of the chosen stores whose last sale date falls on or before DateFin;
                // last modification or DateFin stands in when the date is null. The two subqueries
                // filter separately, so a size and a model may come from different negative
                // articles. The key below pairs them.
                sql = string.Format("SELECT a.no_critmod, a.no_libtaille, a.no_article, a.no_magasin, a.stock, ma.code_magasin " +
                    "FROM article AS a LEFT JOIN magasin AS ma ON(a.no_magasin = ma.no_magasin) " +
                    "WHERE a.no_libtaille IN " +
                    "(SELECT DISTINCT no_libtaille FROM article WHERE article.stock < 0 and article.no_magasin IN({0}) and COALESCE(article.derniere_date_vte, article.t_lastmodif::date, '{2}') <= '{2}') " +
                    "AND " +
                    " a.no_critmod IN " +
                    " (SELECT DISTINCT no_critmod FROM article WHERE article.stock < 0 and article.no_magasin IN({0}) and COALESCE(article.derniere_date_vte, article.t_lastmodif::date, '{2}') <= '{2}') " +
                    "AND " +
                    " a.no_magasin IN(SELECT no_magasin FROM magasin WHERE code_magasin IN({1}))" +
                    " and a.stock > 0 " +
                    "ORDER BY a.no_critmod, a.no_libtaille",

                    StringSQL.GenerationIN(no_magasins),
                    StringSQL.GenerationIN(_ParameCaisse.ListMagasinTra),
                    StringSQL.FormatSQLDate(_ParameCaisse.DateFin));

                // Key "critmod-libtaille". Rows from the first query are appended to the group for
                // their key, and the group is created on first sight of the key.
                var listArtTra = new Dictionary<string, InfoTraCrit>();
                contextereplicateur.SQLReader(sql, (SQLReaderResult data) =>
                {
                    int i = 0;
                    string No_Critmod = data.DataReader.GetString(i++);
                    string No_LibTaille = data.DataReader.GetString(i++);
                    string key = string.Format("{0}-{1}", No_Critmod, No_LibTaille);
                    InfoTraCrit infoTraCrit = new InfoTraCrit();
                    if (!listArtTra.ContainsKey(key))
                    {
                        infoTraCrit = new InfoTraCrit()
                        {
                            No_Critmod = No_Critmod,
                            No_LibTaille = No_LibTaille
                        };
                        listArtTra.Add(key, infoTraCrit);
                    }
                    else
                    {
                        infoTraCrit = listArtTra[key];
                    }
                    InfoTra infoTra = new InfoTra();
                    infoTra.No_Article = data.DataReader.GetString(i++);
                    infoTra.No_Magasin = data.DataReader.GetString(i++);
                    infoTra.Stock = data.DataReader.GetInt32(i++);
                    infoTra.Code_Magasin = data.DataReader.GetInt32(i++);
                    infoTraCrit.ListArtMag.Add(infoTra);
                });
                // Rows are ordered by model, size order and store. Demands for the same key are
                // therefore served one after another from the same shrinking source stocks.
                sql = string.Format("SELECT a.no_critmod, a.no_libtaille, COALESCE(a.derniere_date_vte,a.t_lastmodif),a.no_article, a.no_magasin, lt.ordre, a.stock FROM article AS a " +
                    "LEFT JOIN libtaille As lt ON(lt.no_libtaille = a.no_libtaille) " +
                    "WHERE a.stock < 0 and a.no_magasin IN({0}) ORDER BY a.no_critmod, lt.ordre, a.no_magasin", StringSQL.GenerationIN(no_magasins));
                var sort = new InfoTraCrit.SortTra(_ParameCaisse.ListMagasinTra);
                string Commentaire = "";
                // The text of this comment is passed to ImportationTransfert. It names one day
                // when the range is a single date, otherwise both ends, and always today's date.
                if (_ParameCaisse.DateDeb == _ParameCaisse.DateFin)
                {
                    Commentaire = LoadResources.LoadPack.StringFormat("Du {0:d} fait le {1:d}", _ParameCaisse.DateDeb, DateTime.Today);
                }
                else
                {
                    Commentaire = LoadResources.LoadPack.StringFormat("Du {0:d} au {1:d} fait le {2:d}", _ParameCaisse.DateDeb, _ParameCaisse.DateFin, DateTime.Today);
                }
                dicLignes = new Dictionary<string, MetierMvt.LigneTra>();
                contextereplicateur.SQLReader(sql, (SQLReaderResult data) =>
                {
                    int i = 0;
                    string No_Critmod = data.DataReader.GetString(i++);
                    string No_LibTaille = data.DataReader.GetString(i++);
                    // The transfer date is the last sale date (or last modification) clamped into
                    // the parameter range. With DateDeb on the 1st, DateFin on the 5th and a last
                    // sale on the 10th, the date becomes the 5th.
                    DateTime date = data.DataReader.GetDateTime(i++).Date;
                    if (date < _ParameCaisse.DateDeb)
                    {
                        date = _ParameCaisse.DateDeb;
                    }
                    if (date > _ParameCaisse.DateFin)
                    {
                        date = _ParameCaisse.DateFin;
                    }
                    string key = string.Format("{0}-{1}", No_Critmod, No_LibTaille);
                    // A negative article with no stocked candidate for its model and size gets no
                    // transfer.
                    if (listArtTra.ContainsKey(key))
                    {
                        InfoTraCrit infoTraCrit = listArtTra[key];
                        // Sorting each time keeps the store-priority order before sources are
                        // consumed.
                        infoTraCrit.ListArtMag.Sort(sort);
                        string No_Article = data.DataReader.GetString(i++);
                        string No_MagasinR = data.DataReader.GetString(i++);
                        // lt.ordre from the size table is read as the size position passed to
                        // CTailles.
                        int NoTaille = data.DataReader.GetInt32(i++);
                        // The negative stock is flipped into the quantity still needed, so a stock
                        // of -5 gives qty 5.
                        int qty = -data.DataReader.GetInt32(i++);
                        foreach (InfoTra infoTra in infoTraCrit.ListArtMag)
                        {
                            // Sources are taken in priority order until the need reaches zero. The
                            // source's own store is skipped, since it is the receiving store.
                            int stockR = qty;
                            if (stockR <= 0)
                            {
                                break;
                            }
                            if (infoTra.Stock > 0 && infoTra.No_Magasin != No_MagasinR)
                            {
                                // One transfer line per model, receiving store, giving store and
                                // date. Several sizes and articles for the same pair of stores on
                                // the same day share that line.
                                string keyL = string.Format("{0}-{1}-{2}-{3:d}", No_Critmod, No_MagasinR, infoTra.No_Magasin, date);
                                // Each source gives at most what it has. With a need of 5 and
                                // sources of 3 then 4, the first gives 3 and the second gives 2,
                                // leaving the second source with 2 for later demands.
                                int diff = stockR;
                                if (diff > infoTra.Stock)
                                {
                                    diff = infoTra.Stock;
                                }
                                qty -= diff;
                                infoTra.Stock -= diff;
                                MetierMvt.LigneTra.CTailles taille;
                                if (!dicLignes.ContainsKey(keyL))
                                {
                                    MetierMvt.LigneTra ligne = new MetierMvt.LigneTra()
                                    {
                                        No_MagasinE = Convert.ToInt64(infoTra.No_Magasin),
                                        No_MagasinR = Convert.ToInt64(No_MagasinR),
                                        No_CritMod = Convert.ToInt64(No_Critmod),
                                        DateTra = date,
                                        No_Collection = contextereplicateur.UserParams.LocalComportement.NoCollectionDefaut
                                    };
                                    dicLignes.Add(keyL, ligne);
                                }
                                taille = new MetierMvt.LigneTra.CTailles(NoTaille);
                                taille.Qte = diff;
                                taille.No_LibTaille = Convert.ToInt64(No_LibTaille);
                                dicLignes[keyL].Tailles.Add(No_Article, taille);
                            }
                        }
                    }
                }
                );
                // dicTra starts empty and is passed to ImportationTransfert. The logging loop
                // below reads the movements found in it afterwards.
                if (dicLignes.Count > 0)
                {
                    MetierMvt.TypeUniversalMvt typeUniversalMvt = MetierMvt.TypeUniversalMvt.SORTIE_STOCK_PA;
                    if (contextereplicateur.UserParams.LocalComportement.OptionsCoefAll)
                    {
                        typeUniversalMvt = MetierMvt.TypeUniversalMvt.SORTIE_STOCK_PA | MetierMvt.TypeUniversalMvt.COEF_ALL;
                    }
                    MetierMvt.ImportationTransfert(
                        contextereplicateur, dicLignes, dicTra, Commentaire, 1, typeUniversalMvt,
                        MetierMvt.PolitiqueDeSaisie.DEFAUT | MetierMvt.PolitiqueDeSaisie.ENREGISTRER | MetierMvt.PolitiqueDeSaisie.MODE_BATCH, null,
                        _Ulog, true);

                    if (dicTra.Count > 0)
                    {

                        // Caches collection labels by collection number, so each label is queried
                        // only once however many transfers share the collection.
                        Dictionary<long, string> dicLibCol = new Dictionary<long, string>();

                        foreach (MetierMvt MetierTra in dicTra.Values)
                        {

                            foreach (long Code in MetierTra.GetListCodeEnt())
                            {
                                if (!dicLibCol.ContainsKey(MetierTra.GetMvtEntNoCollection()))
                                {
                                    dicLibCol.Add(MetierTra.GetMvtEntNoCollection(), contextereplicateur.SQLReader(
                                        string.Format("SELECT libelle FROM collection WHERE no_collection = {0}", MetierTra.GetMvtEntNoCollection())).ToString());
                                }
                                _Ulog.Info(
                                LoadResources.LoadPack.StringFormat(
                                    "Création du transfert {0} dans la collection {1}",
                                    ProcedureFormatage.PCode(contextereplicateur.UserParams, null, Code),
                                    dicLibCol[MetierTra.GetMvtEntNoCollection()]));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown as UEG_Exception carrying the SQL text last built. That
                // is the negative-stock query for every failure after it has been assigned.
                throw new UEG_Exception(e, 0x0100_0036, new object[]{sql});
            }
        }
        /// <summary>
        /// Delegates to MetierEntrer.AjustementSurVente for one store over the parameter date
        /// range. The store number must be numeric for Convert.ToInt64.
        /// </summary>
        private void _Ajustement(ContexteReplicateur contextereplicateur, string no_magasin)
        {
            MetierEntrer.AjustementSurVente(
                 contextereplicateur, Convert.ToInt64(no_magasin), _ParameCaisse.DateDeb, _ParameCaisse.DateFin);
        }
        /// <summary>
        /// Closes each unclosed sales day in range, reading the day ids on a separate connection
        /// from GetNewConnexion while loading and closing go through contextereplicateur. The
        /// register filter and exercise date limit the days just as in _QteVte.
        /// </summary>
        private void _Cloture(ContexteReplicateur contextereplicateur, List<string> No_Magasins, DateTime dateexercice)
        {

            using (ContexteMetier l_ContexteMetier = contextereplicateur.GetNewConnexion())

            {
                List<string> ListMag = new List<string>();
                foreach (string No_Mag in No_Magasins)
                {
                    ListMag.Add(contextereplicateur.UserParams.SystemCache.Magasins.GetByNo(No_Mag).Code.ToString());
                }
                _Ulog.Info(LoadResources.LoadPack.StringFormat("Clôture des journées de ventes du magasin : {0}", StringSQL.GenerationIN(ListMag)));
                _Ulog.Info(LoadResources.LoadPack.StringFormat("Date de fin d'exercice de référence pour les clôtures : {0:d}", dateexercice));
                // Ids are ordered by their low 14 bits (no_entvte & 16383), then by the remaining
                // high part (no_entvte >> 14). Id 49154 splits into low 2 and high 3, so all ids
                // with low part 2 come together.
                string sql = string.Format("SELECT e.no_entvte FROM entvte AS e WHERE e.date_vte >= '{0}' AND e.date_vte <= '{1}'{3} " +
                    "AND e.no_magasin in({2}) AND e.cloture = false and e.datecreate > '{4}' " +
                    "ORDER BY no_entvte & 16383 , no_entvte >> 14 ",
                 StringSQL.FormatSQLDate(_ParameCaisse.DateDeb),
                 StringSQL.FormatSQLDate(_ParameCaisse.DateFin),
                 StringSQL.GenerationIN(No_Magasins), _WhereCaisse, StringSQL.FormatSQLDate(dateexercice));

                l_ContexteMetier.SQLReader(sql, data =>
                {
                    MetierJourneeVente metierVente;
                    long code = data.DataReader.GetInt64(0);
                    metierVente = MetierJourneeVente.LoadEntVte(contextereplicateur, data.DataReader.GetInt64(0), true, true, false);
                    // A day whose low 14 bits equal the context's NUR is closed directly.
                    // Otherwise it is closed only when it has no opening value, and any other day
                    // is just logged as having an incorrect NUR.
                    if ((code & 16383L) == contextereplicateur.NUR)
                    {
                        int res = metierVente.Cloture(contextereplicateur);
                        // Cloture reports failure as a non-zero code. Failures are only logged as
                        // warnings and the loop moves on to the next day.
                        if (res != 0) _Ulog.Warning(MetierJourneeVente.DescriptionErreurCloture(res));
                        return;
                    }
                    if (!metierVente.GetEntVteOuverture().HasValue)
                    {
                        int res = metierVente.Cloture(contextereplicateur);
                        if (res != 0) _Ulog.Warning(MetierJourneeVente.DescriptionErreurCloture(res));
                        return;
                    }
                    // The format shows the store at {2} and the register at {1}, matching the
                    // order of the arguments that follow.
                    _Ulog.Info(LoadResources.LoadPack.StringFormat("NUR incorrect pour la journée du : {0:d} magasin {2} caisse {1}", metierVente.GetEntVteDateVte(), metierVente.GetEntVteCaisse(), metierVente.GetCodeMagasin()));
                });

            }


        }
    }
}
