/*
 * Publishes a critmod to a site by making sure the site has rows for the critmod's model hierarchy
 * before the critmod itself is written. As Master it reads the brand, model, categories and themes
 * of the critmod and checks which si_ rows already exist for the site. It then queues inserts in
 * InstrsParent for the missing model, brand, categories 1 to 4 and themes that no instruction of
 * the operation already creates. The queued inserts are written first, then base._WriteSql writes
 * the critmod instruction itself. Both query passes share one _Data object through
 * ContextReturnData, which the two handlers fill in.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Text;
using TemplateObjet;
using TemplateObjet.API;
using System.Xml.Serialization;
using logger;

using LoadResources;
using RepCommon;
using RepGestionSQL;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction de publication de critmod. il doit y avoir une instruction parente qui contient le no_critmod et le no_si_site
    /// </summary>
    public class InstPublishCritmod : InstInsertToUpdateMagic
    {
        

        /// <summary>
        /// The parent inserts are serialized with the instruction, so a copy written later as
        /// Replicateur replays the same inserts without querying again.
        /// </summary>
        [XmlArray("Insp"), XmlArrayItem("Inp")]
        public Instructions InstrsParent { get { return _InstrsParent; } }


        Instructions _InstrsParent = new Instructions();

        public InstPublishCritmod()
            : base()
        { }

        /// <summary>
        /// Sets the table and fields directly rather than through a base constructor; the array's
        /// fields are added to a new Fields collection.
        /// </summary>
        public InstPublishCritmod(string table, Field[] fields)
        {
            this._Table = table;
            this._Fields = new Fields();
            _Fields.Add(fields);
        }


        /// <summary>
        /// The given Fields object is kept as is, not copied.
        /// </summary>
        public InstPublishCritmod(string table, Fields fields)
        {
            this._Table = table;
            this._Fields = fields;
        }


        /// <summary>
        /// Doubles single quotes so a value fits inside a quoted SQL literal; null is returned
        /// unchanged.
        /// </summary>
        static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// Searches the whole instruction tree of the operation, starting from its top-level list.
        /// </summary>
        bool OpNotHave(Operation operation, string table, string no_si_site, string no_table)
        {
            return OpNotHave(operation, operation.Instructions, table, no_si_site, no_table);
        }


        /// <summary>
        /// Depth-first search that returns false as soon as any InstructionIU on si_&lt;table&gt;
        /// has the same no_si_site and no_&lt;table&gt;, with magic numbers resolved through the
        /// operation. Example: table "theme" with number T1 looks for an si_theme instruction whose
        /// no_theme is T1. Nested instructions are searched too, so an insert queued deep inside
        /// another instruction still counts.
        /// </summary>
        bool OpNotHave(Operation op, Instructions instrs, string table, string no_si_site, string no_table)
        {
            foreach (Instruction i in instrs)
            {
                InstructionIU iu = i as InstructionIU;
                if(iu != null)
                    if (iu.Table == "si_" + table &&
                        iu.Fields.ValeurChampWithMagicMap(op, "no_si_site") == no_si_site
                        &&  iu.Fields.ValeurChampWithMagicMap(op, "no_" + table) == no_table)
                        return false;

                if (i.Instructions != null)
                    if (!OpNotHave(op, i.Instructions, table, no_si_site, no_table))
                        return false;
            }

            return true;
                    
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            
            // The hierarchy lookup and the queuing of parent inserts happen only on Master. On any
            // other type, only the stored InstrsParent is written.
            if (TypeInstruction == TypeInstruction.Master)
            {
                string no_critmod = _Fields.ValeurChampWithMagicMap(Operation, "no_critmod");
                string no_si_site = _Fields.ValeurChampWithMagicMap(Operation, "no_si_site");

                // Both numbers are required, and they are read with magic mapping because every
                // query below filters on them.
                if (no_critmod == null || no_critmod == "") throw new ArgumentException(LoadResources.LoadPack.Translate("Le numéro de critère n'est pas renseigné !"), "no_critmod");
                if (no_si_site == null || no_si_site == "") throw new ArgumentException(LoadResources.LoadPack.Translate("Le numéro de site n'est pas renseigné !"), "no_si_site");

                //on récupère les hiérarchie
                List<SQLQuery> queries = new List<SQLQuery>();
                // Query UID 0 returns the hierarchy numbers in the column order
                // readInfos_DatasTraitment reads them. UID 1 returns the model's themes, and the
                // handler treats any UID other than 0 as the theme query.
                queries.Add(new SQLQuery(0, "SELECT m.no_marque, f.no_rayon,rfs.no_famille,m.no_sous_famille, m.no_modele, m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4 " +
                            "FROM critmod AS c\r\n" +
                            "LEFT JOIN modele as m ON (m.no_modele = c.no_modele) " +
                            "LEFT JOIN sous_famille AS rfs ON (rfs.no_sous_famille = m.no_sous_famille) " +
                            "LEFT JOIN famille AS f ON (f.no_famille = rfs.no_famille)\r\n" +
                            "WHERE c.no_critmod = '" + SqlText(no_critmod) + "'"));
                queries.Add(new SQLQuery(1, "SELECT mt.no_theme FROM critmod AS c LEFT JOIN thememodele AS mt ON (mt.no_modele = c.no_modele) WHERE c.no_critmod = '" + SqlText(no_critmod) + "'"));
                SQLDirectReader readInfos = new SQLDirectReader(Operation._SqlConnection, queries.ToArray());

                readInfos.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(readInfos_DatasTraitment);
                _Data pData = new _Data();
                readInfos.ContextReturnData = pData;
                // pData is filled by readInfos_DatasTraitment through ContextReturnData before it
                // is read below.
                readInfos.Execute(Operation._OperationProgressTraitment, new object[] { });

                string themescond = "";
                // When the model has no theme, the filter is dropped and the theme query returns
                // every theme of the site. This has no effect, because no_themes_to_create is then
                // empty.
                if (pData.no_themes.Count > 0)
                    themescond = string.Format("AND no_theme IN ({0})", StringSQL.GenerationIN(pData.no_themes));

                //on vas vérifier si ces infos existe bien dans le site
                queries = new List<SQLQuery>();
                // Each query's UID is the TagOperation value that verifyExists_DatasTraitment
                // switches on, and a query returning any row means the site already has that
                // entry. Rayon and famille get no query here, so their flags stay true and are not
                // used below.
                queries.Add(new SQLQuery((int)TagOperation.Sous_famille, string.Format("SELECT no_si_sous_famille FROM si_sous_famille WHERE no_si_site = '{0}' AND no_sous_famille = '{1}'", SqlText(no_si_site), SqlText(pData.no_sous_famille))));
                queries.Add(new SQLQuery((int)TagOperation.Marque, string.Format("SELECT no_si_marque FROM si_marque WHERE no_si_site = '{0}' AND no_marque = '{1}'", SqlText(no_si_site), SqlText(pData.no_marque))));
                queries.Add(new SQLQuery((int)TagOperation.Modele, string.Format("SELECT no_si_modele FROM si_modele WHERE no_si_site = '{0}' AND no_modele = '{1}'", SqlText(no_si_site), SqlText(pData.no_modele))));
                queries.Add(new SQLQuery((int)TagOperation.Categorie1, string.Format("SELECT no_si_categorie1 FROM si_categorie1 WHERE no_si_site = '{0}' AND no_categorie1 = '{1}'", SqlText(no_si_site), SqlText(pData.no_categorie1))));
                queries.Add(new SQLQuery((int)TagOperation.Categorie2, string.Format("SELECT no_si_categorie2 FROM si_categorie2 WHERE no_si_site = '{0}' AND no_categorie2 = '{1}'", SqlText(no_si_site), SqlText(pData.no_categorie2))));
                queries.Add(new SQLQuery((int)TagOperation.Categorie3, string.Format("SELECT no_si_categorie3 FROM si_categorie3 WHERE no_si_site = '{0}' AND no_categorie3 = '{1}'", SqlText(no_si_site), SqlText(pData.no_categorie3))));
                queries.Add(new SQLQuery((int)TagOperation.Categorie4, string.Format("SELECT no_si_categorie4 FROM si_categorie4 WHERE no_si_site = '{0}' AND no_categorie4 = '{1}'", SqlText(no_si_site), SqlText(pData.no_categorie4))));
                queries.Add(new SQLQuery((int)TagOperation.Theme, string.Format("SELECT no_theme FROM si_theme WHERE no_si_site = '{0}' {1}", SqlText(no_si_site), themescond)));

                SQLDirectReader verifyExists = new SQLDirectReader(Operation._SqlConnection, queries.ToArray());


                verifyExists.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler(verifyExists_DatasTraitment);
                verifyExists.ContextReturnData = pData;
                verifyExists.Execute(Operation._OperationProgressTraitment, new object[] { });
                

                // An entry is queued only if the site lacks it and no instruction of the operation
                // already inserts it, so the same si_ row is not queued twice in one operation.
                if (pData.create_modele && OpNotHave(Operation, "modele", no_si_site, pData.no_modele))
                {
                    // Label and description are left empty, and each insert gets a new replication
                    // id.
                    _InstrsParent.Add(new InstructionInsert("si_modele", new Field[] {
                         new Field("no_modele", pData.no_modele), 
                         new Field("no_si_site",no_si_site),
                         new Field("libelle",""),
                         new Field("description","")}).NewIdReplicateur());
                }
                if (pData.create_marque && OpNotHave(Operation, "marque", no_si_site, pData.no_marque))
                {
                    _InstrsParent.Add(new InstructionInsert("si_marque", new Field[] {
                         new Field("no_marque", pData.no_marque), 
                         new Field("no_si_site",no_si_site),
                         new Field("libelle",""),
                         new Field("description","")}).NewIdReplicateur());
                }
                if (pData.create_categorie1 && OpNotHave(Operation, "categorie1", no_si_site, pData.no_categorie1))
                {
                    _InstrsParent.Add(new InstructionInsert("si_categorie1", new Field[] {
                         new Field("no_categorie1", pData.no_categorie1), 
                         new Field("no_si_site",no_si_site),
                         new Field("libelle",""),
                         new Field("description","")}).NewIdReplicateur());
                }
                if (pData.create_categorie2 && OpNotHave(Operation, "categorie2", no_si_site, pData.no_categorie2))
                {
                    _InstrsParent.Add(new InstructionInsert("si_categorie2", new Field[] {
                         new Field("no_categorie2", pData.no_categorie2), 
                         new Field("no_si_site",no_si_site),
                         new Field("libelle",""),
                         new Field("description","")}).NewIdReplicateur());
                }
                if (pData.create_categorie3 && OpNotHave(Operation, "categorie3", no_si_site, pData.no_categorie3))
                {
                    _InstrsParent.Add(new InstructionInsert("si_categorie3", new Field[] {
                         new Field("no_categorie3", pData.no_categorie3), 
                         new Field("no_si_site",no_si_site),
                         new Field("libelle",""),
                         new Field("description","")}).NewIdReplicateur());
                }
                if (pData.create_categorie4 && OpNotHave(Operation, "categorie4", no_si_site, pData.no_categorie4))
                {
                    _InstrsParent.Add(new InstructionInsert("si_categorie4", new Field[] {
                         new Field("no_categorie4", pData.no_categorie4), 
                         new Field("no_si_site",no_si_site),
                         new Field("libelle",""),
                         new Field("description","")}).NewIdReplicateur());
                }
                // After the existence check, only the model's themes that the site lacks remain in
                // this list.
                foreach (string te in pData.no_themes_to_create)
                {
                    if (OpNotHave(Operation, "theme", no_si_site, te))
                    {
                        _InstrsParent.Add(new InstructionInsert("si_theme", new Field[] {
                             new Field("no_theme", te), 
                             new Field("no_si_site",no_si_site),
                             new Field("libelle",""),
                             new Field("description","")}).NewIdReplicateur());
                    }
                }
            }

            // Parent inserts are written before base._WriteSql on every instruction type, so the
            // site rows precede the critmod.
            foreach (Instruction I in _InstrsParent)
            {
                I._WriteSql(Operation, Version, NoReturns);
            }

            base._WriteSql(Operation, Version, NoReturns);
        }

        /// <summary>
        /// State shared by both query passes: the numbers read from the hierarchy, plus flags that
        /// start true and are cleared when the site already has the entry.
        /// </summary>
        class _Data
        {
            public string no_sous_famille = "";
            public string no_famille = "";
            public string no_rayon = "";

            public string no_marque = "";
            public string no_categorie1 = "";
            public string no_categorie2 = "";
            public string no_categorie3 = "";
            public string no_categorie4 = "";
            public string no_modele = "";
            /// <summary>
            /// The model's themes. no_themes_to_create starts as a copy of this list and shrinks as
            /// site themes are found.
            /// </summary>
            public List<string> no_themes = new List<string>();

            public bool create_sous_famille = true;
            public bool create_famille = true;
            public bool create_rayon = true;
            public bool create_marque = true;
            public bool create_categorie1 = true;
            public bool create_categorie2 = true;
            public bool create_categorie3 = true;
            public bool create_categorie4 = true;
            public bool create_modele = true;
            public List<string> no_themes_to_create = new List<string>();
        }

        /// <summary>
        /// Handles the existence queries: any row for a tag clears the matching create flag,
        /// whatever the row contains. For themes, each returned number is removed from the
        /// to-create list. Example: model themes T1 and T2 with a site row only for T1 leave just
        /// T2 to create.
        /// </summary>
        void verifyExists_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            _Data pData = (_Data)Reader.ContextReturnData;
            
            while (SqlDataResult.DataReader.Read())
            {
                Reader.CancelCheck();
                switch (SqlDataResult.Query.UID)
                {
                    case (int)TagOperation.Sous_famille:
                        pData.create_sous_famille = false;
                        break;
                    case (int)TagOperation.Famille: pData.create_famille = false;
                        break;
                    case (int)TagOperation.Rayon: pData.create_rayon = false;
                        break;
                    case (int)TagOperation.Marque: pData.create_marque = false;
                        break;
                    case (int)TagOperation.Modele: pData.create_modele = false;
                        break;
                    case (int)TagOperation.Categorie1: pData.create_categorie1 = false;
                        break;
                    case (int)TagOperation.Categorie2: pData.create_categorie2 = false;
                        break;
                    case (int)TagOperation.Categorie3: pData.create_categorie3 = false;
                        break;
                    case (int)TagOperation.Categorie4: pData.create_categorie4 = false;
                        break;
                    case (int)TagOperation.Theme:
                        if (pData.no_themes_to_create.Contains(SqlDataResult.DataReader.GetString(0)))
                            pData.no_themes_to_create.Remove(SqlDataResult.DataReader.GetString(0));
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the hierarchy queries. For UID 0 each row overwrites the numbers, so if several
        /// rows come back the last one wins. Any other UID is the theme query: both theme lists are
        /// reset, then each non-null, non-empty value is added to both.
        /// </summary>
        void readInfos_DatasTraitment(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
        {
            _Data pData = (_Data)Reader.ContextReturnData;
            if (SqlDataResult.Query.UID == 0)
            {
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    pData.no_marque = SqlDataResult.DataReader.GetString(0);
                    pData.no_rayon = SqlDataResult.DataReader.GetString(1);
                    pData.no_famille = SqlDataResult.DataReader.GetString(2);
                    pData.no_sous_famille = SqlDataResult.DataReader.GetString(3);
                    pData.no_modele = SqlDataResult.DataReader.GetString(4);
                    pData.no_categorie1 = SqlDataResult.DataReader.GetString(5);
                    pData.no_categorie2 = SqlDataResult.DataReader.GetString(6);
                    pData.no_categorie3 = SqlDataResult.DataReader.GetString(7);
                    pData.no_categorie4 = SqlDataResult.DataReader.GetString(8);
                }
            }
            else
            {
                pData.no_themes_to_create.Clear();
                pData.no_themes.Clear();
                while (SqlDataResult.DataReader.Read())
                {
                    Reader.CancelCheck();
                    object obj = SqlDataResult.DataReader.GetValue(0);
                    // A model with no theme yields a null value from the thememodele left join,
                    // and that value is skipped.
                    if (obj is DBNull) continue;
                    if (obj == null) continue;
                    string no_theme = Convert.ToString(obj);
                    if (no_theme == null) continue;
                    if (no_theme == "") continue;
                    pData.no_themes.Add(no_theme);
                    pData.no_themes_to_create.Add(no_theme);
                }
            }
        }

    }
}
