/*
 * Text-box parameter that searches the Saison table and needs an SQL connection. An empty stored
 * value starts the search text from the lowercased region name of the current culture, and any
 * other value shows its label.
 */
using TemplateObjet.ParamsControl;

namespace Parametrage.Controls
{
    class CParamSaison : CParamAvTextBox
    {
        public override bool NeedSQLConnection
        {
            get
            {
                return true;
            }
        }

        public CParamSaison(Param definition, norroZo.Parametre.MetierParametre MetierParametre, System.Collections.Generic.Dictionary<string, CParam> ListDesControlParametre) :
            base(definition, MetierParametre, ListDesControlParametre)
        {
        }

        protected override void UpdateControl(AvTextBox.AvRechFile AvRechFile)
        {
            if (AvRechFile != null)
            {
                AvRechFile.TableToUse = AvTextBox.AvRechFile.table.Saison;

                // A null or non-string ParamValue becomes null through the as-cast, is not equal
                // to "" and goes to AffichageLibelle.
                if (ParamValue as string == "")
                {
                    // For example, a culture whose region displays as "France" gives "france". A
                    // neutral culture's LCID throws ArgumentException.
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
