/*
 * Generates missing data for one critmod when the instruction runs as Master, then writes its
 * child instructions. With the size-generation option on, it looks for sizes of the model's size
 * grid that have no availability row yet. For each one it queues an availability row, a code and a
 * link between them, built by CreateCritCode. Otherwise, when article or price generation is on,
 * it looks for store and size pairs that have no article for this critmod and queues an
 * InstArticle for each. Children are written only after the list is filled, so the generated
 * instructions run in the same pass.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.Compare;
using TemplateObjet.Serialization;
using System.Data.SqlClient;
using System.Data.Common;

using RepCommon;
using RepGestionSQL;
using logger;
namespace RepGestionBase.Replication
{
    public class DupliqueArticle : InstInsToUpdate
    {
        public DupliqueArticle() : base() { }

        /// <summary>
        /// The critmod number is kept as the single key field, and _WriteSql reads it back through
        /// ValeurChamp("no_critmod").
        /// </summary>
        public DupliqueArticle(string No_CritMod)
            : base("article", new Field[] { new Field("no_critmod", No_CritMod) })
        {
        }
        
        /// <summary>
        /// One missing store and size pair read by the article generation query.
        /// </summary>
        class _Article
        {
            public string No_Magasin = "";
            public string No_Libtaille = "";
        }
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            this._InitEnvironement(Operation);

            NoReturn No = new NoReturn(this, this._Table);



            // In Replicateur mode the key numbers are remapped before the critmod number is read
            // below.
            if (TypeInstruction == TypeInstruction.Replicateur)
                _ChangeNumeroKey();

            string sql = "";
            DbCommand cmd = null;
            string pk = this._Fields.ValeurChamp("no_critmod");
            // Single quotes are doubled so the number can sit inside the quoted literals of the
            // queries below; a null number stays null.
            string pk_sql = pk == null ? null : pk.Replace("'", "''");

            // Generation happens only on the Master side. The type is switched to Replicateur at
            // the end, so writing this instruction again skips generation.
            if (TypeInstruction == TypeInstruction.Master)
            {
                // The size option takes precedence: article and price generation are considered
                // only when it is off.
                if (Operation._Environment.UserParams.LocalComportement.GenerationAllTaille)
                {
                    List<string> tailles = new List<string>();
                    System.Data.IDataReader dr = null;
                    // Keeps sizes of the model's grid whose label is neither empty nor '.' and for
                    // which the dispotaille left join found no row for this critmod.
                    sql = string.Format("SELECT lt.no_libtaille" +
                        "\r\nFROM critmod as c" +
                        "\r\nLEFT JOIN modele USING(no_modele)" +
                        "\r\nLEFT JOIN libtaille as lt USING(no_grille_taille)" +
                        "\r\nLEFT JOIN dispotaille as d ON(d.no_libtaille = lt.no_libtaille and d.no_critmod = c.no_critmod)" +
                        "\r\nWHERE c.no_critmod = '{0}' and lt.libelle != '' and lt.libelle != '.' and no_dispotaille is null", pk_sql);

                    cmd = _Operation._SqlConnection.CreateCommand();
                    cmd.CommandText = sql;
                    // Rows are first collected into a list, and the reader is closed in finally
                    // before any instruction is built, so it is released even if reading fails.
                    try
                    {
                        dr = new DataZalvaren(cmd.ExecuteReader());
                        while (dr.Read())
                        {
                            tailles.Add(dr.GetString(0));
                        }
                    }
                    finally
                    {
                        if (dr != null)
                            dr.Close();
                        dr = null;
                    }
                    foreach (string t in tailles)
                    {
                        string autocode = Operation._Environment.UserParams.LocalComportement.MaskArticle;
                        // An empty configured mask falls back to the built-in default mask.
                        if (autocode == "")
                            autocode = "00<id>______<key>";
                        // Each size gets its own dispotaille, code and critcode inserts. The code
                        // value is left empty and an AutoCodeBarres calculation built from the
                        // mask is attached to the code insert.
                        Instructions.Add(CreateCritCode(pk, t, RepCommon.TTypeDeCode.CodeBarre, new AutoCodeBarres(autocode, RepCommon.TTypeDeCode.EAN13, RepCommon.TTypeDeCode.EAN8)));
                    }
                }
                else if (Operation._Environment.UserParams.LocalComportement.GenerationAllArticle || Operation._Environment.UserParams.LocalComportement.GenerationAllPrix)
                {
                    List<_Article> articles = new List<_Article>();
                    System.Data.IDataReader dr = null;
                    // Crosses every store with every size already used by an article of this
                    // critmod and keeps the pairs that have no article. Example: with stores 1 and
                    // 2, sizes S and M, and articles only in store 1, the rows returned are (2, S)
                    // and (2, M).
                    sql = string.Format("SELECT m.no_magasin, lt.no_libtaille, a.no_article " +
                        "FROM magasin AS m " +
                        "LEFT JOIN libtaille AS lt ON(lt.no_libtaille IN(SELECT DISTINCT a1.no_libtaille FROM article AS a1 WHERE a1.no_critmod = '{0}')) " +
                        "LEFT JOIN article AS a ON(a.no_magasin = m.no_magasin AND a.no_critmod = '{0}'  and lt.no_libtaille = a.no_libtaille)" +
                        " WHERE a.no_article IS NULL", pk_sql);

                    cmd = _Operation._SqlConnection.CreateCommand();
                    cmd.CommandText = sql;
                    dr = null;
                    try
                    {
                        dr = new DataZalvaren(cmd.ExecuteReader());
                        while (dr.Read())
                        {
                            _Article a = new _Article();
                            a.No_Magasin = dr.GetString(0);
                            a.No_Libtaille = dr.GetString(1);
                            articles.Add(a);
                        }
                    }
                    finally
                    {
                        if (dr != null)
                            dr.Close();
                        dr = null;
                    }
                    foreach (_Article a in articles)
                    {
                        // A store with no matching size comes back from the left join without a
                        // size, and such rows are skipped.
                        if (a.No_Libtaille != null && a.No_Libtaille != "")
                        {
                            InstArticle ins_art = new InstArticle(pk, a.No_Magasin, a.No_Libtaille);
                            // Each generated article gets a new replication id and has
                            // GenerationArticle turned off.
                            ins_art.NewIdReplicateur();
                            ins_art.GenerationArticle = false;
                            Instructions.Add(ins_art);
                        }
                    }

                }

            }
            // Child instructions, including those just added, are written in list order before
            // this instruction's NoReturn is recorded.
            if (base.Instructions.Count != 0)
            {
                foreach (Instruction it in base.Instructions)
                {
                    it._WriteSql(Operation, Version, NoReturns);
                }
            }



            this.TypeInstruction = TypeInstruction.Replicateur;

            NoReturns.Add(No);
        }

        /// <summary>
        /// Builds the three inserts that make one size available with a code: dispotaille, then
        /// code, then the critcode link. The link reuses the same MagicField objects for no_code
        /// and no_dispotaille, which ties it to the numbers of the two inserts before it. Keep both
        /// this order and this sharing when changing the method.
        /// </summary>
        public static Instructions CreateCritCode(string no_critmod, string no_libtaille, TTypeDeCode TypeDeCode, AutoCalCul AutoCalCul)
        {
            // Each generated key gets its own magic number.
            MagicNumber Mag = MagicNumber.CreateRepMagic();
            MagicField field_disponibilite = new MagicField("no_dispotaille", "", Mag);
            Instructions insts = new Instructions();
            InsInsertMagic ins_disponibilite = new InsInsertMagic("dispotaille", new Field[] {
                            field_disponibilite,
                            new Field("no_libtaille", no_libtaille),
                            new Field("no_critmod", no_critmod)
                        });
            insts.Add(ins_disponibilite);
            Fields fcode = new Fields();
            MagicField field_code = new MagicField("no_code", "", MagicNumber.CreateRepMagic());
            fcode.Add(new Field("code",""));
            fcode.Add(field_code);
            fcode.Add(new Field("type", (int)TypeDeCode));
            InsInsertMagic ins_code = new InsInsertMagic("code", fcode);
            // ForceUpdateMaster is turned off and a new replication id is given on the code and
            // link inserts, while the dispotaille insert keeps its defaults.
            ins_code.ForceUpdateMaster = false;
            ins_code.NewIdReplicateur();
            ins_code.AutoCalCuls.AddRange(
                new AutoCalCul[]
                {
                    AutoCalCul
                });
            insts.Add(ins_code);

            Fields fields_critcode = new Fields(){
                    new Field("no_critmod", no_critmod),
                    new Field("no_libtaille", no_libtaille),
                    field_code,
                    field_disponibilite};

            InstInsertLienMagic insert_critcode = new InstInsertLienMagic("critcode", fields_critcode, false);
            insert_critcode.ForceUpdateMaster = false;
            insert_critcode.NewIdReplicateur();

            insts.Add(insert_critcode);
            return insts;
        }

    }
}
