/*
 * Replays the creation or change of a barcode row in table code, along with its critcode link to a
 * critmod/libtaille pair and a dispotaille. _WriteSql maps incoming numbers to local ones and
 * resolves no_dispotaille. It then looks up existing code rows with the same trimmed code and
 * type. Depending on how many match and whether their critmod/libtaille agree, it inserts through
 * the base class, updates the code text, remaps the incoming number, rewrites critcode, or deletes
 * mismatching rows. _LienCritCode adds the dispotaille and critcode child instructions, and
 * _Reposte hands a fresh copy of the instruction to AddUpdate when MAJUpdate allows it.
 */
namespace RepGestionBase.Replication
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using System.Xml.Serialization;
    using logger;
    using RepCommon;
    using RepGestionSQL;

    /// <summary>
    /// Several steps add fields to the critcode link only when it is the first child instruction
    /// and is an InstInsertLienMagic on table critcode.
    /// </summary>
    public class InstGencodMagic : InsInsertMagic, IInstructionCascade
    {
        /// <summary>
        /// One row of the existing-code lookup. All four numbers are kept as strings so they can be
        /// compared directly with _No_CritMod, _No_LibTaille and numero.
        /// </summary>
        private class _ControlCrit
        {
            public string No_CritMod = "";
            public string No_LibTaille = "";
            public string No_Dispotaille = "";
            public string No_Code = "";
        }

        /// <summary>
        /// Holds the critmod's magic id when no critmod value was known at construction. _WriteSql
        /// resolves it through _DicMagic and then resets it to 0.
        /// </summary>
        private uint _idCritmod;

        /// <summary>
        /// Serialized as an XML attribute, so a pending magic id travels with the instruction.
        /// </summary>
        [XmlAttribute("idCritmod")]
        public uint idCritmod
        {
            get
            {
                return _idCritmod;
            }
            set
            {
                _idCritmod = value;
            }
        }

        /// <summary>
        /// Once _WriteSql has run, this holds the local critmod number that _Reposte passes on.
        /// </summary>
        [XmlAttribute("No_CritMod")]
        public string No_CritMod
        {
            get
            {
                return _No_CritMod;
            }
            set
            {
                _No_CritMod = value;
            }
        }

        [XmlAttribute("No_LibTaille")]
        public string No_LibTaille
        {
            get
            {
                return _No_LibTaille;
            }
            set
            {
                _No_LibTaille = value;
            }
        }

        private string _No_CritMod = "";

        private string _No_LibTaille = "";

        /// <summary>
        /// True by default. It gates _Reposte, StopCascade clears it, and DoCascade reports it.
        /// </summary>
        public bool MAJUpdate = true;

        public InstGencodMagic()
        {
        }

        /// <summary>
        /// Targets table code. The critmod is stored either by value or, when the value is empty,
        /// by magic id for later resolution.
        /// </summary>
        public InstGencodMagic(Fields fields, MagicField MagicCritMod, long No_LibTaille)
            : base("code", fields)
        {
            if (MagicCritMod.Value != "")
            {
                _No_CritMod = MagicCritMod.Value;
            }
            else
            {
                idCritmod = MagicCritMod.MagicID;
            }
            _No_LibTaille = No_LibTaille.ToString();
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            // Two contexts come from the same call: contexteMetier2 serves the dispotaille lookups
            // and contexteMetier serves the code lookup.
            ContexteReplicateur contexteMetier = GetContexteMetier(Operation);
            ContexteReplicateur contexteMetier2 = GetContexteMetier(Operation);
            NoReturn item = new NoReturn(this, _Table);
            // The key is changed before no_code is read.
            _ChangeNumeroKey();
            var numero = _Fields.ValeurChamp("no_code");
            // "%nil%" and "" both mean no number, which later leads to the new-row path or to
            // _InsertToUpdate inserting.
            if (numero == "%nil%" || numero == "")
            {
                numero = "";
            }
            else
            {
                _ReturnRNoInterne("no_code", numero, "code");
                // The incoming number is also put on the critcode child so the link points at the
                // same code row.
                if (_Instructions.Count > 0 && _Instructions[0].Table == "critcode" && _Instructions[0] is InstInsertLienMagic)
                {
                    ((InstInsertLienMagic)_Instructions[0]).Fields.Add(new Field("no_code", numero));
                }
            }
            // A non-zero id means the critmod value must come from the operation's _DicMagic. A
            // missing entry raises UEG_Exception on no_critmod.
            if (idCritmod != 0)
            {
                if (Operation._EspaceOperation._DicMagic.ContainsKey(idCritmod))
                {
                    _No_CritMod = Operation._EspaceOperation._DicMagic[idCritmod].Valeur;
                    // Reset so that a second pass does not look the id up again.
                    idCritmod = 0u;
                }
                else
                {
                    throw new UEG_Exception(16777373, Table, "no_critmod");
                }
            }
            // Both numbers are mapped to local numbers before they are compared with the rows read
            // from the database.
            _No_CritMod = _ReturnRNoInterne("no_critmod", _No_CritMod, "critmod");
            _No_LibTaille = _ReturnRNoInterne("no_libtaille", _No_LibTaille, "libtaille");
            long? no_dispotaille = null;
            // For an update, the critcode child's no_dispotaille is taken, if present, and mapped
            // to its local number.
            if (TypeInstruction == TypeInstruction.Update && _Instructions.Count > 0)
            {
                var noDispotail = "";
                if (_Instructions[0].Table == "critcode" && _Instructions[0] is InstInsertLienMagic)
                {
                    noDispotail = ((InstInsertLienMagic)_Instructions[0]).Fields.ValeurChamp("no_dispotaille");
                }
                if (noDispotail != null && noDispotail != "")
                {
                    noDispotail = _ReturnRNoInterne("no_dispotaille", noDispotail, "dispotaille");
                    try
                    {
                        // A non-numeric value is swallowed and leaves no_dispotaille null, so the
                        // lookup by libtaille and critmod runs instead.
                        no_dispotaille = Convert.ToInt64(noDispotail);
                    }
                    catch { }
                }
            }
            if (no_dispotaille == null)
            {
                // Finds the dispotaille of this size and model; it stays null when no row matches.
                contexteMetier2.SQLReader($@"SELECT DISTINCT no_dispotaille FROM dispotaille WHERE no_libtaille = '{_EscapeSql(_No_LibTaille)}' and no_critmod = '{_EscapeSql(_No_CritMod)}'", data =>
                {
                    no_dispotaille = data.DataReader.GetInt64(0);
                });
            }
            else
            {
                // With a known dispotaille, the libtaille and critmod stored on it replace the
                // incoming ones.
                contexteMetier2.SQLReader($@"SELECT DISTINCT no_libtaille, no_critmod  FROM dispotaille WHERE no_dispotaille = {no_dispotaille}", data =>
              {
                  _No_LibTaille = data.DataReader.GetInt64(0).ToString();
                  _No_CritMod = data.DataReader.GetInt64(1).ToString();
              });
            }
            // The resolved dispotaille is passed on to the critcode child.
            if (no_dispotaille != null && _Instructions.Count > 0 && _Instructions[0].Table == "critcode" && _Instructions[0] is InstInsertLienMagic)
            {
                ((InstInsertLienMagic)_Instructions[0]).Fields.Add(new Field("no_dispotaille", no_dispotaille));
            }
            TTypeDeCode type = (TTypeDeCode)Convert.ToInt32(_Fields.ValeurChamp("type"));
            // Spaces and leading zeros are removed, so " 0012345 " becomes "12345". A code made
            // only of zeros becomes "" and takes the blank-code path.
            var code = _Fields.ValeurChamp("code").Trim().TrimStart('0');

            if (code != "")
            {
                // The LEFT JOIN yields one row per critcode link of each code row with the same
                // code text and type.
                string sql = $@"SELECT cc.no_critmod, cc.no_libtaille, c.no_code, cc.no_dispotaille FROM code AS c LEFT JOIN critcode AS cc ON (cc.no_code = c.no_code) WHERE c.code = '{_EscapeSql(code)}' AND c.type = '{(int)type}'";
                var ListControlCrit = new List<_ControlCrit>();
                contexteMetier.SQLReader(sql, data =>
                    {
                        var controlCrit = new _ControlCrit();
                        controlCrit.No_CritMod = data.DataReader.GetString(0);
                        controlCrit.No_LibTaille = data.DataReader.GetString(1);
                        controlCrit.No_Code = data.DataReader.GetString(2);
                        controlCrit.No_Dispotaille = data.DataReader.GetString(3);
                        ListControlCrit.Add(controlCrit);
                    });

                // No existing row: the number is checked and either inserted with its links or its
                // code text is updated.
                if (ListControlCrit.Count == 0)//pas trouvé
                {
                    _InsertToUpdate(numero, code, NoReturns, Version, no_dispotaille);
                }
                else if (ListControlCrit.Count == 1)
                {
                    var controlCrit = ListControlCrit[0];
                    // The existing row has the same size and model. If the incoming number
                    // differs, it is mapped onto the existing no_code and the critcode child is
                    // repointed; nothing is written to code.
                    if (controlCrit.No_CritMod == _No_CritMod && controlCrit.No_LibTaille == _No_LibTaille)
                    {
                        if (controlCrit.No_Code != numero && numero != "")
                        {
                            _GestionMappage(numero, controlCrit.No_Code, "code");
                            numero = controlCrit.No_Code;
                            if (_Instructions.Count > 0 && _Instructions[0].Table == "critcode" && _Instructions[0] is InstInsertLienMagic)
                            {
                                ((InstInsertLienMagic)_Instructions[0]).Fields.Add(new Field("no_code", controlCrit.No_Code));
                            }
                        }
                    }
                    else
                    {
                        // Same code row but a different size: critcode is rewritten. The INSERT
                        // with ON CONFLICT DO NOTHING adds the link when no critcode row existed
                        // for this number.
                        if (controlCrit.No_Code == numero)//màj selon la taille
                        {
                            using (DbCommand command = _Operation._SqlConnection.CreateCommand())
                            {
                                // A null dispotaille is written as the unquoted literal NULL.
                                sql = $@"UPDATE critcode SET no_critmod = '{_EscapeSql(_No_CritMod)}', no_libtaille = '{_EscapeSql(_No_LibTaille)}', no_dispotaille = {(object)no_dispotaille ?? "NULL"} WHERE no_code = '{_EscapeSql(numero)}'";
                                command.CommandText = sql;
                                command.ExecuteNonQuery();
                                sql = $@"INSERT INTO critcode (no_critmod, no_libtaille, no_code, no_dispotaille) VALUES ('{_EscapeSql(_No_CritMod)}', '{_EscapeSql(_No_LibTaille)}', '{_EscapeSql(numero)}', {(object)no_dispotaille ?? "NULL"}) ON CONFLICT DO NOTHING";
                                command.CommandText = sql;
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // The same barcode belongs to another row with a different size, so
                            // that row is deleted before ours is inserted or updated and reposted.
                            if (controlCrit.No_CritMod != _No_CritMod || controlCrit.No_LibTaille != _No_LibTaille)
                            {
                                using (DbCommand command = _Operation._SqlConnection.CreateCommand())
                                {
                                    sql = $@"DELETE FROM code WHERE no_code = '{_EscapeSql(controlCrit.No_Code)}'";
                                    command.CommandText = sql;
                                    command.ExecuteNonQuery();
                                }
                                _InsertToUpdate(numero, code, NoReturns, Version, no_dispotaille);
                                _Reposte(numero, no_dispotaille);
                            }
                        }
                    }
                }
                else
                {
                    // Several rows share this barcode. Each row with a different size is deleted.
                    // Our row is inserted only if none of them had the same size, and the
                    // instruction is reposted in every case.
                    var rienAFaire = true;
                    foreach (var ctrlCrit in ListControlCrit)
                    {
                        if (ctrlCrit.No_CritMod != _No_CritMod || ctrlCrit.No_LibTaille != _No_LibTaille)
                        {
                            using (DbCommand command = _Operation._SqlConnection.CreateCommand())
                            {
                                sql = $@"DELETE FROM code WHERE no_code = '{_EscapeSql(ctrlCrit.No_Code)}'";
                                command.CommandText = sql;
                                command.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            rienAFaire = false;
                        }
                    }
                    if (rienAFaire)
                    {
                        _LienCritCode(no_dispotaille);
                        base._WriteSql(Operation, Version, NoReturns);
                    }
                    _Reposte(numero, no_dispotaille);
                }
            }
            else
            {
                // Blank code with no number: a new row whose barcode comes from AutoCodeBarres.
                if (numero == "")//nouvelle ligne
                {
                    _LienCritCode(no_dispotaille);
                    // A default calculation is added only if none is set, so one supplied by the
                    // caller is kept.
                    if (AutoCalCuls.Count == 0)
                    {
                        AutoCalCuls.AddRange(new AutoCalCul[] { new AutoCodeBarres("20<id>______<key>", TTypeDeCode.UPC_A, TTypeDeCode.EAN_13) });
                    }
                    base._WriteSql(Operation, Version, NoReturns);
                }
                else
                {
                    // Blank code for an existing number: that code row is deleted.
                    using (DbCommand command = _Operation._SqlConnection.CreateCommand())
                    {
                        string sql = $@"DELETE FROM code WHERE no_code = '{_EscapeSql(numero)}'";
                        command.CommandText = sql;
                        command.ExecuteNonQuery();
                    }
                }
            }
            // Every path ends with the instruction switched to Update.
            TypeInstruction = TypeInstruction.Update;
        }

        /// <summary>
        /// Builds a copy from the current Fields and the local critmod and libtaille, gives it a
        /// new replicator id and a critcode child with the local numbers, and passes it to
        /// AddUpdate. Convert.ToInt64 throws if No_LibTaille is not numeric.
        /// </summary>
        private void _Reposte(string no_code, long? no_dispotaille)
        {
            if (_Operation._Environment.Daemon.IsTLR && MAJUpdate)
            {
                InstGencodMagic instGencodMagic = new InstGencodMagic(Fields, new MagicField("no_critmod", No_CritMod, 0u), Convert.ToInt64(No_LibTaille));
                instGencodMagic.NewIdReplicateur();
                Fields fields2 = new Fields();
                fields2.Add(new Field("no_critmod", _No_CritMod));
                fields2.Add(new Field("no_libtaille", _No_LibTaille));
                fields2.Add(new Field("no_dispotaille", no_dispotaille));
                fields2.Add(new Field("no_code", no_code));
                instGencodMagic._Instructions.Add(new InstInsertLienMagic("critcode", fields2, false));
                AddUpdate(instGencodMagic);
            }
        }

        /// <summary>
        /// Acts only for an insert that has no children yet, so repeated calls do not add duplicate
        /// links. The same MagicTaille object is given to both the dispotaille and critcode
        /// children.
        /// </summary>
        private void _LienCritCode(long? no_dispotaille)
        {
            if (TypeInstruction == TypeInstruction.Insert && _Instructions.Count == 0)
            {
                // The value is "" when no dispotaille is known, otherwise its number, and a new
                // rep magic is attached.
                var MagicTaille = new MagicField("no_dispotaille", (!no_dispotaille.HasValue) ? "" : (no_dispotaille.HasValue ? no_dispotaille.ToString() : null), MagicNumber.CreateRepMagic());
                Field fieldNumero = Fields.ReturnObject("no_code");
                if (no_dispotaille == null)
                {
                    Fields fieldsDispoTaille = new Fields();
                    fieldsDispoTaille.Add(new Field("no_critmod", _No_CritMod));
                    fieldsDispoTaille.Add(new Field("no_libtaille", _No_LibTaille));
                    fieldsDispoTaille.Add(MagicTaille);
                    InsInsertMagic instDispoTaille = new InsInsertMagic("dispotaille", fieldsDispoTaille);
                    instDispoTaille.NewIdReplicateur();

                    Instructions.Add(instDispoTaille);
                }

                Fields fieldsCritcode = new Fields();
                fieldsCritcode.Add(new Field("no_critmod", _No_CritMod));
                fieldsCritcode.Add(new Field("no_libtaille", _No_LibTaille));
                fieldsCritcode.Add(MagicTaille);
                fieldsCritcode.Add(fieldNumero);
                InstInsertLienMagic instCritcode = new InstInsertLienMagic("critcode", fieldsCritcode, false);
                instCritcode.NewIdReplicateur();
                Instructions.Add(instCritcode);
            }
        }

        /// <summary>
        /// Inserts with links when the number is blank or no code row has it; otherwise only the
        /// code text of that row is updated.
        /// </summary>
        private void _InsertToUpdate(string no_code, string code, NoReturns NoReturns, double Version, long? no_dispotaille)
        {
            var recupNumero = 0;
            if (no_code != "")
            {
                var sql = $@"SELECT count(*) FROM code WHERE no_code = '{_EscapeSql(no_code)}'";
                using (DbCommand command = _Operation._SqlConnection.CreateCommand())
                {
                    command.CommandText = sql;
                    recupNumero = Convert.ToInt32(command.ExecuteScalar());
                }
            }
            if (recupNumero == 0)
            {
                _LienCritCode(no_dispotaille);
                base._WriteSql(_Operation, Version, NoReturns);
            }
            else
            {
                var sql = $@"UPDATE code SET code = '{_EscapeSql(code)}' WHERE no_code = '{_EscapeSql(no_code)}'";
                using (DbCommand command = _Operation._SqlConnection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Doubles apostrophes for quoted SQL literals; null passes through.
        /// </summary>
        private static string _EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// After this call, _Reposte does nothing.
        /// </summary>
        public void StopCascade()
        {
            MAJUpdate = false;
        }

        public bool DoCascade()
        {
            return MAJUpdate;
        }

        /// <summary>
        /// Switches the instruction to Update.
        /// </summary>
        public void SetReplicateurInstruction()
        {
            TypeInstruction = TypeInstruction.Update;
        }

        public Instruction GetInstruction()
        {
            return this;
        }
    }
}
