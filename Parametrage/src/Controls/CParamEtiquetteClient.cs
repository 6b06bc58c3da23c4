/*
 * Text-box parameter that searches the ClientEtiquette table and needs an SQL connection.
 * UpdateControl shows the stored value's label, and leaves the box as it is when the value is
 * empty.
 */
using System.Collections.Generic;
using TemplateObjet.ParamsControl;

namespace Parametrage.Controls
{
    class CParamEtiquetteClient : CParamAvTextBox
    {
        public override bool NeedSQLConnection
        {
            get
            {
                return true;
            }
        }

        public CParamEtiquetteClient(Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        protected override void UpdateControl(AvTextBox.AvRechFile AvRechFile)
        {
            if (AvRechFile != null)
            {
                AvRechFile.TableToUse = AvTextBox.AvRechFile.table.ClientEtiquette;

                // Hard cast: a non-string value throws InvalidCastException, while null differs
                // from "" and goes to AffichageLibelle.
                if ((string)ParamValue != "")
                {
                    this.AffichageLibelle();
                }
            }
        }
    }
}
