/*
 * Segment PIA (EANCOM D96A) : identification complémentaire du produit.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class PIA : SegmentEDIFACT
    {
        public string QualifiantDuProduit = "";
        public C212 C212 = new C212();

        public PIA(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("PIA");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.QualifiantDuProduit, 3));
            edi.Append(_Composite(this.C212));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
