/*
 * Contextes de la couche métier : la lecture (conditions par alias, lignes lues, avancement),
 * l'enregistrement (lignes insérées), et les arguments des événements d'un métier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    public class ContexteDeLecture
    {
        public class ContexteDeLectureEventArgs : EventArgs
        {
            public readonly ContexteDeLecture ContexteDeLecture;

            public ContexteDeLectureEventArgs(ContexteDeLecture ContexteDeLecture)
            {
                this.ContexteDeLecture = ContexteDeLecture;
            }
        }

        public readonly ContexteMetier ContexteMetier;

        private readonly ChampWhere[] _Conditions;

        /// <summary>Avancement de la lecture, levé par les tables qui le signalent.</summary>
        public event EventHandler EvContexteDeLecture;

        public ContexteDeLecture(ContexteMetier ContexteMetier, ChampWhere[] Conditions)
        {
            this.ContexteMetier = ContexteMetier;
            _Conditions = Conditions ?? new ChampWhere[0];
        }

        public void OnEvContexteDeLecture()
        {
            EvContexteDeLecture?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Filtre donné pour l'alias, ou "".</summary>
        public string Condition(string Alias)
        {
            return _Conditions.FirstOrDefault(c => c.Alias == Alias)?.Where ?? "";
        }

        /// <summary>
        /// Lignes de la table sous son alias qui remplissent le lien ({0} : sa valeur, en paramètre) et le filtre,
        /// le tri et la limite donnés pour l'alias ; une seule si Unique. NULL se lit null.
        /// </summary>
        internal List<Dictionary<string, object>> Lignes(TRefTable Ref, string Lien, object[] Valeurs, bool Unique)
        {
            ChampWhere condition = _Conditions.FirstOrDefault(c => c.Alias == Ref.Alias);
            Func<string, string> texte = t => Valeurs.Length > 0 ? t.Replace("{", "{{").Replace("}", "}}") : t;
            List<string> filtres = new List<string>();
            if (Lien != "")
                filtres.Add(Valeurs.Length > 0 ? Lien : texte(Lien));
            if (condition != null && condition.Where != "" && condition.Where != Lien)
                filtres.Add("(" + texte(condition.Where) + ")");
            string sql = "SELECT * FROM " + Ref.Table + " AS " + Ref.Alias;
            if (filtres.Count > 0)
                sql += " WHERE " + string.Join(" AND ", filtres);
            if (condition != null && condition.OrderBy != "")
                sql += " ORDER BY " + texte(condition.OrderBy);
            if (Unique)
                sql += " LIMIT 1";
            else if (condition != null && condition.Limite != "")
                sql += " LIMIT " + texte(condition.Limite);
            List<Dictionary<string, object>> lignes = new List<Dictionary<string, object>>();
            ContexteMetier.SqlForEach(sql, r =>
            {
                Dictionary<string, object> ligne = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                for (int i = 0; i < r.FieldCount; i++)
                    ligne[r.GetName(i)] = r.GetValue(i);
                lignes.Add(ligne);
            }, Valeurs);
            return lignes;
        }
    }

    public class ContexteDeSauvegarde
    {
        public readonly ContexteMetier ContexteMetier;

        /// <summary>Lignes insérées par l'enregistrement.</summary>
        internal readonly List<TClassTable> _Inserees = new List<TClassTable>();

        /// <summary>Magasin auquel vont les opérations (métier à segmentation par magasin).</summary>
        public long? Magasin { get; private set; }

        public void SetMagasin(long Magasin)
        {
            this.Magasin = Magasin;
        }

        public ContexteDeSauvegarde(ContexteMetier ContexteMetier)
        {
            this.ContexteMetier = ContexteMetier;
        }
    }

    public class ContexteMetierEventArgs : EventArgs
    {
        public readonly ContexteMetier ContexteMetier;

        public ContexteMetierEventArgs(ContexteMetier ContexteMetier)
        {
            this.ContexteMetier = ContexteMetier;
        }
    }

    public class ContexteMetierForLoadEventArgs : ContexteMetierEventArgs
    {
        public readonly ContexteDeLecture ContexteDeLecture;

        public ContexteMetierForLoadEventArgs(ContexteDeLecture ContexteDeLecture)
            : base(ContexteDeLecture.ContexteMetier)
        {
            this.ContexteDeLecture = ContexteDeLecture;
        }

        /// <summary>Filtre de lecture donné pour l'alias, ou "".</summary>
        public string ReturnCondition(string Alias)
        {
            return ContexteDeLecture.Condition(Alias);
        }
    }

    public class ContexteMetierNoReturnsEventArgs : ContexteMetierEventArgs
    {
        public readonly NoReturns NoReturns;

        public ContexteMetierNoReturnsEventArgs(ContexteMetier ContexteMetier, NoReturns NoReturns)
            : base(ContexteMetier)
        {
            this.NoReturns = NoReturns;
        }
    }

    public class ContexteMetierNoReturnsEnTransactionEventArgs : ContexteMetierNoReturnsEventArgs
    {
        public readonly ContexteDeSauvegarde ContexteDeSauvegarde;

        public ContexteMetierNoReturnsEnTransactionEventArgs(ContexteDeSauvegarde ContexteDeSauvegarde, NoReturns NoReturns)
            : base(ContexteDeSauvegarde.ContexteMetier, NoReturns)
        {
            this.ContexteDeSauvegarde = ContexteDeSauvegarde;
        }
    }
}
