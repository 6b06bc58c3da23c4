/*
 * Métier des mouvements de stock : ses types de mouvement. Les valeurs de TypeRealMvt
 * sont celles de la colonne flag_type ; elles viennent avec les parties qui les lisent.
 */
namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt
    {
        /// <summary>
        /// Type réel d'un mouvement (colonne flag_type).
        /// </summary>
        public enum TypeRealMvt
        {
        }
    }
}
