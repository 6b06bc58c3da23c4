/*
 * Fiche d'une ligne de table, ouverte par une liste (TypeFormSaisie) : la fiche dérivée dit sa
 * table, sa requête de lecture (SqlSelect, limitée à la ligne par IdTable), reçoit les valeurs
 * lues (ReceiptSQLData), contrôle la saisie (CheckData) et donne les instructions d'ajout, de mise
 * à jour et de suppression, envoyées au service avec sa priorité. La fenêtre de la fiche la montre
 * avec Valider et Annuler ; Valider ne ferme qu'après l'enregistrement réussi.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using RepClient;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using ZalvarenControl;
using ZalvarenControl.Templates;

namespace TemplateRecord
{
    public class RecordSQLObject : VUserControl
    {
        protected VTooltip vToolTip = new VTooltip();

        /// <summary>
        /// Colonne du numéro de la ligne dans SqlSelect (alias compris).
        /// </summary>
        public string IdTable { get; set; } = "";

        /// <summary>
        /// Lecture de la fiche, sans condition : la condition sur IdTable est ajoutée.
        /// </summary>
        public string SqlSelect { get; set; } = "";

        /// <summary>
        /// Numéro de la ligne affichée ("" : une nouvelle ligne).
        /// </summary>
        protected string _Reference = "";

        public string Reference => _Reference;

        protected virtual RepPriorities GetOpPriority()
        {
            return RepPriorities.Normal;
        }

        protected virtual string GetTitleOnCreate()
        {
            return "";
        }

        protected virtual string GetTitleOnUpdate()
        {
            return "";
        }

        protected virtual string GetSQLTableName()
        {
            return "";
        }

        protected virtual Instruction InstructionAdd()
        {
            return null;
        }

        protected virtual Instruction InstructionUpdate(string reference)
        {
            return null;
        }

        protected virtual Instruction InstructionDelete(string reference, string Quarantaine)
        {
            return new InstructionDelete(GetSQLTableName(), reference);
        }

        /// <summary>
        /// Vrai si la saisie peut être enregistrée (la fiche dérivée signale ce qui manque).
        /// </summary>
        protected virtual bool CheckData()
        {
            return true;
        }

        /// <summary>
        /// Valeurs de la ligne lue, en texte ("" pour NULL), dans l'ordre de SqlSelect.
        /// </summary>
        protected virtual void ReceiptSQLData(string[] SqlDatas)
        {
            _Reference = SqlDatas[0];
        }

        /// <summary>
        /// Charge la ligne (Reference vide : une nouvelle ligne) et rend le titre de la fiche.
        /// </summary>
        public string Charger(string Reference)
        {
            if (string.IsNullOrEmpty(Reference))
            {
                _Reference = "";
                return GetTitleOnCreate();
            }
            string[] valeurs = null;
            using (ContexteFrontEnd c = new ContexteFrontEnd(new TemplateObjet.ProgressTraitment(LoadResources.LString.From("Lecture de la fiche"), null, null)))
            {
                c.SqlForEach(SqlSelect + " WHERE " + IdTable + "::text = {0}", r =>
                {
                    valeurs = new string[r.FieldCount];
                    for (int i = 0; i < valeurs.Length; i++)
                        valeurs[i] = r.IsDBNull(i) ? "" : r.GetString(i);
                }, new List<object> { Reference });
            }
            if (valeurs == null)
                throw new InvalidOperationException(LoadResources.LoadPack.StringFormat("La fiche {0} n'existe plus.", Reference));
            ReceiptSQLData(valeurs);
            return GetTitleOnUpdate();
        }

        /// <summary>
        /// Contrôle la saisie puis envoie l'ajout ou la mise à jour ; Fin reçoit la réponse du service.
        /// </summary>
        public bool Enregistrer(Form Fenetre, Action<RepMessage> Fin)
        {
            if (!CheckData())
                return false;
            Instruction instruction = _Reference == "" ? InstructionAdd() : InstructionUpdate(_Reference);
            SGBDM.SendToReplicateur(Fenetre, LoadResources.LoadPack.Translate("Enregistrement"), GetOpPriority(), Fin, JobTypes.User, new Instructions { instruction });
            return true;
        }

        /// <summary>
        /// Envoie la suppression de la ligne ; Fin reçoit la réponse du service.
        /// </summary>
        public void Supprimer(Form Fenetre, string Reference, string Quarantaine, Action<RepMessage> Fin)
        {
            SGBDM.SendToReplicateur(Fenetre, LoadResources.LoadPack.Translate("Suppression"), GetOpPriority(), Fin, JobTypes.User, new Instructions { InstructionDelete(Reference, Quarantaine) });
        }

        /// <summary>
        /// Fiche du type nommé (nom qualifié par l'assemblage).
        /// </summary>
        public static RecordSQLObject Creer(string TypeFormSaisie)
        {
            Type type = Type.GetType(TypeFormSaisie, true);
            return (RecordSQLObject)Activator.CreateInstance(type);
        }

        /// <summary>
        /// Ouvre la fenêtre de la fiche du type nommé sur la ligne (Reference vide : création) ;
        /// Enregistree est appelé après un enregistrement réussi.
        /// </summary>
        public static VForm Ouvrir(string TypeFormSaisie, string Reference, Form Proprietaire, Action Enregistree)
        {
            RecordSQLObject fiche = Creer(TypeFormSaisie);
            VForm fenetre = new VForm { Text = fiche.Charger(Reference), ClientSize = new Size(fiche.Width, fiche.Height + 40), Name = "FenetreFiche" };
            fiche.Dock = DockStyle.Top;
            VButtonTemplate vOk = new VButtonTemplate { Name = "vOk", ButtonTemplate = VButtonTemplateType.Validate, Text = "&Valider", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            VButtonTemplate vAnnule = new VButtonTemplate { Name = "vAnnule", ButtonTemplate = VButtonTemplateType.Cancel, Text = "&Annuler", Size = new Size(75, 23), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            vOk.Location = new Point(fenetre.ClientSize.Width - 162, fenetre.ClientSize.Height - 31);
            vAnnule.Location = new Point(fenetre.ClientSize.Width - 81, fenetre.ClientSize.Height - 31);
            vOk.Click += delegate
            {
                fiche.Enregistrer(fenetre, reponse =>
                {
                    if (reponse.AnswerCode != ErrorCodes.Ok)
                        throw new RepException(reponse);
                    Enregistree?.Invoke();
                    fenetre.Close();
                });
            };
            vAnnule.Click += delegate { fenetre.Close(); };
            fenetre.Controls.Add(fiche);
            fenetre.Controls.Add(vOk);
            fenetre.Controls.Add(vAnnule);
            fenetre.CancelButton = vAnnule;
            fenetre.ShowOwned(Proprietaire);
            return fenetre;
        }
    }
}
