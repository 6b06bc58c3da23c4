/*
 * Segment UNB (EANCOM D96A) : entête d'échange.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class UNB : SegmentEDIFACT
    {
        public string IdentifiantDeSyntaxe = "UNOC";
        public string NumeroDeVersionDeSyntaxe = "3";
        public S002 S002 = new S002();
        public S003 S003 = new S003();
        public S004 S004 = new S004();
        public string ReferenceDeControle = "";
        public S005 S005 = new S005();

        public UNB(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("UNB");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.IdentifiantDeSyntaxe, 4));
            edi.Append(_UNA.SerparateurInterne);
            edi.Append(_UNA.FiltreService(this.NumeroDeVersionDeSyntaxe, 1));
            edi.Append(_Composite(this.S002));
            edi.Append(_Composite(this.S003));
            edi.Append(_Composite(this.S004));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.ReferenceDeControle, 14));
            edi.Append(_Composite(this.S005));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
