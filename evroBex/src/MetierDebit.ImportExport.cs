/*
 * Gives a sale's cashier, the customer's vouchers, recent receipts and account balances, and moves
 * receipts between stores and a central server. Export walks ligvte rows in pages of 100 ordered
 * by keytlr. It fills each Ticket with its detail lines, payments, external client keys and,
 * optionally, the full client, then hands it to a caller-supplied action. Importation takes one
 * such Ticket and skips it when its TagMeta is already stored; otherwise it rebuilds a sale day
 * and débit, attaches a card, lines and payments, and saves everything with its cancellation and
 * modification links in one transaction. A static semaphore caps concurrent imports at two, and a
 * static dictionary caches store numbers across imports.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using ralrifen_Clients;
using norroZo;
using static norroZo.MetaCentral;
using norteRo.Metier.Vente;
using RepCommon;
using RepCommon.Constantes;
using TemplateObjet;
using RepGestionBase;
using RepMetier;
using norteRo;
using logger;
using TemplateObjet.ParamsControl;
using RepGestionSQL;
using RepGestionBase.Replication;

namespace evroBex
{
    /// <summary>
    /// Class qui peremt d opérer opur le mebre en gestion commerciale
    /// </summary>
    public partial class MetierDebit : CMetier
    {
        /// <summary>
        /// Retourne le Caissier de la vente
        /// </summary>
        /// <returns></returns>
        public Vendeur GetCaissier()
        {
            // Reads the joined rev_caissier row of the current sale line. code_user goes through
            // Convert.ToInt32, while the vendor and user numbers are cast straight from _LigVte,
            // so those columns must already hold long values.
            TClassTable Vendeur = _LigVte.GetTable("rev_caissier");
            return new Vendeur(Convert.ToInt32(Vendeur["code_user"]), (string)Vendeur["nom"], (string)Vendeur["prenom"], (long)_LigVte["no_vendeur"], (long)_LigVte["no_rev_user"]);
        } // GetCaissier

        #region Property ListeBons

        /// <summary>
        /// retourne la liste des bons
        /// </summary>
        public ListeBons LBons
        {
            get
            {
                // The lock covers only the read of _ListeBons. The returned object is the
                // instance's own field, so callers work on the same ListeBons the instance holds.
                lock (this)
                    return _ListeBons;
            }
        } // Prop LBons

        /// <summary>
        /// Charge la liste des bons d'un client
        /// </summary>
        /// <param name="ContexteMetier">Contexte du Metier</param>
        /// <param name="No_Membres"></param>
        /// <returns></returns>
        ListeBons LoadListeBons(ContexteMetier ContexteMetier, List<long> No_Membres)
        {
            // Vouchers are loaded for every given member number, as of the sale day's date and in
            // the day's currency. GetNoMonnaies().Value throws InvalidOperationException when the
            // day has no currency.
            return ListeBons.LoadFromMembre(ContexteMetier, No_Membres, _MetierJourneeVente.GetEntVteDateVte(), _MetierJourneeVente.GetNoMonnaies().Value);

        } // LoadListeBons

        #endregion

        #region Property ListTicketRecent

        /// <summary>
        /// Retourne la liste des tickets récents
        /// </summary>
        public List<Recent> ListTicketRecent
        {
            get
            {
                // Same pattern as LBons: the lock guards only the field read, not later use of the
                // list.
                lock (this)
                {
                    return _ListRecent;
                }
            }
        } // Prop ListTicketRecent

        /// <summary>
        /// Charge les tickets récents
        /// </summary>
        /// <param name="ContexteMetier">Contexte du Metier</param>
        /// <param name="datevte"></param>
        /// <param name="No_Membres"></param>
        /// <returns></returns>
        List<Recent> LoadTicketRecent(ContexteMetier ContexteMetier, DateTime? datevte, List<long> No_Membres)
        {
            List<Recent> liste = new List<Recent>();
            // With no sale date the method returns an empty list without querying.
            if (datevte != null)
            {

                // The lower bound is datevte minus ParamNBJourTicketAfficher days, so with a value
                // of 30 only sales from 30 days before datevte onward are listed, newest first. A
                // line is kept when it is not cancelled or has no cancellation link, and only
                // cards of the given members count.
                ContexteMetier.SQLReader(
                $@"SELECT date_vte, no_ligvte, { ProcedureFormatage.ChampSqlMagasin("m") } FROM carte as c LEFT JOIN ligvte as l USING(no_carte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin as m USING(no_magasin) WHERE (l.annulation = false or no_ligvteann is null) and e.date_vte >= '{StringSQL.FormatSQLDate(datevte.Value.AddDays(-ContexteMetier.UserParams.GetInt32("ParamNBJourTicketAfficher")))}'and c.no_membre IN({StringSQL.GenerationIN(No_Membres)}) order by date_vte desc",
                    data =>
                    {
                        var rec = new Recent();
                        rec.DateVte = data.DataReader.GetDateTime(0);
                        rec.no_ligvte = data.DataReader.GetInt64(1);
                        var datamagasin = new List<object>();
                        // Columns 0 and 1 are the date and the line number. The store fields start
                        // at index 2 and span NbSqlField_Magasin columns, matching the
                        // ChampSqlMagasin list placed after them in the SELECT, so the two must
                        // stay in the same order.
                        for (int i = 2; i < 2 + ProcedureFormatage.NbSqlField_Magasin; ++i)
                            datamagasin.Add(data.DataReader.GetValue(i));
                        rec.Magasin = ProcedureFormatage.PMagasin(ContexteMetier.UserParams, null, datamagasin.ToArray());
                        liste.Add(rec); 
                    });
            }
            return liste;
        } // LoadTicketRecent

        #endregion

        #region Property EnComptes

        /// <summary>
        /// Retourne les valeurs enregistré en compte
        /// </summary>
        public EnComptes Comptes
        {
            get
            {
                // Returns the customer's stored balances; the lock again covers only the field
                // read.
                lock (this)
                    return _EnComptes;
            }
        } // prop Comptes

        /// <summary>
        /// Charge les enregistré en compte d'un client
        /// </summary>
        /// <param name="ContexteMetier">Contexte du Metier</param>
        /// <param name="No_Membres"></param>
        /// <returns></returns>
        EnComptes LoadEnComptes(ContexteMetier ContexteMetier, List<long> No_Membres)
        {
            // Balances are loaded for all given members as of the sale day's date.
            return EnComptes.LoadFromMembre(ContexteMetier, No_Membres, _MetierJourneeVente.GetEntVteDateVte());
        } // LoadEnComptes

        #endregion

        #region Import-Export Meta

        /// <summary>
        /// Shared by every instance: at most two Importation calls run their body at once, and the
        /// others wait in Semaphore.Wait until one reaches its finally block.
        /// </summary>
        static SemaphoreSlim Semaphore = new SemaphoreSlim(2);

        /// <summary>
        /// A receipt as carried between a store and the central server. Export fills it from ligvte
        /// and related tables, Importation rebuilds a débit from it, and the TagMeta string
        /// identifies it on both sides.
        /// </summary>
        [Description("Ticket de vente")]
        public class Ticket
        {
            [Description("Code de magasin de la vente")]
            public int? CodeMagasin;
            [Description("Date de valeur de la vente")]
            public DateTime? DateValeur;
            [Description("Numéro de caisse")]
            public int? Caisse;
            [Description("Tag du Méta-Central")]
            public string TagMeta;
            [Description("Heure de saisie")]
            public DateTime? Heure;
            /// <summary>
            /// Filled only by Export from the query's member column. It decides whether the full
            /// client is fetched, and Importation does not read it.
            /// </summary>
            internal long? _No_Membre;
            /// <summary>
            /// Export's local line number, used to query this ticket's detail and payment rows
            /// after the batch has been read.
            /// </summary>
            internal long _No_Ligvte;
            [Description("Decription total du client")]
            public MetierClient.Client Client;
            [Description("Annulation")]
            public bool Annulation;
            [Description("Lien d'annulation entre les débits")]
            public string TagMetaLienAnnulation;
            [Description("Lien de modifications entre les débits")]
            public string TagMetaLienModification;

            /// <summary>
            /// Starts empty so Export can append lines directly. Importation iterates it with
            /// foreach, so a received ticket whose list is null throws NullReferenceException.
            /// </summary>
            [Description("Détails de ventes")]
            public List<Detail> Details = new List<Detail>();
            [Description("Détail de vente")]
            public class Detail
            {
                [Description("Gencod de la vente")]
                public string CodeBarre;
                [Description("Code de classification")]
                public string Classification;
                [Description("Quantités vendues")]
                public int? Qte;
                [Description("Prix de ventes totales")]
                public decimal? PVT;
                [Description("Taxe sur le produit")]
                public decimal? Taxe;
            } // Detail

            [Description("Détails de réglement")]
            public List<Reglement> Reglements = new List<Reglement>();
            [Description("Réglement")]
            public class Reglement
            {
                [Description("Code barre du bon")]
                public string CodeBarre;
                [Description("Code de réglement")]
                public string Type;
                [Description("Montant réglée")]
                public decimal? Rg;
                [Description("Montant réglée en devise")]
                public decimal? RgDevise;
                [Description("Date de rémise en banque demandé par le client")]
                public DateTime? DateValeur;
                [Description("Nom de la devise")]
                public string Devise;
            } // Reglement
            /// <summary>
            /// Export adds the external client keys only when the first one passes
            /// MetaCentral.TagExiste. Importation uses them to find the customer's card.
            /// </summary>
            [Description("liste des clés exterieurs du client de la vente")]
            public List<string> Cles = new List<string>();

            /// <summary>
            /// Maps code_magasin to no_magasin for all imports in the process. Only stores that
            /// were found are added, so an unknown code is queried again on every ticket.
            /// </summary>
            static Dictionary<int, long> _DicMagasin = new Dictionary<int, long>();

            /// <summary>
            /// Exportation des vente d'un magasin
            /// </summary>
            /// <param name="ContexteMetier"></param>
            /// <param name="EtatServeur"></param>
            /// <param name="action"></param>
            public static void Export(ContexteMetier ContexteMetier, EtatServeur EtatServeur, Action<Ticket> action)
            {
                // Export needs at least one store code, because these codes form the IN list that
                // limits the exported lines.
                if (EtatServeur.MetaComportement.Magasins == null || EtatServeur.MetaComportement.Magasins.Count == 0)
                    throw new ArgumentException("Aucun magasin de paramétré");
                // Starting point of the scan: the keytlr returned for the server's sale tag and
                // this licence. Only lines with a larger keytlr are read.
                long keytlr = MetaCentral.GetKeytlr(EtatServeur.TagVente, MetaCentral.GetLicenceID(ContexteMetier));
                ContexteMetier.Logs.Info("Exportation des ventes");
                var tickets = new List<Ticket>();
                // Each pass reads at most 100 lines ordered by keytlr and leaves keytlr at the
                // last one read, so the next pass starts after it. For example, a pass ending at
                // keytlr 600 is followed by WHERE l.keytlr > 600, and the loop ends on the first
                // empty pass.
                do
                {
                    tickets.Clear();
                    // The reader below depends on this column order: keytlr, date, store, till,
                    // line number, time, the key array for the configured client prefix, member,
                    // cancel flag, then the keytlr of the cancelled line and of the modified line.
                    // Quotes in the prefix are doubled before it goes into the SQL.
                    ContexteMetier.SQLReader($@"
SELECT l.keytlr, e.date_vte, m.code_magasin, e.caisse, l.no_ligvte, heure,
(SELECT ARRAY_ACCUM(cle) FROM cachemembre as cm LEFT JOIN carte as ca USING(no_membre) WHERE ca.no_carte = l.no_carte and cm.prefix = '{EtatServeur.MetaComportement.PrefixClient?.Replace("'", "''")}'), no_membre, annulation, (SELECT l1.keytlr FROM ligvte as l1 WHERE l1.no_ligvte = l.no_ligvteann ), (SELECT l1.keytlr FROM ligvte as l1 WHERE l1.no_ligvte = l.no_ligvtemodif) 
FROM ligvte as l
LEFT JOIN carte as C USING(no_carte)
LEFT JOIN entvte as e USING(no_entvte)
LEFT JOIN magasin as m USING(no_magasin)
WHERE l.keytlr > {keytlr} and m.code_magasin IN({StringSQL.GenerationIN(EtatServeur.MetaComportement.Magasins)}) 
ORDER BY l.keytlr limit 100", data =>
                    {
                        var ticket = new Ticket();
                        int i = 0;
                        // keytlr is overwritten on every row, and this is how the paging bound
                        // moves forward.
                        keytlr = data.DataReader.GetInt64(i++);
                        ticket.DateValeur = data.DataReader.GetDateTime(i++);
                        ticket.CodeMagasin = data.DataReader.GetInt32(i++);
                        ticket.Caisse = data.DataReader.GetInt32(i++);
                        ticket._No_Ligvte = data.DataReader.GetInt64(i++);
                        ticket.Heure = data.DataReader.GetDateTime(i++);
                        // The line's keytlr plus the calling licence ID becomes its TagMeta, the
                        // identity that Importation checks for duplicates.
                        ticket.TagMeta = MetaCentral.GetTagKeyTlr(keytlr, EtatServeur.AppelLicenceID);
                        var cles = data.DataReader.GetValue(i++) as string[];
                        if (cles != null && cles.Length > 0 && MetaCentral.TagExiste(cles[0]))
                            ticket.Cles.AddRange(cles);
                        // For nullable columns the index advances inside IsDBNull and the value is
                        // read at i - 1. Every column therefore moves the index by exactly one,
                        // whether it is null or not.
                        if (!data.DataReader.IsDBNull(i++))
                            ticket._No_Membre = data.DataReader.GetInt64(i - 1);
                        if (!data.DataReader.IsDBNull(i++))
                            ticket.Annulation = data.DataReader.GetBoolean(i - 1);
                        // The cancelled and modified lines are sent by their own tags instead of
                        // local numbers, so the importing side can find them through its tagmeta
                        // column.
                        if (!data.DataReader.IsDBNull(i++))
                            ticket.TagMetaLienAnnulation = MetaCentral.GetTagKeyTlr(data.DataReader.GetInt64(i - 1), EtatServeur.AppelLicenceID);
                        if (!data.DataReader.IsDBNull(i++))
                            ticket.TagMetaLienModification = MetaCentral.GetTagKeyTlr(data.DataReader.GetInt64(i - 1), EtatServeur.AppelLicenceID);
                        tickets.Add(ticket);
                    });
                    ContexteMetier.Logs.Info("Exportation des ventes : " + tickets.Count);
                    // Detail and payment rows are fetched only after the batch reader has
                    // finished, with one pair of queries per ticket.
                    foreach (var t in tickets)
                    {
                        // The barcode is the highest type 1 code that matches the article's model
                        // and size criteria, falling back to the detail's own code. Lines with
                        // zero quantity are left out.
                        ContexteMetier.SQLReader($@"
SELECT COALESCE((SELECT MAX(c.code) FROM code as c LEFT JOIN critcode as cc USING(no_code) WHERE cc.no_critmod = a.no_critmod and cc.no_libtaille = a.no_libtaille and type = 1 ), d.code), qt_vte, pvt, taxe1, cl.t_coderef
FROM detvte as d
LEFT JOIN article AS a USING(no_article)
LEFT JOIN classification as cl USING(no_classification)
WHERE d.no_ligvte = {t._No_Ligvte} and qt_vte != 0
ORDER BY no_detvte", data =>
                        {
                            var detail = new Ticket.Detail();
                            int i = 0;
                            detail.CodeBarre = data.DataReader.GetString(i++);
                            detail.Qte = data.DataReader.GetInt32(i++);
                            detail.PVT = data.DataReader.GetDecimal(i++);
                            detail.Taxe = data.DataReader.GetDecimal(i++);
                            detail.Classification = data.DataReader.GetString(i++);
                            t.Details.Add(detail);
                        });
                        // Payments keep their entry order. The deferred date, currency amount,
                        // currency name and voucher code stay null when their joined columns are
                        // null.
                        ContexteMetier.SQLReader($@"
SELECT type_reg, rg, date_dif, valeurdevise, mon.nom, co.code
FROM modreg as mo
LEFT JOIN monnaies as mon USING(no_monnaies)
LEFT JOIN reglement USING(no_reglement)
LEFT JOIN bon AS b USING(no_bon)
LEFT JOIN code AS co USING(no_code)
WHERE mo.no_ligvte = {t._No_Ligvte} 
ORDER BY mo.no_modreg", data =>
                        {
                            var reg = new Ticket.Reglement();
                            int i = 0;
                            reg.Type = data.DataReader.GetString(i++);
                            reg.Rg = data.DataReader.GetDecimal(i++);
                            if (!data.DataReader.IsDBNull(i++))
                                reg.DateValeur = data.DataReader.GetDateTime(i - 1);
                            if (!data.DataReader.IsDBNull(i++))
                                reg.RgDevise = data.DataReader.GetDecimal(i - 1);
                            if (!data.DataReader.IsDBNull(i++))
                                reg.Devise = data.DataReader.GetString(i - 1);
                            if (!data.DataReader.IsDBNull(i++))
                                reg.CodeBarre = data.DataReader.GetString(i - 1);
                            t.Reglements.Add(reg);
                        });
                        // The full client is attached only when the line has a member and the
                        // store behaviour enables client handling.
                        if (t._No_Membre != null && EtatServeur.MetaComportement.GestionClient)
                            t.Client = MetierClient.Client.GetClient(ContexteMetier, EtatServeur.MetaComportement, null, t._No_Membre);
                    }
                    // Tickets with neither lines nor payments are not passed to action. Their
                    // keytlr still moved the bound forward, so they are not read again.
                    foreach (var t in tickets.Where(t => t.Details.Count > 0 || t.Reglements.Count > 0))
                        action(t);
                } while (tickets.Count > 0);
                ContexteMetier.Logs.Info("Exportation des ventes terminées");
            } // Export

            /// <summary>
            /// Importation des ventes
            /// </summary>
            /// <param name="ContexteMetier"></param>
            /// <param name="MetaComportement"></param>
            /// <param name="Ticket"></param>
            public static void Importation(ContexteMetier ContexteMetier, MetaComportement MetaComportement, Ticket Ticket)
            {
                try
                {
                    // The wait sits inside the try, so the finally releases the slot on every
                    // exit, including the early return for an existing ticket.
                    Semaphore.Wait();
                    // Vérification que le ticket n'existe pas
                    var exist = (long?)ContexteMetier.SQLReader($@"SELECT no_ligvte FROM ligvte WHERE tagmeta = '{Ticket.TagMeta?.Replace("'", "''")}'");
                    // An existing TagMeta turns the import into a no-op, so a ticket sent twice is
                    // stored only once.
                    if (exist != null)
                        return;
                    // Récupération du magasin par cache
                    if (Ticket.DateValeur == null)
                        throw new ArgumentNullException("Date de vente null");
                    // A ticket without a date, store code or till is rejected. The outer catch
                    // logs these exceptions and rethrows them.
                    if (Ticket.CodeMagasin == null)
                        throw new ArgumentNullException("Code magasin null");
                    if (Ticket.Caisse == null)
                        throw new ArgumentNullException("Code caisse null");
                    long? noMagproc = null;
                    // Looks up the store number through the _DicMagasin cache before querying the
                    // magasin table.
                    lock (_DicMagasin)
                    if (_DicMagasin.ContainsKey(Ticket.CodeMagasin.Value))
                        noMagproc = _DicMagasin[Ticket.CodeMagasin.Value];
                    else
                    {
                        noMagproc = (long?)ContexteMetier.SQLReader($@"SELECT no_magasin FROM magasin WHERE code_magasin = {Ticket.CodeMagasin}");
                        if (noMagproc != null)
                            _DicMagasin.Add(Ticket.CodeMagasin.Value, noMagproc.Value);
                    }
                    if (noMagproc == null)
                        throw new ArgumentNullException("Magasin non trouvé");
                    // Création du ticket et du débit
                    var jv = MetierJourneeVente.AutoCreateVente(ContexteMetier, Ticket.DateValeur.Value, noMagproc.Value, (short)Ticket.Caisse, true, true);
                    // The sale day is saved before the débit is created from it. CreateDebit reads
                    // the behaviour's NoCaisse.Value, which throws when that value is not set.
                    jv.Sauvegarde(ContexteMetier, true);
                    var debit = jv.CreateDebit(ContexteMetier, MetaComportement.NoCaisse.Value, true);
                    // The débit carries the ticket's TagMeta, which the duplicate check and the
                    // link lookups later search for.
                    debit.SetLigVteTagMeta(Ticket.TagMeta);
                    if (Ticket.Heure != null)
                        debit.Heure = Ticket.Heure.Value;
                    if (Ticket.Cles.Count > 0)
                    {
                        // Finds the cards of members holding any of the ticket's keys under the
                        // client prefix, and attaches the first row returned.
                        var nocartes = ContexteMetier.SqlList<long>($@"SELECT distinct no_carte FROM (SELECT ca.no_carte, ca.t_lastmodif FROM cachemembre as cm LEFT JOIN carte as ca USING(no_membre) WHERE prefix = '{MetaComportement.PrefixClient?.Replace("'", "''")}' and cle IN({StringSQL.GenerationINCote(Ticket.Cles)}) ORDER BY ca.t_lastmodif) as f");
                        if (nocartes.Count > 0)
                            debit.AddCarte(ContexteMetier, nocartes[0]);
                        else if (Ticket.Client != null && MetaComportement.GestionClient)
                        {
                            // When no card matches and the ticket carries a client, the client is
                            // imported first and the same lookup runs again. If it still finds
                            // nothing, only a warning is logged and the sale is kept without a
                            // card.
                            MetierClient.Client.Importation(ContexteMetier, MetaComportement, Ticket.Client, null, true);
                            nocartes = ContexteMetier.SqlList<long>($@"SELECT distinct no_carte FROM (SELECT ca.no_carte, ca.t_lastmodif FROM cachemembre as cm LEFT JOIN carte as ca USING(no_membre) WHERE prefix = '{MetaComportement.PrefixClient?.Replace("'", "''")}' and cle IN({StringSQL.GenerationINCote(Ticket.Cles)}) ORDER BY ca.t_lastmodif) as f");
                            if (nocartes.Count > 0)
                                debit.AddCarte(ContexteMetier, nocartes[0]);
                            else
                                ContexteMetier.Logs.Warning("Erreur de carte : " + StringSQL.GenerationINCote(Ticket.Cles));
                        }
                        else
                            ContexteMetier.Logs.Warning("Erreur de carte : " + StringSQL.GenerationINCote(Ticket.Cles));
                    }
                    foreach (var d in Ticket.Details)
                    {
                        // A barcode that passes TagExiste is replaced by the matching type 1 code
                        // from the code table. That value is null when no such code exists, which
                        // sends the line to the classification branch.
                        if (MetaCentral.TagExiste(d.CodeBarre))
                            d.CodeBarre = (string)ContexteMetier.SQLReader($@"SELECT code FROM code WHERE code = '{d.CodeBarre?.Replace("'", "''")}' and type = 1");
                        DetVte detail = null;
                        if (MetaCentral.TagExiste(d.CodeBarre))
                            detail = debit.AddDetail(ContexteMetier, d.CodeBarre, norteRo.QueVeuxTu.TAction.SAISIE, d.Qte.Value);
                        else
                        {
                            // Without a usable barcode the line is added by classification: the
                            // one whose t_coderef matches, or else the behaviour's
                            // NoClassification.
                            long? classification = null;
                            if (MetaCentral.TagExiste(d.Classification))
                                classification = (long?)ContexteMetier.SQLReader($@"SELECT no_classification FROM classification WHERE t_coderef = '{d.Classification?.Replace("'", "''")}'");
                            if (classification == null)
                                classification = MetaComportement.NoClassification;
                            // Both AddDetail calls read d.Qte.Value, so a line without a quantity
                            // throws InvalidOperationException and the whole import fails.
                            detail = debit.AddDetail(ContexteMetier, No_Sous_Famille: classification, Qte: d.Qte.Value);
                        }
                        if (d.PVT != null && d.Qte != null)
                        {
                            // The unit price is the absolute total divided by the quantity, and it
                            // can only raise the line's price. PVT -30 with Qte -2 gives 15, which
                            // replaces a PV of 12 but not one of 20; a zero quantity gives 0 and
                            // leaves PV unchanged. PVT is then set to the received total as is.
                            var pv = d.Qte == 0 ? 0 : Math.Abs(d.PVT.Value / d.Qte.Value);
                            if (pv > detail.PV)
                                detail.PV = pv;
                            detail.PVT = d.PVT.Value;
                        }
                        // When present, the received tax amount is set on the line.
                        if (d.Taxe != null)
                            detail.setTaxe1(d.Taxe.Value);
                    }
                    foreach (var r in Ticket.Reglements)
                    {
                        string typereg = null;
                        // The payment type is kept only when it exists in the reglement table. A
                        // missing or unknown type becomes "rg", and "rf" and "ru" are recorded as
                        // "re".
                        if (MetaCentral.TagExiste(r.Type))
                            typereg = (string)ContexteMetier.SQLReader($@"SELECT type_reg FROM reglement WHERE type_reg = '{r.Type?.Replace("'", "''")}'");
                        if (typereg == null || typereg == "")
                            typereg = "rg";
                        if (typereg == "rf" || typereg == "ru")
                            typereg = "re";
                        // The amount is passed to AddModReg and, when not null, set again on the
                        // returned payment.
                        var modereg = debit.AddModReg(typereg, r.Rg);
                        if (r.Rg != null)
                            modereg.Rg = r.Rg.Value;
                    }
                    // Errors are checked before the transaction opens, and their first entry
                    // decides below whether the débit is saved.
                    debit.CheckData(ContexteMetier, out var errors);
                    ContexteMetier.Transaction(true);
                    try
                    {
                        // When the first error code is 2, the débit is not saved; only a warning
                        // with the sale's info is logged under the unbalanced-débit message.
                        if (errors.Count > 0 && errors[0] == 2)
                        {
                            ContexteMetier.Logs.Warning("Erreur de débit déséquilibre : \n" + debit.InfoVente()?.ToString());
                            ContexteMetier.RollBack();
                        }
                        else
                        {
                            debit.SetNomLogiciel(MetaComportement.Nom);
                            // The débit is saved first so that its no_ligvte exists for the
                            // replication updates built next.
                            debit.Sauvegarde(ContexteMetier, true);
                            Instructions instructions = new Instructions();
                            // A cancelled ticket marks its own line as cancelled.
                            if (Ticket.Annulation)
                                instructions.Add(new InsUpdateMagic("ligvte", new Field("annulation", true), debit.GetPrincipalMagicField("no_ligvte")));
                            if (Ticket.TagMetaLienAnnulation != null)
                            {
                                // The cancelled original is found by its TagMeta. If it was
                                // already imported, the new line points to it and it is marked
                                // cancelled too; otherwise the link is dropped without an error.
                                var no_ligvteann = (long?)ContexteMetier.SQLReader($@"SELECT no_ligvte FROM ligvte WHERE tagmeta = '{Ticket.TagMetaLienAnnulation.Replace("'", "''")}'");
                                if (no_ligvteann != null)
                                {
                                    instructions.Add(new InsUpdateMagic("ligvte", new Field("no_ligvteann", no_ligvteann), debit.GetPrincipalMagicField("no_ligvte")));
                                    instructions.Add(new InsUpdateMagic("ligvte", new Field("annulation", true), no_ligvteann));
                                }
                            }
                            if (Ticket.TagMetaLienModification != null)
                            {
                                // Same lookup for the modified original, which only receives the
                                // forward link.
                                var no_ligvtemodif = (long?)ContexteMetier.SQLReader($@"SELECT no_ligvte FROM ligvte WHERE tagmeta = '{Ticket.TagMetaLienModification.Replace("'", "''")}'");
                                if (no_ligvtemodif != null)
                                    instructions.Add(new InsUpdateMagic("ligvte", new Field("no_ligvtemodif", no_ligvtemodif), debit.GetPrincipalMagicField("no_ligvte")));

                            }
                            // The updates are replicated with the store number as target and
                            // committed with the sale. Nothing is sent when the ticket has no
                            // cancellation and no links.
                            if (instructions.Count > 0)
                                ContexteMetier.SendToReplicateur(instructions, RepPriorities.CLIENT_TO_SERVEUR, JobTypes.MODIFICATION, new string[] { noMagproc.Value.ToString() }, false);
                            ContexteMetier.Commit();
                        }
                    }
                    catch (CancelException)
                    {
                        // CancelException undoes the transaction and ends the import without
                        // rethrowing. Any other error is rolled back and rethrown to the outer
                        // handler, which logs it and rethrows again.
                        ContexteMetier.RollBack();
                    }
                    catch
                    {
                        ContexteMetier.RollBack();
                        throw;
                    }
                }
                catch (Exception ex)
                {
                    ContexteMetier.Logs.Error(ex);
                    throw;
                }
                finally
                {
                    // Released on every path, so a failed import does not keep holding one of the
                    // two slots.
                    Semaphore.Release();
                }
            } // Importation
        } // Ticket

        #endregion
        static object _lockobjet = new object();
        static long? _keytlr = null;
        /// <summary>
        /// Comparison for sorting voucher pairs by amount, largest first. The sign of the CompareTo
        /// between the two GetBonMontant results is flipped, and both amounts use the same rounding
        /// and decimal size from the sale day and the local behaviour.
        /// </summary>
        int dc(KeyValuePair<ModReg, MetierBon> x, KeyValuePair<ModReg, MetierBon> y)
        {
            return -x.Value.
                GetBonMontant(new decimal(100), _MetierJourneeVente.GetArrondiRemise(), _ParamsValues.LocalComportement.TailleDecimal).CompareTo(
                   y.Value.GetBonMontant(new decimal(100), _MetierJourneeVente.GetArrondiRemise(), _ParamsValues.LocalComportement.TailleDecimal)
                );
        } // dc

        /// <summary>
        /// API view of a débit: header numbers, client, lines, payments, a flag for whether it can
        /// be saved, and the total string to display.
        /// </summary>
        [Description("Ticket Complete")]
        public class TicketApi
        {
            [Description("Numéro de ligne de vente")]
            public long? NoLigVte;
            [Description("Numéro magic du ticket")]
            public uint? MagicTicket;
            [Description("Numéro de la journée de vente")]
            public long? NoEntVte;
            [Description("Client")]
            public ClientApi Client;
            [Description("le debit est dans un état sauvable")]
            public bool IsSauve;
            [Description("Liste des détails")]
            public List<TicketApiDetail> Details = new List<TicketApiDetail>();
            [Description("Liste des règlement")]
            public List<TicketApiReglement> Reglement = new List<TicketApiReglement>();

            [Description("Total à afficher")]
            public String TotalAfficher = "";
        }

        /// <summary>
        /// Client shape for the ticket API. Its vouchers, prepaid cards and recent tickets are
        /// lists that start empty.
        /// </summary>
        [Description("Client du debit")]
        public class ClientApi
        {
            [Description("Numéro magic du ticket")]
            public uint? MagicTicket;
            [Description("Code-Barres de la carte de fidélité")]
            public String Code;
            [Description("Nom")]
            public String Nom;
            [Description("Prénom")]
            public String Prenom;
            [Description("Numéro de carte")]
            public long? NoCarte;
            [Description("Numéro de membre")]
            public long? NoMembre;
            [Description("E-mail")]
            public String EMail;
            [Description("Liste des bons du client")]
            public List<BonApi> BonApis = new List<BonApi>();
            [Description("Liste des cartes prépayés")]
            public List<CartePApi> CartePApis = new List<CartePApi>();
            [Description("Liste des tickets (résent)")]
            public List<TicketRApi> TicketRApis = new List<TicketRApi>();
        }

        /// <summary>
        /// Voucher shape. Per the descriptions, either Montant or P100 carries the value, and the
        /// other one is null.
        /// </summary>
        [Description("Bon en cours")]
        public class BonApi
        {
            [Description("Code-Barres du bon")]
            public String Code;
            [Description("Date d'émission du bon")]
            public DateTime? DateEmis;
            [Description("Date de validité")]
            public DateTime? DateValidite;
            [Description("Nom du bon")]
            public String Libelle;
            [Description("Montant ou nulle")]
            public Decimal? Montant;
            [Description("Pourcentage ou nulle")]
            public Decimal? P100;
            [Description("Type de bon")]
            public TType_Bon TypeBon;
            [Description("Le pourcentage est sur l'article le plus cher")]
            public bool PlusCher;
            [Description("Seuil d'activation")]
            public Decimal Seuil;
        }

        /// <summary>
        /// Prepaid card shape with its amount, validity window and reload flag.
        /// </summary>
        [Description("Carte prépayés")]
        public class CartePApi
        {
            [Description("Code-Barres du bon")]
            public string Code;
            [Description("Montant")]
            public Decimal Montant;
            [Description("Date de départ")]
            public DateTime? DateDepart;
            [Description("Date de validité")]
            public DateTime? DateValidite;
            [Description("La carte est rechargeable ?")]
            public bool Rechargeable;
        }

        /// <summary>
        /// Recent ticket shape: sale line number, date and store label.
        /// </summary>
        [Description("Ticket résent")]
        public class TicketRApi
        {
            [Description("Numéro de vente")]
            public Int64 NoLigVte;
            [Description("Date de vente")]
            public DateTime DateVte;
            [Description("Libelle magasin")]
            public String Magasin;
        }

        /// <summary>
        /// Detail line shape for the API, identified by the ticket's magic number and the line's
        /// magic number.
        /// </summary>
        [Description("Détail de vente")]
        public class TicketApiDetail
        {
            [Description("Numéro magic du ticket")]
            public uint? MagicTicket;
            [Description("Numéro magic de la ligne de détail")]
            public uint? MagicDetail;
            [Description("Code Barre de la vente")]
            public String CodeBarre;
            [Description("libelle du detaile")]
            public String Libelle;
            [Description("Quantités vendues")]
            public int? Qte;
            [Description("Prix de ventes totales")]
            public decimal? PVT;
            [Description("Prix de vente")]
            public decimal? PVU;
            [Description("StatutVte de la vente")]
            public StatutVte? StatutVte;
            [Description("Defectueux")]
            public bool? Defectueux;
            [Description("Code vendeur")]
            public int? CodeVendeur;
            [Description("Stock")]
            public int? Stock;
        }
    } // Métier 
} // Namespace evroBex
