/*
 * Text-box parameter that searches the DocumentModele table and needs an SQL connection. An empty
 * stored value seeds the search text with the lowercased region name of the current culture, and
 * any other value shows its label.
 */
using System;
using System.Collections.Generic;
using TemplateObjet.ParamsControl;
using AvTextBox;
using LoadResources;

namespace Parametrage.Controls
{
    class CParamGrilleTaille : CParamAvTextBox
    {
        public override bool NeedSQLConnection
        {
            get
            {
                return true;
            }
        }

        public CParamGrilleTaille(Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        protected override void UpdateControl(AvRechFile AvRechFile)
        {
            if (AvRechFile != null)
            {
                AvRechFile.TableToUse = AvRechFile.table.DocumentModele;

                // A null or non-string value is not equal to "" after the as-cast, so it shows the
                // label instead.
                if (ParamValue as string == "")
                {
                    // For example, a culture whose region displays as "France" yields "france". A
                    // neutral culture's LCID throws ArgumentException.
                    System.Globalization.RegionInfo info = new System.Globalization.RegionInfo(LoadPack.CurrentCulture.LCID);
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
