/*
 * Loads, checks and logs the blind bank-deposit amounts entered per payment method for one sale
 * day of a store till. LoadRBAvengle must run first: it keeps the MetierJourneeVente, resets the
 * error counter and fills the remiseaveugle child table with one row per flagged payment method,
 * along with the expected figures computed in SQL. GetRemiseAvengles wraps those rows as
 * RemiseAvengle objects, and their IsCorrecte compares the entered amount with the expected one.
 * ListCheckData uses IsCorrecte to report error 1 until the allowed number of attempts is used up,
 * and the save events write start, per-row and end messages to the "Vte" log and keep them in
 * LogImpression.
 */
using System.Collections.Generic;
using System.Text;
using RepGestionBase;
using RepGestionSQL;
using RepMetier;
using System;
using System.Data;
using TemplateObjet.API;
using LoadResources;
using RepCommon;
using System.Globalization;

namespace evroBex
{
    public class MetierRBAvengle : CMetier
    {
        private MetierJourneeVente _MetierJourneeVente;
        private TClassTables _RemiseAveugle;
        /// <summary>
        /// Number of failed checks since LoadRBAvengle reset it to 0; only ListCheckData increments
        /// it.
        /// </summary>
        private int _Cpt;
        /// <summary>
        /// Attempts left after the last reported failure; set to 0 whenever ListCheckData reports
        /// nothing.
        /// </summary>
        private int _CptRest;

        /// <summary>
        /// Holds only the messages of the latest save, because the before-commit handler clears the
        /// list before writing.
        /// </summary>
        public List<String> LogImpression { get { return logDouble; } }
        private List<String> logDouble = new List<string>();


        /// <summary>
        /// Comma list of the labels of wrong rows, rebuilt on every ListCheckData call and wrapped
        /// in parentheses when error 1 is returned.
        /// </summary>
        public String ReglementErreur = "";

        internal MetierRBAvengle()
            : base()
        {
            this.SegmentationMagasin = true;

            EvAvantSauvegarde += (sender, e) =>
            {
                foreach (var rb in GetRemiseAvengles())
                {
                    if(rb.IsEspece() == true)
                    {
                        long? noMonnaies = rb.No_Monnaies;
                        if (noMonnaies == null)
                            noMonnaies = _MetierJourneeVente.GetNoMonnaies();
                    }
                }
            };

            // Runs after the rows are written but before commit, so OldMontant still tells an
            // edited amount apart from a first entry.
            EvApresSauvegardeAvantCommit += (sender, e) =>
            {
                //datalog avant commit
                logDouble.Clear();
                using (e.ContexteMetier.UseLog("Vte"))
                {
                    arLog(e.ContexteMetier, logDouble, LoadPack.StringFormat("Début du contrôle des règlements à l'aveugle : {0}", _MetierJourneeVente.GetUMsgLogEntVte().ToString()));
                    e.ContexteMetier.Logs.Info(logDouble[0]);
                    // The error count line is written only when at least one check has failed
                    // since loading.
                    if (_Cpt !=0)
                    {
                        arLog(e.ContexteMetier, logDouble, LoadPack.StringFormat("Nombre d’erreurs de saisie des remises en banque : {0}", _Cpt));
                    }
                    foreach (RemiseAvengle remiseAvengle in GetRemiseAvengles())
                    {
                        
                        // Each amount is formatted as currency using the number format of that
                        // row's own currency.
                        NumberFormatInfo numberformat = _MetierJourneeVente.GetNumberFormatInfo(remiseAvengle.No_Monnaies);

                        if (remiseAvengle.OldMontant != null)
                            arLog(e.ContexteMetier, logDouble, LoadPack.StringFormat("Changement de la remise en banque du règlement {2} de {0} vers {1}", String.Format(numberformat, "{0:c}", remiseAvengle.OldMontant), String.Format(numberformat, "{0:c}", remiseAvengle.Montant), remiseAvengle.Libelle.Style()));
                        else
                            arLog(e.ContexteMetier, logDouble, LoadPack.StringFormat("Remise en banque du règlement {1} définie à : {0}", String.Format(numberformat, "{0:c}", remiseAvengle.Montant), remiseAvengle.Libelle.Style()));
                    }
                }
            };

            EvApresSauvegarde += (sender, e) =>
            {
                //datalog après commit              
                using (e.ContexteMetier.UseLog("Vte"))
                {
                    arLog(e.ContexteMetier, logDouble, LoadPack.StringFormat("Fin du contrôle des règlements à l'aveugle : {0}", _MetierJourneeVente.GetUMsgLogEntVte().ToString()));
                }
            };
        }
        /// <summary>
        /// Sends one message to the context log and appends the same text to the list, so
        /// LogImpression matches what was logged.
        /// </summary>
        private void arLog(ContexteMetier ContexteMetier, List<String> logDouble ,String info)
        {
            ContexteMetier.Logs.Info(info);
            logDouble.Add(info);
        }

