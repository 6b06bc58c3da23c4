/*
 * Champs des instructions : un champ et sa valeur (Field, « %nil% » pour NULL),
 * un champ dont la valeur est un numéro à résoudre à l'exécution (MagicField),
 * un champ mis à jour par opération sur sa valeur (UField), et leur liste (Fields).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    [XmlInclude(typeof(MagicField)), XmlInclude(typeof(UField)), XmlInclude(typeof(RefXMLField))]
    public class Field
    {
        /// <summary>Valeur qui représente NULL.</summary>
        public const string Nil = "%nil%";

        [XmlAttribute("C")]
        public string Champ = "";

        [XmlAttribute("V")]
        public string Value = Nil;

        public Field()
        {
        }

        public Field(string Champ, string Value)
        {
            this.Champ = Champ;
            this.Value = Value ?? Nil;
        }

        public Field(string Champ, object Value)
            : this(Champ, Format(Value))
        {
        }

        /// <summary>
        /// Écrit une valeur dans la forme texte des champs (nombres et dates en culture invariante, NULL en « %nil% »).
        /// </summary>
        public static string Format(object Value)
        {
            if (Value == null || Value is DBNull)
                return Nil;
            if (Value is bool)
                return (bool)Value ? "true" : "false";
            if (Value is DateTime)
                return ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            if (Value is Enum)
                return Convert.ToInt64(Value).ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Vrai tant que la valeur reste à calculer (numéro à attribuer, code à générer) : elle est vide.
        /// </summary>
        public bool IsRef()
        {
            return string.IsNullOrEmpty(Value);
        }

        /// <summary>
        /// La valeur en littéral SQL (NULL, ou le texte entre apostrophes).
        /// </summary>
        public virtual string SafeValue(RepEnvironment Environment, DbConnection SqlConnection, bool Affectation)
        {
            if (Value == null || Value == Nil)
                return "NULL";
            return "'" + Value.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Ajoute l'affectation « champ = valeur » d'une clause SET.
        /// </summary>
        public virtual void SafeValue(StringBuilder Sql, RepEnvironment Environment, DbConnection SqlConnection, bool Affectation)
        {
            Sql.Append(Champ).Append(" = ").Append(SafeValue(Environment, SqlConnection, Affectation));
        }

        public override string ToString()
        {
            return Champ + "=" + Value;
        }
    }

    /// <summary>
    /// Champ dont la valeur est le numéro d'une ligne créée dans le même envoi, désignée par son numéro magique.
    /// </summary>
    public class MagicField : Field
    {
        [XmlAttribute("M")]
        public uint MagicID;

        [XmlAttribute("N")]
        public bool IsNumeric = true;

        public MagicField()
        {
        }

        public MagicField(string Champ)
            : this(Champ, "", MagicNumber.CreateMagic())
        {
        }

        public MagicField(string Champ, string Value, uint MagicID)
            : base(Champ, Value ?? "")
        {
            this.MagicID = MagicID;
        }

        public MagicField(string Champ, string Value, MagicNumber Magic)
            : this(Champ, Value, Magic.Magic)
        {
        }

        public MagicNumber MagicNumber
        {
            get { return MagicNumber.CreateMagic(MagicID); }
        }
    }

    /// <summary>
    /// Champ mis à jour par une opération sur sa valeur courante (« champ = champ + 1 »).
    /// </summary>
    public class UField : Field
    {
        /// <summary>Opérateur SQL appliqué (+, -, |, &amp;...).</summary>
        [XmlAttribute("A")]
        public string Action = "+";

        [XmlAttribute("T")]
        public string Cast = "";

        [XmlAttribute("N")]
        public bool IsNumeric = true;

        public UField()
        {
        }

        public UField(string Champ, object Valeur, string Action)
            : this(Champ, Valeur, Action, "")
        {
        }

        public UField(string Champ, object Valeur, string Action, string Cast)
            : base(Champ, Valeur)
        {
            this.Action = Action;
            this.Cast = Cast ?? "";
        }

        public override string SafeValue(RepEnvironment Environment, DbConnection SqlConnection, bool Affectation)
        {
            return Expression(IsNumeric && Value != Nil ? Value : base.SafeValue(Environment, SqlConnection, Affectation));
        }

        /// <summary>L'expression de la nouvelle valeur du champ, l'opérande donné en SQL.</summary>
        public string Expression(string Operande)
        {
            if (Cast != "")
                Operande += "::" + Cast;
            return string.Format(IsNumeric ? "COALESCE({0}, 0) {1} {2}" : "COALESCE({0}, '') {1} {2}", Champ, Action, Operande);
        }
    }

    /// <summary>
    /// Liste de champs où l'on ajoute un champ ou plusieurs.
    /// </summary>
    public interface TChamps<T>
    {
        void Add(T Champ);

        void Add(IEnumerable<T> Champs);
    }

    /// <summary>
    /// Liste de champs, un par nom de champ : ajouter un champ déjà présent le remplace.
    /// </summary>
    public class Fields : IEnumerable<Field>, TChamps<Field>
    {
        private readonly List<Field> _Liste = new List<Field>();

        public Fields()
        {
        }

        public Fields(IEnumerable<Field> Fields)
        {
            Add(Fields);
        }

        public int Count
        {
            get { return _Liste.Count; }
        }

        public Field this[int Index]
        {
            get { return _Liste[Index]; }
        }

        public void Add(Field Field)
        {
            int i = _Liste.FindIndex(f => string.Equals(f.Champ, Field.Champ, StringComparison.OrdinalIgnoreCase));
            if (i >= 0)
                _Liste[i] = Field;
            else
                _Liste.Add(Field);
        }

        public void Add(IEnumerable<Field> Fields)
        {
            if (Fields == null)
                return;
            foreach (Field f in Fields)
                Add(f);
        }

        public void Remove(Field Field)
        {
            _Liste.Remove(Field);
        }

        /// <summary>Le champ de ce nom, ou null s'il n'y est pas.</summary>
        public Field ReturnObjectIfExists(string Champ)
        {
            return ReturnObject(Champ);
        }

        public Field[] ToArray()
        {
            return _Liste.ToArray();
        }

        /// <summary>Le champ de ce nom, ou null.</summary>
        public Field ReturnObject(string Champ)
        {
            return _Liste.FirstOrDefault(f => string.Equals(f.Champ, Champ, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>La valeur du champ, ou "" s'il est absent.</summary>
        public string ValeurChamp(string Champ)
        {
            Field f = ReturnObject(Champ);
            return f == null ? "" : f.Value;
        }

        /// <summary>La valeur du champ, null s'il est absent ou NULL.</summary>
        public string ValeurChampNull(string Champ)
        {
            Field f = ReturnObject(Champ);
            return f == null || f.Value == Field.Nil ? null : f.Value;
        }

        /// <summary>
        /// La valeur du champ ; un champ magique déjà résolu dans l'opération donne le numéro trouvé.
        /// </summary>
        public string ValeurChampWithMagicMap(Operation Operation, string Champ)
        {
            MagicField m = ReturnObject(Champ) as MagicField;
            NoReturns.IDRetour retour;
            if (m != null && Operation._EspaceOperation._DicMagic.TryGetValue(m.MagicID, out retour))
                return retour.Valeur;
            return ValeurChamp(Champ);
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return _Liste.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _Liste.GetEnumerator();
        }
    }
}
