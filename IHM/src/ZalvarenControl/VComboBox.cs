/*
 * Listes déroulantes : VComboBox (lignes de la liste en deux couleurs alternées
 * quand elle est dessinée par le programme) et AvComboBoxEnum (les valeurs d'une
 * énumération nommée par son nom qualifié d'assemblage, montrées par le texte de
 * leur [Description] ; SelectedItem est la valeur de l'énumération).
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TemplateObjet;

namespace ZalvarenControl
{
    public class VComboBox : ComboBox
    {
        /// <summary>
        /// Fond des lignes impaires (première, troisième...).
        /// </summary>
        public Color BackColor_ligne1 { get; set; } = SystemColors.Window;

        /// <summary>
        /// Fond des lignes paires.
        /// </summary>
        public Color BackColor_ligne2 { get; set; } = SystemColors.Window;

        public Color ForeColor_ligne1 { get; set; } = SystemColors.WindowText;

        public Color ForeColor_ligne2 { get; set; } = SystemColors.WindowText;

        /// <summary>
        /// Remet à jour l'affichage de la liste ; une valeur non nulle devient la sélection.
        /// </summary>
        public virtual void UpdateIU(object Selection)
        {
            if (Selection != null)
            {
                SelectedItem = Selection;
            }
            RefreshItems();
            Invalidate();
        }

        /// <summary>
        /// Texte montré pour un élément de la liste.
        /// </summary>
        protected virtual string TexteElement(object Element)
        {
            return GetItemText(Element);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (e.Index < 0)
            {
                base.OnDrawItem(e);
                return;
            }
            bool selection = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
            Color fond = selection ? SystemColors.Highlight : (e.Index % 2 == 0 ? BackColor_ligne1 : BackColor_ligne2);
            Color texte = selection ? SystemColors.HighlightText : (e.Index % 2 == 0 ? ForeColor_ligne1 : ForeColor_ligne2);
            using (var pinceau = new SolidBrush(fond))
            {
                e.Graphics.FillRectangle(pinceau, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, TexteElement(Items[e.Index]), e.Font ?? Font, e.Bounds, texte,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            e.DrawFocusRectangle();
            base.OnDrawItem(e);
        }
    }

    public class AvComboBoxEnum : VComboBox
    {
        private string _Enumeration;
        private Type _TypeEnum;

        public AvComboBoxEnum()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            FormattingEnabled = true;
            Format += _FormatValeur;
        }

        /// <summary>
        /// Nom qualifié d'assemblage de l'énumération listée (Type.AssemblyQualifiedName).
        /// </summary>
        [DefaultValue(null)]
        public string Enumeration
        {
            get { return _Enumeration; }
            set
            {
                _Enumeration = value;
                _TypeEnum = string.IsNullOrEmpty(value) ? null : Type.GetType(value, false);
                _Remplir(null);
            }
        }

        /// <summary>
        /// Valeur choisie de l'énumération (boxée), ou null.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new object SelectedItem
        {
            get { return base.SelectedItem; }
            set
            {
                if (value == null || _TypeEnum == null)
                {
                    base.SelectedItem = null;
                    return;
                }
                object valeur;
                if (value.GetType() == _TypeEnum)
                {
                    valeur = value;
                }
                else if (value is string nom)
                {
                    valeur = Enum.Parse(_TypeEnum, nom, true);
                }
                else
                {
                    valeur = Enum.ToObject(_TypeEnum, Convert.ToInt64(value));
                }
                base.SelectedItem = valeur;
            }
        }

        public override void UpdateIU(object Selection)
        {
            _Remplir(Selection ?? SelectedItem);
        }

        protected override string TexteElement(object Element)
        {
            return Element is Enum valeur ? valeur.ReturnDescription() : base.TexteElement(Element);
        }

        private void _FormatValeur(object sender, ListControlConvertEventArgs e)
        {
            if (e.ListItem is Enum valeur)
            {
                e.Value = valeur.ReturnDescription();
            }
        }

        private void _Remplir(object Selection)
        {
            BeginUpdate();
            try
            {
                Items.Clear();
                if (_TypeEnum != null && _TypeEnum.IsEnum)
                {
                    foreach (object valeur in Enum.GetValues(_TypeEnum))
                    {
                        Items.Add(valeur);
                    }
                }
                // Une liste d'énumération tient toujours une valeur : la première, faute de sélection.
                SelectedItem = Selection ?? (Items.Count > 0 ? Items[0] : null);
            }
            finally
            {
                EndUpdate();
            }
        }
    }
}
