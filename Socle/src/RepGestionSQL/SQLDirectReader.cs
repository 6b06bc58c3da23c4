/*
 * Lance une suite de requêtes (SQLQuery) sur une même connexion, prise dans un pool le
 * temps de l'exécution ou donnée par l'appelant, et remet le résultat de chacune, dans
 * l'ordre, au gestionnaire DatasTraitment. RawTraitement reçoit ensuite le lecteur, la
 * connexion encore tenue (SQLConnection), pour y lancer ses propres commandes.
 * Avec des arguments, « {n} » dans les requêtes devient le paramètre Npgsql « @pn ».
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using RepCommon;
using TemplateObjet;

namespace RepGestionSQL
{
    public class SQLDirectReader : IDisposable
    {
        public delegate void DataTraitmentEventHandler(SQLDirectReader Reader, SQLReaderResult SqlDataResult);

        public delegate void RawTraitementEventHandler(SQLDirectReader Reader);

        /// <summary>
        /// Résultat de chaque requête, dans l'ordre des requêtes.
        /// </summary>
        public event DataTraitmentEventHandler DatasTraitment;

        /// <summary>
        /// Appelé après les requêtes, la connexion encore tenue.
        /// </summary>
        public event RawTraitementEventHandler RawTraitement;

        private readonly ISqlConnectionsPool _Pool;

        private readonly DbConnection _Connexion;

        private readonly List<SQLQuery> _Requetes = new List<SQLQuery>();

        private ProgressTraitment _Traitment;

        /// <summary>
        /// Donnée libre de l'appelant, reprise dans ses gestionnaires.
        /// </summary>
        public object ContextReturnData { get; set; }

        /// <summary>
        /// Connexion utilisée pendant Execute.
        /// </summary>
        public DbConnection SQLConnection { get; private set; }

        public SQLDirectReader(ISqlConnectionsPool Pool, params SQLQuery[] Queries)
            : this(Pool, null, "", Queries)
        {
        }

        public SQLDirectReader(DbConnection Connexion, params SQLQuery[] Queries)
            : this(null, Connexion, "", Queries)
        {
        }

        /// <summary>
        /// Requête de lecture Sql (numéro 0, ignorée si vide) suivie de Queries.
        /// </summary>
        public SQLDirectReader(ISqlConnectionsPool Pool, string Sql, params SQLQuery[] Queries)
            : this(Pool, null, Sql, Queries)
        {
        }

        public SQLDirectReader(DbConnection Connexion, string Sql, params SQLQuery[] Queries)
            : this(null, Connexion, Sql, Queries)
        {
        }

        public SQLDirectReader(ISqlConnectionsPool Pool, TypeQuery Type, string Sql)
            : this(Pool, null, "", new[] { new SQLQuery(0, Type, Sql) })
        {
        }

        private SQLDirectReader(ISqlConnectionsPool Pool, DbConnection Connexion, string Sql, SQLQuery[] Queries)
        {
            _Pool = Pool;
            _Connexion = Connexion;
            if (!string.IsNullOrEmpty(Sql))
            {
                _Requetes.Add(new SQLQuery(0, Sql));
            }
            if (Queries != null)
            {
                _Requetes.AddRange(Queries);
            }
        }

        /// <summary>
        /// Ajoute un gestionnaire de résultats et rend le lecteur (pour enchaîner Execute).
        /// </summary>
        public SQLDirectReader OnData(DataTraitmentEventHandler Traitement)
        {
            DatasTraitment += Traitement;
            return this;
        }

        /// <summary>
        /// Le traitement qui exécute le lecteur (celui donné à Execute).
        /// </summary>
        public static explicit operator ProgressTraitment(SQLDirectReader Reader)
        {
            return Reader._Traitment;
        }

        /// <summary>
        /// Lève OperationCanceledException si le traitement d'Execute est annulé.
        /// </summary>
        public void CancelCheck()
        {
            _Traitment?.CancelCheck();
        }

        /// <summary>
        /// Lance les requêtes. Avec des Arguments, « {n} » des requêtes devient le paramètre « @pn » ;
        /// sans, le texte est lancé tel quel.
        /// </summary>
        public void Execute(ProgressTraitment Traitment, params object[] Arguments)
        {
            if (_Pool == null && _Connexion == null)
            {
                throw new InvalidOperationException("Aucune connexion ni aucun pool pour lancer les requêtes");
            }
            _Traitment = Traitment;
            DbConnection connexion = _Connexion ?? _Pool.GetConnection(Traitment);
            try
            {
                SQLConnection = connexion;
                foreach (SQLQuery requete in _Requetes)
                {
                    CancelCheck();
                    _Lancer(connexion, requete, Arguments);
                }
                CancelCheck();
                RawTraitement?.Invoke(this);
            }
            finally
            {
                SQLConnection = null;
                if (_Connexion == null)
                {
                    _Pool.Delock(connexion);
                }
            }
        }

        private void _Lancer(DbConnection Connexion, SQLQuery Requete, object[] Arguments)
        {
            using (DbCommand commande = Connexion.CreateCommand())
            {
                commande.CommandTimeout = 0;
                commande.CommandText = Requete.Requete;
                if (Arguments != null && Arguments.Length > 0)
                {
                    _Parametrer(commande, Arguments);
                }
                ProgressTraitment.CancellingHandler annuler = delegate (ProgressTraitment.CancellingEventArgs Args)
                {
                    try
                    {
                        commande.Cancel();
                    }
                    catch
                    {
                    }
                };
                if (_Traitment != null)
                {
                    _Traitment.Canceling += annuler;
                }
                try
                {
                    _Pool?.CountQuery();
                    if (Requete.Type == TypeQuery.Read)
                    {
                        using (var lecteur = new DataZalvaren(commande.ExecuteReader()))
                        {
                            DatasTraitment?.Invoke(this, new SQLReaderResult(Requete, lecteur, lecteur.RecordsAffected));
                        }
                    }
                    else
                    {
                        int lignes = commande.ExecuteNonQuery();
                        DatasTraitment?.Invoke(this, new SQLReaderResult(Requete, null, lignes));
                    }
                }
                finally
                {
                    if (_Traitment != null)
                    {
                        _Traitment.Canceling -= annuler;
                    }
                }
            }
        }

        /// <summary>
        /// « {n} » devient « @pn », de la valeur Arguments[n] (un tableau est envoyé comme tableau PostgreSQL : « = ANY({n}) »).
        /// </summary>
        private static void _Parametrer(DbCommand Commande, object[] Arguments)
        {
            var noms = new object[Arguments.Length];
            for (int i = 0; i < Arguments.Length; i++)
            {
                object valeur = Arguments[i];
                noms[i] = "@p" + i;
                DbParameter parametre = Commande.CreateParameter();
                parametre.ParameterName = "p" + i;
                parametre.Value = valeur is StringBuilder ? valeur.ToString() : valeur ?? DBNull.Value;
                Commande.Parameters.Add(parametre);
            }
            Commande.CommandText = string.Format(Commande.CommandText, noms);
        }

        public void Dispose()
        {
            DatasTraitment = null;
            RawTraitement = null;
            ContextReturnData = null;
            _Traitment = null;
        }
    }
}
