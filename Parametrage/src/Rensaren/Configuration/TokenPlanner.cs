/*
 * Distribution of the tokens (rep_token rows, one per token, by kind) among the replication
 * services: the count of each kind held by each service, moving a number of tokens of a kind
 * from one service to another, and invalidating (deleting) tokens of a service. The changes go
 * through the replication service; the list is read again after each one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using IOLicence;
using LienSGBDM;
using LoadResources;
using RepGestionBase.Replication;
using ZalvarenControl;

namespace Rensaren.Configuration
{
    public class TokenPlanner : AvForm.VForm
    {
        private readonly VLabel vLabelJetons = new VLabel { Name = "vLabelJetons", Location = new Point(12, 12), Size = new Size(416, 120), AutoSize = false };
        private readonly VComboBox vComboDe = new VComboBox { Name = "vComboDe", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 140), Width = 308 };
        private readonly VComboBox vComboVers = new VComboBox { Name = "vComboVers", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(120, 168), Width = 308 };
        private readonly AvComboBoxEnum vComboType = new AvComboBoxEnum { Name = "vComboType", Location = new Point(120, 196), Width = 150 };
        private readonly VNumericUpDown vNombre = new VNumericUpDown { Name = "vNombre", Location = new Point(276, 196), Width = 60, Minimum = 1, Maximum = 100000 };

        /// <summary>
        /// Token numbers by service number and kind.
        /// </summary>
        private Dictionary<string, Dictionary<TokenKind, List<string>>> _Jetons = new Dictionary<string, Dictionary<TokenKind, List<string>>>();

        public TokenPlanner()
        {
            Text = LoadPack.Translate("Répartition des jetons");
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(440, 262);
            vComboType.Enumeration = typeof(TokenKind).AssemblyQualifiedName;
            vComboType.SelectedItem = TokenKind.Rensaren;
            Controls.Add(vLabelJetons);
            Controls.Add(new VLabel { Text = LoadPack.Translate("Du service"), Location = new Point(12, 143), AutoSize = true });
            Controls.Add(vComboDe);
            Controls.Add(new VLabel { Text = LoadPack.Translate("Vers le service"), Location = new Point(12, 171), AutoSize = true });
            Controls.Add(vComboVers);
            Controls.Add(new VLabel { Text = LoadPack.Translate("Jetons"), Location = new Point(12, 199), AutoSize = true });
            Controls.Add(vComboType);
            Controls.Add(vNombre);
            VButton vDeplacer = new VButton { Name = "vDeplacer", Text = LoadPack.Translate("&Déplacer"), Location = new Point(12, 230), Size = new Size(90, 23) };
            VButton vInvalider = new VButton { Name = "vInvalider", Text = LoadPack.Translate("&Invalider"), Location = new Point(108, 230), Size = new Size(90, 23) };
            ZalvarenControl.Templates.VButtonTemplate vFermer = new ZalvarenControl.Templates.VButtonTemplate { Name = "vFermer", ButtonTemplate = ZalvarenControl.Templates.VButtonTemplateType.Fermer, Text = "&Fermer", Location = new Point(353, 230), Size = new Size(75, 23) };
            vDeplacer.Click += delegate { _Changer(true); };
            vInvalider.Click += delegate { _Changer(false); };
            vFermer.Click += delegate { Close(); };
            Controls.Add(vDeplacer);
            Controls.Add(vInvalider);
            Controls.Add(vFermer);
            Shown += delegate { _Lire(); };
        }

        private void _Lire()
        {
            var jetons = new Dictionary<string, Dictionary<TokenKind, List<string>>>();
            var services = new List<Tuple<string, object>>();
            SGBDM.Action(this, c =>
            {
                c.SqlForEach("SELECT no_rep_replicateur::text, COALESCE(NULLIF(complete_name, ''), url || ':' || port, no_rep_replicateur::text) FROM rep_replicateur WHERE quarantaine = 0 ORDER BY no_rep_replicateur", r =>
                {
                    services.Add(new Tuple<string, object>(r.GetString(1), r.GetString(0)));
                    jetons[r.GetString(0)] = new Dictionary<TokenKind, List<string>>();
                });
                c.SqlForEach("SELECT no_rep_replicateur::text, type, no_rep_token::text FROM rep_token ORDER BY no_rep_token", r =>
                {
                    if (jetons.TryGetValue(r.GetString(0), out var parType))
                    {
                        TokenKind type = (TokenKind)r.GetInt32(1);
                        if (!parType.ContainsKey(type))
                        {
                            parType[type] = new List<string>();
                        }
                        parType[type].Add(r.GetString(2));
                    }
                });
            }, t =>
            {
                _Jetons = jetons;
                foreach (VComboBox combo in new[] { vComboDe, vComboVers })
                {
                    object choix = combo.SelectedItem;
                    combo.Items.Clear();
                    combo.DisplayMember = "Item1";
                    combo.Items.AddRange(services.ToArray());
                    combo.SelectedItem = services.FirstOrDefault(s => Equals(s, choix)) ?? services.FirstOrDefault();
                }
                vLabelJetons.Text = string.Join("\n", services.Select(s => s.Item1 + " : " + string.Join(", ", jetons[(string)s.Item2].Select(j => LoadPack.StringFormat("{0} jeton(s) {1}", j.Value.Count, j.Key)))));
            }, null, true);
        }

        /// <summary>
        /// Moves (or invalidates) the chosen number of tokens of the chosen kind of the first service.
        /// </summary>
        private void _Changer(bool Deplacer)
        {
            string de = (string)((Tuple<string, object>)vComboDe.SelectedItem)?.Item2;
            string vers = (string)((Tuple<string, object>)vComboVers.SelectedItem)?.Item2;
            TokenKind type = (TokenKind)vComboType.SelectedItem;
            List<string> jetons = de != null && _Jetons[de].TryGetValue(type, out var liste) ? liste : new List<string>();
            if (jetons.Count < vNombre.Value || (Deplacer && (vers == null || vers == de)))
            {
                new AvForm.VCtrlHotSpot(vNombre, LoadPack.Translate("Répartition impossible"), LoadPack.StringFormat("Le service n'a que {0} jeton(s) {1}.", jetons.Count, type), AvForm.HotSpot.VCtrlHotSpotMode.PUISE);
                return;
            }
            Instructions instructions = new Instructions();
            foreach (string jeton in jetons.Take((int)vNombre.Value))
            {
                if (Deplacer)
                    instructions.Add(new InstructionUpdate("rep_token", new Field("no_rep_replicateur", vers), jeton));
                else
                    instructions.Add(new InstructionDelete("rep_token", jeton));
            }
            SGBDM.Action(this, c => c.SendToReplicateur(instructions), t => _Lire(), null, true);
        }
    }
}
