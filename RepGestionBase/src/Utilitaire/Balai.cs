/*
 * Deletes every row flagged quarantaine = 1 from the Normal tables that have a quarantaine column,
 * then removes orphan barcode rows from the code table. Balayage copies the qualifying tables into
 * _Schema with critmod and modele moved last, then calls Passe repeatedly; Passe walks _Schema,
 * reads each table's flagged keys and deletes them one at a time. A count and a delete with the
 * same conditions then clear code rows with a null code or with no matching row in critcode,
 * codecarte, bon or vendeur.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;

using logger;
using TemplateObjet;

using RepCommon;

namespace RepGestionBase.Utilitaire
{
    /// <summary>
    /// Balaye les articles, client etc... pour supprimer ceux en quarantaine
    /// </summary>
    public class Balai
    {
        /// <summary>
        /// Rebuilt at the start of each Balayage call and read by every Passe that call makes.
        /// </summary>
        InfoTables _Schema;

        #region Nom des tables à balayage
        private const string Quarantaine = "quarantaine";
        #endregion Nom des tables à balayage

        #region Banks
        /// <summary>
        /// S'occupe du balayage, donc appel toutes les tables qui en possèdent un type
        /// </summary>
        /// <param name="SqlConnection">a ouvert</param>
        /// <param name="repEnv"></param>
        /// <returns>Nb d'enregistrements supprimés</returns>
        public int Balayage(ProgressTraitment BalayageTraitment, DbConnection SqlConnection, RepEnvironment repEnv,
            InfoTables Schema)
        {
            _Schema = new InfoTables();

            foreach (InfoTable t in Schema)
            {
                // Keeps only Normal tables that have a quarantaine column; the Schema passed in is
                // not modified.
                if (t.Champs.ReturnPos(Quarantaine) != -1 && t.TypeTable == TypeTable.Normal)
                    _Schema.Add(t);
            }

            // Removing and then re-adding critmod and modele puts them last, so each pass deletes
            // from them after every other table.
            InfoTable Critmod = _Schema.ReturnObject("critmod");
            InfoTable Modele = _Schema.ReturnObject("modele");

            _Schema.Remove(Critmod);
            _Schema.Remove(Modele);
            _Schema.Add(Critmod);
            _Schema.Add(Modele);


            // Example: passes deleting 12, 3 and then 0 rows give a Total of 15 and stop after the
            // third pass.
            int Total = 0;
            int Dernier = 0;
            int IndicePasse = 0;
            // Passes repeat until one deletes nothing; Passe skips a delete that throws, so a row
            // held back by a constraint can go in a later pass once the rows holding it are gone.
            do
            {
                IndicePasse++;

                BalayageTraitment.CancelCheck();

                // On recommence qu'on dernier n°passe (À CAUSE DES CONTRAINTES)
                using (BalayageTraitment.LogDoing("Suppression des données en quarantaine, passe n°{0}...", IndicePasse))
                {
                    Dernier = Passe(SqlConnection);
                    Total += Dernier;
                    BalayageTraitment.Logs.Info("{0} données supprimées!", Dernier);
                }
            } while (Dernier != 0);


            // Counts code rows whose code is null, or that match the article, client, bon or
            // vendeur condition from ConditionCode yet have no row with that no_code in critcode,
            // codecarte, bon or vendeur respectively; the count only feeds the log line.
            string Select = "SELECT count(*) FROM code WHERE code is null ";
            Select += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN critcode AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL) ",
                RepCommon.ConditionCode.RetourWhereArticle("c"));
            Select += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN codecarte AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)",
                RepCommon.ConditionCode.RetourWhereClient("c"));
            Select += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN bon AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)",
                RepCommon.ConditionCode.RetourWhereBon("c"));
            Select += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN vendeur AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)",
                RepCommon.ConditionCode.RetourWhereVendeur("c"));

            // Maintenant on va s'occuper des codes barres supprimées
            long Nb = 0;
            try
            {
                DbCommand Command = SqlConnection.CreateCommand();
                // CommandTimeout is in seconds, so 10800 allows three hours.
                Command.CommandTimeout = 10800;
                Command.CommandText = Select;
                Nb = Convert.ToInt64(Command.ExecuteScalar());
            }
            catch (Exception e)
            {
                // Any failure is wrapped in UEG_Exception with code 16777236 and the SQL text.
                throw new UEG_Exception(e, 16777236, Select);
            }
            using (BalayageTraitment.LogDoing("Suppression des codes barres inutile : {0}", Nb))
            {
                // Uses the same conditions as the count, so the logged number is the number of
                // rows this delete is expected to remove.
                string Del = "DELETE FROM code WHERE code is null ";
                Del += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN critcode AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL) ",
                    RepCommon.ConditionCode.RetourWhereArticle("c"));
                Del += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN codecarte AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)",
                    RepCommon.ConditionCode.RetourWhereClient("c"));
                Del += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN bon AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)",
                    RepCommon.ConditionCode.RetourWhereBon("c"));
                Del += string.Format("OR no_code IN(SELECT c.no_code FROM code AS c LEFT JOIN vendeur AS cc ON(c.no_code = cc.no_code) WHERE ({0}) AND cc.no_code IS NULL)",
                    RepCommon.ConditionCode.RetourWhereVendeur("c"));

                try
                {
                    DbCommand Command = SqlConnection.CreateCommand();
                    Command.CommandTimeout = 10800;
                    Command.CommandText = Del;
                    Command.ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    throw new UEG_Exception(e, 16777236, Del);
                }
            }

            // Only quarantine rows are counted here; the barcode deletions are not added.
            return Total;
        }
        #endregion Banks


        /// <summary>
        /// Passe effective
        /// </summary>
        /// <returns>Renvoit le nb de passe</returns>
        int Passe(DbConnection sqlConnection)
        {
            // Sum of the rows reported deleted during this pass, not a number of passes.
            int Passe = 0;
            try
            {
                // One command object serves every select and delete of the pass.
                DbCommand command = sqlConnection.CreateCommand();

                foreach (InfoTable t in _Schema)
                {
                    if (t.Champs.ReturnPos(Quarantaine) != -1 && t.TypeTable == TypeTable.Normal)
                    {

                        // For table Article this builds SELECT no_article FROM article WHERE
                        // article.quarantaine = 1; the key column is always no_ plus the
                        // lower-cased table name.
                        string Conditionquarantaine = string.Format("{0}.{1} = {2}", t.Table.ToLower(), Quarantaine, 1);
                        command.CommandText = string.Format("SELECT no_{0} FROM {0} WHERE {1}",
                            t.Table.ToLower(), Conditionquarantaine);

                        List<string> Clefs = new List<string>();

                        try
                        {
                            IDataReader dr = new RepCommon.DataZalvaren(command.ExecuteReader());
                            try
                            {
                                while (dr.Read())
                                    Clefs.Add(dr.GetString(0));
                            }
                            finally
                            {
                                dr.Close();
                            }
                        }
                        catch
                        {
                        }

                        // The table name is filled in now and {0} is kept as a placeholder for
                        // each key, e.g. DELETE FROM article WHERE no_article = '{0}'.
                        string sql = string.Format("DELETE FROM {0} WHERE no_{0} = '{1}'", t.Table.ToLower(), "{0}");

                        foreach (string Id in Clefs)
                        {
                            try
                            {
                                // Single quotes are doubled, so the key O'B becomes 'O''B'; a null
                                // key formats as an empty string.
                                command.CommandText = string.Format(sql, Id == null ? Id : Id.Replace("'", "''"));
                                Passe += command.ExecuteNonQuery();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception already tagged 16777236 is rethrown as it is; every other
                // exception, including UEG_Exception with another code, is wrapped with code
                // 16777237.
                if (e is UEG_Exception)
                {
                    if ((e as UEG_Exception).UError.IdErr == 16777236)
                        throw;
                    else
                        throw new UEG_Exception(e, 16777237);
                }
                else
                    throw new UEG_Exception(e, 16777237);
            }
            return Passe;
        }
    }
}
