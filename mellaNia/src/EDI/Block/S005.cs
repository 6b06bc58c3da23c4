/*
 * Renders the recipient's password or reference with its qualifier: UNA.Separateur, then both
 * values joined by UNA.SerparateurInterne, passed to UNA.FiltreService with 14 and 2, then to
 * UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S005 : ISegment
    {
        public string MotDePasseOuReferenceDuDestinataire = "";
        public string QualifiantDuMotDePasseOuReferenceDuDestinataire = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.MotDePasseOuReferenceDuDestinataire, 14));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDuMotDePasseOuReferenceDuDestinataire, 2));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
