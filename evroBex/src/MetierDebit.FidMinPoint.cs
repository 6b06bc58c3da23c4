/*
 * Loyalty calculations on a sale. CalCulMinPoint finds the smallest threshold among the card
 * type's point options and gift selectors and keeps it in _MinPoint, which MinPoint exposes.
 * CalculTotalCarte hands card totals to a static helper. CalCulMinPoint must run before MinPoint
 * is read for the value to reflect the current card type.
 */
using System;
using System.Collections.Generic;

using RepMetier;
using RepCommon;
using ralrifen_Clients;

namespace evroBex
{
  // Cette classe devraît peut-être se trouver ailleurs car elle permet le calcul du fid pour les freepry 
  // ainsi que le métier des carte prépayé sur le metier debit. (dans la request CMetierConso, la classe doit se nommer à l'identique)
  public partial class MetierDebit
  {
    internal partial class StandardIFid : IFid
    {
      public int MinPoint { get { return _MinPoint; } }

      /// <summary>
      /// Collects column 1 of every amount row and every percentage row whose option is on, then
      /// every Montant selector when the trigger option has Cadeau set, and keeps the smallest
      /// value. Each row needs at least two entries. Example: amount rows with 50.5 and 20 and a
      /// selector at 15.9 give 15.9, which is truncated to MinPoint 15.
      /// </summary>
      internal void CalCulMinPoint( MetierDebit MetierDebit)
      {
        decimal MiN = decimal.MaxValue;
        _MinPoint = int.MaxValue;
        //recherche du montant minimum suivant les settings point de option point
        if (MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionPoint() != null)
        {
          TPoint OptionPoint = MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionPoint();
          if (OptionPoint.Montant)
          {
            foreach (List<decimal> cols in OptionPoint.ListMontant)
            {
              if (cols[1] < MiN)
                MiN = cols[1];
            }
          }
          if (OptionPoint.Pourcentage)
          {
            foreach (List<decimal> cols in OptionPoint.ListPourcentage)
            {
              if (cols[1] < MiN)
                MiN = cols[1];
            }
          }
        }
        //solution pour les freepry qui 
        if (MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionDeclancheur() != null
            && MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionDeclancheur().Cadeau)
          foreach (MetierTypeCarteClient.Selecteur cpSelecteur in MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetSelecteurs())
            if (cpSelecteur.Type == TypeSelecteur.Montant && MiN > cpSelecteur.Donnee)
              MiN = cpSelecteur.Donnee;
        // When no threshold was found, MinPoint reads int.MaxValue.
        if (MiN == decimal.MaxValue)
        {
          _MinPoint = int.MaxValue;
          return;
        }
        _MinPoint = Convert.ToInt32(Math.Truncate(MiN));
      }

      
      /// <summary>
      /// Passes through to CalculTotalCarteStatic; the ref totals are updated in place by that call
      /// and are seen by the caller.
      /// </summary>
      public void CalculTotalCarte(MetierDebit MetierDebit, ref decimal MontantDeb, ref Int32 QteDeb, ref Int32 QteDebTotal, TOptionCarte OptionCarte, TOptionCarte OptionCarteFitre = null)
      {
        CalculTotalCarteStatic(MetierDebit, ref MontantDeb, ref QteDeb, ref QteDebTotal, OptionCarte, OptionCarteFitre);
      }  
    }
  }
}
