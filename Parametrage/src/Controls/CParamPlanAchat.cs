/*
 * Text-box parameter that searches the PlanAchat table and needs an SQL connection. An empty
 * stored value clears the current choice, and any other value shows its label.
 */
using System.Collections.Generic;
using TemplateObjet.ParamsControl;

namespace Parametrage.Controls
{
    class CParamPlanAchat : CParamAvTextBox
    {
        public override bool NeedSQLConnection
        {
            get
            {
                return true;
            }
        }
        public CParamPlanAchat(Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        protected override void UpdateControl(AvTextBox.AvRechFile AvRechFile)
        {
            if (AvRechFile != null)
            {
                AvRechFile.TableToUse = AvTextBox.AvRechFile.table.PlanAchat;

                if (ParamValue as string == "")
                {
                    // Resets Choix so no earlier selection stays displayed for an empty value.
                    AvRechFile.Choix = "";
                }
                else
                {
                    this.AffichageLibelle();
                }
            }
        }
    }
}
