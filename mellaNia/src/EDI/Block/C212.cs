/*
 * Renders an item number composite: UNA.Separateur, then the item code and its type, code-list
 * qualifier and agency, joined by UNA.SerparateurInterne after UNA.FiltreService, and passed to
 * UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C212 : ISegment
    {
        public string CodeDeLObjet = "";
        public string TypeDeCodeDeLObjet = "";
        public string QualifiantDeLaListDeCodes = "";
        public string OrganismeResponsableDeLaListeDeCodes = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            // Only the item code receives 35; the three following code fields each receive 3, in
            // the order type, qualifier, agency.
            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.CodeDeLObjet, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.TypeDeCodeDeLObjet, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDeLaListDeCodes, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.OrganismeResponsableDeLaListeDeCodes, 3));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
