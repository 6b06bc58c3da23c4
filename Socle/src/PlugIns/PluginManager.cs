/*
 * Gestionnaire des plugins : crée une instance de chaque classe Plugin des assemblages
 * chargés (et de ceux du dossier du programme qu'on lui fait charger), et cherche
 * parmi eux les entrées par nom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TemplateObjet.ParamsControl;

namespace PlugIns
{
    public class PluginManager : IEnumerable<Plugin>
    {
        public static readonly PluginManager DefaultManager = new PluginManager();

        private readonly List<Plugin> _Plugins = new List<Plugin>();

        /// <summary>
        /// Charge les plugins des assemblages .dll et .exe du dossier, puis ceux des assemblages déjà chargés.
        /// </summary>
        public void Charger(string Dossier)
        {
            foreach (string fichier in Directory.GetFiles(Dossier).Where(f => f.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)))
            {
                try
                {
                    Assembly.LoadFrom(fichier);
                }
                catch (BadImageFormatException)
                {
                }
                catch (FileLoadException)
                {
                }
            }
            Charger(AppDomain.CurrentDomain.GetAssemblies());
        }

        /// <summary>
        /// Crée une instance de chaque plugin des assemblages qui n'est pas encore chargé.
        /// </summary>
        public void Charger(params Assembly[] Assemblages)
        {
            foreach (Assembly assemblage in Assemblages)
            {
                Type[] types;
                try
                {
                    types = assemblage.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types.Where(t => typeof(Plugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    if (!_Plugins.Any(p => p.GetType() == type))
                    {
                        _Plugins.Add((Plugin)Activator.CreateInstance(type));
                    }
                }
            }
        }

        /// <summary>
        /// Entrée de tâche cron de nom « plugin|type », ou null.
        /// </summary>
        public PluginCronTache SearchCronTaskByEntryName(string EntryName)
        {
            return _Plugins.SelectMany(p => p).OfType<PluginCronTache>().FirstOrDefault(e => e.Name == EntryName);
        }

        /// <summary>
        /// La valeur porte le nom du plugin auquel elle appartient.
        /// </summary>
        public bool HavePluginNameAttribute(Enum Valeur)
        {
            return _PluginName(Valeur) != null;
        }

        /// <summary>
        /// Plugin chargé dont la valeur porte le nom, ou null.
        /// </summary>
        public Plugin GetPluginByPluginNameAttribute(Enum Valeur)
        {
            string nom = _PluginName(Valeur);
            return _Plugins.FirstOrDefault(p => p.Name == nom);
        }

        private static string _PluginName(Enum Valeur)
        {
            FieldInfo champ = Valeur.GetType().GetField(Valeur.ToString());
            return champ?.GetCustomAttribute<PluginNameAttribute>()?.Name;
        }

        /// <summary>
        /// Applique les paramètres de l'utilisateur à chaque plugin.
        /// </summary>
        public void ApplyOptions(IParamsValues Params)
        {
            foreach (Plugin plugin in _Plugins)
            {
                plugin.ApplyOptions(Params);
            }
        }

        public IEnumerator<Plugin> GetEnumerator()
        {
            return _Plugins.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
