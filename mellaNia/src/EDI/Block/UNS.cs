/*
 * Segment UNS (EANCOM D96A) : séparation des sections du message.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class UNS : SegmentEDIFACT
    {
        public string IdentificationDeSection = "S";

        public UNS(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("UNS");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.IdentificationDeSection, 1));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
