/*
 * Dialog that sets up the import of a replication schema file: the file chosen (Path), which
 * parts to import (stores, profiles, services) and whether the profiles and services missing
 * from the file are deleted. OK is only accepted once an existing file is chosen.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using LoadResources;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Rensaren.Configuration
{
    public class ConfigImportSchemaRep : AvForm.VForm
    {
        private readonly VTextBox vTextBoxFichier = new VTextBox { Name = "vTextBoxFichier", Location = new Point(12, 12), Width = 280 };
        private readonly VCheckBox vCheckMagasins = new VCheckBox { Name = "vCheckMagasins", Checked = true, AutoSize = true };
        private readonly VCheckBox vCheckProfils = new VCheckBox { Name = "vCheckProfils", Checked = true, AutoSize = true };
        private readonly VCheckBox vCheckServices = new VCheckBox { Name = "vCheckServices", Checked = true, AutoSize = true };
        private readonly VCheckBox vCheckSupprimerProfils = new VCheckBox { Name = "vCheckSupprimerProfils", AutoSize = true };
        private readonly VCheckBox vCheckSupprimerServices = new VCheckBox { Name = "vCheckSupprimerServices", AutoSize = true };

        public ConfigImportSchemaRep()
        {
            Text = LoadPack.Translate("Importer un schéma de réplication");
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(340, 210);
            VButton vParcourir = new VButton { Name = "vParcourir", Text = "...", Location = new Point(298, 11), Size = new Size(30, 21) };
            vParcourir.Click += vParcourir_Click;
            Controls.Add(vTextBoxFichier);
            Controls.Add(vParcourir);
            int y = 42;
            foreach (Tuple<VCheckBox, string> choix in new[]
            {
                Tuple.Create(vCheckMagasins, "Importer les magasins"),
                Tuple.Create(vCheckProfils, "Importer les profils"),
                Tuple.Create(vCheckServices, "Importer les services de réplication"),
                Tuple.Create(vCheckSupprimerProfils, "Supprimer les profils absents du fichier"),
                Tuple.Create(vCheckSupprimerServices, "Supprimer les services absents du fichier")
            })
            {
                choix.Item1.Text = LoadPack.Translate(choix.Item2);
                choix.Item1.Location = new Point(12, y);
                Controls.Add(choix.Item1);
                y += 24;
            }
            VButtonTemplate vOk = new VButtonTemplate { Name = "vOk", ButtonTemplate = VButtonTemplateType.Validate, Text = "&Valider", Location = new Point(172, y + 8), Size = new Size(75, 23) };
            VButtonTemplate vAnnule = new VButtonTemplate { Name = "vAnnule", ButtonTemplate = VButtonTemplateType.Cancel, Text = "&Annuler", DialogResult = DialogResult.Cancel, Location = new Point(253, y + 8), Size = new Size(75, 23) };
            vOk.Click += vOk_Click;
            Controls.Add(vOk);
            Controls.Add(vAnnule);
            CancelButton = vAnnule;
        }

        private void vParcourir_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog choix = new OpenFileDialog { Filter = "Fichier XML|*.xml", Title = LoadPack.Translate("Schéma de réplication à importer") })
            {
                if (choix.ShowDialog(this) == DialogResult.OK)
                {
                    vTextBoxFichier.Text = choix.FileName;
                }
            }
        }

        private void vOk_Click(object sender, EventArgs e)
        {
            if (!File.Exists(Path))
            {
                new AvForm.VCtrlHotSpot(vTextBoxFichier, LoadPack.Translate("Fichier introuvable"), LoadPack.Translate("Choisissez le fichier du schéma à importer."), AvForm.HotSpot.VCtrlHotSpotMode.PUISE);
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        public string Path
        {
            get { return vTextBoxFichier.Text.Trim(); }
            set { vTextBoxFichier.Text = value; }
        }

        public bool ImporterMagasins => vCheckMagasins.Checked;

        public bool ImporterProfils => vCheckProfils.Checked;

        public bool ImporterServices => vCheckServices.Checked;

        public bool SupprimerProfils => vCheckSupprimerProfils.Checked;

        public bool SupprimerServices => vCheckSupprimerServices.Checked;
    }
}
