/*
 * Un plugin : une partie du programme qui se déclare par son nom, les options de
 * licence qu'elle demande, ses paramètres et ses entrées (menus, tâches cron).
 * Le gestionnaire (PluginManager) crée une instance de chaque plugin chargé.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IOLicence;
using TemplateObjet.ParamsControl;

namespace PlugIns
{
    public abstract class Plugin : IEnumerable<PluginEntry>
    {
        private PluginEntry[] _Entries;

        /// <summary>
        /// Nom du plugin (la partie avant « | » d'un nom d'entrée).
        /// </summary>
        public string Name => GetName();

        protected abstract string GetName();

        protected abstract PluginEntry[] GetEntries();

        /// <summary>
        /// Options de licence nécessaires au plugin (aucune par défaut).
        /// </summary>
        protected virtual IOLicenceOptions[] GetLicenceNeed()
        {
            return new IOLicenceOptions[0];
        }

        /// <summary>
        /// Déclare les paramètres du plugin dans le jeu de paramètres.
        /// </summary>
        public virtual void SetParamsList(ParamsSet Params)
        {
        }

        /// <summary>
        /// Applique au plugin les paramètres de l'utilisateur.
        /// </summary>
        public virtual void ApplyOptions(IParamsValues Params)
        {
        }

        /// <summary>
        /// La licence accorde toutes les options que le plugin demande (sans licence : non).
        /// </summary>
        public bool ControlLicence(IOLicence.IOLicence Licence)
        {
            if (Licence == null || Licence.LicenceID == null)
            {
                return false;
            }
            return GetLicenceNeed().All(o => Licence.GetOptionNb(o) > 0);
        }

        public IEnumerator<PluginEntry> GetEnumerator()
        {
            if (_Entries == null)
            {
                _Entries = GetEntries() ?? new PluginEntry[0];
                foreach (PluginEntry entry in _Entries)
                {
                    entry.Plugin = this;
                }
            }
            return ((IEnumerable<PluginEntry>)_Entries).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Une entrée d'un plugin.
    /// </summary>
    public abstract class PluginEntry
    {
        /// <summary>
        /// Plugin qui déclare l'entrée.
        /// </summary>
        public Plugin Plugin { get; internal set; }
    }

    /// <summary>
    /// Le droit (ou toute valeur d'énumération) appartient au plugin de ce nom.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class PluginNameAttribute : System.Attribute
    {
        public readonly string Name;

        public PluginNameAttribute(string Name)
        {
            this.Name = Name;
        }
    }
}
