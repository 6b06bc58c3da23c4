/*
 * Énumérations de la couche métier : accès d'une table ou d'un champ (lecture, écriture,
 * liens aux lignes d'autres métiers), façon dont l'enregistrement générique écrit les lignes
 * d'une table, opération d'une ligne, et description des codes d'erreur d'un métier.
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
        Lecture = Read,
        Write = 2,
        RW = Read | Write,
        ReadWrite = RW,
        /// <summary>Lignes écrites par le service (lecture et écriture).</summary>
        Replication = RW,
        /// <summary>Lue, puis transmise telle quelle (jamais écrite par la ligne mère).</summary>
        ReplReadForw = Read | 4,
        /// <summary>Liée à la ligne d'un autre métier déjà en base : la mère prend son numéro.</summary>
        PRODSS = Read | 8,
        /// <summary>Liée à la ligne nouvelle d'un autre métier, qui l'enregistre ensuite et donne alors son numéro à la mère.</summary>
        REPSS = Read | 16
    }

    /// <summary>
    /// Racine d'un autre métier à laquelle une table se lie (LienTClassTable) ; Nul : sa première racine.
    /// </summary>
    public enum TypeMetier
    {
        Nul = 0
    }

    /// <summary>
    /// Opération de mise à jour portée par une ligne (colonne maj).
    /// </summary>
    public enum OpMaj
    {
        Aucune = 0,
        Insert = 1,
        Update = 2,
        Delete = 3
    }

    /// <summary>
    /// Description des codes d'erreur de ListCheckData, une ligne « n : texte » par code.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ErreurAttribut : Attribute
    {
        public readonly string Description;

        public ErreurAttribut(string Description)
        {
            this.Description = Description;
        }
    }

    public enum TypeInsWrite
    {
        /// <summary>Lignes nouvelles insérées, lignes modifiées mises à jour, lignes supprimées supprimées (ou mises en quarantaine).</summary>
        Auto = 0,
        /// <summary>Les lignes sont écrites par le métier lui-même (AutoFields) : l'enregistrement générique n'écrit que leurs tables filles.</summary>
        InsModify = 1,
        /// <summary>Seules les lignes marquées SetCreation sont insérées (OnCreateInstructionForManual) ; les lignes lues modifiées sont mises à jour, jamais supprimées.</summary>
        InsertOnly = 2,
        /// <summary>Ligne de référence partagée : insérée seulement tant qu'elle n'a pas de numéro (trouvé par le métier).</summary>
        Quiet = 3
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
