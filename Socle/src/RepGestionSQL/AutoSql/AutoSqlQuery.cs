/*
 * Requête écrite depuis une classe de définition : chaque propriété marquée [Colonne]
 * est une expression du SELECT, relue dans la propriété par Fetch.
 */
using System;
using System.Linq;
using System.Reflection;
using RepCommon;

namespace RepGestionSQL.AutoSql
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ColonneAttribute : Attribute
    {
        public readonly string Expression;

        public ColonneAttribute(string Expression)
        {
            this.Expression = Expression;
        }
    }

    public class AutoSqlQuery<T> where T : new()
    {
        private static readonly PropertyInfo[] _Proprietes = typeof(T).GetProperties().Where(p => p.GetCustomAttribute<ColonneAttribute>() != null).ToArray();
        private static readonly MethodInfo _Get = typeof(DataZalvaren).GetMethod("Get");

        private readonly string _From;
        private readonly string _Where;

        public AutoSqlQuery(string From, string Where)
        {
            _From = From;
            _Where = Where;
        }

        /// <summary>
        /// Le SELECT des colonnes de la définition ; jointures, tri et limite sont ajoutés s'ils sont donnés.
        /// </summary>
        public string BuildQuery(string Jointures, string Tri, string Limite)
        {
            string sql = "SELECT " + string.Join(", ", _Proprietes.Select(p => p.GetCustomAttribute<ColonneAttribute>().Expression)) + " FROM " + _From;
            if (!string.IsNullOrEmpty(Jointures))
                sql += " " + Jointures;
            if (!string.IsNullOrEmpty(_Where))
                sql += " WHERE " + _Where;
            if (!string.IsNullOrEmpty(Tri))
                sql += " ORDER BY " + Tri;
            if (!string.IsNullOrEmpty(Limite))
                sql += " LIMIT " + Limite;
            return sql;
        }

        /// <summary>
        /// La ligne courante lue dans un objet de la définition.
        /// </summary>
        public T Fetch(DataZalvaren Lecteur)
        {
            T objet = new T();
            for (int i = 0; i < _Proprietes.Length; i++)
                _Proprietes[i].SetValue(objet, _Get.MakeGenericMethod(_Proprietes[i].PropertyType).Invoke(Lecteur, new object[] { i }));
            return objet;
        }
    }
}
