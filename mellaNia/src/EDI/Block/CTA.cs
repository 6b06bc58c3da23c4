/*
 * Segment CTA (EANCOM D96A) : contact.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class CTA : SegmentEDIFACT
    {
        public string FonctionDuContact = "";
        public C056 C056 = new C056();

        public CTA(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("CTA");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.FonctionDuContact, 3));
            edi.Append(_Composite(this.C056));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
