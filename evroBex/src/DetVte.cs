/*
 * Handles a sale detail line (DetVte) over its detvte row. It looks up the product label record,
 * assigns taxes from a classification, packs gift and return data into XML, and reads or writes
 * numbered card option flags. SetClassification is the main path: it reads the classification's
 * vterfs row, fills the tax fields through MetierDebit._MetierJourneeVente, recalculates the line,
 * then calls _AffecteLibelleProduit to fill and look up the libelleproduit row. The methods keep
 * no state of their own; they only read and write fields of _DetVte and its child tables.
 */
using System;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

using ralrifen_Clients;
using RepGestion;
using norteRo.Metier.Vente;
using TemplateObjet;
using norteRo;

namespace evroBex
{
  public partial class MetierDebit
  {
    #region DetVte
    public partial class DetVte : MetierData
    {
      #region GetMetierTicketService
      /// <summary>
      /// Resolves the ticket service through the sale day's gestion service, keyed by
      /// GetNoCritMod().Value, so the line must carry a CritMod number before this is called.
      /// </summary>
      public MetierTicketService GetMetierTicketService()
      {
        return MetierDebit._MetierJourneeVente._MetierTicketServiceGestionVente.GetMetierTicketService(GetNoCritMod().Value);
      }
      #endregion

      #region _AffecteLibelleProduit
      /// <summary>
      /// Fills the line's libelleproduit child row with a formatted label, a unit and a sale size.
      /// It then searches for an existing libelleproduit record with the same three values and
      /// stores the result in no_libelleproduit.
      /// </summary>
      internal void _AffecteLibelleProduit(ContexteMetier contexteMetier, string libelle = null)
      {
        TClassTable tclassProduit = _DetVte.GetTable("libelleproduit");
        tclassProduit[Champs.libelleproduit.libelle] = _FormatDescriptif(true, libelle);
        #region Recherche dans libelleProduit
        // Articles carry their metric system and sale size. Every other line uses unit 0 and size
        // 1, so all non-article lines with the same label produce the same lookup key.
        if (IsArticle())
        {
          tclassProduit[Champs.libelleproduit.unite] = (int)_SystemeMetrique;
          tclassProduit[Champs.libelleproduit.tailleenvente] = _TailleEnVente;
        }
        else
        {
          tclassProduit[Champs.libelleproduit.unite] = 0;
          tclassProduit[Champs.libelleproduit.tailleenvente] = 1;
        }
        #endregion
        // Quotes in the label are doubled so the label stays inside the quoted SQL literal; unit
        // and size are written unquoted as numbers. LIMIT 1 returns a single id even when several
        // records match.
        String sql = String.Format("SELECT {0} FROM {1} WHERE {2} = '{3}' and {4} = {5} and {6} = {7} LIMIT 1",
                                   RepGestion.Champs.libelleproduit.no_libelleproduit,
                                   RepGestion.Constantes.Tables.libelleproduit,
                                   RepGestion.Champs.libelleproduit.libelle,
                                   ((string)tclassProduit[Champs.libelleproduit.libelle]).Replace("'", "''"),
                                   RepGestion.Champs.libelleproduit.unite,
                                   tclassProduit[Champs.libelleproduit.unite],
                                   RepGestion.Champs.libelleproduit.tailleenvente,
                                   tclassProduit[Champs.libelleproduit.tailleenvente]);

        // The cast needs SQLReader to return a boxed long or null; any other type throws
        // InvalidCastException.
        long? no_libelleproduit = (long?)contexteMetier.SQLReader(sql);
        tclassProduit[Champs.libelleproduit.no_libelleproduit] = no_libelleproduit;
      }
      #endregion

