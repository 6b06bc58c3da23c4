/*
 * Renders the C002 composite: a leading UNA.Separateur, then four values joined by
 * UNA.SerparateurInterne in fixed order, each passed to UNA.FiltreService with 3, 3, 3 and 35, the
 * joined text going through UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C002 : ISegment
    {
        public string NomDuDocumentOuMessageEnCode = "";
        public string QualifiantDeLaListeDeCodes = "";
        public string OrganismeResponsableDeLaListeDeCodes = "";
        public string NomDuDocumentOuMessage = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            // The returned text opens with the element separator, so whatever precedes it in a
            // segment needs no separator of its own.
            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.NomDuDocumentOuMessageEnCode, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDeLaListeDeCodes, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.OrganismeResponsableDeLaListeDeCodes, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.NomDuDocumentOuMessage, 35));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
