/*
 * An empty 800 by 450 form titled "SelectionImprimante" with no controls. Disposing it releases
 * the component container created in InitializeComponent.
 */
using System.Windows.Forms;

namespace Parametrage.Port
{
    public class SelectionImprimanteIP : Form
    {
        private System.ComponentModel.IContainer components;

        public SelectionImprimanteIP()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "SelectionImprimante";
        }
    }
}
