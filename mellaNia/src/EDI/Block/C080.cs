/*
 * Renders five name parts and a name format code as one composite: UNA.Separateur, then six values
 * joined by UNA.SerparateurInterne, each passed to UNA.FiltreService, the result going through
 * UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C080 : ISegment
    {
        public string NomDeLIntervenant0 = "";
        public string NomDeLIntervenant1 = "";
        public string NomDeLIntervenant2 = "";
        public string NomDeLIntervenant3 = "";
        public string NomDeLIntervenant4 = "";
        public string FormatDuNomDeLIntervenant = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.NomDeLIntervenant0, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.NomDeLIntervenant1, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.NomDeLIntervenant2, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.NomDeLIntervenant3, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.NomDeLIntervenant4, 35));
            edi.Append(UNA.SerparateurInterne);
            // The format code sits last and gets 3 where each name part gets 35; even with every
            // name part empty it still follows five internal separators.
            edi.Append(UNA.FiltreService(this.FormatDuNomDeLIntervenant, 3));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
