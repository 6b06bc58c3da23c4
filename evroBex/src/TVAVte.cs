/*
 * Gives read-only typed access to one VAT line of a sale; each property reads one field of the
 * tvavte row passed to the constructor. The decimal properties unbox directly, so each throws if
 * its field is null or holds any type other than decimal. Ref_TvaVte registers 0m values for these
 * fields.
 */
using RepCommon;
using System;
using RepMetier;
using RepGestionBase;
using RepGestion;

namespace evroBex
{
  public partial class MetierDebit
  {
    #region TVAVte
    //pour vue, même classe que MetierDebit.TVAVte exception qui ce trouve dans MetierDebit
    public class TVAVte : MetierData
    {
      internal TVAVte(MetierDebit MetierDebit, TClassTable TVAVte)
        : base(TVAVte)
      {
      }

      public Int32 Code_Ligne
      {
        // code_ligne is read by its literal name and must hold a boxed Int32.
        get { return (Int32)ParentClassTable["code_ligne"]; }
      }
      public string CodeTVA
      {
        // This is a reference cast, so a null code reads as null instead of throwing.
        get { return (string)ParentClassTable[Champs.tvavte.code_tva]; }
      }
      public decimal Taxe
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.taxe1]; }
      }
      public decimal PvtHT
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.pvtht]; }
      }
      public decimal PvtTTC
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.pvtttc]; }
      }
      public decimal TVA
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.tva]; }
      }
      public decimal RemiseTTC
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.remisettc]; }
      }
      public decimal RemiseHT
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.remiseht]; }
      }
      public decimal RemiseArtTTC
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.remiseartttc]; }
      }
      public decimal RemiseArtHT
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.remiseartht]; }
      }
      public decimal EcotaxeHT
      {
        get { return (decimal)ParentClassTable[Champs.tvavte.ecotaxeht]; }
      }
    }
    #endregion
  }
}
