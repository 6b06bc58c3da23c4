/*
 * Pairs a prepaid card business object with the payment (ModReg) it serves; the payment is
 * optional and stays null when it is not passed.
 */
namespace evroBex
{
  public partial class MetierDebit
  {
    #region DonneeCartePrePayer
    public class DonneeCartePrePayer
    {
      public MetierDebit.ModReg ModReg;
      public MetierCPCarte MetierCPCarte;
      public DonneeCartePrePayer() { }
      public DonneeCartePrePayer(MetierCPCarte MetierCPCarte, MetierDebit.ModReg ModReg = null)
        : this()
      {
        this.MetierCPCarte = MetierCPCarte;
        this.ModReg = ModReg;
      }
    }
    #endregion
  }
}
