/*
 * Segment QTY (EANCOM D96A) : quantité.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class QTY : SegmentEDIFACT
    {
        public C186 C186 = new C186();

        public QTY(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("QTY");
            edi.Append(_Composite(this.C186));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
