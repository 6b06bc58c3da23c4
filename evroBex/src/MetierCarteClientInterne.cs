/*
 * Wraps a client card row for use inside MetierDebit and makes sure cptbonus and carteindex are
 * never null before the base class finishes loading.
 */
using RepCommon;
using RepMetier;
using RepGestionBase;
using RepGestionBase.Replication;
using ralrifen_Clients;
using norteRo.Metier.Vente;
using RepGestion;
using Filters;

namespace evroBex
{
  public partial class MetierDebit : CMetier
  {
    #region MetierCarteClientInterne
    internal class MetierCarteClientInterne : MetierCarteClient
    {
      public MetierCarteClientInterne(ContexteMetier ContexteMetier, TClassTable CarteClient)
        : base(ContexteMetier, CarteClient)
      {
        // par sécurité pour avoir toujours des valeurs
        if (CarteClient[ConstantesGestion.Champs.client.cptbonus] == null)
          CarteClient[ConstantesGestion.Champs.client.cptbonus] = 0;
        if (CarteClient[RepGestion.Champs.client.carteindex] == null)
          CarteClient[RepGestion.Champs.client.carteindex] = 0;

        // CompleteLoad runs after the defaults are written, so it always sees numbers in both
        // fields.
        CompleteLoad(ContexteMetier);
      }
    }
    #endregion
  }
}
