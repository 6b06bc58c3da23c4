/*
 * Résultat d'une requête d'un SQLDirectReader, remis au gestionnaire DatasTraitment :
 * la requête, son lecteur de lignes (lecture) et le nombre de lignes touchées (écriture).
 */
using RepCommon;

namespace RepGestionSQL
{
    public class SQLReaderResult
    {
        public readonly SQLQuery Query;

        /// <summary>
        /// Lignes rendues, placé avant la première ; null pour une requête d'écriture.
        /// </summary>
        public readonly DataZalvaren DataReader;

        /// <summary>
        /// Lignes insérées, modifiées ou supprimées ; -1 quand la requête n'en touche pas.
        /// </summary>
        public readonly int SqlNbRowAltered;

        public SQLReaderResult(SQLQuery Query, DataZalvaren DataReader, int SqlNbRowAltered)
        {
            this.Query = Query;
            this.DataReader = DataReader;
            this.SqlNbRowAltered = SqlNbRowAltered;
        }
    }
}
