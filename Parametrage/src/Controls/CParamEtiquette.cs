/*
 * Text-box parameter that searches the Etiquette table and needs an SQL connection. With an empty
 * stored value, the search text starts as the lowercased region name of the current culture.
 * Otherwise the label of the stored value is shown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using AvForm;

namespace Parametrage.Controls
{
    class CParamEtiquette : CParamAvTextBox
    {
        public override bool NeedSQLConnection
        {
            get
            {
                return true;
            }
        }

        public CParamEtiquette(TemplateObjet.ParamsControl.Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        protected override void UpdateControl(AvTextBox.AvRechFile AvRechFile)
        {
            if (AvRechFile != null)
            {
                AvRechFile.TableToUse = AvTextBox.AvRechFile.table.Etiquette;

                if (ParamValue as string == "")
                {
                    // Built from the current culture's LCID. For example, a culture whose region
                    // displays as "France" gives "france". The LCID of a neutral culture throws
                    // ArgumentException.
                    System.Globalization.RegionInfo info = new System.Globalization.RegionInfo(LoadResources.LoadPack.CurrentCulture.LCID);
                    AvRechFile.InitText(info.DisplayName.ToLower());
                }
                else
                {
                    this.AffichageLibelle();
                }
            }
        }
    }
}
