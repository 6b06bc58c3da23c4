/*
 * Renders the interchange recipient composite: UNA.Separateur, then recipient identification, its
 * code qualifier and routing address joined by UNA.SerparateurInterne, passed to UNA.FiltreService
 * with 35, 4 and 14, then to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S003 : ISegment
    {
        public string IdentificationDuDestinataire = "";
        public string QualifiantDuCodeIdentificationDestinataire = "";
        public string AdresseDeRoutage = "";  

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            // Both internal separators are appended whatever the values hold, so field positions
            // stay fixed.
            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.IdentificationDuDestinataire, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDuCodeIdentificationDestinataire, 4));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.AdresseDeRoutage, 14));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
