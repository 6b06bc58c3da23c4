/*
 * Renders an item description composite: UNA.Separateur, the description passed to
 * UNA.FiltreService with 17, then qualifier and agency with 3 each, joined by
 * UNA.SerparateurInterne and given to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C273 : ISegment
    {
        public string ItemDecritpion = "";
        public string QualifiantDeLaListeDeCodes = "";
        public string OrganismeResponsableDeLaListeDeCodes = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            // The description gets 17 here, not the 35 most text elements in these composites
            // receive.
            edi.Append(UNA.FiltreService(this.ItemDecritpion, 17));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDeLaListeDeCodes, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.OrganismeResponsableDeLaListeDeCodes, 3));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
