/*
 * Suivi d'un service vendu sur une ligne de ticket (table ts_suivis) : chargé avec le
 * ticket, mis en quarantaine quand le ticket est annulé.
 */
using RepGestionBase;
using RepMetier;

namespace evroBex
{
    public class MetierSuiviService : CMetier
    {
        private TClassTable _Suivi;

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Suivi = new TClassTable(Parent, new TRefTable("ts_suivis"), ContexteCMetier);
            return new TClassTable[] { _Suivi };
        }

        public static MetierSuiviService LoadFromSuiviService(ContexteMetier ContexteMetier, long No_TS_Suivis)
        {
            MetierSuiviService suivi = new MetierSuiviService();
            suivi.Load(ContexteMetier, new ChampWhere("ts_suivis", "ts_suivis.no_ts_suivis = " + No_TS_Suivis));
            return suivi;
        }

        public long? GetTSSuivieNoTSSuivis()
        {
            return (long?)_Suivi["no_ts_suivis"];
        }
    }
}
