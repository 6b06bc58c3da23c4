/*
 * Adds the quantities and purchase amounts of a movement into the matching detplan rows of the
 * active purchase plans. _WriteSql completes the fields with the model's classification and loads
 * the active plans, their translated filters and their collection date ranges once per operation
 * space. For each plan of the same collection, it then checks that an article of this store
 * matches both the plan filter and that classification. For each plan that passes, _Enregistrement
 * updates or inserts one detplan row per size, or a single row when the plan lacks the Couleur
 * flag. The plan cache and the _Plan flag live on _Operation._EspaceOperation and are shared by
 * the instructions of that operation.
 */
using RepCommon;
using RepGestionSQL;
using System;
using Filters;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using LoadResources;
using logger;
using Npgsql;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Built on table entplan. TMvt chooses the detplan columns that receive the amounts: Cde goes
    /// to qterestcde and parestcde, while Mvt and Tra go to qteencours and paencours.
    /// </summary>
    public class InstPlantAchat : InstructionIU
    {

        /// <summary>
        /// One size line of the movement, whose Qte and PA are added to the plan. No_LibTaille is
        /// the size number as received, and No_LibTailleMapp is its mapped number used in detplan
        /// conditions and inserts. An empty No_LibTaille means the line carries no size.
        /// </summary>
        public class NiveauTaille
        {
            public int Qte = 0;
            public decimal PA = 0;
            public string No_LibTaille = "";
            public string No_LibTailleMapp = "";
        }
        /// <summary>
        /// Type de mouvement
        /// </summary>
        public enum TypeMouvement { Cde, Mvt, Tra }

        /// <summary>
        /// Set once the sizes in _NTailles have been mapped, so the mapping is done once even when
        /// several plans need it.
        /// </summary>
        private bool _MappTaille;

        /// <summary>
        /// The constructors store the caller's list itself, and the mapping step writes
        /// No_LibTailleMapp into its elements.
        /// </summary>
        private List<NiveauTaille> _NTailles = new List<NiveauTaille>();

        /// <summary>
        /// Type de mouvement
        /// </summary>
        private TypeMouvement _TMvt;
        /// <summary>
        /// Type de mouvement
        /// </summary>
        public TypeMouvement TMvt
        {
            get { return _TMvt; }
            set { _TMvt = value; }
        }
        /// <summary>
        /// Level of sizes
        /// </summary>
        public List<NiveauTaille> NTailles => _NTailles;
        /// <summary>
        /// Constructeur
        /// </summary>
        public InstPlantAchat() { }
        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="Field">champs</param>
        /// <param name="NTaille">niveau de taille</param>
        /// <param name="TMvt">type de mouvement</param>
        public InstPlantAchat(Field[] Field, List<NiveauTaille> NTaille, TypeMouvement TMvt)
            : base("entplan", Field)
        {
            _NTailles = NTaille;
            _TMvt = TMvt;
        }
        public InstPlantAchat(Fields Fields, List<NiveauTaille> NTaille, TypeMouvement TMvt)
            : base("entplan", Fields)
        {
            _NTailles = NTaille;
            _TMvt = TMvt;
        }
        /// <summary>
        /// query
        /// </summary>
        /// <returns></returns>
        protected internal override string _SqlQuery() { return ""; }
        /// <summary>
        /// Cached description of one active plan: its entplan key, its detail level flags, the SQL
        /// translated from its filter XML and its collection.
        /// </summary>
        internal class _InfoPlan
        {
            public ElementDeSaisie NiveauDetail = 0;
            public string No_EntPlan = "";
            public string SQLFiltrer = "";
            public string No_Collection = "";
        }

        /// <summary>
        /// Ecriture de instruction
        /// </summary>
        /// <param name="Operation">opération</param>
        /// <param name="Version">version</param>
        /// <param name="NoReturns">pas de retour</param>
		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn SqlReturn = new NoReturn(this, Table);
            _ChangeNumeroKey();

            Filters.UserFilterComponent Filter;

            // The filter is given a FROM clause with the aliases m, c and a, which are the aliases
            // the article lookup below uses, so each plan's translated SQL can be inserted there
            // unchanged.
            Filter = new UserFilterComponent(new RepGestionSQL.SqlDirectConnection(Operation._Environment.Daemon.SqlPool, Operation._SqlConnection), Operation._Environment.UserParams, "");
            Filter.FilterQuery("FROM modele AS m, critmod AS c, article AS a");
            using (DbCommand Com = this._Operation._SqlConnection.CreateCommand())
            {
            //Vérification si il y a une collection associé au bon
            if (TypeInstruction == TypeInstruction.Insert || TypeInstruction == TypeInstruction.Master)
            {
                // Only inserts and masters read the twelve classification values from the critmod
                // row and add them to _Fields. Other types rely on the values already present,
                // since the article condition below reads them.
                Com.CommandText = $"SELECT c.no_niveau1, c.no_niveau2, c.no_niveau3, c.no_niveau4, m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_marque, m.no_sous_famille, f.no_famille, f.no_rayon FROM critmod AS c LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = m.no_sous_famille) LEFT JOIN famille AS f ON(f.no_famille = sf.no_famille) WHERE c.no_critmod = '{this._Fields.ValeurChamp("no_critmod")}'";
                IDataReader Reader = null;
                {
                    try
                    {
                        Reader = new DataZalvaren(Com.ExecuteReader());

                        // With no critmod row the method returns at once: the using block disposes
                        // the command, nothing is added to NoReturns and the type is left
                        // unchanged.
                        if (!Reader.Read()) return;

                        _Fields.Add(new Field("no_niveau1", Reader.GetString(0)));
                        _Fields.Add(new Field("no_niveau2", Reader.GetString(1)));
                        _Fields.Add(new Field("no_niveau3", Reader.GetString(2)));
                        _Fields.Add(new Field("no_niveau4", Reader.GetString(3)));
                        _Fields.Add(new Field("no_categorie1", Reader.GetString(4)));
                        _Fields.Add(new Field("no_categorie2", Reader.GetString(5)));
                        _Fields.Add(new Field("no_categorie3", Reader.GetString(6)));
                        _Fields.Add(new Field("no_categorie4", Reader.GetString(7)));
                        _Fields.Add(new Field("no_marque", Reader.GetString(8)));
                        _Fields.Add(new Field("no_sous_famille", Reader.GetString(9)));
                        _Fields.Add(new Field("no_famille", Reader.GetString(10)));
                        _Fields.Add(new Field("no_rayon", Reader.GetString(11)));
                    }
                    catch (Exception IdError)
                    {
                        throw new UEG_Exception(IdError, 16777314, LoadPack.Translate("Lecture des plans"));
                    }
                    finally
                    {
                        if (Reader != null) Reader.Close();
                        Reader = null;
                    }
                }
            }
            //Chargement des plans si ils ne le sont pas encore
            if (!_Operation._EspaceOperation._Plan)
            {
                // Plans are loaded only while _Plan is false, that is, by the first instruction of
                // the operation space; later ones reuse _InfoPlans and _ListCollection.
                if (_Operation._EspaceOperation._InfoPlans == null) _Operation._EspaceOperation._InfoPlans = new List<_InfoPlan>();
                if (_Operation._EspaceOperation._ListCollection == null) _Operation._EspaceOperation._ListCollection = new List<string>();
                // Only entplan rows with maj = 2 that are not in quarantine count as active plans.
                Com.CommandText = string.Format("SELECT no_entplan, filtrexml, niveaudetail, no_collection FROM entplan WHERE maj = 2 AND quarantaine = 0",
                    this.Fields.ValeurChamp("no_entplan"));                 
                IDataReader Reader = null;
                {
                    try
                    {
                        Reader = new DataZalvaren(Com.ExecuteReader());

                        while(Reader.Read())
                        {
                            _InfoPlan NInfo = new _InfoPlan();
                            NInfo.No_EntPlan = Reader.GetString(0);
                            // Each plan's XML is set on the shared filter and its SQL is read back
                            // at once, before the next row reuses the filter.
                            Filter.XMLFilter = Reader.GetString(1);
                            NInfo.SQLFiltrer = Filter.SQLFilter;
                            NInfo.NiveauDetail = (ElementDeSaisie)Reader.GetInt32(2);
                            NInfo.No_Collection = Reader.GetString(3);

                            _Operation._EspaceOperation._InfoPlans.Add(NInfo);
                            // Each collection is kept once, for the IN list built below.
                            if(_Operation._EspaceOperation._ListCollection.IndexOf(NInfo.No_Collection) < 0)
                            {
                                _Operation._EspaceOperation._ListCollection.Add(NInfo.No_Collection);
                            }
                        }
                    }
                    catch (Exception IdError)
                    {
                        throw new UEG_Exception(IdError, 16777314, LoadPack.Translate("Lecture des plans"));
                    }
                    finally
                    {
                        if (Reader != null) Reader.Close();
                        Reader = null;
                    }
                }
            }

            //Si les plans sont bien trouvé, on continue
            if (_Operation._EspaceOperation._InfoPlans.Count > 0)
            {
                // Children are written before the plan loop, which appends new detplan inserts to
                // Instructions. Those inserts are written inside _Enregistrement and are not
                // written a second time here.
                if (Instructions.Count > 0)
                {
                    foreach (Instruction Inst in Instructions)
                        Inst._WriteSql(Operation, Version, NoReturns);
                }
                if (Operation._EspaceOperation._DicCollection == null) Operation._EspaceOperation._DicCollection = new Dictionary<string, DateTime[]>();
                if (!_Operation._EspaceOperation._Plan)
                {
                    // For each collection the range starts at its date_debut and ends at the
                    // earliest later date_debut of any collection.
                    Com.CommandText = $"SELECT DISTINCT c.no_collection, c.date_debut, (SELECT MIN(c1.date_debut) FROM collection AS c1 WHERE c1.date_debut > c.date_debut) FROM collection AS c WHERE no_collection IN({StringSQL.GenerationIN(_Operation._EspaceOperation._ListCollection)})";
                    IDataReader Reader = null;
                    {
                        try
                        {
                            Reader = new DataZalvaren(Com.ExecuteReader());

                            while(Reader.Read())
                            {
                                // A missing or minimum next start becomes DateTime.MaxValue, which
                                // leaves the latest collection open-ended.
                                _Operation._EspaceOperation._DicCollection.Add(Reader.GetString(0), new DateTime[] { Reader.GetDateTime(1), (Reader.IsDBNull(2) || Reader.GetDateTime(2) == DateTime.MinValue) ? DateTime.MaxValue : Reader.GetDateTime(2) });
                            }
                        }
                        catch (Exception IdError)
                        {
                            throw new UEG_Exception(IdError, 16777314, LoadPack.Translate("Lecture des plans"));
                        }
                        finally
                        {
                            if (Reader != null) Reader.Close();
                            Reader = null;
                        }
                    }
                }
                // From here on the cache is complete, so later instructions skip both loads. The
                // else branch below also sets the flag when no plan exists, so entplan is not
                // queried again.
                _Operation._EspaceOperation._Plan = true;
                // Only plans of this instruction's collection whose range was loaded are
                // considered. A transfer also needs the Transfert flag in the plan's detail level.
                foreach (_InfoPlan IPlan in _Operation._EspaceOperation._InfoPlans)
                {
                    //Verification si le plan est rattaché à une collection ?
                    if (this.Fields.ValeurChamp("no_collection") == IPlan.No_Collection && _Operation._EspaceOperation._DicCollection.ContainsKey(IPlan.No_Collection))
                    {
                        //Vérification si le bon de transfer est compatible avec le niveau de détail du plan
                        if (_TMvt != TypeMouvement.Tra || (IPlan.NiveauDetail & ElementDeSaisie.Transfert) == ElementDeSaisie.Transfert)
                        {                 
                            // Orders skip the date test. Other movements must fall in the
                            // half-open range [start, next start); a movement dated exactly on the
                            // next start belongs to the next collection and is skipped here.
                            if (_TMvt != TypeMouvement.Cde)
                            {
                                DateTime DateBon = StringSQL.FromSQLDateTime(this.Fields.ValeurChamp("date"));
                                if(DateBon < _Operation._EspaceOperation._DicCollection[IPlan.No_Collection][0] || DateBon >= _Operation._EspaceOperation._DicCollection[IPlan.No_Collection][1])
                                    continue;
                            }

                            // Placeholders 0 to 12 pair in order with this instruction's
                            // no_magasin, no_marque, no_sous_famille, no_categorie1 to 4,
                            // no_niveau1 to 4, no_famille and no_rayon values.
                            string SQLWhere = string.Format("a.no_magasin = '{0}' AND m.no_marque = '{1}' AND m.no_sous_famille = '{2}' AND m.no_categorie1 = '{3}' AND m.no_categorie2 = '{4}' AND m.no_categorie3 = '{5}' AND m.no_categorie4 = '{6}' AND c.no_niveau1 = '{7}' AND c.no_niveau2 = '{8}' AND c.no_niveau3 = '{9}' AND c.no_niveau4 = '{10}' AND f.no_famille = '{11}' AND f.no_rayon = '{12}'",
                                this.Fields.ValeurChamp("no_magasin"), this.Fields.ValeurChamp("no_marque"), this.Fields.ValeurChamp("no_sous_famille"), this.Fields.ValeurChamp("no_categorie1"), this.Fields.ValeurChamp("no_categorie2"), this.Fields.ValeurChamp("no_categorie3"),
                                this.Fields.ValeurChamp("no_categorie4"), this.Fields.ValeurChamp("no_niveau1"), this.Fields.ValeurChamp("no_niveau2"), this.Fields.ValeurChamp("no_niveau3"), this.Fields.ValeurChamp("no_niveau4"), this.Fields.ValeurChamp("no_famille"),
                                this.Fields.ValeurChamp("no_rayon")
                            );

                            string SQLFrom = "";

                            // Only Npgsql connections are handled, because the query uses LIMIT;
                            // any other connection throws TypeBaseNonSupporter. An empty plan
                            // filter becomes true, so the WHERE stays valid.
                            if (Operation._SqlConnection is NpgsqlConnection)
                                SQLFrom = String.Format("SELECT no_article FROM article AS a LEFT JOIN critmod AS c ON(c.no_critmod = a.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) LEFT JOIN sous_famille AS sf ON(sf.no_sous_famille = m.no_sous_famille) LEFT JOIN famille AS f ON(f.no_famille = sf.no_famille) WHERE {1} AND {0} LIMIT 1",
                                IPlan.SQLFiltrer == "" ? "true" : IPlan.SQLFiltrer, SQLWhere);
                            else
                                throw new TypeBaseNonSupporter();


                            Com.CommandText = SQLFrom;
                            // ExecuteScalar yields null or DBNull when no article matches, and in
                            // that case the plan is left untouched.
                            object Value = Com.ExecuteScalar();

                            if (Value != null && Value != DBNull.Value)
                            {
                                string Condition = String.Format("no_entplan = '{0}'", IPlan.No_EntPlan);
                                // The condition gets one column for each detail flag set on the
                                // plan, except Aucun and Couleur. TagNInterne.Return gives the
                                // column name, and this instruction supplies the value.
                                foreach (ElementDeSaisie Element in Enum.GetValues(typeof(ElementDeSaisie)))
                                {
                                    if (Element != ElementDeSaisie.Aucun && (IPlan.NiveauDetail & Element) != ElementDeSaisie.Aucun && Element != ElementDeSaisie.Couleur)
                                    {
                                        string NInterne = TagNInterne.Return(IPlan.NiveauDetail & Element);
                                        Condition += String.Format(" AND {0} = '{1}'", NInterne, this.Fields.ValeurChamp(NInterne));
                                    }
                                }
                                // Without the Couleur flag all sizes are merged into one line with
                                // no size number. Example: Qte 2 with PA 10.00 and Qte 3 with PA
                                // 15.00 become Qte 5 with PA 25.00, matched on the plan condition
                                // alone.
                                if ((IPlan.NiveauDetail & ElementDeSaisie.Couleur) == ElementDeSaisie.Aucun)
                                {
                                    int Qte = 0;
                                    decimal PA = 0;

                                    foreach (NiveauTaille Taille in _NTailles)
                                    {
                                        Qte += Taille.Qte;
                                        PA += Taille.PA;
                                    }

                                    NiveauTaille NTaille = new NiveauTaille();
                                    NTaille.PA = PA;
                                    NTaille.Qte = Qte;

                                    List<NiveauTaille> ListNTailles = new List<NiveauTaille>();
                                    ListNTailles.Add(NTaille);
                                    _Enregistrement(ListNTailles, Condition, IPlan);
                                }
                                else
                                {
                                    // With the Couleur flag the size numbers are mapped once, and
                                    // then each size is written under its own condition.
                                    if (!_MappTaille)
                                    {
                                        foreach (NiveauTaille Taille in _NTailles)
                                        {
                                            Taille.No_LibTailleMapp = _ReturnRNoInterne("no_libtaille", Taille.No_LibTaille, "libtaille");
                                        }
                                        _MappTaille = true;
                                    }
                                    _Enregistrement(_NTailles, Condition, IPlan);
                                }
                            }
                        }
                    }
                }
            }
            else _Operation._EspaceOperation._Plan = true;
            }

            TypeInstruction = TypeInstruction.Update;
            NoReturns.Add(SqlReturn);
        }
        /// <summary>
		/// Engregistrement dans la base de données
        /// </summary>
        private void _Enregistrement(List<NiveauTaille> List, string Condition,_InfoPlan InfoPlan)
        {
            // Applies each size line to detplan: its amounts are added to the matching row, or a
            // new row is inserted when none matches. Returns of those inserts are gathered in this
            // local list.
            NoReturns SqlRetours = new NoReturns();
            string SqlSelect = "";
            
            foreach (NiveauTaille Taille in List)
            {
                // A size line adds a no_libtaille test using the mapped number, and a line without
                // a size uses the plan condition alone.
                if (Taille.No_LibTaille != "")
                {
                    SqlSelect = Condition + String.Format(" AND no_libtaille = '{0}'", Taille.No_LibTailleMapp);
                }
                else
                {
                    SqlSelect = Condition;
                }

                using (DbCommand Com = _Operation._SqlConnection.CreateCommand())
                {
                string Sql = "";
                // Amounts are added to the stored values rather than replacing them, so each call
                // counts the movement again.
                if (_TMvt == TypeMouvement.Cde)
                {
                    Sql = String.Format("UPDATE detplan SET qterestcde = qterestcde + {0}, parestcde = parestcde + {1} WHERE {2}",
                        Taille.Qte, StringSQL.FormatSQLDecimal(Taille.PA), SqlSelect);
                }
                else
                {
                    Sql = String.Format("UPDATE detplan SET qteencours = qteencours + {0}, paencours = paencours + {1} WHERE {2}",
                        Taille.Qte, StringSQL.FormatSQLDecimal(Taille.PA), SqlSelect);
                }

                Com.CommandText = Sql;
                int Rtn = Com.ExecuteNonQuery();

                // The condition must match at most one detplan row; several matches stop the write
                // with an exception.
                if (Rtn > 1)
                    throw new UEG_Exception(16777314, LoadPack.Translate("Ecriture de plan multiple"));

                // No row matched, so a detplan row is inserted with the plan key, the same detail
                // columns and size as the condition, and the amounts as starting values.
                if (Rtn == 0)
                {
                    //On ajoute
                    Fields FieldRegle = new Fields();

                    FieldRegle.Add(new Field("no_entplan", InfoPlan.No_EntPlan));
                    foreach (ElementDeSaisie Element in Enum.GetValues(typeof(ElementDeSaisie)))
                    {
                        if (Element != ElementDeSaisie.Aucun && (InfoPlan.NiveauDetail & Element) != ElementDeSaisie.Aucun && Element != ElementDeSaisie.Couleur)
                        {
                            string NInterne = TagNInterne.Return(InfoPlan.NiveauDetail & Element);
                            FieldRegle.Add(new Field(NInterne, this.Fields.ValeurChamp(NInterne)));
                        }
                    }

                    if (Taille.No_LibTaille != "")
                    {
                        FieldRegle.Add(new Field("no_libtaille", Taille.No_LibTailleMapp));
                    }

                    Field Qte = null, PA = null;

                    if (_TMvt == TypeMouvement.Cde)
                    {
                        Qte = new Field("qterestcde", Taille.Qte);
                        PA = new Field("parestcde", Taille.PA);
                    }
                    else
                    {
                        Qte = new Field("qteencours", Taille.Qte);
                        PA = new Field("paencours", Taille.PA);
                    }

                    FieldRegle.Add(Qte);
                    FieldRegle.Add(PA);

                    InstructionInsert Data = new InstructionInsert("detplan", FieldRegle.ToArray());
                    // The insert gets a new replicator identifier, is written at once with version
                    // 1 and is then kept in Instructions.
                    Data.NewIdReplicateur();
                    Data._WriteSql(this._Operation, 1, SqlRetours);
                    FieldRegle.Remove(Qte);
                    FieldRegle.Remove(PA);
                    this.Instructions.Add(Data);
                }
                }
            }
        }

        /// <summary>
        /// Retourne vrai si le mouvement est un achat
        /// </summary>
        /// <param name="Type">type de dumouvement</param>
        /// <returns></returns>
        public static bool GetTypeMvt(TypeMvt Type)
        {
            // Accepts type values below 256 except 128, 131, 132 and 137, and SqlTypeMvt must keep
            // the same list. Example: 130 gives true, 131 gives false and 300 gives false.
            if ((int)Type < 256 && (int)Type != 132 && (int)Type != 128 && (int)Type != 131 && (int)Type != 137)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Retourne le sql complet
        /// </summary>
        /// <param name="Alias">l'alias de la table</param>
        /// <returns></returns>
        public static string SqlTypeMvt(string Alias)
        {
            // Expresses the same rule as GetTypeMvt in SQL on the flag_type column of the given
            // alias. Example: alias e gives "e.flag_type < 256 AND e.flag_type <> 132 AND ...".
            return String.Format("{0}.flag_type < {1} AND {0}.flag_type <> {2} AND {0}.flag_type <> {3} AND {0}.flag_type <> {4} AND {0}.flag_type <> {5}", Alias, 256, 132, 128, 131, 137);
        }
    }
}
