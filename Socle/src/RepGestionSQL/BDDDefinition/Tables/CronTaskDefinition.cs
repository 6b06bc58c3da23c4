/*
 * Définition d'une tâche planifiée telle que la table crontab la garde.
 */
using System;
using RepGestionSQL.AutoSql;

namespace RepGestionSQL.BDDDefinition.Tables
{
    public class CronTaskDefinition
    {
        [Colonne("c.no_crontab")]
        public long No { get; set; }

        [Colonne("c.no_rep_replicateur")]
        public long NoReplicateur { get; set; }

        [Colonne("c.no_profil")]
        public long NoProfil { get; set; }

        [Colonne("c.libelle")]
        public string Libelle { get; set; }

        [Colonne("c.args")]
        public string Configuration { get; set; }

        [Colonne("c.options")]
        public int Options { get; set; }

        [Colonne("c.lastexecution")]
        public DateTime LastExecution { get; set; }

        [Colonne("c.lastexecution_we")]
        public DateTime LastExecutionWithoutError { get; set; }

        /// <summary>
        /// Destinataires du rapport d'exécution.
        /// </summary>
        [Colonne("c.send_report_to")]
        public string ControlUser { get; set; }

        /// <summary>
        /// Plan « minutes heures jours mois années jours-de-semaine ».
        /// </summary>
        [Colonne("concat_ws(' ', c.minutes, c.heures, c.jom, c.mois, c.annee, c.jos)")]
        public string ExecutionPlan { get; set; }

        /// <summary>
        /// Entrée de plugin de la tâche, « plugin|type ».
        /// </summary>
        [Colonne("c.operation")]
        public string Operation { get; set; }
    }
}
