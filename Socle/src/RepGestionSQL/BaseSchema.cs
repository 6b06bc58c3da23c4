/*
 * Schéma de la base vu par le pool : la taille maximale des colonnes de texte
 * (varchar(n), char(n)) de chaque table visible, pour couper un texte à la taille
 * de sa colonne avant de l'écrire (TruncField).
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace RepGestionSQL
{
    public class BaseSchema
    {
        /// <summary>
        /// Colonnes d'une table ; une colonne inconnue donne null.
        /// </summary>
        public class DescriptionTable
        {
            internal readonly Dictionary<string, DescriptionChamp> _Champs = new Dictionary<string, DescriptionChamp>(StringComparer.OrdinalIgnoreCase);

            public DescriptionChamp this[string Champ]
            {
                get
                {
                    DescriptionChamp champ;
                    return Champ != null && _Champs.TryGetValue(Champ, out champ) ? champ : null;
                }
            }
        }

        public class DescriptionChamp
        {
            /// <summary>
            /// Nombre maximal de caractères ; 0 si la colonne n'a pas de limite.
            /// </summary>
            public readonly int Taille;

            internal DescriptionChamp(int Taille)
            {
                this.Taille = Taille;
            }
        }

        private static readonly DescriptionTable _TableInconnue = new DescriptionTable();

        private readonly Dictionary<string, DescriptionTable> _Tables = new Dictionary<string, DescriptionTable>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Colonnes de la table ; une table inconnue n'a aucune colonne.
        /// </summary>
        public DescriptionTable this[string Table]
        {
            get
            {
                DescriptionTable table;
                return Table != null && _Tables.TryGetValue(Table, out table) ? table : _TableInconnue;
            }
        }

        /// <summary>
        /// Coupe Texte à la taille de la colonne Table.Champ ; un texte coupé finit par Glyphe.
        /// Un texte qui tient, ou dont la colonne est inconnue ou sans limite, est rendu tel quel.
        /// </summary>
        public string TruncField(string Texte, string Table, string Champ, char Glyphe = '…')
        {
            DescriptionChamp champ = this[Table][Champ];
            if (Texte == null || champ == null || champ.Taille <= 0 || Texte.Length <= champ.Taille)
            {
                return Texte;
            }
            return Texte.Substring(0, champ.Taille - 1) + Glyphe;
        }

        /// <summary>
        /// Lit les colonnes des tables des schémas du search_path (le premier schéma qui a la table l'emporte).
        /// </summary>
        internal static BaseSchema Charger(DbConnection Connexion)
        {
            var schema = new BaseSchema();
            using (DbCommand commande = Connexion.CreateCommand())
            {
                commande.CommandText =
                    "SELECT c.table_name, c.column_name, COALESCE(c.character_maximum_length, 0), c.table_schema " +
                    "FROM information_schema.columns AS c " +
                    "WHERE c.table_schema = ANY (current_schemas(false)) " +
                    "ORDER BY array_position(current_schemas(false), c.table_schema::name), c.table_name, c.ordinal_position";
                using (DbDataReader lecteur = commande.ExecuteReader())
                {
                    var schemaDeLaTable = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    while (lecteur.Read())
                    {
                        string nomTable = lecteur.GetString(0);
                        string nomSchema = lecteur.GetString(3);
                        string schemaRetenu;
                        if (schemaDeLaTable.TryGetValue(nomTable, out schemaRetenu))
                        {
                            if (schemaRetenu != nomSchema)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            schemaDeLaTable.Add(nomTable, nomSchema);
                            schema._Tables.Add(nomTable, new DescriptionTable());
                        }
                        schema._Tables[nomTable]._Champs[lecteur.GetString(1)] = new DescriptionChamp(Convert.ToInt32(lecteur.GetValue(2)));
                    }
                }
            }
            return schema;
        }
    }
}
