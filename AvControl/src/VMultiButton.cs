/*
 * Dialog that stacks full-width buttons from top to bottom under an optional description label,
 * resizing itself as buttons are added. Each click runs the caller's handler, then stores the
 * button's Tag in Selected and closes with DialogResult OK. BuildFromEnum fills it with one button
 * per enum value.
 */
using System;
using System.Windows.Forms;
using AvForm;
using TemplateObjet;
using ZalvarenControl;

namespace AvControl
{
    public partial class VMultiButton : AvForm.VForm
    {
        private Object _Selected;
        public Object Selected
        {
            get { return _Selected; }
        }

        /// <summary>
        /// Next free vertical position; the description label and each added button advance it.
        /// </summary>
        private Int32 _Y = 4;
        public VMultiButton(String Title, String Description)
        {
            this.InitializeComponent();
            this.Text = Title;

            // AddButton derives button width from this form width, so this line fixes the width of
            // every button.
            this.ClientSize = new System.Drawing.Size(345, 100);

            if (Description != "")
            {
                VLabel label = new VLabel();
                label.Text = Description;
                label.Location = new System.Drawing.Point(4, this._Y);
                label.Width = this.ClientSize.Width - 8;
                label.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
                this._Y += 22;
                this.Controls.Add(label);
            }
        }

        public void AddButton(String Text, EventHandler CallBack, Object Tag = null)
        {
            VButton Button = new VButton();
            Button.Text = Text;
            Button.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Button.Font = new System.Drawing.Font(Button.Font.FontFamily, 10);

            Button.Height = 60;
            Button.Location = new System.Drawing.Point(4, this._Y);
            Button.Width = this.Width - 14;
            Button.Tag = Tag;
            // Each button advances _Y by 66 and the form grows to fit: with a description, the
            // first button sits at 26, _Y becomes 92 and Height 118; a second sits at 92, giving
            // Height 184.
            this._Y += Button.Height + 6;
            this.Height = this._Y + 26;
            // The caller's handler runs before but_Click, which records the Tag and closes the
            // dialog.
            Button.Click += CallBack;
            Button.Click += this.but_Click;
            this.Controls.Add(Button);
        }

        /// <summary>
        /// Construit les boutons à partir d'un énum
        /// 
        /// L'énum peut avoir des descriptions pour les éléments
        /// </summary>
        /// <param name="EnumType">L'énumérateur à utiliser</param>
        public void BuildFromEnum(Type EnumType)
        {
            // Each value becomes a button whose Tag is the value itself, so Selected returns the
            // chosen enum value.
            foreach (Object AEnum in Enum.GetValues(EnumType))
            {
                this.AddButton(EnumDescription.ReturnDescription(AEnum), null, AEnum);
            }
        }

        private void but_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            // Selected takes the clicked button's Tag, which is null when AddButton got no Tag.
            this._Selected = (sender as VButton).Tag;
            this.Close();
        }
    }
}
