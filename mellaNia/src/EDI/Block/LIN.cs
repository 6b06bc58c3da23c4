/*
 * Segment LIN (EANCOM D96A) : ligne d'article.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class LIN : SegmentEDIFACT
    {
        public string NumeroDeLigne = "";
        public string CodeAction = "";
        public C212 C212 = new C212();

        public LIN(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("LIN");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.NumeroDeLigne, 6));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.CodeAction, 3));
            edi.Append(_Composite(this.C212));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
