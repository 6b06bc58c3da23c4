/*
 * Renders a two-value sender identification composite: UNA.Separateur, the identification and its
 * code qualifier passed to UNA.FiltreService with 35 and 4, joined by UNA.SerparateurInterne, then
 * given to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S006 : ISegment
    {
        public string IdentificationDeLEmetteur = "";
        public string QualifiantDuCodeDIdentificationEmetteur = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.IdentificationDeLEmetteur, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDuCodeDIdentificationEmetteur, 4));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
