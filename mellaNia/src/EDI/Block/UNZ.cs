/*
 * Segment UNZ (EANCOM D96A) : fin d'échange.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class UNZ : SegmentEDIFACT
    {
        public string NombreDeMessagesOuGroupes = "";
        public string ReferenceDeControle = "";

        public UNZ(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("UNZ");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.NombreDeMessagesOuGroupes, 6));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.ReferenceDeControle, 14));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
