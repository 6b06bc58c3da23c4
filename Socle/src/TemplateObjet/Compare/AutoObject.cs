/*
 * Comparaison automatique de deux objets, champ public par champ public
 * (et propriétés publiques lisibles), dans l'ordre de leur déclaration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Reflection;

namespace TemplateObjet.Compare
{
    public static class AutoObject
    {
        /// <summary>
        /// 0 si les deux objets sont de même type et ont les mêmes valeurs ; sinon le signe du premier écart.
        /// </summary>
        public static int StaticCompareTo(object A, object B)
        {
            return _Compare(A, B, new HashSet<object>(new _ParReference()));
        }

        private class _ParReference : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
            public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
        }

        private static int _Compare(object A, object B, HashSet<object> Vus)
        {
            if (ReferenceEquals(A, B)) return 0;
            if (A == null) return -1;
            if (B == null) return 1;
            if (A.GetType() != B.GetType())
            {
                return string.CompareOrdinal(A.GetType().FullName, B.GetType().FullName);
            }
            if (A is IComparable comparable && !(A is IEnumerable && !(A is string)))
            {
                if (A.GetType().IsPrimitive || A is string || A is decimal || A is DateTime || A is Enum)
                {
                    return comparable.CompareTo(B);
                }
            }
            if (A is IEnumerable listeA && B is IEnumerable listeB)
            {
                IEnumerator ea = listeA.GetEnumerator();
                IEnumerator eb = listeB.GetEnumerator();
                while (true)
                {
                    bool sa = ea.MoveNext();
                    bool sb = eb.MoveNext();
                    if (!sa || !sb) return sa == sb ? 0 : (sa ? 1 : -1);
                    int c = _Compare(ea.Current, eb.Current, Vus);
                    if (c != 0) return c;
                }
            }
            if (!Vus.Add(A))
            {
                // Objet déjà en cours de comparaison (référence circulaire) : égal à ce niveau.
                return 0;
            }
            const BindingFlags publics = BindingFlags.Public | BindingFlags.Instance;
            foreach (FieldInfo champ in A.GetType().GetFields(publics))
            {
                int c = _Compare(champ.GetValue(A), champ.GetValue(B), Vus);
                if (c != 0) return c;
            }
            foreach (PropertyInfo propriete in A.GetType().GetProperties(publics))
            {
                if (!propriete.CanRead || propriete.GetIndexParameters().Length > 0) continue;
                int c = _Compare(propriete.GetValue(A), propriete.GetValue(B), Vus);
                if (c != 0) return c;
            }
            return 0;
        }
    }
}
