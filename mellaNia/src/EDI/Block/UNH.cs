/*
 * Segment UNH (EANCOM D96A) : entête de message.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class UNH : SegmentEDIFACT
    {
        public string ReferenceDuMessage = "";
        public S009 S009 = new S009();
        public string ReferenceDAccesCommune = "";
        public S010 S010 = new S010();

        public UNH(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("UNH");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.ReferenceDuMessage, 14));
            edi.Append(_Composite(this.S009));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.ReferenceDAccesCommune, 35));
            edi.Append(_Composite(this.S010));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
