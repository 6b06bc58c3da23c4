/*
 * Renders the transfer status composite: UNA.Separateur, then the transfer sequence number and the
 * first-or-last marker joined by UNA.SerparateurInterne, passed to UNA.FiltreService with 2 and 1,
 * then to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S010 : ISegment
    {
        public string NumerodeSequenceDeTransfertDeMessage = "";
        public string PremierOuDernierTransfert = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.NumerodeSequenceDeTransfertDeMessage, 2));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.PremierOuDernierTransfert, 1));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
