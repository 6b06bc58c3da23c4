/*
 * Segment UNG (EANCOM D96A) : entête de groupe fonctionnel.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class UNG : SegmentEDIFACT
    {
        public string IdentificationDuGroupeFonctionnel = "";
        public S006 S006 = new S006();
        public S007 S007 = new S007();
        public S004 S004 = new S004();
        public string ReferenceDuGroupe = "";
        public string AgenceDeControle = "UN";
        public S008 S008 = new S008();

        public UNG(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("UNG");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.IdentificationDuGroupeFonctionnel, 6));
            edi.Append(_Composite(this.S006));
            edi.Append(_Composite(this.S007));
            edi.Append(_Composite(this.S004));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.ReferenceDuGroupe, 14));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.AgenceDeControle, 2));
            edi.Append(_Composite(this.S008));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
