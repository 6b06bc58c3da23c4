/*
 * Parameter editor of a store and profile: loads their values (or takes the ones given), shows
 * one tab per category holding parameters, with one editor per parameter chosen by its type, and
 * saves the changed values. The filters keep only the parameters kept at one place, or only the
 * categories named (a category counts when it or one of its parents is named). Any change
 * enables the Apply button given in ButtonTemplateApply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using norroZo.Parametre;
using Parametrage.Controls;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Parametrage
{
    public class ParamsUsers : VUserControl
    {
        private readonly VTabControl _Onglets = new VTabControl { Dock = DockStyle.Fill, Name = "vTabControlCategories" };
        private readonly VTooltip _ToolTip = new VTooltip();
        private MetierParametre _MetierParametre;
        private Dictionary<string, CParam> _Editeurs = new Dictionary<string, CParam>();

        public VButtonTemplate ButtonTemplateApply { get; set; }

        public ParamsUsers()
        {
            Controls.Add(_Onglets);
        }

        public void Chargement(string NoMagasin, string NoProfil)
        {
            _Charger(NoMagasin, NoProfil, null);
        }

        public void Chargement(string NoMagasin, string NoProfil, ParamLocation Location)
        {
            _Charger(NoMagasin, NoProfil, Location);
        }

        private void _Charger(string NoMagasin, string NoProfil, ParamLocation? Location)
        {
            MetierParametre valeurs = null;
            LienSGBDM.SGBDM.Action(FindForm(),
                c => valeurs = MetierParametre.LoadFromAllMagasinProfil(c, c.IOLicence, global::Parametre.Params.Set, NoMagasin, NoProfil),
                t => Chargement(valeurs, Location, null));
        }

        /// <summary>
        /// Shows the editors of the given values, limited to a place (null: all) and to the named
        /// categories (null: all).
        /// </summary>
        public void Chargement(MetierParametre MetierParametre, ParamLocation? Location, string[] Categories)
        {
            _MetierParametre = MetierParametre;
            _Editeurs = new Dictionary<string, CParam>();
            _Onglets.SuspendLayout();
            foreach (TabPage page in _Onglets.TabPages.Cast<TabPage>().ToArray())
            {
                page.Dispose();
            }
            ParamsSet set = global::Parametre.Params.Set;
            foreach (ParamCategory categorie in set.Categories)
            {
                Param[] parametres = set.Where(p => string.Equals(p.Category, categorie.Name, StringComparison.OrdinalIgnoreCase)
                                                     && (Location == null || p.SaveMethod == Location)
                                                     && (Categories == null || _Nommee(set, categorie, Categories)))
                                        .OrderBy(p => p.Order).ToArray();
                if (parametres.Length == 0)
                {
                    continue;
                }
                VTabPage page = new VTabPage { Text = categorie.Title, Name = categorie.Name, AutoScroll = true };
                _Onglets.TabPages.Add(page);
                int tabIndex = 0;
                int hauteur = 0;
                foreach (Param p in parametres)
                {
                    hauteur += _Editeur(p).ConstructControl(page, _ToolTip, ref tabIndex, hauteur, Parametre_Change, true);
                }
            }
            _Onglets.ResumeLayout();
            if (ButtonTemplateApply != null)
            {
                ButtonTemplateApply.Enabled = false;
            }
        }

        private static bool _Nommee(ParamsSet Set, ParamCategory Categorie, string[] Noms)
        {
            for (int niveau = 0; Categorie != null && niveau < 32; niveau++)
            {
                if (Noms.Contains(Categorie.Name.ToLower()))
                {
                    return true;
                }
                Categorie = Set.GetCategory(Categorie.Parent);
            }
            return false;
        }

        /// <summary>
        /// The editor of the parameter's type.
        /// </summary>
        private CParam _Editeur(Param p)
        {
            switch (p.Type)
            {
                case ParamType.UXMultiSelectTableD: return new CParamSortedMultiList(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_CLAVIERSTACTILES: return new CParamClaviersTactile(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_AFFICHEUR: return new CParamControlAfficheur(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_CUSTOMREPORTDEF: return new CParamCustomReportDef(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_ETIQUETTE: return new CParamEtiquette(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_ETIQUETTECLIENT: return new CParamEtiquetteClient(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_GRILLETAILLE: return new CParamGrilleTaille(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_PLANACHAT: return new CParamPlanAchat(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_POINT: return new CParamPoints(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_PORT: return new CParamPort(p, _MetierParametre, p.Configuration is int typeTest ? typeTest : 0, _Editeurs);
                case ParamType.TYP_SAISON: return new CParamSaison(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_SITEINTERNET: return new CParamSiteInternet(p, _MetierParametre, _Editeurs);
                case ParamType.TYP_DECIMAL6: return new CParamSpinDecimal6(p, _MetierParametre, _Editeurs);
                default: return new CParamAutoParam(p, _MetierParametre, _Editeurs);
            }
        }

        private void Parametre_Change(object sender, EventArgs e)
        {
            if (ButtonTemplateApply != null)
            {
                ButtonTemplateApply.Enabled = true;
            }
        }

        /// <summary>
        /// Writes the changed values (from the progress task's thread).
        /// </summary>
        public void SaveParams(ProgressTraitment ProgressTraitment)
        {
            if (_MetierParametre == null)
            {
                return;
            }
            foreach (CParam editeur in _Editeurs.Values.Where(e => e.Modifie))
            {
                _MetierParametre.SetValue(editeur.Definition.Name, editeur.ParamValue);
            }
            using (LienSGBDM.ContexteFrontEnd c = new LienSGBDM.ContexteFrontEnd(ProgressTraitment))
            {
                _MetierParametre.Sauvegarde(c, true);
            }
            if (ButtonTemplateApply != null)
            {
                ButtonTemplateApply.BeginInvoke((Action)(() => ButtonTemplateApply.Enabled = false));
            }
        }
    }
}
