/*
 * Renders a two-value composite: UNA.Separateur, then both identifiers joined by
 * UNA.SerparateurInterne, each passed to UNA.FiltreService with 35, the whole given to
 * UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C056 : ISegment
    {
        public string IdentificationDuDerviceOuDuDollaborateur = "";
        public string ServiceOuCollaborateur = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.IdentificationDuDerviceOuDuDollaborateur, 35));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.ServiceOuCollaborateur, 35));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
