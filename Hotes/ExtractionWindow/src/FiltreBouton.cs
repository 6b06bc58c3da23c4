/*
 * Filtre des données d'un écran (FrontEndFilterComponent : le filtre XML de Filters et ses
 * réglages d'écran) et le bouton qui le fait saisir dans la fenêtre du filtre (FiltersWindowWeb).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;
using ZalvarenControl;

namespace ExtractionWindow
{
    public class FrontEndFilterComponent : Filters.FilterComponent
    {
        public FrontEndFilterComponent(IContainer Conteneur)
        {
        }

        /// <summary>
        /// Réglages gardés pour le concepteur.
        /// </summary>
        public bool ActifDynamique { get; set; }
        public string Name_OwnedFilter { get; set; } = "";
        public string No_OwnedFilter { get; set; } = "";
        public bool RestrictQuarantines { get; set; }
        public Filters.Extractor.Filters.QuarantineState IncludeQuarantineDatas { get; set; }
    }

    public class FiltreBouton : UserControl
    {
        public enum FilterButtonType
        {
            Standard
        }

        private readonly VButton _Bouton = new VButton { Dock = DockStyle.Fill, Text = LoadPack.Translate("Filtre...") };

        public FilterButtonType ButtonType { get; set; }

        /// <summary>
        /// Le filtre que le bouton fait saisir.
        /// </summary>
        public FrontEndFilterComponent FilterComponent { get; set; }

        public FiltreBouton()
        {
            Controls.Add(_Bouton);
            _Bouton.Click += _Bouton_Click;
        }

        private void _Bouton_Click(object sender, EventArgs e)
        {
            if (FilterComponent == null)
                return;
            using (FiltersWindowWeb fenetre = new FiltersWindowWeb())
            {
                fenetre.Filtre.Text = FilterComponent.XMLFilter;
                if (fenetre.ShowDialog(FindForm()) == DialogResult.OK)
                    FilterComponent.XMLFilter = (string)fenetre.Tag;
            }
        }
    }
}
