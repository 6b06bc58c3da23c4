/*
 * Renders the message identifier composite: UNA.Separateur, then type, version, release, control
 * agency and association code joined by UNA.SerparateurInterne, passed to UNA.FiltreService with
 * 6, 3, 3, 24 and 6, then to UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class S009 : ISegment
    {
        public string IdentificationTypeDeMessage = "";
        /// <summary>
        /// Version, release and agency start as D, 96A and UN, so a new instance needs only
        /// IdentificationTypeDeMessage set unless other values are wanted.
        /// </summary>
        public string NumeroDeLaVersionDuMessage = "D";
        public string NumeroDEdition = "96A";
        public string AgenceDeControle = "UN";
        public string CodeAttribueParLAssociation = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.IdentificationTypeDeMessage, 6));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.NumeroDeLaVersionDuMessage, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.NumeroDEdition, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.AgenceDeControle, 24));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.CodeAttribueParLAssociation, 6));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
