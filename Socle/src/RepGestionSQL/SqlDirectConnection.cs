/*
 * Pool réduit à une seule connexion déjà prise (celle d'un contexte ou d'une transaction) :
 * GetConnection la redonne toujours et Delock ne la rend pas, son propriétaire s'en charge.
 * Le compte des requêtes, l'optimiseur et le schéma sont ceux du pool d'origine.
 */
using System.Data.Common;
using System.Threading.Tasks;
using TemplateObjet;

namespace RepGestionSQL
{
    public class SqlDirectConnection : ISqlConnectionsPool
    {
        private readonly ISqlConnectionsPool _Pool;

        private readonly DbConnection _Connexion;

        public SqlDirectConnection(ISqlConnectionsPool Pool, DbConnection Connexion)
        {
            _Pool = Pool;
            _Connexion = Connexion;
        }

        public DbConnection GetConnection(ProgressTraitment Traitment)
        {
            return _Connexion;
        }

        public DbConnection GetConnection(ProgressTraitment Traitment, int Millisecondes)
        {
            return _Connexion;
        }

        public Task<DbConnection> GetConnectionAsync(ProgressTraitment Traitment)
        {
            return Task.FromResult(_Connexion);
        }

        public void Delock(DbConnection Connexion)
        {
        }

        public Task DelockAsync(DbConnection Connexion)
        {
            return Task.CompletedTask;
        }

        public void CountQuery()
        {
            _Pool.CountQuery();
        }

        public void SetOptimisation(ProgressTraitment Traitment, DbConnection Connexion, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            _Pool.SetOptimisation(Traitment, Connexion, geqo_threshold, join_collapse_limit, from_collapse_limit);
        }

        public void RestaureOptimisation(ProgressTraitment Traitment, DbConnection Connexion)
        {
            _Pool.RestaureOptimisation(Traitment, Connexion);
        }

        public Task SetOptimisationAsync(ProgressTraitment Traitment, DbConnection Connexion, int geqo_threshold, int join_collapse_limit, int from_collapse_limit)
        {
            return _Pool.SetOptimisationAsync(Traitment, Connexion, geqo_threshold, join_collapse_limit, from_collapse_limit);
        }

        public Task RestaureOptimisationAsync(ProgressTraitment Traitment, DbConnection Connexion)
        {
            return _Pool.RestaureOptimisationAsync(Traitment, Connexion);
        }

        public BaseSchema BaseSchema
        {
            get { return _Pool.BaseSchema; }
        }
    }
}
