/*
 * Writes one BGM segment as text: the tag, the C002 composite through the base class's _Composite,
 * then three data elements each led by UNA.Separateur and passed to UNA.FiltreService, with
 * FinSegment appended last.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class BGM : SegmentEDIFACT
    {
        public C002 C002 = new C002();
        public string NumeroDuDocumentOuMessage = "";
        public string FonctionDuMessage = "";
        public string TypeDeReponse = "";

        public BGM(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            // Every separator comes from _UNA, so a segment built without one yields null instead
            // of text.
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("BGM");
            edi.Append(_Composite(this.C002));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.NumeroDuDocumentOuMessage, 35));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.FonctionDuMessage, 3));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.TypeDeReponse, 3));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
