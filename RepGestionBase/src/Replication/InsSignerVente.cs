/*
 * Computes a signature for a row in one of seven sale or total tables and writes it to that row
 * while an instruction is replayed. On an insert, the Signature helpers build the signature from
 * the row's key. An UPDATE stores it, and the signature fields are appended to the instruction's
 * own field list. For any other instruction type, the signature already carried in the fields is
 * written back under the table's key column. In both cases the instruction is then switched to
 * Update and its NoReturn is registered.
 */
namespace RepGestionBase.Replication
{
    using RepCommon;
    using RepGestionSQL;
    using System;
    using System.Xml.Serialization;

    public class InsSignerVente : InstructionIU
    {
        public InsSignerVente()
        {
        }

        /// <summary>
        /// The key field is the only field passed to the base. _WriteSql reads it back by column
        /// name (no_ligvte, no_duplicata, code_grandtotal…), so Numero's name must match the key
        /// column of Table.
        /// </summary>
        public InsSignerVente(string Table, MagicField Numero) : base(Table, new Field[] { Numero })
        {
        }

        protected internal override string _SqlQuery()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Writes the signature and then registers item in NoReturns. If a Signature call, a key
        /// conversion or an UPDATE throws, item is never added.
        /// </summary>
        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            base._InitEnvironement(Operation);
            ContexteMetier metier = base.GetContexteMetier(Operation);
            // Built before the branches but added to NoReturns only as the last step, after the
            // type has been switched to Update.
            NoReturn item = new NoReturn(this, base.Table);
            TypeInstruction instruction = base.TypeInstruction;
            if (instruction == TypeInstruction.Insert)
            {
                // The "Archivages" log scope lasts until every signature UPDATE and field addition
                // for the insert case is done.
                using (metier.UseLog("Archivages", true, true, false, false, null, new object[0]))
                {
                    // Called before any key value is read from _Fields.
                    base.GetUpdateMagicField(Operation, false, null, true);
                    string TableOrigine = "";
                    string numeroCode = "";
                    // The initial value is never used: only the total cases read dateHeure, and
                    // each of them overwrites it first.
                    DateTime dateHeure = DateTime.Now;
                    string signature = "";
                    string signatureFac = "";
                    string tableDeSignature = base.Table;
                    // For a table not listed here, signature stays empty, no UPDATE runs, and an
                    // empty signature field is still appended afterwards.
                    switch (tableDeSignature)
                    {
                        case "ligvte":
                            // TableOrigine holds the ligvte key here despite its name.
                            // Convert.ToInt64 throws on a non-numeric key, before any UPDATE.
                            TableOrigine = base._Fields.ReturnObject("no_ligvte").Value;
                            signature = Signature.GetChaineVente(metier, Convert.ToInt64(TableOrigine));
                            base._Execute(string.Format("UPDATE ligvte SET signature = '{0}' WHERE no_ligvte = {1}", (object)signature, (object)TableOrigine));
                            break;
                        case "duplicata":
                            string Id_Duplicata = base._Fields.ReturnObject("no_duplicata").Value;
                            signature = Signature.GetChaineDuplicata(metier, Convert.ToInt64(Id_Duplicata));
                            base._Execute(string.Format("UPDATE duplicata SET signature = '{0}' WHERE no_duplicata = {1}", (object)signature, (object)Id_Duplicata));
                            break;
                        case "grandticket":
                            // grandticket rows are keyed by the sale line number no_ligvte, not by
                            // a key of their own.
                            TableOrigine = base._Fields.ReturnObject("no_ligvte").Value;
                            signature = Signature.GetChaineGrandTicket(metier, Convert.ToInt64(TableOrigine));
                            base._Execute(string.Format("UPDATE grandticket SET signature = '{0}' WHERE no_ligvte = {1}", (object)signature, (object)TableOrigine));
                            break;
                        case "grandtotal":
                            numeroCode = base._Fields.ReturnObject("code_grandtotal").Value;
                            // The code must start with eight digits: characters 0–3 are the year,
                            // 4–5 the month and 6–7 the day. A shorter code throws
                            // ArgumentOutOfRangeException from Substring.
                            dateHeure = new DateTime(Convert.ToInt32(numeroCode.Substring(0, 4)), Convert.ToInt32(numeroCode.Substring(4, 2)), Convert.ToInt32(numeroCode.Substring(6, 2)));
                            signature = Signature.GetChaineGrandTotalJournalier(metier, dateHeure, metier.NUR, "");
                            // Two signatures are derived from the same day and NUR. The "" suffix
                            // gives the main one and "_fac" gives the one stored in signature_fac.
                            signatureFac = Signature.GetChaineGrandTotalJournalier(metier, dateHeure, metier.NUR, "_fac");
                            // Appended so the instruction's fields carry signature_fac alongside
                            // signature.
                            _Fields.Add(new Field("signature_fac", signatureFac));
                            // The WHERE key is not numeroCode itself. It is rebuilt as the day in
                            // yyyyMMdd form followed by metier.NUR, so only the row whose code has
                            // exactly that form is updated.
                            base._Execute(string.Format("UPDATE grandtotal SET signature = '{0}', signature_fac = '{2}' WHERE code_grandtotal = {1}", (object)signature, (object)string.Format("{0:yyyyMMdd}{1}", (object)dateHeure, (object)metier.NUR), signatureFac));
                            break;
                        case "facture":
                            string Id_Facture = base._Fields.ReturnObject("no_facture").Value;
                            signature = Signature.GetChaineFacture(metier, Convert.ToInt64(Id_Facture));
                            base._Execute(string.Format("UPDATE facture SET signature = '{0}' WHERE no_facture = {1}", (object)signature, (object)Id_Facture));
                            break;
                        case "grandtotalperiode":
                            numeroCode = base._Fields.ReturnObject("code_grandtotalperiode").Value;
                            // Only year and month come from the code; the day is fixed at 1, so
                            // any day within the month gives the same period signature.
                            dateHeure = new DateTime(Convert.ToInt32(numeroCode.Substring(0, 4)), Convert.ToInt32(numeroCode.Substring(4, 2)), 1);
                            signature = Signature.GetChaineGrandTotalPeriode(metier, dateHeure, metier.NUR, "");
                            signatureFac = Signature.GetChaineGrandTotalPeriode(metier, dateHeure, metier.NUR, "_fac");
                            _Fields.Add(new Field("signature_fac", signatureFac));
                            // Key rebuilt as yyyyMM followed by metier.NUR.
                            base._Execute(string.Format("UPDATE grandtotalperiode SET signature = '{0}', signature_fac = '{2}' WHERE code_grandtotalperiode = {1}", (object)signature, (object)string.Format("{0:yyyyMM}{1}", (object)dateHeure, (object)metier.NUR), signatureFac));
                            break;
                        case "grandtotalperiodeexercice":
                            numeroCode = base._Fields.ReturnObject("code_grandtotalperiodeexercice").Value;
                            dateHeure = new DateTime(Convert.ToInt32(numeroCode.Substring(0, 4)), Convert.ToInt32(numeroCode.Substring(4, 2)), 1);
                            signature = Signature.GetChaineGrandTotalPeriodeExercice(metier, dateHeure, metier.NUR, "");
                            signatureFac = Signature.GetChaineGrandTotalPeriodeExercice(metier, dateHeure, metier.NUR, "_fac");
                            _Fields.Add(new Field("signature_fac", signatureFac));
                            // Same year-month keying as the period totals, using the fiscal-period
                            // signature helpers.
                            base._Execute(string.Format("UPDATE grandtotalperiodeexercice SET signature = '{0}', signature_fac = '{2}' WHERE code_grandtotalperiodeexercice = {1}", (object)signature, (object)string.Format("{0:yyyyMM}{1}", (object)dateHeure, (object)metier.NUR), signatureFac));
                            break;

                    }
                    // Appended after the switch, for every table including unknown ones. The
                    // non-insert branch reads this same "signature" field name.
                    _Fields.Add(new Field("signature", signature));
                    _Fields.Add(new Field("signature_dv", ""));
                }
            }
            else
            {
                // Non-insert instructions arrive with a signature already computed. Only the key
                // column and its value are chosen here.
                string whereKey = "";
                string idTable = "";
                // The key columns mirror those of the insert branch; grandticket again uses
                // no_ligvte.
                switch (base.Table)
                {
                    case "ligvte":
                        whereKey = "no_ligvte";
                        idTable = base._Fields.ReturnObject("no_ligvte").Value;
                        break;
                    case "duplicata":
                        whereKey = "no_duplicata";
                        idTable = base._Fields.ReturnObject("no_duplicata").Value;
                        break;
                    case "grandticket":
                        whereKey = "no_ligvte";
                        idTable = base._Fields.ReturnObject("no_ligvte").Value;
                        break;
                    case "grandtotal":
                        whereKey = "code_grandtotal";
                        idTable = base._Fields.ReturnObject("code_grandtotal").Value;
                        break;
                    case "facture":
                        whereKey = "no_facture";
                        idTable = base._Fields.ReturnObject("no_facture").Value;
                        break;
                    case "grandtotalperiode":
                        whereKey = "code_grandtotalperiode";
                        idTable = base._Fields.ReturnObject("code_grandtotalperiode").Value;
                        break;
                    case "grandtotalperiodeexercice":
                        whereKey = "code_grandtotalperiodeexercice";
                        idTable = base._Fields.ReturnObject("code_grandtotalperiodeexercice").Value;
                        break;
                }
                // Unlike the insert branch, both the signature and the key are escaped and quoted,
                // so the key is compared as a string literal.
                base._Execute(string.Format("UPDATE {0} SET signature = '{1}' WHERE {2} = '{3}'", new object[] { base.Table, _EscapeSql(base._Fields.ReturnObject("signature").Value), whereKey, _EscapeSql(idTable) }));
            }
            // Set after either branch, so the instruction always leaves as an Update.
            base.TypeInstruction = TypeInstruction.Update;
            NoReturns.Add(item);
        }

        /// <summary>
        /// Doubles each apostrophe so the value can sit inside a quoted SQL literal; for example,
        /// l'article becomes l''article. Null is returned unchanged.
        /// </summary>
        private static string _EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
