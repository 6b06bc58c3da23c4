/*
 * Actions demandées à un service de réplication ou en cours sur lui (colonne
 * rep_replicateur.action, en drapeaux) : désactivation, synchronisation, suspension,
 * restauration, réparation, arrêts, resynchronisation et réparation à faire.
 */
using System;
using System.ComponentModel;

namespace RepCommon.Constantes
{
    [Flags]
    public enum RepActions
    {
        [Description("Désactivé")]
        Disable = 1,
        [Description("Synchronisation demandée")]
        SynchroRequested = 2,
        [Description("Envoi du journal")]
        SndLog = 4,
        [Description("Suspendu")]
        Suspend = 8,
        [Description("Restauration de la base")]
        Restore = 16,
        [Description("Réparation (étape 1)")]
        Repair1 = 32,
        [Description("Réparation (étape 2)")]
        Repair2 = 64,
        [Description("Arrêt total")]
        ArretTotal = 128,
        [Description("Arrêt du temps réel")]
        ArretRealTime = 256,
        [Description("Arrêt des réparations")]
        ArretRepairing = 512,
        [Description("Arrêt des resynchronisations")]
        ArretResync = 1024,
        [Description("Arrêt de la distribution")]
        ArretDistribution = 2048,
        [Description("Resynchronisation à faire")]
        NeedResync = 4096,
        [Description("Réparation à faire")]
        NeedRepair = 8192
    }
}
