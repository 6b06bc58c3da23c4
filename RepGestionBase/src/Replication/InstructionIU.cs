/*
 * Instructions d'écriture de lignes : la base à champs (InstructionIU), l'insertion,
 * la mise à jour par numéro ou par condition, l'insertion ou mise à jour selon des clés,
 * la suppression, la mise en quarantaine et la commande SQL brute.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Instruction qui porte des champs.
    /// </summary>
    public abstract class InstructionIU : Instruction
    {
        protected Fields _Fields = new Fields();

        /// <summary>Faire suivre la ligne au service maître quand elle est écrite par un service fils.</summary>
        [XmlAttribute("FUM"), DefaultValue(true)]
        public bool ForceUpdateMaster = true;

        public Fields Fields
        {
            get { return _Fields; }
            set { _Fields = value; }
        }

        protected InstructionIU()
        {
        }

        protected InstructionIU(string Table, IEnumerable<Field> Fields)
        {
            _Table = Table;
            _Fields.Add(Fields);
        }

        protected InstructionIU(string Table, Field Field)
            : this(Table, new Field[] { Field })
        {
        }

        /// <summary>
        /// Traduit par la table mappage le numéro interne et les numéros (no_...) des lignes référencées.
        /// </summary>
        protected internal void _ChangeNumeroKey()
        {
            foreach (Field f in _Fields.ToArray())
            {
                if (f.IsRef() || f is UField || f.Champ.Length <= 3 || !f.Champ.StartsWith("no_", StringComparison.OrdinalIgnoreCase))
                    continue;
                f.Value = _ReturnRNoInterne(f.Champ, f.Value, f.Champ.Substring(3).ToLower());
            }
        }

        /// <summary>Impose le numéro interne de la ligne.</summary>
        protected internal void _ForceNoInterne(string No)
        {
            Field cle = _Fields.ReturnObject(ChampInterne());
            if (cle is MagicField)
            {
                cle.Value = No;
                _Operation._EspaceOperation.AddMagic(new NoReturns.IDRetour(((MagicField)cle).MagicID, No, true));
            }
            else
                _Fields.Add(new Field(ChampInterne(), No));
        }

        /// <summary>
        /// Résout les numéros magiques : le numéro interne (calculé s'il est absent ou à résoudre, ou imposé par Valeur)
        /// quand CleInterne est posé, et les champs qui désignent des lignes déjà écrites dans l'opération quand AutresChamps
        /// l'est (le numéro interne aussi sans CleInterne, quand la ligne désignée est déjà écrite).
        /// </summary>
        public void GetUpdateMagicField(Operation Operation, bool CleInterne, object Valeur, bool AutresChamps)
        {
            _InitEnvironement(Operation);
            EspaceOperation espace = Operation._EspaceOperation;
            string champCle = ChampInterne();
            if (CleInterne)
            {
                Field cle = _Fields.ReturnObject(champCle);
                MagicField magique = cle as MagicField;
                NoReturns.IDRetour connu;
                if (magique != null && espace._DicMagic.TryGetValue(magique.MagicID, out connu))
                    magique.Value = connu.Valeur;
                else if (cle == null || cle.IsRef())
                    _ForceNoInterne(Valeur != null ? Field.Format(Valeur) : CalNoInterne());
                else if (magique != null)
                    espace.AddMagic(new NoReturns.IDRetour(magique.MagicID, magique.Value, true));
            }
            if (AutresChamps)
            {
                foreach (Field f in _Fields.ToArray())
                {
                    MagicField m = f as MagicField;
                    NoReturns.IDRetour r;
                    bool cle = string.Equals(f.Champ, champCle, StringComparison.OrdinalIgnoreCase);
                    if (m == null || (cle && CleInterne))
                        continue;
                    if (espace._DicMagic.TryGetValue(m.MagicID, out r))
                        m.Value = r.Valeur;
                    else if (m.IsRef() && !cle)
                        throw new InvalidOperationException(LoadResources.LoadPack.StringFormat("Le champ {0} de {1} désigne une ligne inconnue (magique {2})", f.Champ, _Table, m.MagicID));
                }
            }
        }

        /// <summary>
        /// La valeur d'un champ passée en paramètre ; SafeValue est d'abord appelé pour les champs qui réécrivent leur valeur (RefXMLField).
        /// </summary>
        protected string _ValeurChamp(Field Champ, bool Affectation)
        {
            Champ.SafeValue(_Operation._Environment, _Operation._SqlConnection, Affectation);
            return _Valeur(Champ.Value);
        }

        /// <summary>L'insertion des champs : colonnes et valeurs en paramètres.</summary>
        protected string _SqlInsert()
        {
            Field[] champs = _Fields.ToArray();
            return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", _Table,
                string.Join(", ", champs.Select(f => f.Champ)),
                string.Join(", ", champs.Select(f => _ValeurChamp(f, true))));
        }

        /// <summary>Les affectations d'une mise à jour, sans le numéro interne, les valeurs en paramètres.</summary>
        protected string _SqlSet()
        {
            StringBuilder sql = new StringBuilder();
            foreach (Field f in _Fields)
            {
                if (string.Equals(f.Champ, ChampInterne(), StringComparison.OrdinalIgnoreCase))
                    continue;
                if (sql.Length > 0)
                    sql.Append(", ");
                UField u = f as UField;
                // Un opérande numérique s'écrit tel quel, comme UField.SafeValue le rend (« ~1 » est une expression, pas une valeur).
                sql.Append(f.Champ).Append(" = ").Append(u != null ? u.Expression(u.IsNumeric && u.Value != Field.Nil ? u.Value : _Valeur(u.Value)) : _ValeurChamp(f, true));
            }
            return sql.ToString();
        }

        /// <summary>Écrit les instructions filles puis rend le retour de celle-ci.</summary>
        protected void _WriteFilles(Operation Operation, double Version, NoReturns NoReturns, NoReturn Retour)
        {
            foreach (Instruction fille in _Instructions)
                fille._WriteSql(Operation, Version, NoReturns);
            NoReturns.Add(Retour);
        }
    }

    /// <summary>
    /// Insertion d'une ligne ; son numéro interne est calculé par le service qui la reçoit, et les calculs automatiques (codes, numéros) sont faits avant l'écriture.
    /// </summary>
    public class InstructionInsert : InstructionIU
    {
        public AutoCalCuls AutoCalCuls = new AutoCalCuls();

        public InstructionInsert()
        {
        }

        public InstructionInsert(string Table, Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InstructionInsert(string Table, Fields Fields)
            : base(Table, Fields)
        {
        }

        protected internal override string _SqlQuery()
        {
            return _SqlInsert();
        }

        /// <summary>La ligne a-t-elle son propre numéro interne, à calculer s'il manque ?</summary>
        protected virtual bool _AvecCleInterne
        {
            get { return true; }
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            GetUpdateMagicField(Operation, _AvecCleInterne, null, true);
            foreach (AutoCalCul calcul in AutoCalCuls)
                calcul.CalCul(this, NoReturns, Operation._EspaceOperation);
            _ChangeNumeroKey();
            NoReturn retour = new NoReturn(this, _Table);
            _Execute();
            TypeInstruction = TypeInstruction.Insert;
            _WriteFilles(Operation, Version, NoReturns, retour);
        }
    }

    /// <summary>Insertion dont le numéro interne est un champ magique rendu au client.</summary>
    public class InsInsertMagic : InstructionInsert
    {
        public InsInsertMagic()
        {
        }

        public InsInsertMagic(string Table, params Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InsInsertMagic(string Table, Fields Fields)
            : base(Table, Fields)
        {
        }
    }

    /// <summary>
    /// Insertion d'une ligne de liaison, sans numéro interne propre quand AvecCle est faux : seuls les champs donnés sont écrits.
    /// </summary>
    public class InstInsertLienMagic : InstructionInsert
    {
        [XmlAttribute("Cle"), DefaultValue(true)]
        public bool AvecCle = true;

        public InstInsertLienMagic()
        {
        }

        public InstInsertLienMagic(string Table, Field[] Fields, bool AvecCle)
            : base(Table, Fields)
        {
            this.AvecCle = AvecCle;
        }

        public InstInsertLienMagic(string Table, Fields Fields, bool AvecCle)
            : base(Table, Fields)
        {
            this.AvecCle = AvecCle;
        }

        protected override bool _AvecCleInterne
        {
            get { return AvecCle; }
        }
    }

    /// <summary>Mise à jour d'une ligne par son numéro interne.</summary>
    public class InstructionUpdate : InstructionIU
    {
        public InstructionUpdate()
        {
        }

        public InstructionUpdate(string Table, Field[] Fields, string Numero)
            : base(Table, Fields)
        {
            _Fields.Add(new Field(ChampInterne(), Numero));
        }

        public InstructionUpdate(string Table, Fields Fields, string Numero)
            : this(Table, Fields.ToArray(), Numero)
        {
        }

        public InstructionUpdate(string Table, Field Field, string Numero)
            : this(Table, new Field[] { Field }, Numero)
        {
        }

        protected internal override string _SqlQuery()
        {
            string set = _SqlSet();
            return string.Format("UPDATE {0} SET {1} WHERE {2} = {3}", _Table, set, ChampInterne(), _ValeurChamp(_Fields.ReturnObject(ChampInterne()), false));
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            GetUpdateMagicField(Operation, false, null, true);
            _ChangeNumeroKey();
            NoReturn retour = new NoReturn(this, _Table);
            _Execute();
            TypeInstruction = TypeInstruction.Update;
            _WriteFilles(Operation, Version, NoReturns, retour);
        }
    }

    /// <summary>Mise à jour d'une ligne désignée par son numéro ou par un champ magique.</summary>
    public class InsUpdateMagic : InstructionUpdate
    {
        public InsUpdateMagic()
        {
        }

        public InsUpdateMagic(string Table, Field[] Fields, string Numero)
            : base(Table, Fields, Numero)
        {
        }

        public InsUpdateMagic(string Table, Field Field, string Numero)
            : base(Table, Field, Numero)
        {
        }

        public InsUpdateMagic(string Table, Fields Fields, string Numero)
            : base(Table, Fields, Numero)
        {
        }

        public InsUpdateMagic(string Table, Field[] Fields, MagicField Numero)
            : base(Table, Fields, "")
        {
            _Fields.Add(new MagicField(ChampInterne(), Numero.Value, Numero.MagicID));
        }

        public InsUpdateMagic(string Table, Field Field, MagicField Numero)
            : this(Table, new Field[] { Field }, Numero)
        {
        }

        public InsUpdateMagic(string Table, Field[] Fields, long? Numero)
            : this(Table, Fields, Numero == null ? null : Numero.Value.ToString(CultureInfo.InvariantCulture))
        {
        }

        public InsUpdateMagic(string Table, Field Field, long? Numero)
            : this(Table, new Field[] { Field }, Numero)
        {
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            MagicField cle = _Fields.ReturnObject(ChampInterne()) as MagicField;
            NoReturns.IDRetour r;
            if (cle != null && Operation._EspaceOperation._DicMagic.TryGetValue(cle.MagicID, out r))
                cle.Value = r.Valeur;
            base._WriteSql(Operation, Version, NoReturns);
        }
    }

    /// <summary>
    /// Mise à jour des lignes qui remplissent une condition ; ses paramètres {n} prennent les valeurs données.
    /// </summary>
    public class InstructionUpdateWithCondition : InstructionIU
    {
        public string Condition = "";

        public Field[] Valeurs = new Field[0];

        /// <summary>Traduire par la table mappage les valeurs no_... de la condition.</summary>
        [XmlAttribute("Map"), DefaultValue(true)]
        public bool Mappage = true;

        public InstructionUpdateWithCondition()
        {
        }

        public InstructionUpdateWithCondition(string Table, Field[] Fields, string Condition, Field[] Valeurs, bool Mappage = true)
            : base(Table, Fields)
        {
            this.Condition = Condition;
            this.Valeurs = Valeurs ?? new Field[0];
            this.Mappage = Mappage;
        }

        protected internal override string _SqlQuery()
        {
            object[] valeurs = Valeurs.Select(v => (object)_EscapeSql(Mappage && v.Champ.StartsWith("no_", StringComparison.OrdinalIgnoreCase)
                ? _ReturnRNoInterne(v.Champ, v.Value, v.Champ.Substring(3).ToLower()) : v.Value)).ToArray();
            return string.Format("UPDATE {0} SET {1} WHERE {2}", _Table, _SqlSet(), string.Format(CultureInfo.InvariantCulture, Condition, valeurs));
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            GetUpdateMagicField(Operation, false, null, true);
            NoReturn retour = new NoReturn(this, _Table);
            _Execute();
            TypeInstruction = TypeInstruction.Update;
            _WriteFilles(Operation, Version, NoReturns, retour);
        }
    }

    /// <summary>Mise à jour par condition dont les champs peuvent désigner des lignes de l'opération.</summary>
    public class InsUpdateConditionMagic : InstructionUpdateWithCondition
    {
        public InsUpdateConditionMagic()
        {
        }

        public InsUpdateConditionMagic(string Table, Field[] Fields, string Condition)
            : base(Table, Fields, Condition, new Field[0], false)
        {
        }
    }

    /// <summary>
    /// Insertion, ou mise à jour quand une ligne a déjà les mêmes valeurs pour les clés données (sinon le même numéro interne).
    /// </summary>
    public class InstInsToUpdate : InstructionInsert
    {
        public string[] Keys = new string[0];

        public InstInsToUpdate()
        {
        }

        public InstInsToUpdate(string Table, Field Field)
            : base(Table, new Field[] { Field })
        {
        }

        public InstInsToUpdate(string Table, Field[] Fields)
            : base(Table, Fields)
        {
        }

        public InstInsToUpdate(string Table, Fields Fields)
            : base(Table, Fields)
        {
        }

        public InstInsToUpdate(string Table, string[] Keys, Field[] Fields)
            : base(Table, Fields)
        {
            this.Keys = Keys;
        }

        public InstInsToUpdate(string Table, string[] Keys, Fields Fields)
            : base(Table, Fields)
        {
            this.Keys = Keys;
        }

        /// <summary>Le numéro interne de la ligne existante, ou null.</summary>
        protected string _Existante()
        {
            string[] cles = Keys.Length > 0 ? Keys : new[] { ChampInterne() };
            if (cles.Any(k => _Fields.ReturnObject(k) == null || _Fields.ReturnObject(k).IsRef()))
                return null;
            string condition = string.Join(" AND ", cles.Select(k => k + " = " + _ValeurChamp(_Fields.ReturnObject(k), false)));
            object r = _Commande(string.Format("SELECT {0} FROM {1} WHERE {2} LIMIT 1", ChampInterne(), _Table, condition)).ExecuteScalar();
            return r == null || r is DBNull ? null : Convert.ToString(r, CultureInfo.InvariantCulture);
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            GetUpdateMagicField(Operation, false, null, true);
            _ChangeNumeroKey();
            string existante = _Existante();
            if (existante == null)
            {
                base._WriteSql(Operation, Version, NoReturns);
                return;
            }
            Field cle = _Fields.ReturnObject(ChampInterne());
            if (cle != null && !cle.IsRef() && cle.Value != existante)
                _GestionMappage(cle.Value, existante);
            _ForceNoInterne(existante);
            NoReturn retour = new NoReturn(this, _Table);
            string set = _SqlSet();
            if (set != "")
                _Execute(string.Format("UPDATE {0} SET {1} WHERE {2} = {3}", _Table, set, ChampInterne(), _Valeur(existante)));
            TypeInstruction = TypeInstruction.Insert;
            _WriteFilles(Operation, Version, NoReturns, retour);
        }
    }

    /// <summary>Insertion ou mise à jour selon le numéro interne, qui peut être magique.</summary>
    public class InstInsertToUpdateMagic : InstInsToUpdate
    {
        public InstInsertToUpdateMagic()
        {
        }

        public InstInsertToUpdateMagic(string Table, Fields Fields)
            : base(Table, Fields)
        {
        }
    }

    /// <summary>Suppression d'une ligne par son numéro interne.</summary>
    public class InstructionDelete : Instruction
    {
        protected string _Numero = "";

        [XmlAttribute("No")]
        public string Numero
        {
            get { return _Numero; }
            set { _Numero = value; }
        }

        public InstructionDelete()
        {
        }

        public InstructionDelete(string Table, string Numero)
        {
            _Table = Table;
            _Numero = Numero;
        }

        protected internal override string _SqlQuery()
        {
            return string.Format("DELETE FROM {0} WHERE {1} = {2}", _Table, ChampInterne(), _Valeur(_ReturnRNoInterne(ChampInterne(), _Numero, _Table)));
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            NoReturn retour = new NoReturn(this, _Table);
            long no;
            if (long.TryParse(_Numero, NumberStyles.Integer, CultureInfo.InvariantCulture, out no))
                retour.No_Interne = no;
            _Execute();
            TypeInstruction = TypeInstruction.Replicateur;
            foreach (Instruction fille in _Instructions)
                fille._WriteSql(Operation, Version, NoReturns);
            NoReturns.Add(retour);
        }
    }

    /// <summary>Mise en quarantaine (ou sortie de quarantaine) d'une ligne.</summary>
    public class InstructionQuarantaine : InstructionDelete
    {
        [XmlAttribute("TQ")]
        public TypeQuarantaine Quarantaine = TypeQuarantaine.Quarantaine;

        public InstructionQuarantaine()
        {
        }

        public InstructionQuarantaine(string Table, string Numero, TypeQuarantaine Quarantaine)
            : base(Table, Numero)
        {
            this.Quarantaine = Quarantaine;
        }

        public InstructionQuarantaine(string Table, string Numero)
            : this(Table, Numero, TypeQuarantaine.Quarantaine)
        {
        }

        protected internal override string _SqlQuery()
        {
            return string.Format("UPDATE {0} SET quarantaine = {1} WHERE {2} = {3}", _Table, _Valeur(((int)Quarantaine).ToString()), ChampInterne(), _Valeur(_ReturnRNoInterne(ChampInterne(), _Numero, _Table)));
        }
    }

    /// <summary>Commande SQL brute, rejouée telle quelle par chaque service.</summary>
    public class InstSQL : Instruction
    {
        [XmlAttribute("SQL")]
        public string Sql = "";

        public InstSQL()
        {
        }

        public InstSQL(string Sql)
        {
            this.Sql = Sql;
        }

        protected internal override string _SqlQuery()
        {
            return Sql;
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            NoReturn retour = new NoReturn(this, _Table);
            _Execute();
            TypeInstruction = TypeInstruction.Replicateur;
            NoReturns.Add(retour);
        }
    }
}
