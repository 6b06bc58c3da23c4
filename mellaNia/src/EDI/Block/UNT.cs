/*
 * Segment UNT (EANCOM D96A) : fin de message.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class UNT : SegmentEDIFACT
    {
        public string NombreDeSegments = "";
        public string ReferenceDuMessage = "";

        public UNT(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("UNT");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.NombreDeSegments, 6));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.ReferenceDuMessage, 14));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
