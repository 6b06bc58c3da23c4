/*
 * Three replication pieces live here. The first is a card instruction that adds sale counters,
 * points and bonus counts to carte rows, optionally spends floating points from dated point lots
 * and recomputes validity dates. The second is a detplan insert that turns into a conditional
 * update when a row with the same no_ columns exists. The third is a field whose XML value has
 * registered tags rebuilt so numbers found in the mappage table become local ones. The card
 * instruction first works out whether the card belongs to a group account. It then writes lifetime
 * totals on the card itself and current counters on the group's lowest-numbered card of the same
 * type. The XML field loads its mapping lazily on first lookup and keeps it for the instance's
 * life.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using System.Xml.XPath;
using System.Xml;
using System.Data;
using System.Data.Common;
using RepGestionSQL;
using System.Text;
using Filters;
using logger;
using LoadResources;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Carries the increments as XML attributes; _WriteSql turns them into updates of carte rows
    /// plus optional updates of floating point lots.
    /// </summary>
    public class InstMajCarte : InstructionIU
    {
        private int _N_Passage = 0;
        private int _N_Point = 0;
        private int _CptBonus = 0;
        /// <summary>
        /// When nonzero, the stored cptbonus is kept as a remainder modulo this value; zero sets
        /// cptbonus to 0 on every update.
        /// </summary>
        private int _ModeBonus = 0;

        /// <summary>
        /// Article, passage, sale, gift amount and point values are added to the chef card's
        /// current counters, or replace them when a reset happens.
        /// </summary>
        private int _N_Article = 0;
        private decimal _Vente = 0;
        /// <summary>
        /// Total values are added to lifetime totals on the scanned card itself, never on the chef
        /// card, and a reset does not touch them.
        /// </summary>
        private int _TotalPassage = 0;
        private int _TotalArticle = 0;
        private decimal _TotalVente = 0;
        private decimal _MontantCadeaux = 0;

        /// <summary>
        /// Read only when _ModifDateValidite is true; _IsDateFix chooses a fixed date over last
        /// sale date plus _NBJour days.
        /// </summary>
        private bool _ModifDateValidite = false;
        private int _NBJour = 0;
        private bool _IsDateFix = false;
        private bool _Reset = false;

        /// <summary>
        /// With _PointFlottant set, a negative _N_Point is spent first from the chef card's
        /// n_point, then from point lots created within _NMoisPointFlottant months before the first
        /// of the sale month.
        /// </summary>
        private bool _PointFlottant = false;
        private int _NMoisPointFlottant = 0;

        private string _No_LigVteExcud = "0";

        /// <summary>
        /// Sale date; it sets the floating point window and is the reference for the reset check.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("DateVte")]
        public DateTime Date_Vte { get; set; }

        [System.Xml.Serialization.XmlAttribute("Reset")]
        public bool Reset
        {
            get => _Reset;
            set => _Reset = value;
        }

        [System.Xml.Serialization.XmlAttribute("IsDateFix")]
        public bool IsDateFix
        {
            get => _IsDateFix;
            set => _IsDateFix = value;
        }

        /// <summary>
        /// Left at DateTime.MinValue it formats as 0001-01-01, and the validity date is then
        /// written as null.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("DateFix")]
        public DateTime DateFix { set; get; } = DateTime.MinValue;


        /// <summary>
        /// Sale line excluded from the MAX(date_vte) lookups for date_passage and validity; single
        /// quotes are doubled before it goes into SQL.
        /// </summary>
        [System.Xml.Serialization.XmlAttribute("No_LigExcud")]
        public string No_LigVteExcud { get; set; } = "0";

        [System.Xml.Serialization.XmlAttribute("NbJour")]
        public int NBJour
        {
            get => _NBJour;
            set => _NBJour = value;
        }

        [System.Xml.Serialization.XmlAttribute("MofifDate")]
        public bool ModifDateValidite
        {
            get => _ModifDateValidite;
            set => _ModifDateValidite = value;
        }

        [System.Xml.Serialization.XmlAttribute("MCadeaux")]
        public decimal MontantCadeaux
        {
            get => _MontantCadeaux;
            set => _MontantCadeaux = value;
        }

        [System.Xml.Serialization.XmlAttribute("TVente")]
        public decimal TotalVente
        {
            get => _TotalVente;
            set => _TotalVente = value;
        }

        [System.Xml.Serialization.XmlAttribute("TArticle")]
        public int TotalArticle
        {
            get => _TotalArticle;
            set => _TotalArticle = value;
        }

        [System.Xml.Serialization.XmlAttribute("TPassage")]
        public int TotalPassage
        {
            get => _TotalPassage;
            set => _TotalPassage = value;
        }

        [System.Xml.Serialization.XmlAttribute("Vente")]
        public decimal Vente
        {
            get => _Vente;
            set => _Vente = value;
        }

        [System.Xml.Serialization.XmlAttribute("N_Article")]
        public int N_Article
        {
            get => _N_Article;
            set => _N_Article = value;
        }

        [System.Xml.Serialization.XmlAttribute("N_Point")]
        public int N_Point
        {
            get => _N_Point;
            set => _N_Point = value;
        }

        [System.Xml.Serialization.XmlAttribute("CptBonus")]
        public int CptBonus
        {
            get => _CptBonus;
            set => _CptBonus = value;
        }

        [System.Xml.Serialization.XmlAttribute("ModeBonus")]
        public int ModeBonus
        {
            get => _ModeBonus;
            set => _ModeBonus = value;
        }

        [System.Xml.Serialization.XmlAttribute("N_Passage")]
        public int N_Passage
        {
            get
            {
                return _N_Passage;
            }

            set
            {
                _N_Passage = value;
            }
        }

        [System.Xml.Serialization.XmlAttribute("PF")]
        public bool PointFlottant
        {
            get => _PointFlottant;
            set => _PointFlottant = value;
        }

        [System.Xml.Serialization.XmlAttribute("MoisPF")]
        public int NMoisPointFlottant
        {
            get => _NMoisPointFlottant;
            set => _NMoisPointFlottant = value;
        }

        /// <summary>
        /// When true, _WriteSql still renumbers keys and resolves the context and card number, but
        /// writes nothing and only records the return entry.
        /// </summary>
        public bool SansMiseAJour { get; set; } = false;

        /// <summary>
        /// Sets only the table name; _WriteSql reads no_carte from _Fields, so that field must be
        /// present before it runs.
        /// </summary>
        public InstMajCarte()
        {
            _Table = "carte";
        }

        public InstMajCarte(string No_Carte) : base("carte", new Field("no_carte", No_Carte))
        {
        }

        /// <summary>
        /// Not supported for this instruction; all SQL is built in _WriteSql.
        /// </summary>
        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            string l_SQLS = "";
            try
            {
                _InitEnvironement(Operation);
                NoReturn loc_r = new NoReturn(this, Table);

                #region Geanération du 'No_interne' si existant

                // Runs before no_carte is read below, so that read sees the value after any
                // renumbering done here.
                _ChangeNumeroKey();
                #endregion

                ContexteReplicateur ctx = GetContexteMetier(Operation);

                // A non-numeric no_carte throws here; the catch then reports an empty SQL text
                // because nothing has been assigned to l_SQLS yet.
                long no_carte = Convert.ToInt64(_Fields.ValeurChamp("no_carte"));
                // Defaults to the card itself; replaced by the group's first card when the card
                // belongs to a group account.
                long no_cartechef = no_carte;

                // Local copies let the point spending consume npoint while _N_Point stays intact
                // for the reset path.
                int npoint = _N_Point;
                int cptbonus = _CptBonus;

                if (SansMiseAJour)
                {
                    NoReturns.Add(loc_r);
                    return;
                }

                bool compteGroupe = false;

                // Column 0 is true when bit 1 of the family flag is clear and some member is chef;
                // column 1 is the lowest no_carte of the same card type in the family. Example:
                // cards 40 and 52 of one type, flag 0, a chef member: compteGroupe is true and
                // no_cartechef becomes 40.
                ctx.SQLReader(string.Format("SELECT fc.flag & {1} = {2} and (SELECT bool_or(chef) FROM membre WHERE no_familleclient = fc.no_familleclient), (SELECT min(c1.no_carte) FROM membre LEFT JOIN carte as c1 USING(no_membre) WHERE no_familleclient = fc.no_familleclient and c1.no_typecarte = carte.no_typecarte) FROM carte LEFT JOIN membre USING(no_membre) LEFT JOIN familleclient as fc USING(no_familleclient) WHERE no_carte = {0}", no_carte, 1, 0), dr =>
                {
                    compteGroupe = dr.DataReader.GetBoolean(0);
                    // The chef card is only taken for group accounts and when such a card was
                    // found.
                    if (!dr.DataReader.IsDBNull(1) && compteGroupe)
                    {
                        no_cartechef = dr.DataReader.GetInt64(1);
                    }
                });

                List<long> nocartegroupe = new List<long>();

                if (compteGroupe)
                {
                    // Every family card whose type matches the given card's type, the card itself
                    // included; these are the rows whose validity date is updated.
                    nocartegroupe = ctx.SqlList<long>(string.Format("SELECT c1.no_carte FROM carte as c LEFT JOIN carte as c1 USING(no_typecarte) WHERE c1.no_carte IN(SELECT no_carte FROM carte LEFT JOIN membre USING(no_membre) WHERE no_familleclient = (SELECT no_familleclient FROM carte LEFT JOIN membre USING(no_membre) WHERE no_carte = {0})) and c.no_carte = {0}", no_carte));
                }
                else
                {
                    // Single card: validity updates touch only the card itself.
                    nocartegroupe.Add(no_carte);
                }

                if (PointFlottant)
                {
                    List<string> lsql = new List<string>();

                    // Only a debit consumes stored points; a credit skips this block and is added
                    // to n_point in the counter update.
                    if (_N_Point < 0)
                    {
                        // Window start is the first day of the sale month minus NMoisPointFlottant
                        // months; a sale in month M with 3 gives the first day of month M-3.
                        DateTime dt = new DateTime(Date_Vte.Year, Date_Vte.Month, 1).AddMonths(-NMoisPointFlottant);

                        // The spending below works with a positive amount still to consume.
                        npoint = -npoint;

                        // First take as much as possible from the chef card's own n_point.
                        // Example: a debit of 30 with n_point 20 queues n_point - 20 and leaves 10
                        // for the lots.
                        ctx.SQLReader(string.Format("SELECT no_carte, n_point FROM carte WHERE no_carte = {0}", no_cartechef), dr =>
                        {
                            if (npoint == 0)
                                return;
                            int pbonus = dr.DataReader.GetInt32(1);
                            if (pbonus > 0)
                            {
                                if (pbonus >= npoint)
                                {
                                    lsql.Add(string.Format("UPDATE carte SET n_point = n_point - {0} WHERE no_carte = {1}", npoint, dr.DataReader.GetInt64(0)));
                                    npoint = 0;
                                    return;
                                }
                                lsql.Add(string.Format("UPDATE carte SET n_point = n_point - {0} WHERE no_carte = {1}", pbonus, dr.DataReader.GetInt64(0)));
                                npoint -= pbonus;
                            }
                        });

                        // Then spend the rest from lots outside quarantine that fall in the window
                        // and still have points, oldest first; each lot gives the smaller of its
                        // remaining points and the amount still due.
                        ctx.SQLReader(string.Format("SELECT no_cartepointflottant, point, pointconso FROM cartepointflottant WHERE quarantaine = 0 AND no_carte = {0} AND datecreation >= '{1}' AND (point - pointconso) > 0 ORDER BY datecreation", no_cartechef, StringSQL.FormatSQLDate(dt)), dr =>
                        {
                            // Once the debit is covered, the remaining rows are read but ignored.
                            if (npoint == 0)
                                return;
                            int pbonus = dr.DataReader.GetInt32(1);
                            int pbonus2 = dr.DataReader.GetInt32(2);
                            int lpbonus = pbonus - pbonus2;

                            // Example: a lot with point 15 and pointconso 10 has 5 left; with 10
                            // still due it queues +5 and 5 remain for the next lot.
                            if (lpbonus >= npoint)
                            {
                                lsql.Add(string.Format("UPDATE cartepointflottant SET pointconso = pointconso + {0} WHERE no_cartepointflottant = {1}", npoint, dr.DataReader.GetInt64(0)));
                                npoint = 0;
                                return;
                            }
                            lsql.Add(string.Format("UPDATE cartepointflottant SET pointconso = pointconso + {0} WHERE no_cartepointflottant = {1}", lpbonus, dr.DataReader.GetInt64(0)));
                            npoint -= lpbonus;
                        });
                        // Whatever could not be covered turns negative again and is subtracted
                        // from n_point by the counter update; when everything was covered it is 0.
                        npoint = -npoint;

                    }

                    // Queued statements run after both reads; each goes through l_SQLS so a
                    // failure reports the statement that failed.
                    foreach (string lsq1 in lsql)
                    {
                        l_SQLS = lsq1;
                        ctx.SQLExecute(l_SQLS);
                    }
                }

                string l_SQLSp = "";
                string l_SQLSc;
                // With a positive ModeBonus, cptbonus becomes (old + CptBonus) mod ModeBonus,
                // moved into 0..ModeBonus-1 when the SQL remainder is negative. Example: old 3,
                // CptBonus -5, ModeBonus 4: -2 % 4 is -2, so -2 + 4 gives 2.
                l_SQLSc = string.Format("n_article = n_article + {0}, n_passage = n_passage + {1}, vente = vente + '{2}', montant_cadeaux = montant_cadeaux + '{3}', n_point = n_point + {4}, cptbonus = {5}", _N_Article, _N_Passage, _Vente.FormatSQLDecimal(), MontantCadeaux.FormatSQLDecimal(), npoint, ModeBonus == 0 ? "0" : "(CASE WHEN (COALESCE(cptbonus, 0) + " + cptbonus + ") % " + ModeBonus + " >= 0 THEN  (COALESCE(cptbonus, 0) + " + cptbonus + ") % " + ModeBonus + " ELSE (COALESCE(cptbonus, 0) + " + cptbonus + ") % " + ModeBonus + " +  " + ModeBonus + " END)");

                if (ModifDateValidite)
                {
                    if (IsDateFix)
                    {
                        // The fixed date goes to every card of the group; DateTime.MinValue clears
                        // it.
                        l_SQLSp = string.Format("UPDATE carte SET date_validite = {0} WHERE no_carte IN({1})", DateFix.FormatSQLDate() == "0001-01-01" ? "null" : "'" + DateFix.FormatSQLDate() + "'", nocartegroupe.GenerationIN());
                    }
                    else
                    {
                        // Otherwise the validity date is the latest sale date on any group card,
                        // skipping the excluded line, plus NBJour days. A card with no such sale
                        // falls back to its own date_emit.
                        l_SQLSp = string.Format("UPDATE carte SET date_validite = COALESCE((SELECT MAX(e.date_vte) FROM entvte AS e LEFT JOIN ligvte AS l USING(no_entvte) WHERE l.no_carte IN({0}) AND l.no_ligvte <> '{1}'), date_emit) + {2}  WHERE no_carte IN({0})", nocartegroupe.GenerationIN(), (No_LigVteExcud ?? "").Replace("'", "''"), NBJour);
                    }

                    if (Reset)
                    {
                        // Reads the validity date before any new one is written. Reset stays on
                        // only when the stored validity is before the sale date; a null validity
                        // counts as valid and cancels the reset.
                        l_SQLS = string.Format("SELECT COALESCE(date_validite >= '{1}', true) FROM carte WHERE no_carte IN({0})", nocartegroupe.GenerationIN(), Date_Vte.FormatSQLDate());
                        Reset = !Convert.ToBoolean(ctx.SQLReader(l_SQLS));
                    }

                    if (Reset)
                    {
                        // A reset replaces the current counters with this sale's values instead of
                        // adding them. It uses the full _N_Point rather than the remainder left
                        // after floating point spending, and it zeroes cptbonus.
                        l_SQLSc = string.Format("n_article = {0}, n_passage = {1}, vente = '{2}', montant_cadeaux = '{3}', n_point = {4}, cptbonus = 0", _N_Article, _N_Passage, _Vente.FormatSQLDecimal(), MontantCadeaux.FormatSQLDecimal(), _N_Point);
                    }
                }

                // Lifetime totals and date_passage go to the scanned card; date_passage is its
                // latest sale date, skipping the excluded line.
                l_SQLS = string.Format("UPDATE carte SET total_vente = total_vente + '{2}', total_article = total_article + {3}, total_passage = total_passage + {4}, date_passage = (SELECT MAX(e.date_vte) FROM entvte AS e LEFT JOIN ligvte AS l USING(no_entvte) WHERE l.no_carte = {0}  AND l.no_ligvte <> '{5}') WHERE no_carte = {0}"
                                , no_carte, "", TotalVente.FormatSQLDecimal(), TotalArticle, TotalPassage, (No_LigVteExcud ?? "").Replace("'", "''"));
                ctx.SQLExecute(l_SQLS);


                // Current counters go to the chef card, which is the card itself outside group
                // accounts.
                l_SQLS = string.Format("UPDATE carte SET {1} WHERE no_carte = {0}", no_cartechef, l_SQLSc);
                ctx.SQLExecute(l_SQLS);

                // The validity update runs last, after the reset check has read the old value and
                // after the counters are written.
                if (l_SQLSp != "")
                {
                    l_SQLS = l_SQLSp;
                    ctx.SQLExecute(l_SQLS);
                }

                TypeInstruction = TypeInstruction.TypeInstruction_Insert;
                NoReturns.Add(loc_r);
            }
            catch (Exception Exp)
            {
                // Rethrows with the last text stored in l_SQLS; failures in the reader queries
                // report whatever statement was stored before them.
                throw new UEG_Exception(Exp, Java.UCLCode.UCLN_InstMajCarte_0, l_SQLS);
            }
        }

    }

    /// <summary>
    /// Insert into detplan that becomes an update when a row already matches every field whose name
    /// starts with no_.
    /// </summary>
    public class IUDetPlan : InstructionInsert
    {
        #region Constructeurs

        public IUDetPlan()
        {
        }

        public IUDetPlan(Field[] fields) : base("detplan", fields)
        {
        }

        public IUDetPlan(Fields fields) : base("detplan", fields)
        {
        }
        #endregion

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn loc_r = new NoReturn(this, Table);

            string l_Champs = "";
            foreach (Field f in Fields)
            {
                // Key columns are recognised by the no_ prefix; each field name must have at least
                // three characters for this test.
                if (f.Champ.Substring(0, 3).ToLower() == "no_")
                {
                    // Values are compared as quoted text with single quotes doubled; a null value
                    // compares against an empty string.
                    l_Champs += " AND " + QuoteIdentifier(f.Champ) + " = '" + (f.Value ?? "").Replace("'", "''") + "'";
                }
            }

            // With no no_ field, nothing is written and only the return entry is recorded.
            if (l_Champs.Length > 0)
            {
                // Drops the leading " AND " (five characters).
                l_Champs = l_Champs.Substring(5);

                DbCommand l_Query = _Operation._SqlConnection.CreateCommand();
                l_Query.CommandText = "SELECT COUNT(*) FROM detplan WHERE " + l_Champs;

                // No matching row, so the base class insert runs.
                if (Convert.ToInt32(l_Query.ExecuteScalar()) == 0)
                {
                    base._WriteSql(Operation, Version, NoReturns);
                }
                else
                {
                    Fields l_Vals = new Fields();
                    l_Champs = "";

                    int l_Index = 0;
                    foreach (Field f in Fields)
                    {
                        if (f.Champ.Substring(0, 3).ToLower() == "no_")
                        {
                            // Same condition built as a format template whose numbered
                            // placeholders are filled from l_Vals in the same order; braces in
                            // names are doubled so formatting keeps them. Example: no_plan and
                            // no_article give "no_plan" = '{0}' AND "no_article" = '{1}'.
                            l_Champs += " AND " + QuoteIdentifier(f.Champ).Replace("{", "{{").Replace("}", "}}") + " = '{" + l_Index + "}'";
                            l_Index++;
                            l_Vals.Add(f);
                        }
                    }

                    l_Champs = l_Champs.Substring(5);

                    // The update sets every field, key columns included, on the rows matching the
                    // key condition.
                    InstructionUpdateWithCondition l_Update = new InstructionUpdateWithCondition(_Table, Fields.ToArray(), l_Champs, l_Vals.ToArray());

                    l_Update.NewIdReplicateur();
                    l_Update._WriteSql(Operation, Version, NoReturns);
                }
            }

            // Added in every path, whether the insert, the update or neither ran.
            NoReturns.Add(loc_r);
        }

        /// <summary>
        /// Lower-cases the name and doubles embedded double quotes, so No_Plan becomes "no_plan".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>
    /// Field whose XML value may contain registered tags; before the value is written, each such
    /// tag's content is rebuilt by its handler.
    /// </summary>
    [Serializable]
    public class RefXMLField : Field
    {
        /// <summary>
        /// Receives the serialized tag and returns XML whose text between its first '&gt;' and last
        /// '&lt;' becomes the tag's new inner XML.
        /// </summary>
        public delegate string SearchHandler(RefXMLField Field, RepEnvironment Environment, DbConnection SqlConnection, string BaliseContains);

        /// <summary>
        /// Table name to a map from vno_interne to rno_interne, loaded from mappage on first use by
        /// this instance.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> _Mappage;

        /// <summary>
        /// Shared by all instances: tag name to handler, filled by Register, with filters added by
        /// the static constructor.
        /// </summary>
        private static readonly Dictionary<string, SearchHandler> _LocateXMLField = new Dictionary<string, SearchHandler>();

        /// <summary>
        /// Reads every mappage row; a repeated nomtable and vno_interne pair keeps the last
        /// rno_interne read.
        /// </summary>
        private void LoadMappageTable(RepEnvironment Environment, DbConnection SqlConnection)
        {
            Environment.Logs.Log(LogLevel.LogLevel_Debug, "Chargement de la table de mappage pour résolution RefXMLField");

            DbCommand l_Query = SqlConnection.CreateCommand();
            l_Query.CommandText = "SELECT nomtable, vno_interne, rno_interne FROM mappage";

            IDataReader rd = null;
            try
            {
                rd = new DataZalvaren(l_Query.ExecuteReader());
                // Assigned before the rows are read, so a failure partway leaves a partial map
                // that later lookups do not reload.
                _Mappage = new Dictionary<string, Dictionary<string, string>>();

                while (rd.Read())
                {
                    string t = rd.GetString(0);
                    if (!_Mappage.ContainsKey(t))
                        _Mappage.Add(t, new Dictionary<string, string>());

                    var d = _Mappage[t];

                    string vno = rd.GetString(1);

                    if (!d.ContainsKey(vno))
                        d.Add(vno, rd.GetString(2));
                    else
                        d[vno] = rd.GetString(2);
                }
            }
            catch (Exception Exp)
            {
                throw new UEG_Exception(Exp, Java.UCLCode.UCLN_RefXMLField_0, l_Query.CommandText);
            }
            finally
            {
                // The reader is closed whether loading succeeded or failed.
                if (rd != null)
                    rd.Close();
                rd = null;
            }
        }

        public bool TableHasMappage(RepEnvironment Environment, DbConnection SqlConnection, string Table)
        {
            if (_Mappage == null)
                LoadMappageTable(Environment, SqlConnection);
            return _Mappage.ContainsKey(Table);
        }

        /// <summary>
        /// Unknown tables or numbers map to themselves; an XmlNo of 12 with no row returns 12.
        /// </summary>
        public string GetLocalNo(RepEnvironment Environment, DbConnection SqlConnection, string Table, string XmlNo)
        {
            if (_Mappage == null)
                LoadMappageTable(Environment, SqlConnection);

            if (!_Mappage.ContainsKey(Table))
                return XmlNo;

            if (!_Mappage[Table].ContainsKey(XmlNo))
                return XmlNo;

            return _Mappage[Table][XmlNo];
        }

        /// <summary>
        /// A tag name can be registered once; a second registration throws.
        /// </summary>
        public static void Register(string Balise, SearchHandler Handler)
        {
            string key = Balise;
            if (_LocateXMLField.ContainsKey(key))
                throw new Exception(LoadPack.StringFormat("La balise {0} est déjà enregistré pour un traitement RefXMLField !", Balise));
            _LocateXMLField.Add(key, Handler);
        }

        static RefXMLField()
        {
            Register("filters", DoFiltersMappage);
        }

        public RefXMLField()
        {
        }

        public RefXMLField(string champ, string value) : base(champ, value)
        {
        }

        /// <summary>
        /// Text scan for any registered tag, raw or entity-escaped, followed by a space or '&gt;';
        /// null and "%nil%" never match.
        /// </summary>
        private bool HasXmlFieldCXMLMap()
        {
            if (Value != null && Value != "%nil%")
            {
                foreach (string key in _LocateXMLField.Keys)
                {
                     if (Value.Contains("<" + key + " ") || Value.Contains("<" + key + ">") || Value.Contains("&lt;" + key + " ") || Value.Contains("&lt;" + key + "&gt;"))
                         return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rewrites Value in place before the base conversion, so later reads of Value see the
        /// mapped XML; XML that fails to parse is left unchanged.
        /// </summary>
        public override string SafeValue(RepEnvironment Environment, DbConnection SqlConnection, bool Affectation)
        {
            if (HasXmlFieldCXMLMap() && Value != null && Value != "" && Value != "%nil%")
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    doc.LoadXml(Value);
                }
                catch
                {
                    doc = null;
                }

                if (doc != null)
                {
                    var s = 0;
                    foreach (var kp in _LocateXMLField)
                    {
                        // A handler registered as quarantine is never applied here.
                        if (kp.Key == "quarantine")
                            continue;

                        if (Value.Contains("<" + kp.Key + " ") || Value.Contains("<" + kp.Key + ">") || Value.Contains("&lt;" + kp.Key + " ") || Value.Contains("&lt;" + kp.Key + "&gt;"))
                        {
                            ReplaceXmlNode(Environment, SqlConnection, kp.Key, kp.Value, doc);
                            s++;
                        }
                    }
                    // Value is replaced only when at least one tag matched.
                    if (s > 0)
                        Value = doc.OuterXml;
                }
            }

            return base.SafeValue(Environment, SqlConnection, Affectation);
        }

        /// <summary>
        /// Walks the tree depth first; a matching element gets new content and its children are not
        /// visited. Leaf text holding the tag, which InnerText shows unescaped, is parsed as its
        /// own document, processed and stored back as text; text that fails to parse stays as it
        /// was.
        /// </summary>
        private void ReplaceXmlNode(RepEnvironment Environment, DbConnection SqlConnection, string BaliseName, SearchHandler Handler, XmlNode node)
        {
            if (node.LocalName == BaliseName)
            {
                string r = Handler(this, Environment, SqlConnection, node.OuterXml);
                // Example: for a handler result of <filters a="1"><f/></filters>, fs is the first
                // '>' and ls is the '<' of the closing tag, so <f/> becomes the inner XML. A
                // self-closed <filters/> puts ls before fs and leaves the node unchanged.
                int fs = r.IndexOf('>');
                int ls = r.LastIndexOf('<');
                if (fs < 0 || ls < 0)
                    throw new Exception(LoadResources.LoadPack.Translate("Erreur de format XML !"));
                if (ls > fs)
                    node.InnerXml = r.Substring(fs + 1, ls - fs - 1);
            }
            else if (node.HasChildNodes)
            {
                foreach (XmlNode xn in node.ChildNodes)
                    ReplaceXmlNode(Environment, SqlConnection, BaliseName, Handler, xn);
            }
            else
            {
                string txt = node.InnerText;
                if (txt.Contains("<" + BaliseName + " ") || txt.Contains("<" + BaliseName + ">"))
                {
                    try
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(txt);
                        ReplaceXmlNode(Environment, SqlConnection, BaliseName, Handler, doc);
                        node.InnerText = doc.OuterXml;
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// For each raw filter whose component names a mapping table present in mappage, renames
        /// its data keys from mapped numbers to local ones; a key whose local number is already
        /// present is left alone.
        /// </summary>
        private static void DoFiltersMappage(RefXMLField Field, RepEnvironment Environment, DbConnection SqlConnection, FilterComponent Filter)
        {
            foreach (var kp in Filter.RAWFilter)
            {
                var fdata = kp.Value;
                string mt = "";
                if (Filter.Contains(kp.Key))
                    mt = Filter[kp.Key].Category.ExtractInfos.MappageTable;

                if (mt != "" && Field.TableHasMappage(Environment, SqlConnection, mt))
                {
                    // Renames are gathered first and applied afterwards, so every lookup above
                    // sees the original keys.
                    Dictionary<string, string> to_replace = new Dictionary<string, string>();
                    foreach (var kkp in fdata.Datas)
                    {
                        string ntc = Field.GetLocalNo(Environment, SqlConnection, mt, kkp.Key);
                        if (ntc != kkp.Key && !fdata.Datas.ContainsKey(ntc))
                            to_replace.Add(kkp.Key, ntc);
                    }
                    foreach (var replacement in to_replace)
                    {
                        // Copies the value under the local key, then removes the old key; key 7
                        // mapped to 31 ends with only 31, holding 7's mode.
                        fdata.Datas.AddOrUpdate(replacement.Value, fdata.Datas[replacement.Key], (ki, o) => { return fdata.Datas[replacement.Key]; });
                        Filters.Extractor.Filter.FilterMode ps;
                        fdata.Datas.TryRemove(replacement.Key, out ps);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the filters tag: loads the XML into a fresh filter component, maps keys on
        /// it and on each sub-component, then returns XMLFilter after Invalidate.
        /// </summary>
        private static string DoFiltersMappage(RefXMLField Field, RepEnvironment Environment, DbConnection SqlConnection, string BaliseContains)
        {
            FilterComponent fo = (FilterComponent)new UserFilterComponent(new SqlDirectConnection(Environment.Daemon.SqlPool, SqlConnection), Environment.UserParams);
            fo.ControlInterphace = false;
            fo.ActiveHaving = true;
            fo.RegisterAllFilters();
            fo.XMLFilter = BaliseContains;

            DoFiltersMappage(Field, Environment, SqlConnection, fo);

            foreach (var kp in fo.GetFilterComponentsList())
            {
                DoFiltersMappage(Field, Environment, SqlConnection, kp);
            }

            fo.Invalidate();

            // Cuts anything before the root tag, so the first '>' that ReplaceXmlNode finds closes
            // the filters tag; without the tag the whole text is returned.
            int sds = fo.XMLFilter.IndexOf("<filters");
            if (sds < 0)
                return fo.XMLFilter;
            return fo.XMLFilter.Substring(sds);
        }

    }
}
