/*
 * Renders a message version composite: UNA.Separateur, then version number, release number and
 * association-assigned code joined by UNA.SerparateurInterne, passed to UNA.FiltreService with 3,
 * 3 and 6, then to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S008 : ISegment
    {
        /// <summary>
        /// All three start empty; both internal separators are appended regardless of content.
        /// </summary>
        public string NumeroDeLaVersionDuMessage = "";
        public string NumeroDEdition = "";
        public string CodeAttribueParLAssociation = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.NumeroDeLaVersionDuMessage, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.NumeroDEdition, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.CodeAttribueParLAssociation, 6));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
