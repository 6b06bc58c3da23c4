/*
 * Segment IMD (EANCOM D96A) : description de l'article.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class IMD : SegmentEDIFACT
    {
        public string TypeDeDescription = "";
        public string Caracteristique = "";
        public C273 C273 = new C273();

        public IMD(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("IMD");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.TypeDeDescription, 3));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.Caracteristique, 3));
            edi.Append(_Composite(this.C273));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
