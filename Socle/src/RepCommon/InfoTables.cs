/*
 * Description du schéma de la base : les tables (nom, type) et leurs colonnes.
 */
using TemplateObjet;

namespace RepCommon
{
    /// <summary>
    /// Sorte d'une table.
    /// </summary>
    public enum TypeTable
    {
        /// <summary>
        /// Table de données de l'application.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// Table technique (réplication, paramètres...).
        /// </summary>
        Systeme = 1
    }

    /// <summary>
    /// Une colonne d'une table.
    /// </summary>
    public class InfoChamp
    {
        public string Nom;

        public InfoChamp(string Nom)
        {
            this.Nom = Nom;
        }
    }

    /// <summary>
    /// Colonnes d'une table.
    /// </summary>
    public class InfoChamps : CollectionClass<InfoChamp>
    {
        /// <summary>
        /// Position de la colonne (nom sans casse), ou -1.
        /// </summary>
        public int ReturnPos(string Nom)
        {
            for (int i = 0; i < Count; i++)
            {
                if (string.Equals(this[i].Nom, Nom, System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }

    /// <summary>
    /// Une table.
    /// </summary>
    public class InfoTable
    {
        public string Table;

        public TypeTable TypeTable;

        public readonly InfoChamps Champs = new InfoChamps();

        public InfoTable(string Table, TypeTable TypeTable)
        {
            this.Table = Table;
            this.TypeTable = TypeTable;
        }
    }

    /// <summary>
    /// Tables du schéma.
    /// </summary>
    public class InfoTables : CollectionClass<InfoTable>
    {
        /// <summary>
        /// Table de ce nom (sans casse), ou null.
        /// </summary>
        public InfoTable ReturnObject(string Table)
        {
            foreach (InfoTable t in this)
            {
                if (string.Equals(t.Table, Table, System.StringComparison.OrdinalIgnoreCase))
                {
                    return t;
                }
            }
            return null;
        }
    }
}
