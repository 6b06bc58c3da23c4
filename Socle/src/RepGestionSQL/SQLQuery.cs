/*
 * Une requête d'un SQLDirectReader : son numéro (UID, qui la désigne dans les résultats),
 * sa nature (lecture, ou écriture dont on veut le nombre de lignes touchées) et son texte.
 */
namespace RepGestionSQL
{
    public enum TypeQuery
    {
        /// <summary>
        /// Requête lue par un lecteur de données (SELECT, ou toute requête qui rend des lignes).
        /// </summary>
        Read,
        /// <summary>
        /// Requête d'écriture qui ne rend pas de lignes (CREATE, REFRESH, SET...).
        /// </summary>
        Write,
        /// <summary>
        /// INSERT, UPDATE ou DELETE : le résultat porte le nombre de lignes touchées.
        /// </summary>
        DataAltering
    }

    public class SQLQuery
    {
        public readonly int UID;

        public readonly TypeQuery Type;

        public readonly string Requete;

        public SQLQuery(int UID, string Requete)
            : this(UID, TypeQuery.Read, Requete)
        {
        }

        public SQLQuery(int UID, TypeQuery Type, string Requete)
        {
            this.UID = UID;
            this.Type = Type;
            this.Requete = Requete;
        }

        public override string ToString()
        {
            return UID + " : " + Requete;
        }
    }
}
