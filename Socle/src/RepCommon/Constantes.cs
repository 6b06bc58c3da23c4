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
        LowPriority = 3,
        /// <summary>
        /// Envois des métiers (tickets) : la normale.
        /// </summary>
        [Description("Normale")]
        Generic = Normal,
        [Description("Haute")]
        RepP02_HauteMaison = HIGH,
        /// <summary>
        /// Envoi d'un poste client vers son service : la normale.
        /// </summary>
        [Description("Normale")]
        CLIENT_TO_SERVEUR = Normal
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
        Magasin = JobTypeMagasin,
        /// <summary>
        /// Mise à jour simple de lignes.
        /// </summary>
        SimpleUpdate = 16,
        /// <summary>
        /// Modification d'un document existant.
        /// </summary>
        MODIFICATION = 32,
        /// <summary>
        /// Travail d'une transaction de poste client.
        /// </summary>
        RepTypeTransactions = 64,
        /// <summary>
        /// Mise à jour par lot (stocks des ventes).
        /// </summary>
        EXPORT = 128,
        /// <summary>
        /// Travail court (commande de contrôle d'un service).
        /// </summary>
        Short = 256,
        /// <summary>
        /// Commandes : travaux qu'un service reçoit quand il filtre par type.
        /// </summary>
        Orders = 512,
        /// <summary>
        /// Inventaires : travaux qu'un service reçoit quand il filtre par type.
        /// </summary>
        Inventories = 1024,
        All = Orders | Inventories
    }
}