        /// <summary>
        /// Remaining attempts computed by the last ListCheckData call.
        /// </summary>
        public int GetValeurCptReste() { return _CptRest; }

        [ErreurAttribut(" 1 : Tous les montant ne sont pas correctement saisie")]
        public override List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            List<int> erreur = new List<int>();

            ReglementErreur = "";

            foreach (RemiseAvengle remiseAvengle in GetRemiseAvengles())
            {
                if (!remiseAvengle.IsCorrecte())
                    ReglementErreur += remiseAvengle.Libelle + ", ";
            }

            
            // Trace with ErreurAveugle 3 and the same wrong input each time: the first call moves
            // _Cpt from 0 to 1 with _CptRest 2 and returns error 1, the second moves _Cpt to 2
            // with _CptRest 1, and on the third call _Cpt 2 is not below 2, so an empty list is
            // returned despite the wrong amounts.
            if (ReglementErreur != "" && _Cpt < (ContexteMetier.UserParams.LocalComportement.OptionVente.ErreurAveugle - 1) )
            {
                _Cpt += 1;
                _CptRest = ContexteMetier.UserParams.LocalComportement.OptionVente.ErreurAveugle - _Cpt; 

                erreur.Add(1);
                // Drops the trailing ", ": "Chèque, CB, " becomes "(Chèque, CB)".
                ReglementErreur = "(" + ReglementErreur.Substring(0, ReglementErreur.Length - 2) + ")";
                if (_CptRest <= 0)
                {            
                    _CptRest = 0;
                    ReglementErreur = "";
                    erreur.Clear();
                }
            }
            else
            {
                // Also reached when every row is correct and ReglementErreur is still empty.
                _CptRest = 0;
            }

            return erreur;
        }

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            // Kept in a field because LoadRBAvengle adds rows to it and GetRemiseAvengles iterates
            // it.
            _RemiseAveugle = new TClassTables(Parent, new Ref_RemiseAveugle(), ContexteCMetier);

