/*
 * Links a sale line to a customer reservation through ligvtecdecli, then assigns the sale's
 * unreserved quantities to that reservation's open lines. After the base insert, it reads the
 * sale's detvte lines whose qt_vte minus qteres is non-zero. For each line, it finds si_detcdecli
 * lines of the same reservation, critmod and libtaille that still have a positive remaining
 * quantity. The smaller of the two quantities is added to detvte.qteres and si_detcdecli.qte_exp.
 * If any such update ran, the reservation's etat becomes 40 when nothing remains open or 30
 * otherwise, and the outcome is logged.
 */
namespace RepGestionBase.Replication
{
    using RepCommon;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using logger;

    public class InstMajCdeCliMagic : InstInsertLienMagic
    {
        public InstMajCdeCliMagic()
        {
        }

        /// <summary>
        /// Both constructors target ligvtecdecli; the second takes the sale line number as a
        /// MagicField.
        /// </summary>
        public InstMajCdeCliMagic(string No_Interne, string No_LigVte) : base("ligvtecdecli", new Field[] { new Field("no_si_entcdecli", No_Interne), new Field("no_ligvte", No_LigVte) }, false)
        {
        }

        public InstMajCdeCliMagic(string No_Interne, MagicField NumeroLigVte) : base("ligvtecdecli", new Field[] { new Field("no_si_entcdecli", No_Interne), NumeroLigVte }, false)
        {
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            // The base insert and the key change both happen before the two numbers are read back
            // from the fields.
            base._WriteSql(Operation, Version, NoReturns);
            _ChangeNumeroKey();
            ContexteMetier metier = base.GetContexteMetier(Operation);
            // tablename holds the sale line number and name holds the reservation number.
            string tablename = base.Fields.ValeurChamp("no_ligvte");
            string name = base.Fields.ValeurChamp("no_si_entcdecli");
            var listFields = new List<_detvte>();
            // ABS keeps lines where qteres exceeds qt_vte, which gives a negative quantity, and
            // only lines that reference an article are read.
            string sql = $@"SELECT d.qt_vte - d.qteres, d.no_detvte, d.no_critmod, a.no_libtaille FROM detvte AS d LEFT JOIN article AS a ON(d.no_article = a.no_article) WHERE d.no_article IS NOT null AND d.no_ligvte = '{_EscapeSql(tablename)}' AND ABS(d.qt_vte - d.qteres) > 0";
            using (DbCommand dbCommand = base._Operation._SqlConnection.CreateCommand())
            {
            dbCommand.CommandText = sql;
            IDataReader dataReader = (IDataReader)new DataZalvaren(dbCommand.ExecuteReader());
            try
            {
                while (dataReader.Read())
                {
                    var detvte = new _detvte();
                    // Qte starts as the sale line's unreserved quantity and is reduced as
                    // reservation lines absorb it.
                    detvte.Qte = dataReader.GetInt32(0);
                    detvte.No_Detvte = dataReader.GetString(1);
                    detvte.No_CritMod = dataReader.GetString(2);
                    detvte.No_LibTaille = dataReader.GetString(3);
                    listFields.Add(detvte);
                }
            }
            catch (Exception ex)
            {
                throw new UEG_Exception(ex, 16777284, new object[1] { sql });
            }
            finally
            {
                dataReader.Close();
            }
            if (listFields.Count > 0)
            {
                var result = false;
                foreach (var fields in listFields)
                {
                    // The remaining quantity is computed with limitmax in the database. No_CritMod
                    // and No_LibTaille are inserted unquoted, as numbers.
                    string sqlReserve = $@"SELECT d.qte_cde-limitmax(d.qte_exp,d.qte_cde)-limitmax(d.qte_annul,limitmax(d.qte_exp,d.qte_cde)), d.no_si_detcdecli  FROM si_detcdecli AS d LEFT JOIN si_ligcdecli AS l ON(d.no_si_ligcdecli = l.no_si_ligcdecli) LEFT JOIN article AS a ON(d.no_article = a.no_article) LEFT JOIN si_entcdecli AS e ON(l.no_si_entcdecli = e.no_si_entcdecli) WHERE l.no_si_entcdecli = '{_EscapeSql(name)}' and l.no_critmod = {fields.No_CritMod} and a.no_libtaille = {fields.No_LibTaille} and d.qte_cde-limitmax(d.qte_exp,d.qte_cde)-limitmax(d.qte_annul,limitmax(d.qte_exp,d.qte_cde)) > 0";
                    // Updates are collected and run only after this reader is closed, because they
                    // reuse the same command.
                    List<string> listSql = new List<string>();
                    dbCommand.CommandText = sqlReserve;
                    dataReader = (IDataReader)new DataZalvaren(dbCommand.ExecuteReader());
                    try
                    {
                        while (dataReader.Read())
                        {
                            var QteDisponnible = dataReader.GetInt32(0);
                            var No_Si_DetCdeCli = dataReader.GetInt64(1);
                            int Qte = 0;

                            // Takes the smaller of what the sale still needs and what the
                            // reservation line offers. With 5 needed and lines offering 3 then 4,
                            // the first takes 3 and the second takes 2. Once Qte reaches 0,
                            // further lines get statements that add 0.
                            if (fields.Qte <= QteDisponnible)
                            {
                                Qte = fields.Qte;
                            }
                            else
                            {
                                Qte = QteDisponnible;
                            }
                            // Parentheses keep a negative Qte valid in the arithmetic.
                            listSql.Add($@"UPDATE detvte SET qteres = qteres + ({Qte}) WHERE no_detvte = '{_EscapeSql(fields.No_Detvte)}'");
                            listSql.Add($@"UPDATE si_detcdecli SET qte_exp = qte_exp + ({Qte}) WHERE no_si_detcdecli = '{_EscapeSql(dataReader.GetString(1))}'");
                            // Reduces the remaining quantity carried to the next reservation line.
                            fields.Qte -= Qte;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new UEG_Exception(ex, 16777284, new object[1] { sqlReserve });
                    }
                    finally
                    {
                        dataReader.Close();
                    }
                    foreach (string sql2 in listSql)
                    {
                        // Set once any update statement runs, which triggers the etat
                        // recomputation.
                        result = true;
                        dbCommand.CommandText = sql2;
                        // An update that touches no row aborts with UEG_Exception.
                        if (dbCommand.ExecuteNonQuery() < 1)
                        {
                            throw new UEG_Exception(16777285, new object[1] { sql2 });
                        }
                    }
                }

                if (result)
                {
                    // Sums what is still open on the whole reservation after the allocations.
                    string sqlCheckReserve = $@"SELECT COALESCE(SUM(d.qte_cde-limitmax(d.qte_exp,d.qte_cde)-limitmax(d.qte_annul,limitmax(d.qte_exp,d.qte_cde))), 0) FROM si_detcdecli AS d LEFT JOIN si_ligcdecli AS l ON(d.no_si_ligcdecli = l.no_si_ligcdecli) WHERE l.no_si_entcdecli = '{_EscapeSql(name)}' AND d.qte_cde-limitmax(d.qte_exp,d.qte_cde)-limitmax(d.qte_annul,limitmax(d.qte_exp,d.qte_cde)) > 0 ";
                    dbCommand.CommandText = sqlCheckReserve;
                    try
                    {
                        string msgLog = "";
                        // The doubled braces leave literal {1} and {0} placeholders for
                        // string.Format.
                        var sqlUpdateSiEntCdeCli = $@"UPDATE si_entcdecli SET etat = {{1}} WHERE no_si_entcdecli = '{{0}}'";
                        // A total of zero or less sets etat 40 (complete); anything left sets 30
                        // (partial).
                        if (Convert.ToInt64(dbCommand.ExecuteScalar()) <= 0L)
                        {
                            sqlUpdateSiEntCdeCli = string.Format(sqlUpdateSiEntCdeCli, _EscapeSql(name), 40);
                            msgLog = string.Format("Validation complète de la réservation {0}", ProcedureFormatage.PCode(_Operation._Environment.UserParams, null, name));
                        }
                        else
                        {
                            sqlUpdateSiEntCdeCli = string.Format(sqlUpdateSiEntCdeCli, _EscapeSql(name), 30);
                            msgLog = string.Format("Validation partiel de la réservation {0}", ProcedureFormatage.PCode(_Operation._Environment.UserParams, null, name));
                        }
                        dbCommand.CommandText = sqlUpdateSiEntCdeCli;
                        if (dbCommand.ExecuteNonQuery() < 1)
                        {
                            throw new UEG_Exception(16777285, new object[1] { sqlUpdateSiEntCdeCli });
                        }
                        // Logged only after the etat update succeeded.
                        metier.Logs.Info(msgLog);
                    }
                    catch (Exception ex)
                    {
                        // Any failure in this block, including a failed etat update, is rethrown
                        // wrapped with sqlCheckReserve.
                        throw new UEG_Exception(ex, 16777284, new object[1] { sqlCheckReserve });
                    }
                }
            }
            }
            // Switched to Update whether or not any allocation happened.
            base.TypeInstruction = TypeInstruction.Update;
        }

        private static string _EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// One sale line to allocate. Qte is mutable, and the loop decrements it.
        /// </summary>
        private class _detvte
        {
            public int Qte;
            public string No_Detvte = "";
            public string No_CritMod = "";
            public string No_LibTaille = "";
        }
    }
}
