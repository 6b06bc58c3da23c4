/*
 * Writes the C058 composite: an element separator, then the five name-and-address lines in order 0
 * to 4, each passed through FiltreService with 35 and joined by SerparateurInterne.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C058 : ISegment
    {
        public string LigneDuNomEtDeLAdresse0 = "";
        public string LigneDuNomEtDeLAdresse1 = "";
        public string LigneDuNomEtDeLAdresse2 = "";
        public string LigneDuNomEtDeLAdresse3 = "";
        public string LigneDuNomEtDeLAdresse4 = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.LigneDuNomEtDeLAdresse0, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.LigneDuNomEtDeLAdresse1, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.LigneDuNomEtDeLAdresse2, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.LigneDuNomEtDeLAdresse3, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.LigneDuNomEtDeLAdresse4, 35));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
