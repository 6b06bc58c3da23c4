/*
 * Carte prépayée (table cp_carte, son code dans la table code) et son paramétrage
 * (table cp_param : l'article qui la vend, ses options en XML, ses magasins dans
 * cp_magasin). Une carte se vend comme une ligne de ticket, se charge ou se recharge
 * par un règlement négatif, et paie par un règlement plafonné à sa valeur.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet;

namespace evroBex
{
    public class MetierCPCarte : CMetier
    {
        public class Ref_CP_Carte : TRefTable
        {
            public Ref_CP_Carte(TypeRW TypeRW)
                : base("cp_carte", TypeRW)
            {
                EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    TClassTable code = new TClassTable(e.Parent, new TRefTable("code", TypeRW));
                    code.SetLecture("type", (int)TTypeDeCode.Carte);
                    code.AddAutoCalcul(new AutoCodeBarres("28<id>______<key>", TTypeDeCode.Carte, TTypeDeCode.Carte));
                    e.Parent.SetLecture("valeur", 0m);
                    e.Parent.SetLecture("vendue", false);
                    e.Parent.SetLecture("verrou", false);
                };
            }
        }

        internal TClassTable _CPCarte;

        private MetierCPParam _MetierCPParam;

        public MetierCPCarte()
        {
        }

        private MetierCPCarte(TClassTable CPCarte)
        {
            _CPCarte = CPCarte;
            SetRacines(CPCarte);
        }

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _CPCarte = new TClassTable(Parent, new Ref_CP_Carte(TypeRW.RW), ContexteCMetier);
            return new TClassTable[] { _CPCarte };
        }

        /// <summary>La carte portée par cette ligne (cp_carte d'un règlement), avec son paramétrage pris parmi ceux donnés.</summary>
        public static MetierCPCarte CreateCPCarte(TClassTable CPCarte, Dictionary<long, MetierCPParam> Params)
        {
            MetierCPCarte carte = new MetierCPCarte(CPCarte);
            Params.TryGetValue((long?)CPCarte["no_cp_param"] ?? 0, out carte._MetierCPParam);
            return carte;
        }

        public static MetierCPCarte LoadFromCPCarte(ContexteMetier ContexteMetier, long No_CP_Carte)
        {
            MetierCPCarte carte = new MetierCPCarte();
            carte.Load(ContexteMetier, new ChampWhere("cp_carte", "cp_carte.no_cp_carte = " + No_CP_Carte));
            carte._ChargerParam(ContexteMetier);
            return carte;
        }

        /// <summary>La carte de ce code (sans ses zéros de tête), ou une carte vide.</summary>
        public static MetierCPCarte LoadFromCPCarte(ContexteMetier ContexteMetier, string Code)
        {
            return LoadFromCPCarte(ContexteMetier, ContexteMetier.SqlGet<long?>("SELECT c.no_cp_carte FROM cp_carte AS c JOIN code USING(no_code) WHERE code.code = {0} AND code.type = {1} LIMIT 1",
                (Code ?? "").Trim().ToLower().TrimStart('0'), (int)TTypeDeCode.Carte) ?? 0);
        }

        private void _ChargerParam(ContexteMetier ContexteMetier)
        {
            if (_CPCarte["no_cp_param"] != null)
                _MetierCPParam = MetierCPParam.LoadFromCPParam(ContexteMetier, (long)_CPCarte["no_cp_param"]);
        }

        public MetierCPParam MetierCPParam
        {
            get { return _MetierCPParam; }
        }

        public void SetMetierCPParam(MetierCPParam MetierCPParam)
        {
            _MetierCPParam = MetierCPParam;
            _CPCarte["no_cp_param"] = MetierCPParam.No_CP_Param;
        }

        public long? GetCPCarteNoCPCarte() { return (long?)_CPCarte["no_cp_carte"]; }
        public string GetCodeCode() { return (string)_CPCarte.GetTable("code")["code"]; }
        public decimal GetCPCarteValeur() { return (decimal?)_CPCarte["valeur"] ?? 0m; }
        public DateTime GetCPCarteDateDepart() { return (DateTime)_CPCarte["date_depart"]; }
        public DateTime? GetCPCarteDateValidite() { return (DateTime?)_CPCarte["date_validite"]; }
        public bool GetCPCarteVendue() { return (bool?)_CPCarte["vendue"] ?? false; }
        public long? GetCPCarteNoMembre() { return (long?)_CPCarte["no_membre"]; }

        /// <summary>Valeur d'une carte vendue (sa valeur de départ gardée avec elle par SauveMontantOFF).</summary>
        public void SetCPCarteValeur(decimal Valeur) { _CPCarte["valeur"] = Valeur; }

        /// <summary>Valeur restante de la carte après un règlement.</summary>
        public void SetCPCarteValeurAbsolue(decimal Valeur) { _CPCarte["valeur"] = Valeur; }

        public void SetCPCarteDateEmit(DateTime DateEmit) { _CPCarte["date_emit"] = DateEmit.Date; }
        public void SetCPCarteDateDepart(DateTime DateDepart) { _CPCarte["date_depart"] = DateDepart.Date; }
        public void SetCPCarteVendue(bool Vendue) { _CPCarte["vendue"] = Vendue; }
        public void SetCPCarteNoMembre(long? No_Membre) { _CPCarte["no_membre"] = No_Membre; }

        /// <summary>Garde la valeur de vente de la carte (valeuroff) et sa date de validité à la vente.</summary>
        public void SauveMontantOFF()
        {
            _CPCarte["valeuroff"] = GetCPCarteValeur();
            if (_CPCarte["date_depart"] != null && _CPCarte["date_validite"] == null)
                _CPCarte["date_validite"] = GetCalculDateValidite(GetCPCarteDateDepart());
        }

        /// <summary>Fin de validité d'une carte partant à la date donnée (durée du paramétrage en mois) ; null sans durée.</summary>
        public DateTime? GetCalculDateValidite(DateTime Depart)
        {
            int mois = _MetierCPParam?.OptionCP.DureeValidite ?? 0;
            return mois > 0 ? Depart.Date.AddMonths(mois) : (DateTime?)null;
        }
    }

    /// <summary>
    /// Paramétrage des cartes prépayées : l'article (critère-modèle) qui les vend, leurs options et les magasins où elles valent.
    /// </summary>
    public class MetierCPParam
    {
        [Serializable]
        public class TOptionCP : SerializableXml<TOptionCP>
        {
            public bool Rechargeable;
            /// <summary>Une carte rechargée après sa fin de validité repart de zéro.</summary>
            public bool ResetMontantSiRechercheDatePerime;
            /// <summary>La validité repart de la date de chaque rechargement.</summary>
            public bool RecalculValidite;
            /// <summary>Durée de validité en mois (0 : sans fin).</summary>
            public int DureeValidite;
            public bool ValeurMax;
            public decimal MaxValue;
            /// <summary>Bonus de P100 % ajouté à chaque chargement, entre DateDebut et DateFin si elles sont données.</summary>
            public bool ActiverBonus;
            public decimal P100;
            public bool ADateDebut;
            public DateTime DateDebut;
            public bool ADateFin;
            public DateTime DateFin;
            /// <summary>La carte se verrouille après avoir payé une fois.</summary>
            public bool UtilisableUneFois;
        }

        public readonly long No_CP_Param;
        public readonly long No_CritMod;
        public readonly TOptionCP OptionCP;
        private readonly HashSet<long> _Magasins;

        public MetierCPParam(long No_CP_Param, long No_CritMod, TOptionCP OptionCP, HashSet<long> Magasins)
        {
            this.No_CP_Param = No_CP_Param;
            this.No_CritMod = No_CritMod;
            this.OptionCP = OptionCP ?? new TOptionCP();
            _Magasins = Magasins;
        }

        /// <summary>Les paramétrages de cartes, lus avec leurs magasins (tous ceux de la condition donnée).</summary>
        public static List<MetierCPParam> Load(ContexteMetier ContexteMetier, string Condition)
        {
            List<MetierCPParam> liste = new List<MetierCPParam>();
            ContexteMetier.SqlForEach("SELECT p.no_cp_param, COALESCE(p.no_critmod, 0), p.optioncp, ARRAY(SELECT m.no_magasin FROM cp_magasin AS m WHERE m.no_cp_param = p.no_cp_param) FROM cp_param AS p WHERE p.quarantaine = 0 AND " + Condition, r =>
            {
                liste.Add(new MetierCPParam(r.GetInt64(0), r.GetInt64(1), TOptionCP.LoadFromXML(r.IsDBNull(2) ? null : r.GetString(2)), new HashSet<long>((long[])r.GetValue(3))));
            });
            return liste;
        }

        public static MetierCPParam LoadFromCPParam(ContexteMetier ContexteMetier, long No_CP_Param)
        {
            List<MetierCPParam> liste = Load(ContexteMetier, "p.no_cp_param = " + No_CP_Param);
            return liste.Count > 0 ? liste[0] : null;
        }

        public long GetCPParamNoCritMod()
        {
            return No_CritMod;
        }

        public bool IsMagasin(long No_Magasin)
        {
            return _Magasins.Contains(No_Magasin);
        }
    }
}
