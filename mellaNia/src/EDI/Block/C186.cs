/*
 * Renders a quantity composite: UNA.Separateur, then qualifier, quantity and unit qualifier joined
 * by UNA.SerparateurInterne, each passed to UNA.FiltreService with 3, 15 and 3, the result going
 * through UNA.SansSeparateursDeFin.
 */
using mellaNia.EDI.Block;
using System;
using System.Text;

namespace mellaNia.EDI.Block
{
    class C186 : ISegment
    {
        public string QualifiantDeQuantite = "";
        /// <summary>
        /// Held as text, so any number formatting has to happen before assignment.
        /// </summary>
        public string Quantite = "";
        public string QualifiantDeLUniteDeMesure = "";

        public string WriteEDI(UNA UNA)
        {
            StringBuilder edi = new StringBuilder();

            edi.Append(UNA.Separateur);
            edi.Append(UNA.FiltreService(this.QualifiantDeQuantite, 3));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.Quantite, 15));
            edi.Append(UNA.SerparateurInterne);
            edi.Append(UNA.FiltreService(this.QualifiantDeLUniteDeMesure, 3));

            return UNA.SansSeparateursDeFin(edi.ToString());
        }
    }
}