      #region SetClassification
      /// <summary>
      /// Applies a classification (sous_famille) number to the line and derives its taxes from it.
      /// The line is left untouched when it is a CritMod line, when it has no code, or when the
      /// ParamsRFSInconnue user setting is off.
      /// </summary>
      public void SetClassification(ContexteMetier ContexteMetier, long no_classification)
      {
        // Gestion des taxes sauf sur ligne de remise uniquement si une entrée a ven c'est avec les paramètres saisie
        if (!IsCritMod && Code != null && Code != "" && ContexteMetier.UserParams.GetBool(ConstantesBase.Dialogue.ParamsRFSInconnue))
        {
          // Loads the vterfs child row, which is the sous_famille table under the alias set up in
          // Ref_DetVte, filtered on this classification number.
          _DetVte.GetTable("vterfs").Read(ContexteMetier, new ChampWhere("vterfs",
                                                                         String.Format("vterfs.{0} = {1}",
                                                                                       Champs.vterfs.no_sous_famille,
                                                                                       no_classification)));

          long? no_groupe_taxe = (long?)_DetVte.GetTable("vterfs")[ Champs.vterfs.no_groupe_taxe];
          // A classification without a tax group falls back to the local default tax, so the
          // .Value calls below always find a value.
          if (no_groupe_taxe == null)
              no_groupe_taxe = Convert.ToInt64(ContexteMetier.UserParams.LocalComportement.TaxeDefault);

          _DetVte[Champs.vterfs.no_sous_famille] = no_classification;
          // All five tax fields come from the same tax group, which keeps them consistent with one
          // another; code_tva is stored as text.
          _DetVte[Champs.detvte.taxe1] = MetierDebit._MetierJourneeVente.GetTaxe(no_groupe_taxe.Value);
          _DetVte[Champs.detvte.taxe1_1] = MetierDebit._MetierJourneeVente.GetTaxe1(no_groupe_taxe.Value);
          _DetVte[Champs.detvte.taxe1_2] = MetierDebit._MetierJourneeVente.GetTaxe1_2(no_groupe_taxe.Value);
          _DetVte[Champs.detvte.taxe2] = MetierDebit._MetierJourneeVente.GetTaxe2(no_groupe_taxe.Value);
          _DetVte[Champs.detvte.code_tva] = MetierDebit._MetierJourneeVente.GetCodeTva(no_groupe_taxe.Value).ToString();

          // The recalculation runs only after every tax field is written, and the label lookup
          // comes last.
          CalCulSurModification(true);
          _AffecteLibelleProduit(ContexteMetier);
        }
      }
      #endregion
      #region InfoVte
      /// <summary>
      /// Packs gift data, return data and the return discount into the infovte column as XML.
      /// remiseretour alone does not cause storage: when both InfoCadeaux and RetourFreepry are
      /// null, the column is cleared even if remiseretour has a value.
      /// </summary>
      internal void CalculInfoVte()
      {
        if (InfoCadeaux != null || RetourFreepry != null)
        {
          InfoVte _InfoVte = new InfoVte();
          _InfoVte.InfoCadeaux = InfoCadeaux;
          _InfoVte.RetourFreepry = RetourFreepry;
          _InfoVte.remiseretour = remiseretour;
          _DetVte["infovte"] = _InfoVte.ToXml();
        }
        else
        {
          _DetVte["infovte"] = null;
        }
      }
      #endregion
      #region OptionCarteComportement
      /// <summary>
      /// Card behaviour options live in numbered columns, so index 2 reads
      /// optioncartecomportement2. A null column reads as OptionCarteComportement.Non.
      /// </summary>
      internal OptionCarteComportement GetOptionCarteComportement(int index)
      {
        if (_DetVte["optioncartecomportement" + index] == null)
          return OptionCarteComportement.Non;
        else
          return (OptionCarteComportement)_DetVte["optioncartecomportement" + index];
      }
      /// <summary>
      /// Stores the enum as an int, the form the getter casts back from.
      /// </summary>
      internal void SetOptionCarteComportement(int index, OptionCarteComportement value)
      {
        _DetVte["optioncartecomportement" + index] = (int)value;
      }
      #endregion
    }
    #endregion
    #region InfoVte
    /// <summary>
    /// Payload that CalculInfoVte serializes into detvte.infovte; its fields take the DetVte
    /// members of the same names.
    /// </summary>
    public class InfoVte : SerializableXml<InfoVte>
    {
      public MetierCarteClient.InfoCadeaux InfoCadeaux;
      public norteRo.QueVeuxTu.RetourFreepry RetourFreepry;
      public decimal? remiseretour;
    }
    #endregion
  }
}
