/*
 * Fiche de paramètres de base : des zones de saisie libellées, OK qui enregistre (par le
 * service, en tâche de fond) puis ferme avec DialogResult OK, Annuler qui ferme sans rien
 * changer. Les fiches de la société et du courrier la remplissent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using ZalvarenControl.Templates;

namespace BaseSetup
{
    public class FicheParametres : VForm
    {
        private readonly Dictionary<string, TextBox> _Zones = new Dictionary<string, TextBox>();
        private readonly VButtonTemplate _Ok = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Ok };
        private int _Y = 12;

        /// <summary>
        /// L'enregistrement des valeurs, fait hors du fil de l'interface.
        /// </summary>
        public Action<ContexteFrontEnd> Enregistrer;

        public FicheParametres(string Titre)
        {
            Text = Titre;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            VButtonTemplate annuler = new VButtonTemplate { ButtonTemplate = VButtonTemplateType.Cancel };
            _Ok.Click += (s, e) => SGBDM.Action(this, Enregistrer, t =>
            {
                DialogResult = DialogResult.OK;
                Close();
            });
            annuler.Click += (s, e) => Close();
            Controls.Add(_Ok);
            Controls.Add(annuler);
            AcceptButton = _Ok;
            CancelButton = annuler;
            Shown += (s, e) =>
            {
                ClientSize = new Size(330, _Y + 40);
                _Ok.Location = new Point(164, _Y + 6);
                annuler.Location = new Point(245, _Y + 6);
            };
        }

        /// <summary>
        /// Ajoute une zone de saisie libellée ; Secret : ses caractères sont masqués.
        /// </summary>
        public void AjouterZone(string Nom, string Libelle, string Valeur, bool Secret = false)
        {
            Controls.Add(new Label { Text = LoadPack.Translate(Libelle), Location = new Point(12, _Y + 3), Width = 110 });
            TextBox zone = new TextBox { Name = Nom, Text = Valeur, Location = new Point(124, _Y), Width = 194, UseSystemPasswordChar = Secret };
            Controls.Add(zone);
            _Zones[Nom] = zone;
            _Y += 28;
        }

        public string this[string Nom] => _Zones[Nom].Text.Trim();

        /// <summary>
        /// Fiche en lecture seule : les zones ne se modifient pas et OK n'enregistre pas.
        /// </summary>
        public void LectureSeule()
        {
            foreach (TextBox zone in _Zones.Values)
                zone.ReadOnly = true;
            _Ok.Enabled = false;
        }
    }
}
