/*
 * Zone de saisie d'un dossier : le chemin se tape, ou se choisit par un double
 * clic qui ouvre le sélecteur de dossiers.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ZalvarenControl;

namespace AvTextBox
{
    public class AvRepertoire : VTextBox
    {
        /// <summary>
        /// Chemin du dossier.
        /// </summary>
        [DefaultValue("")]
        public string Repertoire
        {
            get { return Text; }
            set { Text = value ?? ""; }
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);
            using (var choix = new FolderBrowserDialog { SelectedPath = Repertoire, ShowNewFolderButton = true })
            {
                if (choix.ShowDialog(FindForm()) == DialogResult.OK)
                {
                    Repertoire = choix.SelectedPath;
                }
            }
        }
    }
}
