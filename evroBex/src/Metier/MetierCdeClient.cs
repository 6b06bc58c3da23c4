/*
 * Commande client (table si_entcdecli) à laquelle un règlement du ticket est lié.
 */
using RepMetier;

namespace evroBex.CdeClient
{
    public class MetierCdeClient : CMetier
    {
        private TClassTable _EntCdeCli;

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _EntCdeCli = new TClassTable(Parent, new TRefTable("si_entcdecli"), ContexteCMetier);
            return new TClassTable[] { _EntCdeCli };
        }
    }
}
