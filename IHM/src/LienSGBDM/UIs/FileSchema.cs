/*
 * Saisie liée au schéma de la base : FileSchema nomme une table, SchemaTextBox une de ses
 * colonnes, dont la longueur (lue dans information_schema au premier affichage) limite le texte.
 */
using System.Collections.Generic;
using System.ComponentModel;
using ZalvarenControl;

namespace LienSGBDM.UIs
{
    public class FileSchema : Component
    {
        public string Table { get; set; } = "";

        public FileSchema(IContainer Conteneur)
        {
            Conteneur?.Add(this);
        }
    }

    public class SchemaTextBox : VTextBox
    {
        public FileSchema FileSchema { get; set; }

        public string Champs { get; set; } = "";

        /// <summary>
        /// Réglage gardé pour le concepteur.
        /// </summary>
        public bool ForceColor { get; set; }

        protected override void OnHandleCreated(System.EventArgs e)
        {
            base.OnHandleCreated(e);
            if (DesignMode || FileSchema == null || !SGBDM.ListeConnexions.Connected)
            {
                return;
            }
            using (ContexteFrontEnd c = new ContexteFrontEnd(new TemplateObjet.ProgressTraitment(LoadResources.LString.From("Schéma"), null, null)))
            {
                c.SqlForEach("SELECT character_maximum_length FROM information_schema.columns WHERE table_name = {0} AND column_name = {1} AND character_maximum_length IS NOT NULL",
                    r => MaxLength = r.GetInt32(0), new List<object> { FileSchema.Table, Champs });
            }
        }
    }
}
