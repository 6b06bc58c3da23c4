/*
 * Turns a solde-price instruction keyed by no_critmod into an insert and, when the daemon is TLR,
 * generates missing soldeprix rows for the critmod's articles. _WriteSql first finds
 * article/soldemagasin pairs that have no price while another article of the same critmod is
 * already priced under the same soldeentete. For each pair it then looks up one template price
 * row, using four matching rules from most to least specific, and copies that row's columns. The
 * resulting InstInsertToUpdateMagic instructions are grouped per store and passed to AddDifferer;
 * the instruction itself is finally marked INSERT and its NoReturn recorded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using RepCommon;
using RepGestionBase.Replication;
using RepGestionSQL;

namespace RepGestionBase
{
    #region InsAddSolde
    public class InsAddSolde : InstInsToUpdate
    {
        /// <summary>
        /// One row of the first TLR query: an article with no price in a soldemagasin of its own
        /// store. Fields default to empty strings.
        /// </summary>
        private class _Article
        {
            public string No_Article = "";
            public string No_SoldeMagasin = "";
            public string No_SoldeEntete = "";
            public string No_Magasin = "";
        }

        /// <summary>
        /// Number of pN/pvsN column pairs read and written, so columns p1..p6 and pvs1..pvs6.
        /// </summary>
        private const int MaxP100 = 6;

        /// <summary>
        /// Builds a PostgreSQL escape-string literal. Backslashes and quotes are both doubled, e.g.
        /// ab'c becomes E'ab''c'. A null value gives the bare keyword NULL instead of a quoted
        /// string.
        /// </summary>
        private static string _SqlLiteral(string value)
        {
            if (value == null)
            {
                return "NULL";
            }
            return "E'" + value.Replace("\\", "\\\\").Replace("'", "''") + "'";
        }
        public InsAddSolde()
        { }
        /// <summary>
        /// Targets table soldeprix with no_critmod as the identifying field; _WriteSql reads that
        /// value back from _Fields.
        /// </summary>
        public InsAddSolde(string No_CritMod) : base("soldeprix", new Field("no_critmod", No_CritMod))
        {
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            // Called before _Operation and _Table are read below.
            _InitEnvironement(Operation);
            NoReturn No = new NoReturn(this, _Table);

            // _ChangeNumeroKey only applies when the incoming instruction is already an INSERT.
            if (TypeInstruction == RepCommon.TypeInstruction.INSERT)
            {
                _ChangeNumeroKey();
            }

            // Price generation only happens on a TLR daemon; on any other daemon the method just
            // records the instruction.
            if (_Operation._Environment.Daemon.IsTLR)
            {
                // Création des prix solde dans les nouveaux SM
                bool pm = false;
                string No_CritMod = _Fields.ValeurChamp("no_critmod");
                // Escaped once and reused in every query that filters on the critmod.
                string No_CritModSql = _SqlLiteral(No_CritMod);
                System.Text.StringBuilder Query = new System.Text.StringBuilder();
                // For each article of the critmod, pairs it with every soldemagasin of the
                // article's store. A pair is kept only when no soldeprix exists for it yet and at
                // least one article of the same critmod already has a soldeprix in a soldemagasin
                // sharing the same soldeentete.
                Query.Append("SELECT a.no_article, c.pm, sm.no_soldemagasin, sm.no_soldeentete, a.no_magasin ");
                Query.Append("FROM critmod AS c ");
                Query.Append("LEFT JOIN article AS a ON(a.no_critmod = c.no_critmod) ");
                Query.Append("LEFT JOIN soldemagasin AS sm ON(a.no_magasin = sm.no_magasin) ");
                Query.Append("LEFT JOIN soldeentete AS se ON(sm.no_soldeentete = se.no_soldeentete) ");
                Query.AppendFormat("WHERE c.no_critmod = {0} ", No_CritModSql);
                Query.Append(" and ");
                Query.Append("(SELECT count(*) FROM soldeprix AS sp1 WHERE sp1.no_article = a.no_article AND sp1.no_soldemagasin = sm.no_soldemagasin) =  0 AND ");
                Query.AppendFormat("(SELECT count(*) FROM soldeprix AS sp1 ");
                Query.Append("LEFT JOIN soldemagasin AS sm1 ON(sm1.no_soldemagasin = sp1.no_soldemagasin) ");
                Query.Append("WHERE sp1.no_article IN (SELECT no_article FROM article WHERE no_critmod = ");
                Query.AppendFormat("{0}) AND sm1.no_soldeentete = sm.no_soldeentete) <> 0", No_CritModSql);
                List<_Article> listArticle = new List<_Article>();

                // Reads through the operation's own connection.
                SQLDirectReader ReaderTLR = new SQLDirectReader(_Operation._SqlConnection, Query.ToString());
                ReaderTLR.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler
                    ((SQLDirectReader sender, SQLReaderResult data) =>
                    {
                        while (data.DataReader.Read())
                        {
                            _Article article = new _Article();
                            article.No_Article = data.DataReader.GetString(0);
                            pm = data.DataReader.GetBoolean(1);
                            article.No_SoldeMagasin = data.DataReader.GetString(2);
                            article.No_SoldeEntete = data.DataReader.GetString(3);
                            article.No_Magasin = data.DataReader.GetString(4);
                            listArticle.Add(article);
                        }
                    });
                ReaderTLR.Execute(_Operation.OperationProgressTraitment);

                // No candidate pairs means there is nothing to generate.
                if (listArticle.Count > 0)
                {
                    // Instructions keyed by No_Magasin, so each store receives a single batch.
                    Dictionary<string, Instructions> listMagasAvecInsert = new Dictionary<string, Instructions>();
                    foreach (_Article art in listArticle)
                    {
                        Query = new System.Text.StringBuilder();
                        // Four UNIONed branches, each taking at most one soldeprix row of an
                        // article with the same pva as the target. Type 1 matches the same
                        // soldemagasin and critmod, type 2 the same soldeentete and critmod, type
                        // 3 the same soldemagasin and any critmod of the same modele, type 4 the
                        // same soldeentete and any critmod of that modele. The type constant keeps
                        // UNION from merging rows of different branches.
                        Query.Append("(SELECT 1 AS type, ");
                        for (int i = 1; i <= MaxP100; i++)
                        {
                            Query.AppendFormat("sp.p{0}, sp.pvs{0}, ", i);
                        }

                        Query.Append("sp.quarantaine ");
                        Query.Append("FROM soldeprix AS sp ");
                        Query.Append("LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) ");
                        Query.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                        Query.AppendFormat("WHERE sm.no_soldemagasin = {0} and a.no_critmod = {1} AND a.pva = (SELECT pva FROM article WHERE no_article = {2})", _SqlLiteral(art.No_SoldeMagasin), No_CritModSql, _SqlLiteral(art.No_Article));
                        Query.Append(" LIMIT 1)");
                        Query.Append(" UNION ");
                        Query.Append("(SELECT 2 AS type, ");
                        for (int i = 1; i <= MaxP100; i++)
                        {
                            Query.AppendFormat("sp.p{0}, sp.pvs{0}, ", i);
                        }

                        Query.Append("sp.quarantaine ");
                        Query.Append("FROM soldeprix AS sp ");
                        Query.Append("LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) ");
                        Query.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                        Query.AppendFormat("WHERE sm.no_soldeentete = {0} and a.no_critmod = {1} AND a.pva = (SELECT pva FROM article WHERE no_article = {2})", _SqlLiteral(art.No_SoldeEntete), No_CritModSql, _SqlLiteral(art.No_Article));
                        Query.Append(" LIMIT 1)");
                        Query.Append(" UNION ");
                        Query.Append("(SELECT 3 AS type, ");
                        for (int i = 1; i <= MaxP100; i++)
                        {
                            Query.AppendFormat("sp.p{0}, sp.pvs{0}, ", i);
                        }

                        Query.Append("sp.quarantaine ");
                        Query.Append("FROM soldeprix AS sp ");
                        Query.Append("LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) ");
                        Query.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                        Query.AppendFormat("WHERE sm.no_soldemagasin = {0} and a.no_critmod IN((SELECT no_critmod FROM critmod WHERE no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {1}))) AND a.pva = (SELECT pva FROM article WHERE no_article = {2})", _SqlLiteral(art.No_SoldeMagasin), No_CritModSql, _SqlLiteral(art.No_Article));
                        Query.Append(" LIMIT 1)");
                        Query.Append(" UNION ");
                        Query.Append("(SELECT 4 AS type, ");
                        for (int i = 1; i <= MaxP100; i++)
                        {
                            Query.AppendFormat("sp.p{0}, sp.pvs{0}, ", i);
                        }

                        Query.Append("sp.quarantaine ");
                        Query.Append("FROM soldeprix AS sp ");
                        Query.Append("LEFT JOIN soldemagasin AS sm ON(sp.no_soldemagasin = sm.no_soldemagasin) ");
                        Query.Append("LEFT JOIN article AS a ON(sp.no_article = a.no_article) ");
                        Query.AppendFormat("WHERE sm.no_soldeentete = {0} and a.no_critmod IN((SELECT no_critmod FROM critmod WHERE no_modele = (SELECT no_modele FROM critmod WHERE no_critmod = {1}))) AND a.pva = (SELECT pva FROM article WHERE no_article = {2})", _SqlLiteral(art.No_SoldeEntete), No_CritModSql, _SqlLiteral(art.No_Article));
                        Query.Append(" LIMIT 1)");
                        // Puts the most specific match first, so the reader below picks it.
                        Query.Append(" ORDER BY type");
                        // Stays empty when no branch matches, which skips this article.
                        Fields fieldsSave = new Fields();

                        ReaderTLR = new SQLDirectReader(_Operation._SqlConnection, Query.ToString());
                        ReaderTLR.DatasTraitment += new SQLDirectReader.DataTraitmentEventHandler
                            ((SQLDirectReader sender, SQLReaderResult data) =>
                            {
                                // Only the first row, the lowest type, is copied; the return
                                // leaves the handler after it. Column indexes: 0 is type, p1 is 1,
                                // pvs1 is 2, and so on up to p6 at 11 and pvs6 at 12, with
                                // quarantaine at 13.
                                while (data.DataReader.Read())
                                {
                                    int i = 1;
                                    for (int a = 1; a <= MaxP100; a++)
                                    {
                                        fieldsSave.Add(new Field(string.Format("p{0}", a), data.DataReader.GetDecimal(i++)));
                                        fieldsSave.Add(new Field(string.Format("pvs{0}", a), data.DataReader.GetDecimal(i++)));
                                    }
                                    fieldsSave.Add(new Field("quarantaine", data.DataReader.GetInt32(i++)));
                                    return;
                                }
                            });
                        ReaderTLR.Execute(_Operation.OperationProgressTraitment);
                        if (fieldsSave.Count > 0)
                        {
                            // The copied prices are attached to the target article and
                            // soldemagasin, not to the template row's keys.
                            fieldsSave.Add(new Field("no_article", art.No_Article));
                            fieldsSave.Add(new Field("no_soldemagasin", art.No_SoldeMagasin));

                            InstInsertToUpdateMagic ins = new InstInsertToUpdateMagic("soldeprix", fieldsSave);
                            ins.NewIdReplicateur();
                            // Creates the store's batch on first use.
                            if (!listMagasAvecInsert.ContainsKey(art.No_Magasin))
                            {
                                listMagasAvecInsert.Add(art.No_Magasin, new Instructions());
                            }
                            listMagasAvecInsert[art.No_Magasin].Add(ins);
                        }
                    }

                    // On ajoute les changements dans le replicateur (pour les SM et pour les etes)
                    foreach (KeyValuePair<string, Instructions> item in listMagasAvecInsert)
                    {
                        // One AddDifferer call per store, tagged SoldeGenerationArticle.
                        AddDifferer(TagOperation.SoldeGenerationArticle, item.Value, item.Key);
                    }
                }
            }

            // Whatever type arrived, the instruction is written as an INSERT from here on.
            TypeInstruction = TypeInstruction.INSERT; //finalement c'en est une.
            // The NoReturn built at the start is reported even when no prices were generated.
            NoReturns.Add(No);
        }
    }
    #endregion
}
