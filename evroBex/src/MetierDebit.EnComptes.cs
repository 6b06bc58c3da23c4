/*
 * Builds a member's open account list from two PostgreSQL queries. The first reads the recorded
 * starting balance, kept only while it is less than five years older than the sale date. The
 * second reads the payment lines on the members' cards whose settlement behaviour marks them as
 * credit notes, credits, deferred cheques, deposits or advance payments. Rows from both queries
 * become EnCompte entries in one EnComptes list, which is then sorted newest first. Single
 * removals are refused, so Clear, which also zeroes the running totals and counts, is the way to
 * empty the list.
 */
using System;
using System.Data;
using System.Text;
using RepGestionBase;
using RepGestionSQL;
using RepCommon;
using RepMetier;
using logger;
using System.Collections.Generic;

using System.Linq;

using System.Collections;
using ClassTable = RepMetier.TClassTable;


/// <summary>
/// Type de metier des caisses
/// </summary>
namespace evroBex
{
    public partial class MetierDebit : RepMetier.CMetier
    {

        #region EnComptes
        public partial class EnComptes : List<EnCompte>
        {
            private class Comp : IComparer<EnCompte>
            {
                public int Compare(EnCompte x, EnCompte y)
                {
                    // Negating the comparison gives descending order: an entry dated later
                    // compares as smaller and sorts ahead.
                    return  -x.Date_Vte.CompareTo(y.Date_Vte);
                }
            }
            //*********************************
            public void AddRange(IEnumerable<EnCompte> IOComptes)
            {
                foreach (EnCompte OCompte in IOComptes)
                {
                    this.Add(OCompte);
                }
            }
            //*********************************
            public new void Clear()
            {
                // Totals and counts are reset together with the items so they never describe
                // entries that are no longer in the list.
                base.Clear();
                _TotalCredit = 0;
                _TotalAvoir = 0;
                _TotalCheDifRestant = 0;
                _TotalAcompte = 0;
                _TotalArrhes = 0;
                _NBAvoir = 0;
                _NBCredit = 0;
                _NBChequeDif = 0;
                _NBArrhes = 0;
                _NBAcompte = 0;
            }
            //*********************************
            public new void RemoveRange(Int32 index, Int32 count)
            {
                // These removal methods are hidden, not overridden, so they throw only when called
                // through an EnComptes reference; through a List<EnCompte> or IList variable the
                // base methods still run.
                throw new Exception("Fonction OComptes non supportée");
            }
            //*********************************
            public new void RemoveAt(Int32 index)
            {
                throw new Exception("Fonction OComptes non supportée");
            }
            //******************************************
            public new void RemoveAll(Predicate<EnCompte> pOCompte)
            {
                throw new Exception("Fonction OComptes non supportée");
            }
            //******************************************
            public new void Remove(EnCompte OCompte)
            {
                throw new Exception("Fonction OComptes non supportée");
            }
            //******************************************
            public new void Sort()
            {
                // List.Sort is not stable, so entries with the same date come out in no guaranteed
                // order.
                base.Sort(new Comp());
            }
            //*********************************
            internal static EnComptes LoadFromMembre(RepGestionBase.ContexteMetier ContexteMetier, List<Int64> No_Membres, DateTime DateVte)
            {
                EnComptes OComptes = new EnComptes(DateVte);
                StringBuilder SQLBuilder = new StringBuilder();

                // A missing start date counts as 1900-01-01, so its balance becomes 0 for any sale
                // date after 1905. A start date six years before the sale also yields 0, while one
                // three years before keeps the stored balance.
                SQLBuilder.AppendFormat("SELECT distinct COALESCE(me.datecomptedepart, '1900-01-01'::date), CASE WHEN (COALESCE(me.datecomptedepart, '1900-01-01'::date) + interval '5 year') < '{0}' THEN 0 ELSE COALESCE(me.comptedepart, 0) END, me.no_membre  ", RepCommon.StringSQL.FormatSQLDate(DateVte));
                // DISTINCT collapses the repeated rows that the card join produces when a member
                // holds several cards.
                SQLBuilder.Append(" FROM membre AS me LEFT JOIN familleclient AS f USING(no_familleclient) LEFT JOIN carte AS ca USING(no_membre) ");
                // The balance expression is repeated here so that zero or expired starting
                // balances return no row.
                SQLBuilder.AppendFormat(" WHERE no_membre IN({1}) and (CASE WHEN (COALESCE(me.datecomptedepart, '1900-01-01'::date) + interval '5 year') < '{0}' THEN 0 ELSE COALESCE(me.comptedepart, 0) END) != 0 ",
                    RepCommon.StringSQL.FormatSQLDate(DateVte), RepCommon.StringSQL.GenerationIN(No_Membres));

                ContexteMetier.SQLReader(SQLBuilder.ToString(), data =>
                {
                    EnCompte OCompte = new EnCompte();
                    // The start date is used as the sale date so the balance sorts among the
                    // payment entries by date.
                    OCompte.Date_Vte = data.DataReader.GetDateTime(0);
                    OCompte.Rg = data.DataReader.GetDecimal(1);
                    OCompte.Type_Reg = "";
                    OCompte.Libelle = "Compte de départ";
                    OCompte.Date_dif = DateTime.MinValue;
                    OCompte.ComportementReglement = RepCommon.ComportementReglement.Credit;
                    OComptes.Add(OCompte);
                });

                // Keeps lines whose flag, masked by the behaviour mask, equals one of the five
                // behaviours, or whose flag has all Acompte bits set. Lines whose quarantaine
                // value is '1' are skipped.
                ContexteMetier.SQLReader(string.Format("SELECT e.date_vte, c.rg, r.type_reg, r.libelle, c.date_dif,r.flag FROM modreg AS c LEFT JOIN ligvte as l USING(no_ligvte) LEFT JOIN carte as ca USING(no_carte) LEFT JOIN entvte as e USING(no_entvte) LEFT JOIN reglement AS r USING(no_reglement) WHERE ca.no_membre IN({0}) AND (r.flag & {1} IN('{2}', '{3}', '{4}', '{5}') OR  r.flag & {6} = '{6}') AND c.quarantaine <> '{7}'",
                    RepCommon.StringSQL.GenerationIN(No_Membres), (Int64)RepCommon.ComportementReglement.ComportementReglement, (Int64)RepCommon.ComportementReglement.Avoir, (Int64)RepCommon.ComportementReglement.Credit, (Int64)RepCommon.ComportementReglement.ChequeDifere, (Int64)RepCommon.ComportementReglement.Arrhes, (Int64)RepCommon.ComportementReglement.Acompte, 1), data =>
                    {
                        EnCompte OCompte = new EnCompte();
                        OCompte.Date_Vte = data.DataReader.GetDateTime(0);
                        OCompte.Rg = data.DataReader.GetDecimal(1);
                        OCompte.Type_Reg = data.DataReader.GetString(2);
                        OCompte.Libelle = data.DataReader.GetString(3);
                        // A null deferred date becomes DateTime.MinValue, the same value the
                        // starting balance uses.
                        OCompte.Date_dif = data.DataReader.IsDBNull(4) ? DateTime.MinValue : data.DataReader.GetDateTime(4);
                        // The whole flag column is cast unmasked, so the value may carry bits
                        // besides the behaviour.
                        OCompte.ComportementReglement = (RepCommon.ComportementReglement)data.DataReader.GetInt32(5);
                        OComptes.Add(OCompte);
                    });

                OComptes.Sort();

                return OComptes;

            }
        }
        #endregion
        #region EnCompte
        public class EnCompte
        {
            /// <summary>
            /// Sale date, or the balance start date for a starting-balance entry.
            /// </summary>
            public DateTime Date_Vte;
            public decimal Rg;
            public string Type_Reg;
            public string Libelle;
            public DateTime Date_dif;
            public RepCommon.ComportementReglement ComportementReglement;
        }

        #endregion
        /// <summary>
        /// Inconnue is 0, so a field of this type holds it until set.
        /// </summary>
        public enum OptionCarteComportement : Int32
        {
            Inconnue = 0,
            Oui = 1,
            Active = Oui,
            Non = 2,
            Desactive = Non
        }

    }
}
