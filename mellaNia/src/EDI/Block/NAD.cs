/*
 * Segment NAD (EANCOM D96A) : nom et adresse d'un intervenant.
 */
using System.Text;

namespace mellaNia.EDI.Block
{
    class NAD : SegmentEDIFACT
    {
        public string QualifiantDeLIntervenant = "";
        public C082 C082 = new C082();
        public C058 C058 = new C058();
        public C080 C080 = new C080();
        public C059 C059 = new C059();
        public string Ville = "";
        public string Region = "";
        public string CodePostal = "";
        public string Pays = "";

        public NAD(UNA UNA) : base(UNA) { }

        public override string WriteEDI()
        {
            if (_UNA == null)
                return null;

            StringBuilder edi = new StringBuilder();

            edi.Append("NAD");
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.QualifiantDeLIntervenant, 3));
            edi.Append(_Composite(this.C082));
            edi.Append(_Composite(this.C058));
            edi.Append(_Composite(this.C080));
            edi.Append(_Composite(this.C059));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.Ville, 35));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.Region, 9));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.CodePostal, 9));
            edi.Append(_UNA.Separateur);
            edi.Append(_UNA.FiltreService(this.Pays, 3));

            return _UNA.SansSeparateursDeFin(edi.ToString()) + _UNA.FinSegment;
        }
    }
}
