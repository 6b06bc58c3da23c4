/*
 * A memory browse whose items are mouvement type values, with nothing added.
 */
using Listes;
using norteRo.Metier;

namespace AvControl
{
    public class IBrowseBonMvtType : BrowseMem<norteRo.Metier.Mouvement.MetierMvt.TypeRealMvt>
    {
        public IBrowseBonMvtType()
            : base()
        {
        }
    }
}
