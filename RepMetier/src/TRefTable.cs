/*
 * Référence d'une table du métier : le nom de la table, l'alias sous lequel elle pend à sa
 * ligne mère, son accès et sa façon d'écrire ses lignes. À la construction de chaque ligne
 * de la table, EvConstruction y accroche les tables filles et règle ses champs.
 */
using System;
using RepGestionBase.Replication;

namespace RepMetier
{
    public class TRefTable
    {
        public class EventArgsConstruction : EventArgs
        {
            /// <summary>La ligne qui vient d'être construite.</summary>
            public readonly TClassTable Parent;

            public EventArgsConstruction(TClassTable Parent)
            {
                this.Parent = Parent;
            }
        }

        public readonly string Table;

        /// <summary>Nom de la table sous sa ligne mère (GetTable, GetTables) et dans les requêtes de lecture.</summary>
        public string Alias;

        public TypeRW TypeRW = TypeRW.RW;

        public TypeInsWrite TypeInsWrite = TypeInsWrite.Auto;

        public event EventHandler<EventArgsConstruction> EvConstruction;

        public TRefTable(string Table, TypeRW TypeRW = TypeRW.RW)
        {
            this.Table = Table;
            this.Alias = Table;
            this.TypeRW = TypeRW;
        }

        /// <summary>La table sous un autre nom que le sien (une même table plusieurs fois sous une ligne).</summary>
        public TRefTable(string Table, string Alias)
            : this(Table)
        {
            this.Alias = Alias;
        }

        /// <summary>Numéro interne de la table : no_ suivi de son nom.</summary>
        public virtual string ChampCle
        {
            get { return "no_" + Table; }
        }

        /// <summary>Colonne de la ligne mère qui désigne une ligne de cette table (table fille unique).</summary>
        public virtual string ChampLien
        {
            get { return ChampCle; }
        }

        /// <summary>
        /// L'instruction qui insère une ligne nouvelle de la table.
        /// </summary>
        public virtual Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
        {
            return new InsInsertMagic(table, fields);
        }

        internal void _Construction(TClassTable Ligne)
        {
            EvConstruction?.Invoke(this, new EventArgsConstruction(Ligne));
        }
    }
}