            return new TClassTable[1]
            {
                 _RemiseAveugle
            };
        }

        class Ref_RemiseAveugle : TRefTable
        {
            public Ref_RemiseAveugle()
                : base("remiseaveugle")
            {
                EvConstruction += (sender, e) =>
                    {
                    };
            }
        }

        internal void LoadRBAvengle(ContexteMetier contextMetier, MetierJourneeVente MetierJourneeVente)
        {
            // Resetting the counter gives each loaded day the full number of attempts.
            _Cpt = 0;
            _MetierJourneeVente = MetierJourneeVente;

            // The {0} store, {1} date and {2} till-modulo-100 placeholders are filled only after
            // the currency filter is appended. mr_rg and mr_valeurdevise sum the day's modreg rows
            // per payment method, mr_fr is the float minus the cash removed in gestioncaisse per
            // currency, and ra brings any blind amount already saved.
            String sql = @"SELECT r.no_reglement, ra.no_remiseaveugle, ra.montant, mr_rg, mr_valeurdevise, r.libelle, r.flag, r.no_monnaies, 
SUM(COALESCE(gc.fondcaisse, 0)) OVER (PARTITION BY gc.no_monnaies, r.no_reglement) - 
 SUM(COALESCE(gc.remiseespece, 0)) OVER (PARTITION BY gc.no_monnaies, r.no_reglement) as  mr_fr
FROM reglement AS r 
LEFT JOIN gestioncaisse AS gc ON(gc.no_entvte IN
(select no_entvte FROM entvte WHERE no_magasin = {0} and date_vte = '{1}' and caisse % 100 = {2})
 and COALESCE(r.no_monnaies, 16384) = gc.no_monnaies)
FULL JOIN (
SELECT SUM(COALESCE(mr.rg, 0)) AS mr_rg, SUM(COALESCE(mr.valeurdevise, 0)) AS mr_valeurdevise, mr.no_reglement
FROM modreg AS mr 
LEFT JOIN ligvte AS l ON(mr.no_ligvte = l.no_ligvte)

WHERE l.no_entvte IN
(select no_entvte FROM entvte WHERE no_magasin = {0} and date_vte = '{1}' and caisse % 100 = {2}) GROUP BY mr.no_reglement) AS mod ON(mod.no_reglement = r.no_reglement) 
FULL JOIN remiseaveugle AS ra ON(ra.no_reglement = r.no_reglement AND ra.no_entvte IN
(select no_entvte FROM entvte WHERE no_magasin = {0} and date_vte = '{1}' and caisse % 100 = {2})) WHERE r.remiseaveugle = true AND ";

            // Excludes payment methods in the day's main currency, and in the second currency when
            // there is one, while keeping those with no currency.
            if (_MetierJourneeVente.GetSecondNoMonnaies() != null)
                sql += String.Format("((r.no_monnaies <> {0} AND r.no_monnaies <> {1})" + " OR r.no_monnaies IS null)", _MetierJourneeVente.GetNoMonnaies(), _MetierJourneeVente.GetSecondNoMonnaies());
            else
                sql += String.Format("(r.no_monnaies <> {0} OR r.no_monnaies IS null)", _MetierJourneeVente.GetNoMonnaies());
                

             // Every result row becomes a new child row of _RemiseAveugle, tied to the day's sale
             // header.
             contextMetier.SQLReader(String.Format(sql, _MetierJourneeVente.GetEntVteNoMagasin(), StringSQL.FormatSQLDate((_MetierJourneeVente.GetEntVteDateVte())), _MetierJourneeVente.GetEntVteCaisse() % 100), (data) =>
            {
                TClassTable classe = _RemiseAveugle.AddNewClassTable();
                classe["no_reglement"] = data.DataReader.GetInt64(0);
                classe["no_entvte"] = _MetierJourneeVente.GetEntVteNoEntVte();
                // A non-null no_remiseaveugle means an amount was already saved for this day;
                // otherwise the entry starts at 0.
                if (!data.DataReader.IsDBNull(1))
                {
                    classe["no_remiseaveugle"] = data.DataReader.GetInt64(1);
                    classe["montant"] = data.DataReader.GetDecimal(2);
                    classe.SetLectureAll();
                } 
                else
                {
                    classe["montant"] = 0.0M;
                }
                classe["mr_rg"] = data.DataReader.IsDBNull(3) ? 0.0M : data.DataReader.GetDecimal(3);
                classe["mr_libelle"] = data.DataReader.GetString(5);
                classe["flag"] = (ComportementReglement)data.DataReader.GetInt32(6);

                // The foreign-currency value and symbol are read only when the payment method has
                // its own currency. Otherwise mr_valeurdevise is 0, so IsCorrecte compares with
                // mr_rg instead.
                if (!data.DataReader.IsDBNull(7))
                {
                    classe["no_monnaies"] = data.DataReader.GetInt64(7);
                    classe["mr_valeurdevise"] = data.DataReader.GetDecimal(4);
                    classe["symbolemonnaies"] = _MetierJourneeVente.GetSymboleMonnaire(classe["no_monnaies"]);
                }
                else
                {
                    classe["mr_valeurdevise"] = 0.0M;
                    classe["symbolemonnaies"] = _MetierJourneeVente.GetSymboleMonnaire();
                }

                // mr_fr is read without a null check, unlike the other computed columns.
                classe["mr_fr"] = data.DataReader.GetDecimal(8);
            });
        }

        public List<RemiseAvengle> GetRemiseAvengles()
        {
            List<RemiseAvengle> remiseAvengles = new List<RemiseAvengle>();

            // A new list is built on each call, but the wrappers share the table rows, so setting
            // Montant writes into _RemiseAveugle.
            foreach (TClassTable rb in (TClassTable)_RemiseAveugle)
            {
                remiseAvengles.Add(new RemiseAvengle(rb, _RemiseAveugle));
            }

            return remiseAvengles;
        }

        public override string RetourRef()
        {
            return "1";
        }

        /// <summary>
        /// View over one remiseaveugle row, exposing the entered amount and the expected figures
        /// loaded by LoadRBAvengle.
        /// </summary>
        public class RemiseAvengle : MetierData
        {
            private TClassTable _RB;

            public RemiseAvengle(TClassTable rb, TClassTable Parent)
                : base(Parent)
            {
                _RB = rb;
            }

            public string Libelle
            {
                get
                {
                    return _RB["mr_libelle"];
                }
            }

            public decimal Montant
            {
                get
                {
                    return _RB["montant"];
                }
                set
                {
                    _RB["montant"] = value;
                }
            }

            /// <summary>
            /// The save logging treats a null value as a first entry and a non-null value as a
            /// change from this amount.
            /// </summary>
            public decimal? OldMontant
            {
                get 
                {
                    return _RB.GetOldValue("montant");
                }
            }

            public long? No_Monnaies
            {
                get
                {
                    return _RB["no_monnaies"];
                }
            }

            public string SymboleMonnaies
            {
                get
                {
                    return _RB["symbolemonnaies"];
                }
            }

            //-----------------------------------------------------------------------
            // Méthodes
            //-----------------------------------------------------------------------

            public bool IsEspece()
            {
                // Counts as cash when the input-mode bits under Saisie equal Espece. It also
                // counts as cash when the row has its own currency, unless that mode is Compte or
                // Virement or the BonCommande bit is set.
                ComportementReglement comportement = _RB["flag"];

                if ((comportement & ComportementReglement.Saisie) == ComportementReglement.Espece)
                {
                    return true;
                }
                else if (No_Monnaies != null && ((comportement & ComportementReglement.Saisie) != ComportementReglement.Compte)
                    && ((comportement & ComportementReglement.Saisie) != ComportementReglement.Virement)
                    && ((comportement & ComportementReglement.BonCommande) != ComportementReglement.BonCommande))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            public bool IsCorrecte()
            {
                decimal montant = Montant;
                decimal valeurdevise = _RB["mr_valeurdevise"];
                // Example: mr_rg 120 on a cash row with float 50 and cash removed 30 gives mr_fr
                // 20, so the expected amount is 140; for a non-cash row it stays 120.
                decimal rendu = _RB["mr_rg"] + (IsEspece() == true ? (decimal)_RB["mr_fr"] : 0.0M);

                // A non-zero foreign-currency value replaces rendu, so the entered amount must
                // then equal valeurdevise instead.
                if ((montant != rendu && valeurdevise == 0.0M) || (montant != valeurdevise && valeurdevise != 0.0M))
                    return false;

                return true;
            }
        }
    }
}
