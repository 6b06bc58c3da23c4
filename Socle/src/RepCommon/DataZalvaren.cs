/*
 * Lecteur de lignes tolérant, posé sur le lecteur de Npgsql : une valeur NULL se lit comme
 * la valeur vide de son type (0, false, "", DateTime.MinValue ; null pour GetValue et Get<T>
 * d'un type qui l'admet) et une valeur d'un autre type est convertie (bigint lu par GetInt32,
 * date ou nombre lu par GetString, au format de StringSQL).
 */
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Npgsql;

namespace RepCommon
{
    public class DataZalvaren : DbDataReader
    {
        private readonly DbDataReader _Lecteur;

        public DataZalvaren(DbDataReader Lecteur)
        {
            _Lecteur = Lecteur ?? throw new ArgumentNullException(nameof(Lecteur));
        }

        /// <summary>
        /// Code SQLSTATE d'une erreur PostgreSQL (« 40P01 » : interblocage).
        /// </summary>
        public static string CodeErreur(PostgresException Erreur)
        {
            return Erreur?.SqlState;
        }

        #region Lecture des lignes

        public override bool Read()
        {
            return _Lecteur.Read();
        }

        public override Task<bool> ReadAsync(CancellationToken cancellationToken)
        {
            return _Lecteur.ReadAsync(cancellationToken);
        }

        public override bool NextResult()
        {
            return _Lecteur.NextResult();
        }

        public override Task<bool> NextResultAsync(CancellationToken cancellationToken)
        {
            return _Lecteur.NextResultAsync(cancellationToken);
        }

        public override void Close()
        {
            _Lecteur.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Lecteur.Dispose();
            }
            base.Dispose(disposing);
        }

        public override int Depth
        {
            get { return _Lecteur.Depth; }
        }

        public override int FieldCount
        {
            get { return _Lecteur.FieldCount; }
        }

        public override bool HasRows
        {
            get { return _Lecteur.HasRows; }
        }

        public override bool IsClosed
        {
            get { return _Lecteur.IsClosed; }
        }

        public override int RecordsAffected
        {
            get { return _Lecteur.RecordsAffected; }
        }

        public override DataTable GetSchemaTable()
        {
            return _Lecteur.GetSchemaTable();
        }

        public override IEnumerator GetEnumerator()
        {
            return new DbEnumerator(this);
        }

        #endregion

        #region Colonnes

        public override string GetName(int ordinal)
        {
            return _Lecteur.GetName(ordinal);
        }

        public override int GetOrdinal(string name)
        {
            return _Lecteur.GetOrdinal(name);
        }

        public override string GetDataTypeName(int ordinal)
        {
            return _Lecteur.GetDataTypeName(ordinal);
        }

        public override Type GetFieldType(int ordinal)
        {
            return _Lecteur.GetFieldType(ordinal);
        }

        #endregion

        #region Valeurs

        public override bool IsDBNull(int ordinal)
        {
            return _Lecteur.IsDBNull(ordinal);
        }

        /// <summary>
        /// La valeur de la colonne ; null pour NULL.
        /// </summary>
        public override object GetValue(int ordinal)
        {
            object valeur = _Lecteur.GetValue(ordinal);
            return valeur is DBNull ? null : valeur;
        }

