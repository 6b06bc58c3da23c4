/*
 * Recomputes how many times a bon came back and writes that count and the latest return date to
 * its bon row. _WriteSql reads the bon's modreg lines grouped by code, validity date and payment
 * type, adds their signed counts over all groups and logs each group. It then runs one UPDATE
 * built while reading the last group. Read and write failures are rethrown as UEG_Exception
 * carrying the SQL that failed.
 */
using RepCommon;
using System;
using System.Data;
using logger;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// update pour l'interro du bon (nombre de retours du bon)
    /// </summary>
    public class InstMajBon : InstructionIU
    {
        /// <summary>
        /// Est quere sur une annulation du bon
        /// </summary>
        public bool Annulation = false;

        /// <summary>
        /// constructeur
        /// </summary>
        public InstMajBon() { }
        /// <summary>
        /// constructeur
        /// </summary>
        /// <param name="No_Interne">numero interne</param>
        public InstMajBon(string No_Interne, bool annulation = false)
            : base("bon", new Field("no_bon", No_Interne))
        {
            Annulation = annulation;
        }
        /// <summary>
        /// constructeur
        /// </summary>
        /// <param name="No_Interne">numero interne</param>
        public InstMajBon(long No_Interne, bool annulation = false)
            : base("bon", new Field("no_bon", No_Interne))
        {
            Annulation = annulation;
        }

        protected internal override string _SqlQuery() { throw new Exception("The method or operation is not implemented."); }

        /// <summary>
        /// Retourne sql
        /// </summary>
        /// <param name="Operation">operation merge</param>
        /// <param name="Version">version de l'instruction</param>
        /// <param name="NoReturns">instruction sql</param>
		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);

            NoReturn SqlReturn = new NoReturn(this, Table);

            _ChangeNumeroKey();

            ContexteMetier ContexteMetier = GetContexteMetier(Operation);
            string Commandbon = "";
            int n_total = 0;

            // Column 0 counts a line as +1 when rg is positive and -1 otherwise. Column 3 is a
            // subquery that depends only on no_bon, so every group row holds the same latest sale
            // date, taken over non-cancelled lines with positive rg. Only the listed payment types
            // count, and rows in quarantine are ignored.
            string SQL = string.Format(@"SELECT 
                                            SUM(CASE WHEN mr.rg > 0 THEN 1 ELSE -1 END), 
                                            c.code, b.date_validite, 
                                            (SELECT MAX(ee.date_vte) 
                                                FROM modreg AS mr 
                                                LEFT JOIN ligvte AS l USING(no_ligvte) 
                                                LEFT JOIN bon AS b USING(no_bon) 
                                                LEFT JOIN code AS c USING(no_code)                                                 
                                                LEFT JOIN entvte AS ee USING(no_entvte) 
                                                WHERE mr.no_bon = '{0}' AND mr.quarantaine = 0 and l.annulation = false and mr.rg > 0) , r.type_reg
                                            FROM modreg AS mr 
                                            LEFT JOIN reglement as r USING(no_reglement)
                                            LEFT JOIN ligvte AS l USING(no_ligvte) 
                                            LEFT JOIN bon AS b USING(no_bon) 
                                            LEFT JOIN code AS c USING(no_code)                                             
                                            LEFT JOIN entvte AS e USING(no_entvte) 
                                            WHERE mr.no_bon = '{0}' AND mr.quarantaine = 0 and r.type_reg IN('ra','rc','rr','rp','rb','rh') 
                                            GROUP BY c.code, b.date_validite, r.type_reg", _Fields.ValeurChamp("no_bon"));
            try
            {
                // The callback runs once per result row; the group order is not fixed, but the
                // final total does not depend on it.
                ContexteMetier.SQLReader(SQL, (data) =>
                {
                    int n_retour = data.DataReader.GetInt32(0);
                    // n_total carries across rows and Commandbon is rebuilt each time, so the
                    // statement finally run reflects the sum of all groups. Example: a group
                    // summing 2 and one summing -1 end with n_total 1 and n_retour set to 1.
                    n_total += n_retour;
                    // A positive total stores the latest return date, and zero or below clears
                    // date_retour. Note the placeholder order: {0} is the count, {1} is no_bon and
                    // {2} is the date.
                    if (n_total > 0)
                    {
                        Commandbon = String.Format("UPDATE bon SET n_retour = '{0}', date_retour = '{2}' WHERE no_bon = '{1}'", n_total, _Fields.ValeurChamp("no_bon"), StringSQL.FormatSQLDate(data.DataReader.GetDateTime(3)));
                    }
                    else
                    {
                        Commandbon = String.Format("UPDATE bon SET n_retour = '{0}', date_retour = null WHERE no_bon = '{1}'", n_total, _Fields.ValeurChamp("no_bon"));
                    }

                    using (ContexteMetier.UseLog("bon"))
                    {
                        // The NF525 audit entry is skipped for type rb. The warning below is
                        // logged for every group, with that group's own count rather than the
                        // running total.
                        if (data.DataReader.GetString(4) != "rb")
                            ContexteMetier.Logs.NF525.AuditFonctionEditeur(
                                FonctionEditeurAuditNF525.A140_E_RetourBon,
                                LoadResources.LoadPack.StringFormat("Le bon [{1}] est revenu {0} fois", n_retour, ProcedureFormatage.PCodeBarreHumains(null, null, data.DataReader.GetString(1).Trim()))
                            );

                        ContexteMetier.Logs.Warning(LoadResources.LoadPack.StringFormat("Le bon [{1}] est revenu {0} fois", n_retour, ProcedureFormatage.PCodeBarreHumains(null, null, data.DataReader.GetString(1).Trim())));
                    }

                    // When both the validity date and the latest return date are present, a return
                    // after the validity date logs one more warning.
                    if (!data.DataReader.IsDBNull(2) && !data.DataReader.IsDBNull(3))
                    {
                        DateTime date_valid = data.DataReader.GetDateTime(2);
                        DateTime date_retour = data.DataReader.GetDateTime(3);
                        if (date_valid < date_retour)
                        {
                            using (ContexteMetier.UseLog("bon"))
                            {
                                ContexteMetier.Logs.Warning(
                                    LoadResources.LoadPack.StringFormat("Le bon [{1}] valable jusqu'au {2:d} n'était plus valide à la date du {0:d}", date_retour, ProcedureFormatage.PCodeBarreHumains(null, null, data.DataReader.GetString(1).Trim()), date_valid)
                                );
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                throw new logger.UEG_Exception(ex, 0x01000044, SQL);
            }
            // With no matching modreg row the callback never runs, Commandbon stays empty and the
            // bon row is left as it was.
            if (Commandbon.Length > 0)
            {
                try
                {
                    _Execute(Commandbon);
                }
                catch (Exception ex)
                {
                    throw new logger.UEG_Exception(ex, 0x01000045, Commandbon);
                }
            }
            TypeInstruction = TypeInstruction.Update;
            NoReturns.Add(SqlReturn);
        }
    }
}
