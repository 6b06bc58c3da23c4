/*
 * Pool de connexions PostgreSQL (Npgsql) du service : une connexion prise (GetConnection)
 * est réservée à l'appelant jusqu'à ce qu'il la rende (Delock) ; le nombre de connexions
 * prises est borné par « Maximum Pool Size » et l'attente d'une place s'interrompt à
 * l'annulation du traitement. Une connexion rendue retourne au pool de Npgsql, qui annule
 * une transaction restée ouverte et remet la session à zéro. CloseConnections ferme toutes
 * les connexions physiques (après une connexion coupée par le serveur).
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using LoadResources;
using Npgsql;
using TemplateObjet;

namespace RepGestionSQL
{
    public class SqlConnectionsPool : ISqlConnectionsPool
    {
        private readonly object _Sync = new object();

        private readonly HashSet<DbConnection> _Verrouillees = new HashSet<DbConnection>();

        private SemaphoreSlim _Places;

        private BaseSchema _BaseSchema;

        private long _NbRequetes;

        /// <summary>
        /// Adresse de la base ; nulle tant que le pool n'est pas configuré.
        /// </summary>
        public DbURL DbURL { get; private set; }

        /// <summary>
        /// Le pool a une base (il est configuré).
        /// </summary>
        public bool Connected => DbURL != null;

        /// <summary>
        /// Nombre de requêtes comptées par CountQuery.
        /// </summary>
        public long NbRequetes
        {
            get { return Interlocked.Read(ref _NbRequetes); }
        }

        /// <summary>
        /// Configure la base du pool : une URL « postgresql://utilisateur:mdp@hôte:port/base »
        /// ou une chaîne de connexion Npgsql. Les connexions de l'ancienne base sont fermées.
        /// </summary>
        public void Configure(string Adresse)
        {
            DbURL adresse = new DbURL(Adresse);
            int places = new NpgsqlConnectionStringBuilder(adresse.ChaineConnexion).MaxPoolSize;
            lock (_Sync)
            {
                if (_Verrouillees.Count > 0)
                {
                    throw new InvalidOperationException(LoadPack.StringFormat("{0} connexion(s) encore prise(s) : impossible de changer de base", _Verrouillees.Count));
                }
                if (DbURL != null)
                {
                    NpgsqlConnection.ClearPool(new NpgsqlConnection(DbURL.ChaineConnexion));
                }
                DbURL = adresse;
                _Places = new SemaphoreSlim(places, places);
                _BaseSchema = null;
            }
        }

        private string _ChaineConnexion(out SemaphoreSlim Places)
        {
            lock (_Sync)
            {
                if (DbURL == null)
                {
                    throw new InvalidOperationException("Pool de connexions non configuré (aucune base)");
                }
                Places = _Places;
                return DbURL.ChaineConnexion;
            }
        }

        #region Prise et retour des connexions

        public DbConnection GetConnection(ProgressTraitment Traitment)
        {
            return GetConnection(Traitment, -1);
        }

        public DbConnection GetConnection(ProgressTraitment Traitment, int Millisecondes)
        {
            SemaphoreSlim places;
            string chaine = _ChaineConnexion(out places);
            using (var annulation = new LienAnnulation(Traitment))
            {
                try
                {
                    if (!places.Wait(Millisecondes, annulation.Token))
                    {
                        throw new TimeoutException(LoadPack.StringFormat("Aucune connexion à la base «{0}» libérée en {1} ms", DbURL, Millisecondes));
                    }
                }
                catch (OperationCanceledException)
                {
                    Traitment?.CancelCheck();
                    throw;
                }
                try
                {
                    var connexion = new NpgsqlConnection(chaine);
                    connexion.Open();
                    return _Verrouiller(connexion);
                }
                catch
                {
                    places.Release();
                    throw;
                }
            }
        }

        public Task<DbConnection> GetConnectionAsync(ProgressTraitment Traitment)
        {
            return GetConnectionAsync(Traitment, -1);
        }

        public async Task<DbConnection> GetConnectionAsync(ProgressTraitment Traitment, int Millisecondes)
        {
            SemaphoreSlim places;
            string chaine = _ChaineConnexion(out places);
            using (var annulation = new LienAnnulation(Traitment))
            {
                try
                {
                    if (!await places.WaitAsync(Millisecondes, annulation.Token).ConfigureAwait(false))
                    {
                        throw new TimeoutException(LoadPack.StringFormat("Aucune connexion à la base «{0}» libérée en {1} ms", DbURL, Millisecondes));
                    }
                }
                catch (OperationCanceledException)
                {
                    Traitment?.CancelCheck();
                    throw;
                }
                try
                {
                    var connexion = new NpgsqlConnection(chaine);
                    await connexion.OpenAsync(annulation.Token).ConfigureAwait(false);
                    return _Verrouiller(connexion);
                }
                catch
                {
                    places.Release();
                    throw;
                }
            }
        }

        private DbConnection _Verrouiller(NpgsqlConnection Connexion)
        {
            lock (_Sync)
            {
                _Verrouillees.Add(Connexion);
            }
            return Connexion;
        }

        public void Delock(DbConnection Connexion)
        {
            if (Connexion == null)
            {
                return;
            }
            SemaphoreSlim places;
            lock (_Sync)
            {
                // Une connexion inconnue (ou déjà rendue) ne libère pas de place.
                if (!_Verrouillees.Remove(Connexion))
                {
                    return;
                }
                places = _Places;
            }
            try
            {
                Connexion.Close();
            }
            finally
            {
                places.Release();
            }
        }

        public Task DelockAsync(DbConnection Connexion)
        {
            Delock(Connexion);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Ferme toutes les connexions physiques inactives ; celles encore prises seront fermées à leur retour.
        /// </summary>
        public void CloseConnections(ProgressTraitment Traitment)
        {
            SemaphoreSlim places;
            string chaine = _ChaineConnexion(out places);
            Traitment?.Logs.Debug("Fermeture des connexions à la base «{0}»", DbURL);
            NpgsqlConnection.ClearPool(new NpgsqlConnection(chaine));
        }

        #endregion

        public void CountQuery()
        {
            Interlocked.Increment(ref _NbRequetes);
        }

        #region Optimiseur

        private static string _RequeteOptimisation(int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            return string.Format(CultureInfo.InvariantCulture, "SET geqo_threshold = {0}; SET join_collapse_limit = {1}; SET from_collapse_limit = {2}", geqo_threshold, join_collapse_limit, from_collapse_limit);
        }

        private const string _RequeteRestauration = "RESET geqo_threshold; RESET join_collapse_limit; RESET from_collapse_limit";

        public void SetOptimisation(ProgressTraitment Traitment, DbConnection Connexion, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            _Executer(Connexion, _RequeteOptimisation(geqo_threshold, join_collapse_limit, from_collapse_limit));
        }

        public void RestaureOptimisation(ProgressTraitment Traitment, DbConnection Connexion)
        {
            _Executer(Connexion, _RequeteRestauration);
        }

        public Task SetOptimisationAsync(ProgressTraitment Traitment, DbConnection Connexion, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            return _ExecuterAsync(Traitment, Connexion, _RequeteOptimisation(geqo_threshold, join_collapse_limit, from_collapse_limit));
        }

        public Task RestaureOptimisationAsync(ProgressTraitment Traitment, DbConnection Connexion)
        {
            return _ExecuterAsync(Traitment, Connexion, _RequeteRestauration);
        }

        private void _Executer(DbConnection Connexion, string Sql)
        {
            using (DbCommand commande = Connexion.CreateCommand())
            {
                commande.CommandText = Sql;
                CountQuery();
                commande.ExecuteNonQuery();
            }
        }

        private async Task _ExecuterAsync(ProgressTraitment Traitment, DbConnection Connexion, string Sql)
        {
            using (var annulation = new LienAnnulation(Traitment))
            using (DbCommand commande = Connexion.CreateCommand())
            {
                commande.CommandText = Sql;
                CountQuery();
                await commande.ExecuteNonQueryAsync(annulation.Token).ConfigureAwait(false);
            }
        }

        #endregion

        /// <summary>
        /// Taille des colonnes, lue dans la base au premier appel.
        /// </summary>
        public BaseSchema BaseSchema
        {
            get
            {
                BaseSchema schema = _BaseSchema;
                if (schema != null)
                {
                    return schema;
                }
                using (var traitment = new ProgressTraitment(LString.From("Lecture du schéma de la base"), null, null))
                {
                    DbConnection connexion = GetConnection(traitment);
                    try
                    {
                        schema = BaseSchema.Charger(connexion);
                        CountQuery();
                    }
                    finally
                    {
                        Delock(connexion);
                    }
                }
                _BaseSchema = schema;
                return schema;
            }
        }

        /// <summary>
        /// Jeton d'annulation lié à l'annulation d'un traitement (Canceling), le temps d'une attente.
        /// </summary>
        internal sealed class LienAnnulation : IDisposable
        {
            private readonly ProgressTraitment _Traitment;

            private readonly CancellationTokenSource _Source = new CancellationTokenSource();

            public LienAnnulation(ProgressTraitment Traitment)
            {
                _Traitment = Traitment;
                if (_Traitment != null)
                {
                    _Traitment.Canceling += _Annuler;
                    if (_Traitment.IsCanceled)
                    {
                        _Source.Cancel();
                    }
                }
            }

            public CancellationToken Token
            {
                get { return _Source.Token; }
            }

            private void _Annuler(ProgressTraitment.CancellingEventArgs Args)
            {
                try
                {
                    _Source.Cancel();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            public void Dispose()
            {
                if (_Traitment != null)
                {
                    _Traitment.Canceling -= _Annuler;
                }
                _Source.Dispose();
            }
        }
    }
}