        public override int GetValues(object[] values)
        {
            int nb = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < nb; i++)
            {
                values[i] = GetValue(i);
            }
            return nb;
        }

        public override object this[int ordinal]
        {
            get { return GetValue(ordinal); }
        }

        public override object this[string name]
        {
            get { return GetValue(GetOrdinal(name)); }
        }

        /// <summary>
        /// La valeur convertie en T ; NULL donne default(T).
        /// </summary>
        public T Get<T>(int ordinal)
        {
            object valeur = GetValue(ordinal);
            if (valeur == null)
            {
                return default(T);
            }
            if (valeur is T)
            {
                return (T)valeur;
            }
            return (T)_Convertir(valeur, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), ordinal);
        }

        private object _Convertir(object Valeur, Type Cible, int Ordinal)
        {
            if (Cible == typeof(string))
            {
                return _Texte(Valeur, Ordinal);
            }
            if (Cible == typeof(bool))
            {
                return _Booleen(Valeur);
            }
            if (Cible == typeof(DateTime) && Valeur is string)
            {
                return StringSQL.FromSQLDateTime((string)Valeur);
            }
            if (Cible.IsEnum)
            {
                if (Valeur is string)
                {
                    return Enum.Parse(Cible, (string)Valeur, true);
                }
                return Enum.ToObject(Cible, Convert.ToInt64(Valeur, CultureInfo.InvariantCulture));
            }
            if (Cible == typeof(Guid))
            {
                return Guid.Parse(Convert.ToString(Valeur, CultureInfo.InvariantCulture));
            }
            if (Valeur is bool && Cible != typeof(object))
            {
                Valeur = (bool)Valeur ? 1 : 0;
            }
            return Convert.ChangeType(Valeur, Cible, CultureInfo.InvariantCulture);
        }

        private static bool _Booleen(object Valeur)
        {
            if (Valeur is bool)
            {
                return (bool)Valeur;
            }
            if (Valeur is string)
            {
                switch (((string)Valeur).Trim().ToLowerInvariant())
                {
                    case "t":
                    case "true":
                    case "y":
                    case "yes":
                    case "on":
                    case "1":
                        return true;
                    case "":
                    case "f":
                    case "false":
                    case "n":
                    case "no":
                    case "off":
                    case "0":
                        return false;
                }
                throw new FormatException(string.Format("«{0}» n'est pas un booléen", Valeur));
            }
            return Convert.ToDecimal(Valeur, CultureInfo.InvariantCulture) != 0m;
        }

        /// <summary>
        /// Texte d'une valeur : dates et nombres aux formats de StringSQL, tableaux à la manière de PostgreSQL ({a,b}).
        /// </summary>
        private string _Texte(object Valeur, int Ordinal)
        {
            if (Valeur is DateTime)
            {
                DateTime date = (DateTime)Valeur;
                if (GetDataTypeName(Ordinal) == "date")
                {
                    return date.FormatSQLDate();
                }
                return date.ToString("yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture);
            }
            return _Texte(Valeur);
        }

        private static string _Texte(object Valeur)
        {
            if (Valeur == null || Valeur is DBNull)
            {
                return "";
            }
            if (Valeur is string)
            {
                return (string)Valeur;
            }
            if (Valeur is bool)
            {
                return (bool)Valeur ? "true" : "false";
            }
            if (Valeur is DateTime)
            {
                return ((DateTime)Valeur).ToString("yyyy-MM-dd HH:mm:ss.FFFFFF", CultureInfo.InvariantCulture);
            }
            if (Valeur is byte[])
            {
                var hexa = new StringBuilder("\\x");
                foreach (byte octet in (byte[])Valeur)
                {
                    hexa.Append(octet.ToString("x2", CultureInfo.InvariantCulture));
                }
                return hexa.ToString();
            }
            if (Valeur is Array)
            {
                var elements = new StringBuilder("{");
                bool premier = true;
                foreach (object element in (Array)Valeur)
                {
                    if (!premier)
                    {
                        elements.Append(',');
                    }
                    premier = false;
                    elements.Append(element == null || element is DBNull ? "NULL" : _Texte(element));
                }
                return elements.Append('}').ToString();
            }
            return Convert.ToString(Valeur, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Texte de la colonne ; NULL donne "".
        /// </summary>
        public override string GetString(int ordinal)
        {
            object valeur = GetValue(ordinal);
            return valeur == null ? "" : _Texte(valeur, ordinal);
        }

        public override bool GetBoolean(int ordinal)
        {
            object valeur = GetValue(ordinal);
            return valeur != null && _Booleen(valeur);
        }

        public override byte GetByte(int ordinal)
        {
            return Get<byte>(ordinal);
        }

        public override char GetChar(int ordinal)
        {
            string texte = GetString(ordinal);
            return texte.Length > 0 ? texte[0] : '\0';
        }

        public override short GetInt16(int ordinal)
        {
            return Get<short>(ordinal);
        }

        public override int GetInt32(int ordinal)
        {
            return Get<int>(ordinal);
        }

        public override long GetInt64(int ordinal)
        {
            return Get<long>(ordinal);
        }

        public override float GetFloat(int ordinal)
        {
            return Get<float>(ordinal);
        }

        public override double GetDouble(int ordinal)
        {
            return Get<double>(ordinal);
        }

        public override decimal GetDecimal(int ordinal)
        {
            return Get<decimal>(ordinal);
        }

        /// <summary>
        /// Date de la colonne ; NULL donne DateTime.MinValue.
        /// </summary>
        public override DateTime GetDateTime(int ordinal)
        {
            return Get<DateTime>(ordinal);
        }

        public override Guid GetGuid(int ordinal)
        {
            return Get<Guid>(ordinal);
        }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return _Lecteur.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return _Lecteur.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        #endregion
    }
}
