/*
 * Liste des magasins à cocher : GeneListe la charge de la base (hors quarantaine, restreinte par
 * le filtre lié s'il y en a un) en tâche de fond puis lève BrowseGenerated (à l'affichage, si
 * personne ne l'a demandée avant) ; les magasins cochés se lisent et se posent par leurs
 * numéros ou par leurs codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using AvForm;
using AvForm.HotSpot;
using DesignProgress;
using Listes;
using LoadResources;
using RepGestionSQL;
using ZalvarenControl;

namespace AvControl
{
    public class AvMultiMag : VUserControl
    {
        private readonly ListeAvecBouton bListViewMags = new ListeAvecBouton { Dock = DockStyle.Fill };
        private List<BListViewItem> _Lignes = new List<BListViewItem>();
        private bool _Demandee;

        /// <summary>
        /// Après chaque chargement de la liste, sur le fil de l'interface.
        /// </summary>
        public event EventHandler BrowseGenerated;

        /// <summary>
        /// Filtre qui restreint les magasins listés (null : tous).
        /// </summary>
        public Filters.FilterComponent LiaisonFiltre { get; set; }

        public AvMultiMag()
        {
            bListViewMags.Columns.AddRange(new[]
            {
                new BColumnHeader { Text = LoadPack.Translate("Code"), Width = 90, CheckBox = true },
                new BColumnHeader { Text = LoadPack.Translate("Magasin"), Width = 200 }
            });
            bListViewMags.ThreadStart = (ref BListViewItem Selected, BListViewItemCollection Collect) =>
            {
                foreach (BListViewItem ligne in _Lignes)
                    Collect.Add(ligne);
            };
            Controls.Add(bListViewMags);
        }

        /// <summary>
        /// Recharge les magasins de la base, hors du fil de l'interface ; les coches sont perdues.
        /// </summary>
        public void GeneListe()
        {
            _Demandee = true;
            string sql = "SELECT m.no_magasin, COALESCE(m.code_magasin, ''), COALESCE(m.nom, '') FROM magasin AS m WHERE m.quarantaine = 0";
            if (LiaisonFiltre != null)
            {
                LiaisonFiltre.FilterQuery("FROM magasin AS m");
                if (LiaisonFiltre.SQLFilter != "")
                    sql += " AND " + LiaisonFiltre.SQLFilter;
            }
            List<BListViewItem> lignes = new List<BListViewItem>();
            Traitment traitment = new Traitment(LoadPack.Translate("Chargement des magasins")) { QuietTime = -1, DeactiveLesSaisie = false };
            traitment.TraitmentProc += (Traitment Source, TemplateObjet.ProgressStats Stats) =>
            {
                using (SQLDirectReader lecteur = new SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, sql + " ORDER BY 2"))
                {
                    lecteur.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult Resultat) =>
                    {
                        while (Resultat.DataReader.Read())
                            lignes.Add(new BListViewItem(new BListViewModule(Resultat.DataReader.GetString(1)), new BListViewModule(Resultat.DataReader.GetString(2)),
                                                         new BListViewModule(Convert.ToInt64(Resultat.DataReader.GetValue(0)))));
                    };
                    lecteur.Execute(Source);
                }
            };
            traitment.TraitmentComplete += (Traitment Source, Exception Erreur, ref bool Prise) =>
            {
                if (Erreur != null || IsDisposed)
                    return;
                _Lignes = lignes;
                bListViewMags.GeneListeNonThread();
                BrowseGenerated?.Invoke(this, EventArgs.Empty);
            };
            traitment.BeginExecute(FindForm());
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (!_Demandee && !DesignMode && LienSGBDM.SGBDM.ListeConnexions.Connected)
                GeneListe();
        }

        private IEnumerable<BListViewItem> _Cochees => _Lignes.Where(l => l.data[0].Check == CheckState.Checked);

        private void _Cocher(Func<BListViewItem, bool> Choix, bool Ajouter)
        {
            foreach (BListViewItem ligne in _Lignes)
            {
                if (Choix(ligne))
                    ligne.data[0].Check = CheckState.Checked;
                else if (!Ajouter)
                    ligne.data[0].Check = CheckState.Unchecked;
            }
            bListViewMags.Invalidate();
        }

        /// <summary>
        /// Coche les magasins de ces numéros (les autres coches restent).
        /// </summary>
        public void IncludeListMags(IEnumerable<long> NoMagasins)
        {
            HashSet<long> nos = new HashSet<long>(NoMagasins);
            _Cocher(l => nos.Contains((long)l.data[2].donnee), true);
        }

        /// <summary>
        /// Numéros des magasins cochés.
        /// </summary>
        public List<long> GetNoMagains()
        {
            return _Cochees.Select(l => (long)l.data[2].donnee).ToList();
        }

        /// <summary>
        /// Coche les magasins de ces codes (numériques) ; Ajouter faux : décoche les autres.
        /// </summary>
        public void LoadListCodeMags(List<int> Codes, bool Ajouter)
        {
            HashSet<string> codes = new HashSet<string>(Codes.Select(c => c.ToString()));
            _Cocher(l => codes.Contains(((string)l.data[0].donnee).Trim()), Ajouter);
        }

        /// <summary>
        /// Codes (numériques) des magasins cochés ; un code qui n'est pas un nombre est laissé.
        /// </summary>
        public IEnumerable<int> GetListCodeMags()
        {
            return _Cochees.Select(l => int.TryParse((string)l.data[0].donnee, out int code) ? (int?)code : null).Where(c => c != null).Select(c => c.Value).ToList();
        }

        /// <summary>
        /// Vrai si la saisie est fautive (aucun magasin coché), signalé sur la liste si Message.
        /// </summary>
        public bool ControlSaisie(bool Message)
        {
            if (_Cochees.Any())
                return false;
            if (Message)
                new VCtrlHotSpot(bListViewMags, LoadPack.Translate("Magasins"), LoadPack.Translate("Vous devez cocher au moins un magasin."), VCtrlHotSpotMode.PUISE);
            return true;
        }
    }
}
