/*
 * Text-box parameter that searches the ClaviersTactiles table and needs an SQL connection.
 * UpdateControl puts a fixed default choice in place when the stored value is empty, and otherwise
 * shows the label matching the stored value.
 */
using System.Collections.Generic;

namespace Parametrage.Controls
{
    class CParamClaviersTactile : CParamAvTextBox
    {
        public override bool NeedSQLConnection
        {
            get
            {
                return true;
            }
        }

        public CParamClaviersTactile(TemplateObjet.ParamsControl.Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        protected override void UpdateControl(AvTextBox.AvRechFile AvRechFile)
        {
            if (AvRechFile != null)
            {
                AvRechFile.TableToUse = AvTextBox.AvRechFile.table.ClaviersTactiles;

                // A null or non-string ParamValue makes the as-cast yield null, which is not equal
                // to "", so it falls through to AffichageLibelle.
                if (ParamValue as string == "")
                {
                    AvRechFile.Choix = 16384.ToString();
                }
                else
                {
                    this.AffichageLibelle();
                }
            }
        }
    }
}
