/*
 * Pool de connexions à la base : en plus de prendre et rendre une connexion, il compte
 * les requêtes, règle l'optimiseur de PostgreSQL sur une connexion (et le remet à son
 * réglage d'origine) et donne la taille des colonnes de la base (BaseSchema).
 */
using System.Data.Common;
using System.Threading.Tasks;
using TemplateObjet;

namespace RepGestionSQL
{
    public interface ISqlConnectionsPool : ISqlConnectionsPoolPrimaire
    {
        /// <summary>
        /// Prend une connexion en l'attendant au plus Millisecondes (-1 : sans limite, l'annulation du traitement l'interrompt).
        /// </summary>
        DbConnection GetConnection(ProgressTraitment Traitment, int Millisecondes);

        /// <summary>
        /// Compte une requête lancée sur une connexion du pool.
        /// </summary>
        void CountQuery();

        /// <summary>
        /// Règle l'optimiseur de la session (geqo_threshold, join_collapse_limit, from_collapse_limit).
        /// </summary>
        void SetOptimisation(ProgressTraitment Traitment, DbConnection Connexion, int geqo_threshold, int join_collapse_limit, int from_collapse_limit);

        /// <summary>
        /// Remet l'optimiseur de la session à son réglage d'origine.
        /// </summary>
        void RestaureOptimisation(ProgressTraitment Traitment, DbConnection Connexion);

        Task SetOptimisationAsync(ProgressTraitment Traitment, DbConnection Connexion, int geqo_threshold, int join_collapse_limit, int from_collapse_limit);

        Task RestaureOptimisationAsync(ProgressTraitment Traitment, DbConnection Connexion);

        /// <summary>
        /// Taille des colonnes des tables de la base.
        /// </summary>
        BaseSchema BaseSchema { get; }
    }
}
