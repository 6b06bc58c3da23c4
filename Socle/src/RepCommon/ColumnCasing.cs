/*
 * Présentation du texte d'une colonne de liste : tel quel, en majuscules, avec
 * une première lettre majuscule, chaque mot capitalisé, une durée en secondes,
 * un booléen, ou passé à la procédure de formatage de la colonne.
 */
namespace RepCommon
{
    public enum ColumnCasing
    {
        Normal = 0,
        None,
        Capitalize,
        CaracteresPremierMajuscule,
        CaracteresMajuscules,
        Duree,
        Boolean,
        Procedure
    }

    /// <summary>
    /// Ligne ou donnée passée à une procédure de formatage de colonne.
    /// </summary>
    public interface IDonneeTransform
    {
    }
}
