/*
 * Énumérations de la couche métier : accès d'une table ou d'un champ (lecture, écriture)
 * et façon dont l'enregistrement générique écrit les lignes d'une table.
 */
using System;

namespace RepMetier
{
    [Flags]
    public enum TypeRW
    {
        /// <summary>Ni lu ni écrit.</summary>
        Inconnu = 0,
        Read = 1,
        Write = 2,
        RW = Read | Write
    }

    public enum TypeInsWrite
    {
        /// <summary>Lignes nouvelles insérées, lignes modifiées mises à jour, lignes supprimées supprimées (ou mises en quarantaine).</summary>
        Auto = 0,
        /// <summary>Les lignes sont écrites par le métier lui-même (AutoFields) : l'enregistrement générique n'écrit que leurs tables filles.</summary>
        InsModify = 1,
        /// <summary>Seules les lignes marquées SetCreation sont insérées (OnCreateInstructionForManual) ; les lignes lues modifiées sont mises à jour, jamais supprimées.</summary>
        InsertOnly = 2
    }

    /// <summary>
    /// Condition de lecture d'une table du métier, désignée par son alias : filtre, tri et limite SQL.
    /// </summary>
    public class ChampWhere
    {
        public readonly string Alias;
        public readonly string Where;
        public readonly string OrderBy;
        public readonly string Limite;

        public ChampWhere(string Alias, string Where, string OrderBy = "", string Limite = "")
        {
            this.Alias = Alias;
            this.Where = Where ?? "";
            this.OrderBy = OrderBy ?? "";
            this.Limite = Limite ?? "";
        }
    }
}
