/*
 * Entrée de menu d'un plugin : son titre, son icône (pIcon), la fenêtre qu'elle
 * ouvre (CallEntry, nommée « plugin|type » comme les tâches cron), les droits de
 * licence qu'elle demande (ControlLicence), le tri par titre et les tailles
 * d'icônes de la barre d'outils.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IOLicence;

namespace AvForm
{
    public class PluginMenuEntry : PlugIns.PluginEntry
    {
        /// <summary>
        /// Tailles des icônes de la barre d'outils.
        /// </summary>
        public enum IconSize
        {
            Small = 16,
            Medium = 32,
            Large = 48
        }

        /// <summary>
        /// Tri des entrées par titre.
        /// </summary>
        public class SortByTitle : IComparer<PluginMenuEntry>
        {
            public int Compare(PluginMenuEntry x, PluginMenuEntry y)
            {
                return string.Compare(x?.Title, y?.Title, StringComparison.CurrentCultureIgnoreCase);
            }
        }

        /// <summary>
        /// Titre de l'entrée ; un titre qui commence par « - » désigne un groupe d'entrées.
        /// </summary>
        public readonly string Title;

        /// <summary>
        /// Icône de l'entrée (null : aucune).
        /// </summary>
        public readonly Image pIcon;

        /// <summary>
        /// Classe de la fenêtre que l'entrée ouvre (null : un groupe, qui n'ouvre rien).
        /// </summary>
        public readonly Type CallEntry;

        private readonly CSTRights[] _DroitsNecessaires;

        public PluginMenuEntry(string Title, Image pIcon, params CSTRights[] DroitsNecessaires)
            : this(Title, pIcon, null, DroitsNecessaires)
        {
        }

        public PluginMenuEntry(string Title, Image pIcon, Type CallEntry, params CSTRights[] DroitsNecessaires)
        {
            this.Title = Title ?? "";
            this.pIcon = pIcon;
            this.CallEntry = CallEntry;
            _DroitsNecessaires = DroitsNecessaires ?? new CSTRights[0];
        }

        /// <summary>
        /// Nom de l'entrée : « plugin|type de la fenêtre ».
        /// </summary>
        public string Name => (Plugin?.Name ?? "") + "|" + CallEntry?.FullName;

        /// <summary>
        /// Ouvre la fenêtre de l'entrée, possédée par Proprietaire.
        /// </summary>
        public Form Executer(Form Proprietaire)
        {
            Form fenetre = (Form)Activator.CreateInstance(CallEntry);
            if (fenetre is VForm)
                ((VForm)fenetre).ShowOwned(Proprietaire);
            else
                fenetre.Show(Proprietaire);
            return fenetre;
        }

        /// <summary>
        /// La licence accorde tous les droits que l'entrée demande (sans licence : non).
        /// </summary>
        public bool ControlLicence(IOLicence.IOLicence Licence)
        {
            if (Licence == null || Licence.LicenceID == null)
            {
                return false;
            }
            return _DroitsNecessaires.All(d => Licence.Droits.Contains(d));
        }

        public override string ToString()
        {
            return Title;
        }
    }
}
