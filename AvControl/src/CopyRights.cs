/*
 * Fenêtre où l'on choisit le profil dont on copie les droits : OK vérifie que le profil existe,
 * lit ses droits (profil.rights) dans LoadedRights et ferme ; Annuler laisse LoadedRights vide.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AvTextBox;
using LoadResources;
using RepGestionSQL;
using TemplateObjet;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace AvControl
{
    public class CopyRights : AvForm.VForm
    {
        private readonly AvRechFile avRechFileProfil = new AvRechFile { TableToUse = AvRechFile.table.Profil, Location = new Point(124, 12), Size = new Size(176, 21) };

        /// <summary>
        /// Droits du profil choisi, écrits par Rights.SaveToString ("" : rien n'a été copié).
        /// </summary>
        public string LoadedRights { get; private set; } = "";

        public CopyRights()
        {
            Text = LoadPack.Translate("Copier les droits d'un profil");
            ClientSize = new Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            VButtonTemplate ok = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Ok, Location = new Point(152, 45) };
            VButtonTemplate annuler = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Cancel, Location = new Point(233, 45) };
            ok.Click += vButtonTemplateOk_Click;
            annuler.Click += (s, e) => Close();
            Controls.Add(new VLabel { Text = LoadPack.Translate("Profil"), Location = new Point(14, 16), AutoSize = true });
            Controls.Add(avRechFileProfil);
            Controls.Add(ok);
            Controls.Add(annuler);
            AcceptButton = ok;
            CancelButton = annuler;
        }

        /// <summary>
        /// Le profil à copier, tapé par son nom d'utilisateur.
        /// </summary>
        public AvRechFile Profil => avRechFileProfil;

        private void vButtonTemplateOk_Click(object sender, EventArgs e)
        {
            if (!avRechFileProfil.CheckMustExist(true))
                return;
            string droits = "";
            using (ProgressTraitment traitement = new ProgressTraitment(LString.From("Lecture des droits"), null, null))
            using (SQLDirectReader lecteur = new SQLDirectReader(LienSGBDM.SGBDM.ListeConnexions, "SELECT COALESCE(rights, '') FROM profil WHERE no_profil = {0}"))
            {
                lecteur.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult Resultat)
                {
                    if (Resultat.DataReader.Read())
                        droits = Resultat.DataReader.GetString(0);
                };
                lecteur.Execute(traitement, avRechFileProfil.ChoixNo);
            }
            LoadedRights = droits;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
