namespace Parametrage.AppAccess
{
    partial class AppChoiceItem
    {
        private System.ComponentModel.IContainer components = null;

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
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.vLabel2 = new ZalvarenControl.VLabel();
            this.vLabel3 = new ZalvarenControl.VLabel();
            this.vLabelOut = new ZalvarenControl.VLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            this.pictureBox.BackColor = System.Drawing.Color.White;
            this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBox.Image = global::Parametrage.Properties.Resources.app_noimg;
            this.pictureBox.Location = new System.Drawing.Point(3, 3);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(164, 74);
            this.pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox.TabIndex = 6;
            this.pictureBox.TabStop = false;
            this.pictureBox.Click += new System.EventHandler(this.pictureBox_Click);
            // 
            // vLabel2
            // 
            this.vLabel2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabel2.BackColor = System.Drawing.Color.Transparent;
            this.vLabel2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel2.Location = new System.Drawing.Point(174, 8);
            this.vLabel2.Name = "vLabel2";
            this.vLabel2.Size = new System.Drawing.Size(274, 19);
            this.vLabel2.TabIndex = 10;
            this.vLabel2.Text = "{{name}}";
            this.vLabel2.Click += new System.EventHandler(this.vLabel2_Click);
            // 
            // vLabel3
            // 
            this.vLabel3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabel3.BackColor = System.Drawing.Color.Transparent;
            this.vLabel3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabel3.Location = new System.Drawing.Point(174, 27);
            this.vLabel3.Name = "vLabel3";
            this.vLabel3.Size = new System.Drawing.Size(274, 49);
            this.vLabel3.TabIndex = 11;
            this.vLabel3.Text = "{{description}}";
            this.vLabel3.Click += new System.EventHandler(this.vLabel3_Click);
            // 
            // vLabelOut
            // 
            this.vLabelOut.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.vLabelOut.BackColor = System.Drawing.Color.Transparent;
            this.vLabelOut.ColorFix = true;
            this.vLabelOut.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.vLabelOut.ForeColor = System.Drawing.SystemColors.Highlight;
            this.vLabelOut.Location = new System.Drawing.Point(244, 3);
            this.vLabelOut.Name = "vLabelOut";
            this.vLabelOut.Size = new System.Drawing.Size(201, 19);
            this.vLabelOut.TabIndex = 12;
            this.vLabelOut.Text = "Plus assez de jetons disponibles !";
            this.vLabelOut.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // AppChoiceItem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.vLabelOut);
            this.Controls.Add(this.vLabel2);
            this.Controls.Add(this.vLabel3);
            this.Controls.Add(this.pictureBox);
            this.Cursor = System.Windows.Forms.Cursors.Hand;
            this.Name = "AppChoiceItem";
            this.Size = new System.Drawing.Size(448, 80);
            this.MouseEnter += new System.EventHandler(this.AppChoiceItem_MouseEnter);
            this.MouseLeave += new System.EventHandler(this.AppChoiceItem_MouseLeave);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.PictureBox pictureBox;
        private ZalvarenControl.VLabel vLabel2;
        private ZalvarenControl.VLabel vLabel3;
        private ZalvarenControl.VLabel vLabelOut;
    }
}
