/*
 * Renders the interchange sender composite: UNA.Separateur, then sender identification, its code
 * qualifier and the return routing address joined by UNA.SerparateurInterne, passed to
 * UNA.FiltreService with 35, 4 and 14, then to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S002 : ISegment
    {
        public string IdentificationDeLEmetteur = "";
        public string QualifiantDuCodeIdentificationEmetteur = "";
        public string AdresseDAcheminementEnRetour = "";  

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            // The three values are always appended in this order, empty ones included.
            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.IdentificationDeLEmetteur, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDuCodeIdentificationEmetteur, 4));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.AdresseDAcheminementEnRetour, 14));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
