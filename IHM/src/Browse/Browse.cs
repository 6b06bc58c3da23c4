/*
 * Liste lue en base (Browse) : chaque colonne (BrowseColumnHeader) donne son expression SQL,
 * la liste lit « SELECT colonnes, référence, quarantaine FROM SqlAddTable [WHERE SQLLien] » à
 * l'affichage et à chaque GeneListe ; la référence (SqlChampDeReference) et la quarantaine de la
 * table principale (le même alias) suivent les colonnes dans chaque ligne, comme les demandes
 * de ListeAvecBouton les lisent. Les lignes en quarantaine restent affichées.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LienSGBDM;
using Listes;
using LoadResources;
using RepGestionSQL;
using TemplateObjet;

namespace Browse
{
    public class BrowseColumnHeader : BColumnHeader
    {
        /// <summary>
        /// Expression SQL de la colonne.
        /// </summary>
        public string ChampSQL { get; set; } = "";

        /// <summary>
        /// Réglage gardé pour le concepteur.
        /// </summary>
        public bool AutoGt { get; set; }

        /// <summary>
        /// La colonne est lue mais pas affichée.
        /// </summary>
        public bool NonVisible
        {
            get { return !Visible; }
            set
            {
                if (value)
                    Cacher();
            }
        }
    }

    public class Browse : ListeAvecBouton
    {
        /// <summary>
        /// Réglages gardés pour le concepteur.
        /// </summary>
        public string GuidBrowse { get; set; } = "";
        public object LinkedTabForms { get; set; }
        public System.Windows.Forms.Control BLien { get; set; }
        public bool SupportLocalization { get; set; }

        /// <summary>
        /// Tables lues (clause FROM), référence des lignes et condition des lignes.
        /// </summary>
        public string SqlAddTable { get; set; } = "";
        public string SqlChampDeReference { get; set; } = "";
        public string SQLLien { get; set; } = "";

        public Browse()
        {
            ThreadStart = _Remplir;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!DesignMode && SqlAddTable != "" && SGBDM.ListeConnexions.Connected)
                GeneListe();
        }

        /// <summary>
        /// Relit les lignes.
        /// </summary>
        public void GeneListe()
        {
            GeneListeNonThread();
        }

        /// <summary>
        /// Références des lignes choisies.
        /// </summary>
        public IEnumerable<string> GetSelectedNoInterne()
        {
            return GetMultiSelect().Select(l => Convert.ToString(l.Module(Columns.Count)?.donnee));
        }

        private void _Remplir(ref BListViewItem Selected, BListViewItemCollection Collect)
        {
            int point = SqlChampDeReference.IndexOf('.');
            List<string> champs = Columns.Cast<BColumnHeader>().Select(c => (c as BrowseColumnHeader)?.ChampSQL ?? "NULL").ToList();
            champs.Add(SqlChampDeReference);
            champs.Add(SqlChampDeReference.Substring(0, point + 1) + "quarantaine");
            string sql = "SELECT " + string.Join(", ", champs) + " FROM " + SqlAddTable + (SQLLien != "" ? " WHERE " + SQLLien : "");
            object choisie = Selected?.Module(Columns.Count)?.donnee;
            BListViewItem retrouvee = null;
            using (ProgressTraitment tt = new ProgressTraitment(LString.From("Lecture de la liste"), null, null))
            using (SQLDirectReader lecteur = new SQLDirectReader(SGBDM.ListeConnexions, sql))
            {
                lecteur.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult Resultat) =>
                {
                    while (Resultat.DataReader.Read())
                    {
                        BListViewModule[] modules = new BListViewModule[champs.Count];
                        for (int i = 0; i < champs.Count; i++)
                            modules[i] = new BListViewModule(Resultat.DataReader.IsDBNull(i) ? null : Resultat.DataReader.GetValue(i));
                        BListViewItem ligne = new BListViewItem(modules);
                        if (choisie != null && Equals(choisie, modules[Columns.Count].donnee))
                            retrouvee = ligne;
                        Collect.Add(ligne);
                    }
                };
                lecteur.Execute(tt);
            }
            Selected = retrouvee;
        }
    }
}
