/*
 * Dialog that plans the resynchronisation of replication services: the date and time chosen in
 * DateChoosed, or DateTime.MaxValue when the planned resynchronisation is to be removed. It
 * closes with OK for both, with Cancel otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LoadResources;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace Rensaren.Configuration
{
    public class ResyncPlanner : AvForm.VForm
    {
        private readonly DateTimePicker vDate = new DateTimePicker { Name = "vDate", Format = DateTimePickerFormat.Custom, CustomFormat = "dd/MM/yyyy HH:mm", Location = new Point(12, 36), Width = 240 };
        private DateTime _DateChoosed = DateTime.Now;

        public ResyncPlanner()
        {
            Text = LoadPack.Translate("Planifier une resynchronisation");
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(340, 110);
            Controls.Add(new VLabel { Text = LoadPack.Translate("Resynchroniser à partir du :"), Location = new Point(12, 12), AutoSize = true });
            Controls.Add(vDate);
            VButtonTemplate vOk = new VButtonTemplate { Name = "vOk", ButtonTemplate = VButtonTemplateType.Validate, Text = "&Valider", Location = new Point(12, 76), Size = new Size(75, 23) };
            VButton vSupprimer = new VButton { Name = "vSupprimer", Text = LoadPack.Translate("&Supprimer"), Location = new Point(93, 76), Size = new Size(75, 23) };
            VButtonTemplate vAnnule = new VButtonTemplate { Name = "vAnnule", ButtonTemplate = VButtonTemplateType.Cancel, Text = "&Annuler", Location = new Point(253, 76), Size = new Size(75, 23) };
            vOk.Click += delegate { _Fermer(DialogResult.OK, vDate.Value); };
            vSupprimer.Click += delegate { _Fermer(DialogResult.OK, DateTime.MaxValue); };
            vAnnule.Click += delegate { _Fermer(DialogResult.Cancel, _DateChoosed); };
            Controls.Add(vOk);
            Controls.Add(vSupprimer);
            Controls.Add(vAnnule);
            DateChoosed = DateTime.Now;
        }

        private void _Fermer(DialogResult Resultat, DateTime Date)
        {
            _DateChoosed = Date;
            DialogResult = Resultat;
            Close();
        }

        public DateTime DateChoosed
        {
            get { return _DateChoosed; }
            set
            {
                _DateChoosed = value;
                if (value >= vDate.MinDate && value <= vDate.MaxDate)
                {
                    vDate.Value = value;
                }
            }
        }
    }
}
