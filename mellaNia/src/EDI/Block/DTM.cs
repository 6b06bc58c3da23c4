/*
 * Segment DTM (EANCOM D96A) : date, heure ou période.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class DTM : SegmentEDIFACT
    {
        public string QualifiantDeDate = "";
        public string Date = "";
        public string FormatDeDate = "";

        public DTM(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("DTM");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.QualifiantDeDate, 3));
            edi.Append(_UNA.SerparateurInterne);
            edi.Append(_UNA.FiltreService(this.Date, 35));
            edi.Append(_UNA.SerparateurInterne);
            edi.Append(_UNA.FiltreService(this.FormatDeDate, 3));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
