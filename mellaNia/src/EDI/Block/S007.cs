/*
 * Renders the application recipient composite: UNA.Separateur, then the recipient identification
 * and its code qualifier joined by UNA.SerparateurInterne, passed to UNA.FiltreService with 35 and
 * 4, then to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S007 : ISegment
    {
        public string IdentificationDuDestinataireDeLApplication = "";
        public string QualifiantDuCodeDIdentificationApplication = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.IdentificationDuDestinataireDeLApplication, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDuCodeDIdentificationApplication, 4));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
