/*
 * Renders a one-value composite: UNA.Separateur followed by the identification number passed to
 * UNA.FiltreService with 35, then given to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C208 : ISegment
    {
        public string NumeroDIdentification = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.NumeroDIdentification, 35));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
