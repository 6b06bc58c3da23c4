using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C059 : ISegment
    {
        public string RueEtNumeroOuBoitePostale0 = "";
        public string RueEtNumeroOuBoitePostale1 = "";
        public string RueEtNumeroOuBoitePostale2 = "";
        public string RueEtNumeroOuBoitePostale3 = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            // Element order comes only from the append order below; the fields carry no position
            // of their own.
            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.RueEtNumeroOuBoitePostale0, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.RueEtNumeroOuBoitePostale1, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.RueEtNumeroOuBoitePostale2, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.RueEtNumeroOuBoitePostale3, 35));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
