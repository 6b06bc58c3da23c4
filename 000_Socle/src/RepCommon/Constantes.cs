/*
 * Constantes de la réplication : priorités des opérations (0 à 3, colonne
 * operations.priority) et types de travaux (drapeaux).
 */
using System;
using System.ComponentModel;

namespace RepCommon.Constantes
{
    public enum RepPriorities
    {
        [Description("Haute")]
        HIGH = 0,
        /// <summary>
        /// Enregistrement d'un écran interactif : la haute priorité.
        /// </summary>
        [Description("Haute")]
        Interactif = HIGH,
        [Description("Moyenne")]
        Medium = 1,
        [Description("Normale")]
        Normal = 2,
        /// <summary>
        /// Priorité par défaut des envois au réplicateur : la normale.
        /// </summary>
        [Description("Normale")]
        DEFAULT = Normal,
        [Description("Basse")]
        LowPriority = 3
    }

    [Flags]
    public enum JobTypes
    {
        UNKNOW = 0,
        None = UNKNOW,
        Default = 1,
        User = 2,
        /// <summary>
        /// Travail d'une centrale d'achat.
        /// </summary>
        JobTypeCA = 4,
        /// <summary>
        /// Travail d'un magasin.
        /// </summary>
        JobTypeMagasin = 8,
        /// <summary>
        /// Travail court (commande de contrôle d'un service).
        /// </summary>
        Short = 16,
        /// <summary>
        /// Commandes : travaux qu'un service reçoit quand il filtre par type.
        /// </summary>
        Orders = 32,
        /// <summary>
        /// Inventaires : travaux qu'un service reçoit quand il filtre par type.
        /// </summary>
        Inventories = 64,
        All = Orders | Inventories
    }
}
