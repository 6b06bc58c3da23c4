/*
 * Colonne d'une BListView : son en-tête (Control, dont le premier contrôle est
 * le libellé cliquable qui trie la liste), sa largeur, sa police et ses couleurs,
 * la mise en forme de ses cellules (FormatChamp, procStyle), une case à cocher
 * dans ses cellules (CheckBox) ; Cacher() la retire de l'affichage.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using RepCommon;

namespace Listes
{
    [ToolboxItem(false), DesignTimeVisible(false)]
    public class BColumnHeader : Component
    {
        readonly Panel _Entete;
        readonly Label _Libelle;
        BListView _ListView;
        int _Width = 60;
        bool _Visible = true;
        bool _CheckBox = false;

        public BColumnHeader()
        {
            _Entete = new Panel();
            _Libelle = new Label();
            _Libelle.Dock = DockStyle.Fill;
            _Libelle.AutoSize = false;
            _Libelle.AutoEllipsis = true;
            _Libelle.TextAlign = ContentAlignment.MiddleLeft;
            _Libelle.BorderStyle = BorderStyle.FixedSingle;
            _Libelle.BackColor = SystemColors.Control;
            _Libelle.Click += _Libelle_Click;
            _Entete.Controls.Add(_Libelle);
            _Entete.Width = _Width;
        }

        void _Libelle_Click(object sender, EventArgs e)
        {
            if (_ListView != null)
                _ListView.TrierParColonne(this);
        }

        /// <summary>
        /// En-tête de la colonne ; Controls[0] est son libellé, qui trie la liste quand on le clique.
        /// </summary>
        [Browsable(false)]
        public Control Control
        {
            get { return _Entete; }
        }

        [DefaultValue(null)]
        public BListView ListView
        {
            get { return _ListView; }
            set { _ListView = value; }
        }

        internal void Attacher(BListView Liste)
        {
            _ListView = Liste;
        }

        public string Text
        {
            get { return _Libelle.Text; }
            set { _Libelle.Text = value; }
        }

        public int Width
        {
            get { return _Width; }
            set
            {
                _Width = Math.Max(0, value);
                if (_ListView != null)
                    _ListView.ColonnesModifiees();
            }
        }

        internal bool Visible
        {
            get { return _Visible; }
        }

        /// <summary>
        /// Retire la colonne de l'affichage ; ses cellules restent dans les lignes.
        /// </summary>
        public void Cacher()
        {
            _Visible = false;
            if (_ListView != null)
                _ListView.ColonnesModifiees();
        }

        /// <summary>
        /// Les cellules de la colonne portent une case à cocher.
        /// </summary>
        public bool CheckBox
        {
            get { return _CheckBox; }
            set
            {
                _CheckBox = value;
                if (_ListView != null)
                    _ListView.Invalidate();
            }
        }

        /// <summary>
        /// Police et couleur de l'en-tête.
        /// </summary>
        public Font Font
        {
            get { return _Libelle.Font; }
            set { _Libelle.Font = value; }
        }

        public Color ForeColor
        {
            get { return _Libelle.ForeColor; }
            set { _Libelle.ForeColor = value; }
        }

        public ContentAlignment TextAlign
        {
            get { return _Libelle.TextAlign; }
            set { _Libelle.TextAlign = value; }
        }

        public ContentAlignment ImageAlign
        {
            get { return _Libelle.ImageAlign; }
            set { _Libelle.ImageAlign = value; }
        }

        /// <summary>
        /// Image de l'en-tête, prise dans la SmallImageList de la liste (-1 : aucune).
        /// </summary>
        [DefaultValue(-1)]
        public int ImageIndex { get; set; } = -1;

        /// <summary>
        /// Nom d'image du paquet d'icônes (gardé pour le concepteur).
        /// </summary>
        public string IconPackImg { get; set; }

        /// <summary>
        /// Police et couleur du texte des cellules.
        /// </summary>
        public Font ColFont { get; set; }
        public Color ColForeColor { get; set; } = Color.Black;

        /// <summary>
        /// Police des cellules de la ligne choisie.
        /// </summary>
        public Font SFont { get; set; }

        public ContentAlignment ColAlign { get; set; } = ContentAlignment.MiddleLeft;
        public ContentAlignment CheckAlign { get; set; } = ContentAlignment.MiddleLeft;

        /// <summary>
        /// Marges intérieures des cellules (Left, Top, Width : marge droite, Height : marge basse).
        /// </summary>
        public Rectangle MargeColumn { get; set; } = Rectangle.Empty;

        public ColumnCasing FormatChamp { get; set; } = ColumnCasing.Normal;

        /// <summary>
        /// Procédure qui donne le texte d'une cellule dont la donnée est un tableau de valeurs.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ProcedureFormatage.PTransform procStyle;

        /// <summary>
        /// Texte d'une cellule : le Text de la cellule s'il est donné, sinon sa donnée
        /// passée à procStyle (un tableau de valeurs) puis mise en forme selon FormatChamp.
        /// </summary>
        internal string TexteCellule(BListViewItem Ligne, BListViewModule Module)
        {
            if (Module == null)
                return "";
            if (Module.Text != null)
                return Module.Text;
            object donnee = Module.donnee;
            if (donnee == null)
                return "";
            object[] valeurs = donnee as object[];
            if (procStyle != null)
                return procStyle(null, Ligne, valeurs ?? new object[] { donnee }) ?? "";
            if (valeurs != null)
                donnee = valeurs.Length > 0 ? valeurs[0] : null;
            if (donnee == null)
                return "";
            string texte;
            switch (FormatChamp)
            {
                case ColumnCasing.CaracteresMajuscules:
                    return Convert.ToString(donnee).ToUpper();
                case ColumnCasing.CaracteresPremierMajuscule:
                    texte = Convert.ToString(donnee);
                    return texte.Length == 0 ? texte : char.ToUpper(texte[0]) + texte.Substring(1);
                case ColumnCasing.Capitalize:
                    return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(Convert.ToString(donnee).ToLower());
                case ColumnCasing.Duree:
                    if (donnee is int || donnee is long)
                    {
                        long secondes = Convert.ToInt64(donnee);
                        return secondes < 0 ? "-" : TimeSpan.FromSeconds(secondes).ToString();
                    }
                    if (donnee is TimeSpan)
                        return ((TimeSpan)donnee).ToString();
                    return Convert.ToString(donnee);
                default:
                    return Convert.ToString(donnee);
            }
        }
    }
}
