/*
 * Options d'une tâche planifiée (colonne crontab.options).
 */
using System;

namespace PlugIns
{
    [Flags]
    public enum CronTabOptions
    {
        None = 0,
        /// <summary>Le rapport n'est envoyé que si la tâche a échoué.</summary>
        SendOnlyWhenError = 1,
        /// <summary>Les postes sont prévenus de l'exécution.</summary>
        OSDInform = 2,
        /// <summary>Tâche du service lui-même.</summary>
        SystemTask = 4,
        /// <summary>La progression est poussée à tous les postes.</summary>
        DaemonTrayBarProgression = 8,
        /// <summary>La progression est poussée aux postes du profil de la tâche.</summary>
        DaemonRetracTrayBarProgression = 16,
        /// <summary>Ne pas exécuter une tâche en retard de plus d'une heure.</summary>
        DoNotIfInLate = 32,
        /// <summary>Journal de la tâche en mode débogage.</summary>
        DebugMode = 64,
        /// <summary>La tâche est supprimée après son exécution.</summary>
        DeleteAfterExecution = 128
    }
}
