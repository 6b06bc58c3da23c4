/*
 * Shows the application's rights as a checkable tree, grouped into categories, and keeps the
 * checked state in an editable Rights set. FillList builds the tree whenever the list is
 * regenerated. bListViewRights_ApresConstructionListe then sets each row's Apparence and check
 * state from three sets: the rights allowed by the licence token kind, the profile's own rights,
 * and the rights of its groups. Check changes go back into _CurrentRights through
 * bListViewRights_CheckBoxChange. Rights reach the control through LoadUserRights (database, in
 * the background), SetUserRights or the UserRightsString/UserRights setters, and leave it through
 * PrepareData, which keeps only rights the token allows.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ZalvarenControl;
using Listes;
using IOLicence;
using TemplateObjet;
using LienSGBDM;
using RepGestionSQL;
using LoadResources;
using DesignProgress;
using PlugIns;
using Parametre;

namespace AvControl
{
    public partial class UserRightsControl : ZalvarenControl.VUserControl
    {
        String _DroitAutorise = null;
        /// <summary>
        /// Regular expression matched against each CSTRights name in FillList; null shows every
        /// right. Setting a new value rebuilds the list and expands it, and setting the same value
        /// again does nothing.
        /// </summary>
        public String DroitAutorise
        {
            get
            {
                return _DroitAutorise;
            }
            set
            {
                if (_DroitAutorise != value)
                {
                    _DroitAutorise = value;
                    bListViewRights.GeneListeNonThread();
                    bListViewRights.OpenTree();
                }
            }
        }

        /// <summary>
        /// Reading returns the filtered result of PrepareData, not _CurrentRights as it stands.
        /// Writing replaces _CurrentRights and rebuilds the list without touching the token or
        /// group rights.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public String UserRightsString
        {
            get
            {
                return PrepareData().SaveToString();
            }
            set
            {
                _CurrentRights = Rights.FromString(value, false);
                bListViewRights.GeneListeNonThread();
            }
        }

        /// <summary>
        /// Round-trips through UserRightsString in both directions, so reads carry the same token
        /// filtering as PrepareData.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Rights UserRights
        {
            get
            {
                return Rights.FromString(UserRightsString, false);
            }
            set
            {
                UserRightsString = value.SaveToString();
            }
        }

        /// <summary>
        /// FillList becomes the list's generation routine. The "Coche" image is added first, so it
        /// has index 0, which bStyle2.ImageIndex refers to.
        /// </summary>
        public UserRightsControl()
        {
            InitializeComponent();
            bListViewRights.ThreadStart = FillList;

            imageList1.Images.Add(LoadPack.Images("Coche"));
        }

        /// <summary>
        /// Counter rather than flag, so nested increments from FillList and the check-box handler
        /// stay balanced. While it is above zero, bListViewRights_CheckBoxChange ignores check
        /// events.
        /// </summary>
        int _AntiReentrance = 0;

        /// <summary>
        /// Leaf items carry the right in data[1]; category nodes carry (CSTRights)0, which the
        /// handlers skip through their "&gt; 0" tests.
        /// </summary>
        void FillList(ref BListViewItem Selected, BListViewItemCollection Collect)
        {
            ++_AntiReentrance;
            try
            {
                String DroitsDivers = LoadPack.Translate("Droits divers");

                List<MiniTreeItem> Values = new List<MiniTreeItem>();

                Regex Droit = null;
                if (_DroitAutorise != null)
                {
                    Droit = new Regex(DroitAutorise);
                }

                // A right is listed only if it matches the filter, its plugin (if it names one)
                // licenses the current licence, and it has a non-empty description.
                foreach (IOLicence.CSTRights i in Enum.GetValues(typeof(IOLicence.CSTRights)))
                {
                    if (Droit == null || Droit.IsMatch(i.ToString()))
                    {
                        Plugin Plugin = null;
                        bool HavePluginName = PluginManager.DefaultManager.HavePluginNameAttribute(i);
                        if (HavePluginName)
                            Plugin = PluginManager.DefaultManager.GetPluginByPluginNameAttribute(i);
                        // afficher ce droit seulement si le plugin est licencié, ou le droit n'a pas d'association à un plugin
                        if (!HavePluginName || (Plugin != null && Plugin.ControlLicence(LienSGBDM.SGBDM.Replicateur.CurrentLicence)))
                        {
                            String Titre = EnumDescription.ReturnDescription(i);
                            if (Titre != "")
                            {
                                // Rights with no category are grouped under the translated "Droits
                                // divers" node.
                                String Category = EnumDescription.ReturnCategory(i);
                                if (Category == "")
                                    Category = DroitsDivers;
                                Values.Add(new MiniTreeItem
                                {
                                    Title = Titre,
                                    Right = i,
                                    Category = Category
                                });
                            }
                        }
                    }
                }

                // The item doubles as its own comparer. Sorting by category path puts equal paths
                // next to each other, and the loop below depends on that because it only reuses
                // the most recently built path.
                Values.Sort(new MiniTreeItem());

                // tabCategory and tabItem hold the last category path built at each depth, up to
                // four levels.
                string[] tabCategory = new string[4];
                BListViewItem[] tabItem = new BListViewItem[4];

                foreach (MiniTreeItem Item in Values)
                {
                    // At most four segments; with the count limit, any further backslashes stay
                    // inside the fourth segment.
                    string[] Categories = Item.Category.Split(new char[] { '\\' }, 4);
                    for (int i = 0; i < Categories.Length; ++i)
                    {
                        // Example: after "A\B", an item in "A\C" matches at depth 0 and reuses
                        // node A. At depth 1 it differs, so the deeper levels are reset and a new
                        // node C is added under A.
                        if (Categories[i] != tabCategory[i])
                        {
                            for (int j = i + 1; j < 4; ++j)
                            {
                                tabCategory[j] = "";
                                tabItem[j] = null;
                            }
                            tabItem[i] = new BListViewItem(
                                new BListViewModule(Categories[i]),
                                new BListViewModule((IOLicence.CSTRights)0)
                                );
                            if (i == 0)
                                Collect.AddTree(tabItem[i], null, OpenDefault);
                            else
                                Collect.AddTree(tabItem[i], tabItem[i - 1], OpenDefault);
                            tabCategory[i] = Categories[i];
                        }
                    }
                    BListViewItem bItem = new BListViewItem(
                        new BListViewModule(Item.Title),
                        new BListViewModule(Item.Right)
                        );
                    // The right itself hangs under the deepest category node of its path.
                    Collect.AddTree(bItem, tabItem[Categories.Length - 1], OpenDefault);
                }
            }
            finally
            {
                --_AntiReentrance;
            }
        }

        public void OpenTree()
        {
            bListViewRights.OpenTree();
        }

        /// <summary>
        /// Orders plugin entries by their ToString text, using culture-sensitive string comparison.
        /// </summary>
        private int Sorter(PluginEntry Entry1, PluginEntry Entry2)
        {
            return (Entry1.ToString()).CompareTo(Entry2.ToString());
        }

        /// <summary>
        /// Passed to AddTree for every node. When false, bListViewRights_ApresConstructionListe
        /// also collapses every node below the top level.
        /// </summary>
        public bool OpenDefault;

        /// <summary>
        /// Outside design mode, setting this recomputes _TokenRights from the current licence's
        /// master rights for that token kind, or an empty set when there is no Replicateur, and
        /// then rebuilds the list.
        /// </summary>
        public IOLicence.TokenKind RestrictToToken
        {
            get
            {
                return _RestrictToToken;
            }
            set
            {
                if (Parametre.Params.DesignMode)
                    return;
                _RestrictToToken = value;
                if (!Parametre.Params.DesignMode)
                {
                    if (LienSGBDM.SGBDM.Replicateur != null)
                        _TokenRights = IOLicence.OriginalToken.GetMasterRights(LienSGBDM.SGBDM.Replicateur.CurrentLicence, _RestrictToToken);
                    else
                        _TokenRights = new Rights(false);
                    bListViewRights.GeneListeNonThread();
                }
            }
        }

        TokenKind _RestrictToToken = TokenKind.Studio;

        /// <summary>
        /// Profile's own rights as edited through the check boxes.
        /// </summary>
        Rights _CurrentRights = new Rights(false);
        /// <summary>
        /// Upper bound: rights outside this set are shown as Apparence 2, unchecked, and saved as
        /// false.
        /// </summary>
        Rights _TokenRights = new Rights(false);
        /// <summary>
        /// Rights of each group the profile belongs to, keyed by group number. Their union marks
        /// inherited rows.
        /// </summary>
        Dictionary<string, Rights> _GroupsRights = new Dictionary<string, Rights>();

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Doubles single quotes so the value fits inside a quoted SQL literal, for example a'b
        /// becomes a''b. Null becomes an empty string.
        /// </summary>
        static String SqlQuote(String Value)
        {
            return (Value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Runs both queries on a Traitment worker attached to Form. The captured locals are filled
        /// there and applied only in TraitmentComplete when no error occurred, so the call returns
        /// before the rights change.
        /// </summary>
        public void LoadUserRights(String NoProfil, Form Form)
        {
            IOLicence.Rights userRights = null;
            Dictionary<String, IOLicence.Rights> groups = new Dictionary<string, Rights>();
            TokenKind tokenKind = TokenKind.Studio;

            Traitment traitment = new Traitment(
                LoadPack.Translate("Chargement des droits")
                );
            traitment.TraitmentProc +=
                delegate (DesignProgress.Traitment Source, TemplateObjet.ProgressStats Stats)
                {
                    SQLDirectReader reader = new SQLDirectReader
                    (
                        LienSGBDM.SGBDM.ListeConnexions,
                        String.Format("SELECT type_prog, rights FROM profil WHERE no_profil = '{0}'", SqlQuote(NoProfil))
                    );
                    reader.DatasTraitment +=
                        delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                        {
                            // If several rows match, the last row's token kind and rights win.
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();
                                tokenKind = (TokenKind)SqlDataResult.DataReader.GetInt32(0);
                                userRights = Rights.FromString(SqlDataResult.DataReader.GetString(1), false);
                            }
                        };
                    reader.Execute(Source);

                    // No row means no rights were read. Throwing makes Error non-null, so the
                    // completion handler leaves the control unchanged.
                    if (userRights == null)
                        throw new Exception(LoadPack.StringFormat("Utilisateur «{0}» non trouvé", NoProfil));

                    // Only groups with quarantaine = 0 are read. A group number that appears twice
                    // makes groups.Add throw, which also cancels the update.
                    reader = new SQLDirectReader
                    (
                        LienSGBDM.SGBDM.ListeConnexions,
                        String.Format("SELECT gp.no_groupe_profils, gp.rights FROM groupe_profils_composition gpc LEFT JOIN groupe_profils AS gp ON (gp.no_groupe_profils = gpc.no_groupe_profils) WHERE gp.quarantaine = 0 AND gpc.no_profil = '{0}'", SqlQuote(NoProfil))
                    );
                    reader.DatasTraitment +=
                        delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
                        {
                            while (SqlDataResult.DataReader.Read())
                            {
                                Reader.CancelCheck();
                                groups.Add(SqlDataResult.DataReader.GetString(0), Rights.FromString(SqlDataResult.DataReader.GetString(1), false));
                            }
                        };
                    reader.Execute(Source);
                };

            traitment.TraitmentComplete +=
                delegate (DesignProgress.Traitment Source, Exception Error, ref bool ExceptionHandled)
                {
                    if (Error == null)
                    {
                        SetUserRightsDirectCpy(userRights, tokenKind, groups);
                        bListViewRights.GeneListeNonThread();
                    }
                };

            traitment.BeginExecute(Form);
        }

        /// <summary>
        /// Rebuilds each Rights from its saved string rather than keeping the caller's instances,
        /// which SetUserRightsDirectCpy would store as given. A null GroupRights counts as no
        /// groups.
        /// </summary>
        public void SetUserRights(Rights Rights, TokenKind TokenRestrict, Dictionary<String, Rights> GroupRights)
        {
            Dictionary<String, Rights> GroupsRights = new Dictionary<string, Rights>();

            if (GroupRights != null)
                foreach (KeyValuePair<String, Rights> ValuePair in GroupRights)
                {
                    GroupsRights.Add(ValuePair.Key, Rights.FromString(ValuePair.Value.SaveToString(), false));
                }

            SetUserRightsDirectCpy(Rights.FromString(Rights.SaveToString(), false), TokenRestrict, GroupsRights);
        }

        /// <summary>
        /// Stores the arguments as given, recomputes the token rights from the current licence and
        /// rebuilds the list.
        /// </summary>
        private void SetUserRightsDirectCpy(Rights Rights, TokenKind TokenRestrict, Dictionary<String, Rights> GroupRights)
        {
            _GroupsRights = GroupRights;
            _RestrictToToken = TokenRestrict;

            _TokenRights = IOLicence.OriginalToken.GetMasterRights(LienSGBDM.SGBDM.Replicateur.CurrentLicence, _RestrictToToken);

            _CurrentRights = Rights;

            try
            {
                // The legend for group-inherited rights is visible only when at least one group is
                // set.
                if (_GroupsRights.Count == 0)
                {
                    vLabel10.Visible = false;
                    vPictureBox1.Visible = false;
                }
                else
                {
                    vLabel10.Visible = true;
                    vPictureBox1.Visible = true;
                }
            }
            catch { }
            bListViewRights.GeneListeNonThread();
        }

        /// <summary>
        /// Example: a right with no description is saved as true; a described right missing from
        /// _TokenRights is saved as false even if _CurrentRights has it; any other right keeps its
        /// _CurrentRights value.
        /// </summary>
        Rights PrepareData()
        {
            Rights Result = new Rights(false);

            foreach (IOLicence.CSTRights i in Enum.GetValues(typeof(IOLicence.CSTRights)))
            {
                if (EnumDescription.ReturnDescription(i) == "")
                {
                    Result[i] = true;
                }
                else
                {
                    if (!_TokenRights.ContainsAll(i))
                    {
                        Result[i] = false;
                    }
                    else
                    {
                        Result[i] = _CurrentRights[i];
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Events raised while FillList runs, or while a locked row is being reset below, are
        /// ignored so they don't change _CurrentRights.
        /// </summary>
        void bListViewRights_CheckBoxChange(BListView sender, BListView.TreeCheckStateChangeEventArgs e)
        {
            if (_AntiReentrance == 0)
                if (e.ItemChanged != null)
                {
                    BListViewModule Module = e.ItemChanged.data[0];
                    // A row with Apparence 2 can't be edited, so its box is set back to the value
                    // computed from the token and current rights. Other right rows, detected by a
                    // right value above zero, write their new state into _CurrentRights.
                    if (Module.Apparence == 2)
                    {
                        ++_AntiReentrance;
                        try
                        {
                            _RefreshCheckBox(e.ItemChanged);
                        }
                        finally
                        {
                            --_AntiReentrance;
                        }
                    }
                    else if (e.ItemChanged.data[1].donnee != null && Convert.ToInt32(e.ItemChanged.data[1].donnee) > 0)
                    {
                        if (Module.Check == CheckState.Checked)
                        {
                            _CurrentRights[(IOLicence.CSTRights)e.ItemChanged.data[1].donnee] = true;
                        }
                        else
                        {
                            _CurrentRights[(IOLicence.CSTRights)e.ItemChanged.data[1].donnee] = false;
                        }
                    }
                }
        }

        /// <summary>
        /// A box is checked only when the token allows the right and _CurrentRights grants it.
        /// </summary>
        void _RefreshCheckBox(BListViewItem Item)
        {
            if (!_TokenRights.ContainsAll((IOLicence.CSTRights)Item.data[1].donnee))
            {
                Item.data[0].Check = CheckState.Unchecked;
                return;
            }

            // régler le droit active
            if (_CurrentRights[(IOLicence.CSTRights)Item.data[1].donnee])
            {
                Item.data[0].Check = CheckState.Checked;
                return;
            }
            else
            {
                Item.data[0].Check = CheckState.Unchecked;
                return;
            }
        }

        /// <summary>
        /// Opens the copy window owned by this control's form. After the parent becomes active
        /// again, non-empty loaded rights are merged in.
        /// </summary>
        void vButton1_Click(object sender, EventArgs e)
        {
            CopyRights cpWin = new CopyRights();
            cpWin.ApresParentReactive +=
                delegate (object sender2, EventArgs e2)
                {
                    if (cpWin.LoadedRights != "")
                    {
                        // A current user whose profile number is "16384" skips the sys_ModRights
                        // and per-right checks below.
                        bool AdminProfil = LienSGBDM.SGBDM.Replicateur.CurrentUser.No_Profil == "16384";

                        Rights CopiedRights = Rights.FromString(cpWin.LoadedRights, false);

                        foreach (CSTRights i in Enum.GetValues(typeof(IOLicence.CSTRights)))
                        {
                            // Only adds rights, never clears them. A copied right is set only if
                            // the token allows it and the current user may grant it.
                            if (CopiedRights[i] && _TokenRights[i])
                            {
                                if (AdminProfil ||
                                    (LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.sys_ModRights) &&
                                    LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(i)))
                                    _CurrentRights[i] = true;
                            }
                        }

                        bListViewRights.GeneListeNonThread();
                    }
                };
            cpWin.ShowOwned(FindForm());
        }

        /// <summary>
        /// Runs after each list build and decides how every right row looks and whether it is
        /// checked.
        /// </summary>
        void bListViewRights_ApresConstructionListe(Object sender, EventBrowseArgs e)
        {
            // Union of all group rights, used to mark rows inherited from groups.
            Rights Groups = new Rights(false);
            foreach (Rights r in _GroupsRights.Values)
            {
                Groups.LogicalOr(r);
            }

            bool AdminProfil = LienSGBDM.SGBDM.Replicateur.CurrentUser.No_Profil == "16384";

            List<BListViewItem> ItemsHide = new List<BListViewItem>();
            foreach (BListViewItem Item in bListViewRights.Items.ListTree)
            {
                if (Item.data[1].donnee != null && Convert.ToInt32(Item.data[1].donnee) > 0)
                {
                    CSTRights Right = (CSTRights)Item.data[1].donnee;

                    // Apparence 3 marks an editable right also granted by a group, and 0 marks a
                    // plain editable right. Apparence 2 marks a right outside the token, or one
                    // the current user can't grant.
                    if (_TokenRights[Right])
                    {
                        if (AdminProfil ||
                            (LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(CSTRights.sys_ModRights) &&
                                    LienSGBDM.SGBDM.Replicateur.CurrentRights.ContainsAll(Right)))
                        {
                            if (Groups.ContainsAll(Right))
                                Item.data[0].Apparence = 3;
                            else
                                Item.data[0].Apparence = 0;
                        }
                        else
                        {
                            Item.data[0].Apparence = 2;
                        }
                    }
                    else
                    {
                        Item.data[0].Apparence = 2;
                    }

                    _RefreshCheckBox(Item);
                }
                // Nodes are collected first and closed after the loop ends, so ListTree is not
                // closed into while it is being walked.
                if (Item.Niveau > 0 && !OpenDefault)
                    ItemsHide.Add(Item);
            }
            foreach (BListViewItem i in ItemsHide)
                i.CloseTree();
            bListViewRights.Items = bListViewRights.Items;
        }

        /// <summary>
        /// Sort key and row data for FillList. Default empty strings keep Compare from meeting null
        /// Category or Title values.
        /// </summary>
        private class MiniTreeItem : IComparer<MiniTreeItem>
        {
            public string Title = "";
            public string Category = "";
            public IOLicence.CSTRights Right;

            /// <summary>
            /// Orders items by category path, then by title.
            /// </summary>
            public int Compare(MiniTreeItem x, MiniTreeItem y)
            {
                int result = x.Category.CompareTo(y.Category);
                if (result == 0)
                {
                    result = x.Title.CompareTo(y.Title);
                }
                return result;
            }
        }

    }
}
