/*
 * Renders the preparation date and time composite: UNA.Separateur, the date passed to
 * UNA.FiltreService with 6 and the time with 4, joined by UNA.SerparateurInterne and given to
 * UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S004 : ISegment
    {
        public string DateDePreparation = "";
        public string HeureDePreparation = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.DateDePreparation, 6));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.HeureDePreparation, 4));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
