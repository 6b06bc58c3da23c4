/*
 * Entrée de plugin d'une tâche cron : son titre, la classe de la tâche (CallEntry),
 * le type de ses arguments, son groupe et les droits qu'elle demande. Son nom
 * « plugin|type » est celui que la table crontab garde dans operation.
 */
using System;
using System.Linq;
using IOLicence;

namespace PlugIns
{
    public class PluginCronTache : PluginEntry
    {
        public readonly string Title;

        /// <summary>
        /// Classe de la tâche, créée pour chaque exécution.
        /// </summary>
        public readonly Type CallEntry;

        /// <summary>
        /// Nom qualifié du type des arguments de la tâche.
        /// </summary>
        public readonly string ArgsType;

        public readonly string Group;

        private readonly CSTRights[] _Rights;

        public PluginCronTache(string Title, Type CallEntry, string ArgsType, string Group, CSTRights[] Rights)
        {
            this.Title = Title;
            this.CallEntry = CallEntry;
            this.ArgsType = ArgsType;
            this.Group = Group;
            _Rights = Rights ?? new CSTRights[0];
        }

        /// <summary>
        /// Nom de l'entrée : « plugin|type de la tâche ».
        /// </summary>
        public string Name => (Plugin?.Name ?? "") + "|" + CallEntry.FullName;

        /// <summary>
        /// La licence accorde le plugin et les droits donnés contiennent ceux que la tâche demande.
        /// </summary>
        public bool Control(IOLicence.IOLicence Licence, Rights Rights)
        {
            if (Plugin != null && !Plugin.ControlLicence(Licence))
            {
                return false;
            }
            return _Rights.All(r => Rights != null && Rights.Contains(r));
        }
    }
}
