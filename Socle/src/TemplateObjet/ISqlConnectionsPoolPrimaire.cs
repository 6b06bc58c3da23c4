/*
 * Accès de base à un pool de connexions SQL : prendre une connexion pour soi seul
 * (la verrouiller) et la rendre (Delock), en synchrone ou en asynchrone.
 */
using System.Data.Common;
using System.Threading.Tasks;

namespace TemplateObjet
{
    public interface ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Prend une connexion ouverte, réservée à l'appelant jusqu'à Delock.
        /// </summary>
        DbConnection GetConnection(ProgressTraitment Traitment);

        Task<DbConnection> GetConnectionAsync(ProgressTraitment Traitment);

        /// <summary>
        /// Rend une connexion prise par GetConnection.
        /// </summary>
        void Delock(DbConnection Connexion);

        Task DelockAsync(DbConnection Connexion);
    }
}
