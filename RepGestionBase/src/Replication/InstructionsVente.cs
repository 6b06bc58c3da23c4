/*
 * Instructions des ventes : le grand total signé d'un ticket (InsGrandTicket : montants par
 * taux, cumul du service), la mise à jour du stock par une ligne vendue (InstMajDetvteMagic),
 * la quarantaine des lignes qui remplissent une condition (InstQuanrantaineWithCondition),
 * et les états des lignes de vente que lit la mise à jour des journées.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Grand total d'un ticket (table grandticket) : ses montants TTC par code de taxe, le ticket (gt),
    /// le cumul des tickets du service (gtr) et le cumul de leurs valeurs absolues (gtp), signé en chaîne.
    /// </summary>
    public class InsGrandTicket : InstructionIU
    {
        public InsGrandTicket()
        {
        }

        public InsGrandTicket(MagicField NoLigVte)
            : base("grandticket", NoLigVte)
        {
        }

        protected internal override string _SqlQuery()
        {
            return "";
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            GetUpdateMagicField(Operation, false, null, true);
            long no = Convert.ToInt64(_Fields.ReturnObject("no_ligvte").Value, CultureInfo.InvariantCulture);
            ContexteMetier metier = GetContexteMetier(Operation);
            StringBuilder parTaux = new StringBuilder();
            decimal total = 0;
            DbCommand cmd = _Commande(string.Format("SELECT code_tva, sum(pvtttc) FROM tvavte WHERE no_ligvte = {0} GROUP BY code_tva ORDER BY code_tva", no));
            using (DbDataReader r = cmd.ExecuteReader())
                while (r.Read())
                {
                    parTaux.Append(r.GetString(0)).Append(':').Append(Signature.FormatNF525DocumentDecimal(r.GetDecimal(1))).Append('|');
                    total += r.GetDecimal(1);
                }
            decimal gtr = 0, gtp = 0;
            cmd = _Commande(string.Format("SELECT gtr, gtp FROM grandticket WHERE no_ligvte & 16383 = {0} AND no_ligvte <> {1} ORDER BY no_ligvte >> 14 DESC LIMIT 1", no & 16383, no));
            using (DbDataReader r = cmd.ExecuteReader())
                if (r.Read())
                {
                    gtr = r.GetDecimal(0);
                    gtp = r.GetDecimal(1);
                }
            _Execute(string.Format(CultureInfo.InvariantCulture, "INSERT INTO grandticket (no_ligvte, montantpartaux, heurecloture, gt, gtr, gtp) VALUES ({0}, {1}, {2}, {3}, {4}, {5})",
                no, _Valeur(parTaux.ToString()), _Valeur(Field.Format(DateTime.Now)), _Valeur(Field.Format(total)), _Valeur(Field.Format(gtr + total)), _Valeur(Field.Format(gtp + Math.Abs(total)))));
            _Execute(string.Format("UPDATE grandticket SET signature = {0} WHERE no_ligvte = {1}", _Valeur(Signature.GetChaineGrandTicket(metier, no)), no));
            TypeInstruction = TypeInstruction.Replicateur;
            NoReturns.Add(new NoReturn(this, _Table));
        }
    }

    /// <summary>
    /// Mise à jour du stock par une ligne vendue : l'article perd la quantité vendue (sauf stock fixe)
    /// et prend sa date de dernière vente, et la ligne passe à l'état « mise à jour faite » ; une ligne
    /// déjà mise à jour ne change plus rien. Avec la correction active, les lignes de la sous-famille de
    /// correction ne touchent pas au stock.
    /// </summary>
    public class InstMajDetvteMagic : InstructionIU
    {
        public class StuctureCorrection
        {
            public long No_Sous_Famille;
            public bool Actif;
        }

        /// <summary>États d'une ligne de vente (colonne detvte.maj).</summary>
        public static class Detvte
        {
            public enum NF525_Etape
            {
                A_FAIRE = 0,
                MAJ_FAIT = 2
            }
        }

        /// <summary>Drapeaux d'un ticket (colonne ligvte.flag) : 1, le ticket est en attente.</summary>
        public static class Ligvte
        {
            [Flags]
            public enum Flag
            {
                LIGNE_VALIDEE = 1
            }
        }

        [XmlAttribute("SF")]
        public bool StockFixe;

        public StuctureCorrection _StuctureCorrection;

        public InstMajDetvteMagic()
        {
        }

        public InstMajDetvteMagic(MagicField NoDetVte)
            : base("detvte", new MagicField("no_detvte", NoDetVte.Value, NoDetVte.MagicID))
        {
        }

        public InstMajDetvteMagic(long NoDetVte)
            : base("detvte", new Field("no_detvte", NoDetVte))
        {
        }

        protected internal override string _SqlQuery()
        {
            return "";
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            string no = _Fields.ValeurChampWithMagicMap(Operation, "no_detvte");
            DbCommand cmd = _Commande(string.Format("SELECT d.no_article, d.qt_vte, d.maj, COALESCE(d.no_sous_famille, 0), e.date_vte FROM detvte AS d LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) WHERE d.no_detvte = {0}", _Valeur(no)));
            object article = null, qte = null, date = null;
            int maj = 0;
            long sousFamille = 0;
            using (DbDataReader r = cmd.ExecuteReader())
                if (r.Read())
                {
                    article = r.IsDBNull(0) ? null : r.GetValue(0);
                    qte = r.GetValue(1);
                    maj = r.IsDBNull(2) ? 0 : Convert.ToInt32(r.GetValue(2));
                    sousFamille = Convert.ToInt64(r.GetValue(3));
                    date = r.IsDBNull(4) ? (object)DBNull.Value : r.GetValue(4);
                }
            if (maj != (int)Detvte.NF525_Etape.MAJ_FAIT && qte != null)
            {
                bool correction = _StuctureCorrection != null && _StuctureCorrection.Actif && sousFamille == _StuctureCorrection.No_Sous_Famille;
                if (article != null && !StockFixe && !correction)
                    _Execute(string.Format("UPDATE article SET stock = stock - {0}, derniere_date_vte = GREATEST(derniere_date_vte, {1}::date) WHERE no_article = {2}",
                        _Valeur(Field.Format(qte)), _Valeur(date is DBNull ? null : Field.Format(date)), _Valeur(Field.Format(article))));
                _Execute(string.Format("UPDATE detvte SET maj = {0} WHERE no_detvte = {1}", (int)Detvte.NF525_Etape.MAJ_FAIT, _Valeur(no)));
            }
            TypeInstruction = TypeInstruction.Replicateur;
            NoReturns.Add(new NoReturn(this, _Table));
        }
    }

    /// <summary>Quarantaine des lignes de la table qui remplissent la condition ({n} : les valeurs données).</summary>
    public class InstQuanrantaineWithCondition : InstructionUpdateWithCondition
    {
        public InstQuanrantaineWithCondition()
        {
        }

        public InstQuanrantaineWithCondition(string Table, string Condition, TypeQuarantaine Quarantaine, Field[] Valeurs, bool Mappage)
            : base(Table, new Field[] { new Field("quarantaine", (int)Quarantaine) }, Condition, Valeurs, Mappage)
        {
        }
    }
}

namespace RepGestionBase
{
    /// <summary>Noms des paramètres des dialogues de la caisse.</summary>
    public static class ConstantesBase
    {
        public static class Dialogue
        {
            /// <summary>Une ligne de code inconnu prend les taxes de la sous-famille choisie.</summary>
            public const string ParamsRFSInconnue = "ParamsRFSInconnue";
        }
    }
}
