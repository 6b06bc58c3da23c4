/*
 * Pool de connexions à la base, vu du socle : prendre une connexion pour un
 * traitement, puis la rendre (Delock).
 */
using System.Data.Common;
using System.Threading.Tasks;

namespace TemplateObjet
{
    public interface ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Prend une connexion libre pour le traitement (attente annulable).
        /// </summary>
        DbConnection GetConnection(ProgressTraitment Traitment);

        Task<DbConnection> GetConnectionAsync(ProgressTraitment Traitment);

        /// <summary>
        /// Rend la connexion au pool.
        /// </summary>
        void Delock(DbConnection Connection);

        Task DelockAsync(DbConnection Connection);
    }
}
