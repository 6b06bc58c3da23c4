/*
 * Segment UNE (EANCOM D96A) : fin de groupe fonctionnel.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class UNE : SegmentEDIFACT
    {
        public string NombreDeMessages = "";
        public string ReferenceDuGroupe = "";

        public UNE(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("UNE");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.NombreDeMessages, 6));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.ReferenceDuGroupe, 14));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
