/*
 * Journée de vente d'un magasin et d'une caisse (table entvte) : elle ouvre les tickets
 * (MetierDebit) et leur donne ce qu'ils lisent de la journée : date, magasin (prix HT,
 * pays), monnaies et parités, taxes par groupe, arrondis, modes de règlement, vendeurs,
 * cartes prépayées et cartes clients vendues, chèque automatique, services, filtre des
 * bons, promotions. Elle crée aussi le contrôle de la remise en banque à l'aveugle, et
 * se clôture. Une journée se retrouve par sa date, son magasin et sa caisse. Les services
 * vendus (MetierTicketService) sont les critères-modèles des modèles de type service.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Filters;
using LoadResources;
using logger;
using ralrifen_Clients;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;

namespace evroBex
{
    public class MetierJourneeVente : CMetier
    {
        /// <summary>Saisie d'un ticket dans la journée : permise, ou refusée (négatif).</summary>
        public enum AutoriseSaisie
        {
            Autorise = 0,
            JourneeCloturee = -1,
            DateHorsLimite = -2
        }

        /// <summary>Magasin de la journée : prix saisis hors taxe, pays (règles du Canada et de l'Algérie).</summary>
        public class MetierMagasin
        {
            public readonly long No_Magasin;
            public readonly string Code;
            public readonly string Nom;
            private readonly bool _EnPvht;
            private readonly string _Pays;

            public MetierMagasin(long No_Magasin, string Code, string Nom, bool EnPvht, string Pays)
            {
                this.No_Magasin = No_Magasin;
                this.Code = Code;
                this.Nom = Nom;
                _EnPvht = EnPvht;
                _Pays = (Pays ?? "").Trim().ToUpper();
            }

            public bool GetMagasinEnPvht() { return _EnPvht; }
            public bool IsCanada() { return _Pays == "CA"; }
            public bool IsAlgerie() { return _Pays == "DZ"; }
        }

        /// <summary>Une monnaie et sa parité (valeur d'une unité dans la monnaie de référence).</summary>
        public class Parite
        {
            public readonly long No_Monnaies;
            public readonly decimal Taux;
            public readonly string Symbole;
            public readonly string Libelle;

            public Parite(long No_Monnaies, decimal Taux, string Symbole, string Libelle)
            {
                this.No_Monnaies = No_Monnaies;
                this.Taux = Taux == 0 ? 1 : Taux;
                this.Symbole = Symbole ?? "";
                this.Libelle = Libelle ?? "";
            }

            public long GetPariteNoMonnaies() { return No_Monnaies; }

            /// <summary>Le montant de cette monnaie dans l'autre, arrondi.</summary>
            public decimal ToConvert(decimal Montant, Parite Vers, int TailleDecimal)
            {
                return Math.Round(Montant * Taux / Vers.Taux, TailleDecimal, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>Taux d'un groupe de taxes (multiplicateurs : 1,2 pour 20 %) et son code de TVA (1 pour A...).</summary>
        private class GroupeTaxe
        {
            public decimal Taxe1, Taxe1_1, Taxe1_2, Taxe2;
            public int CodeTva;
        }

        /// <summary>Un mode de règlement de la journée (reglement et sa révision rev_reglement).</summary>
        public class Reglement
        {
            public readonly TClassTable _Reglement;

            public Reglement(TClassTable Reglement)
            {
                _Reglement = Reglement;
            }

            public ComportementReglement ComportementReglement
            {
                get { return (ComportementReglement)((int?)_Reglement.GetTable("rev_reglement")["flag"] ?? (int?)_Reglement["flag"] ?? 0); }
            }

            public ComportementReglement TypeReglement
            {
                get { return ComportementReglement & ComportementReglement.Criteres; }
            }

            public string Type_Reg
            {
                get { return (string)_Reglement["type_reg"]; }
            }
        }

        /// <summary>Services vendus en caisse : les critères-modèles des modèles de type service.</summary>
        public class GestionTicketService
        {
            private readonly Dictionary<long, MetierTicketService> _Services;

            public GestionTicketService(Dictionary<long, MetierTicketService> Services)
            {
                _Services = Services;
            }

            public bool IsService(long No_CritMod) { return _Services.ContainsKey(No_CritMod); }

            public MetierTicketService GetMetierTicketService(long No_CritMod)
            {
                MetierTicketService service;
                return _Services.TryGetValue(No_CritMod, out service) ? service : null;
            }
        }

        private class Ref_EntVte : TRefTable
        {
            public Ref_EntVte()
                : base("entvte")
            {
                EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    e.Parent.SetLecture("cloture", false);
                    e.Parent.SetLecture("findejournee", false);
                    e.Parent.SetLecture("modeecole", false);
                };
            }
        }

        internal TClassTable _EntVte;
        internal IParamsValues _ParamsValues;
        internal MetierMagasin _MetierMagasin;
        internal IFid _IFid;
        internal PromoNF525 _Promo;
        internal FilterComponent filterRB;
        internal MetierParamChAuto _MetierParamCHAuto;
        internal GestionTicketService _MetierTicketServiceGestionVente;
        internal Dictionary<long, MetierCPParam> _DicParam = new Dictionary<long, MetierCPParam>();
        internal Dictionary<long, MetierCPParam> _DicCritModParam = new Dictionary<long, MetierCPParam>();
        internal Dictionary<long, MetierTypeCarteClient> _DicCritModTypeCarteClient = new Dictionary<long, MetierTypeCarteClient>();
        internal Dictionary<long, MetierDebit.Vendeur> _DicVendeur = new Dictionary<long, MetierDebit.Vendeur>();
        internal Dictionary<long, Parite> DicParite = new Dictionary<long, Parite>();
        internal Parite MonnaiesMagasin;
        internal Parite MonnaiesSDMagasin;
        private Dictionary<long, GroupeTaxe> _Taxes = new Dictionary<long, GroupeTaxe>();
        private List<Reglement> _Reglements = new List<Reglement>();
        private readonly List<MetierDebit> _DebitsEnPause = new List<MetierDebit>();
        private static long _NumeroTmp;

        /// <summary>Vente saisie hors de la journée du jour (rattrapage, import).</summary>
        public bool VteExterieur;
        /// <summary>Tickets importés : ni traitements automatiques ni contrôle de déséquilibre bloquant.</summary>
        public bool Importation;
        /// <summary>Tickets repris (récupération) : ni audit d'article offert ni journal de vente.</summary>
        public bool Recuperation;
        /// <summary>La sauvegarde d'un ticket met à jour sa carte client.</summary>
        public bool MajCarte = true;
        /// <summary>Les ventes ne diminuent pas le stock.</summary>
        public bool StockFixe;

        public MetierJourneeVente()
        {
        }

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _EntVte = new TClassTable(Parent, new Ref_EntVte(), ContexteCMetier);
            return new TClassTable[] { _EntVte };
        }

        #region Chargement

        /// <summary>Lit la journée et tout ce que ses tickets lisent d'elle.</summary>
        private void _Charger(ContexteMetier ContexteMetier, long No_EntVte, bool VteExterieur, bool Importation)
        {
            Load(ContexteMetier, new ChampWhere("entvte", "entvte.no_entvte = " + No_EntVte));
            this.VteExterieur = VteExterieur;
            this.Importation = Importation;
            _Preparer(ContexteMetier);
        }

        private void _Preparer(ContexteMetier ContexteMetier)
        {
            _ParamsValues = ContexteMetier.UserParams;
            long magasin = GetEntVteNoMagasin();
            ContexteMetier.SqlForEach("SELECT COALESCE(code_magasin::text, ''), COALESCE(libelle, ''), COALESCE(enpvht, false), COALESCE(pays, ''), no_monnaies, no_double_monnaie FROM magasin WHERE no_magasin = {0}", r =>
            {
                _MetierMagasin = new MetierMagasin(magasin, r.GetString(0), r.GetString(1), r.GetBoolean(2), r.GetString(3));
                _EntVte["no_monnaies"] = r.IsDBNull(4) ? (long?)null : r.GetInt64(4);
                _EntVte["no_double_monnaie"] = r.IsDBNull(5) ? (long?)null : r.GetInt64(5);
            }, magasin);
            if (_MetierMagasin == null)
                throw new LException("Le magasin {0} est introuvable", magasin);

            ContexteMetier.SqlForEach("SELECT no_monnaies, COALESCE(parite, 1), COALESCE(symbole, ''), COALESCE(libelle, '') FROM monnaies", r =>
            {
                DicParite[r.GetInt64(0)] = new Parite(r.GetInt64(0), r.GetDecimal(1), r.GetString(2), r.GetString(3));
            });
            long? noMonnaies = GetNoMonnaies();
            MonnaiesMagasin = noMonnaies != null && DicParite.ContainsKey(noMonnaies.Value) ? DicParite[noMonnaies.Value] : new Parite(noMonnaies ?? 0, 1, "€", "Euro");
            long? second = GetSecondNoMonnaies();
            MonnaiesSDMagasin = second != null && DicParite.ContainsKey(second.Value) ? DicParite[second.Value] : null;

            ContexteMetier.SqlForEach("SELECT no_groupe_taxe, taxe1, COALESCE(taxe1_1, taxe1), COALESCE(taxe1_2, 1), COALESCE(taxe2, 1), COALESCE(code_tva, 1) FROM groupe_taxe WHERE quarantaine = 0", r =>
            {
                _Taxes[r.GetInt64(0)] = new GroupeTaxe { Taxe1 = r.GetDecimal(1), Taxe1_1 = r.GetDecimal(2), Taxe1_2 = r.GetDecimal(3), Taxe2 = r.GetDecimal(4), CodeTva = r.GetInt32(5) };
            });

            _Reglements = new List<Reglement>();
            foreach (long no in ContexteMetier.SqlList<long>("SELECT no_reglement FROM reglement WHERE quarantaine = 0 ORDER BY no_reglement"))
            {
                TClassTable reglement = new TClassTable(new MetierDebit.Ref_Reglement(TypeRW.Read), _ContexteCMetier);
                reglement.Read(ContexteMetier, new ChampWhere("reglement", "reglement.no_reglement = " + no));
                _Reglements.Add(new Reglement(reglement));
            }

            foreach (MetierCPParam param in MetierCPParam.Load(ContexteMetier, "true"))
            {
                _DicParam[param.No_CP_Param] = param;
                if (param.No_CritMod != 0)
                    _DicCritModParam[param.No_CritMod] = param;
            }
            foreach (KeyValuePair<long, long> lien in ContexteMetier.SqlMap<long, long>("SELECT no_critmod, no_typecarte FROM typecarte WHERE no_critmod IS NOT NULL AND quarantaine = 0"))
                _DicCritModTypeCarteClient[lien.Key] = MetierTypeCarteClient.Load(ContexteMetier, lien.Value);

            string chAuto = ContexteMetier.SqlGet<string>("SELECT optionchauto FROM paramchauto WHERE quarantaine = 0 AND (no_magasin = {0} OR no_magasin IS NULL) ORDER BY no_magasin NULLS LAST LIMIT 1", magasin);
            _MetierParamCHAuto = string.IsNullOrEmpty(chAuto) ? null : new MetierParamChAuto((TOptionChAuto)TemplateObjet.Serialization.XmlSerialiseurs.Pour(typeof(TOptionChAuto)).Deserialize(new System.IO.StringReader(chAuto)));

            Dictionary<long, MetierTicketService> services = new Dictionary<long, MetierTicketService>();
            ContexteMetier.SqlForEach("SELECT c.no_critmod, COALESCE(m.libelle, '') FROM critmod AS c LEFT JOIN modele AS m USING(no_modele) WHERE (COALESCE(m.flag, 0) & {0}) = {1} AND c.quarantaine = 0", r =>
            {
                services[r.GetInt64(0)] = new MetierTicketService(r.GetInt64(0), r.GetString(1));
            }, (int)TypeModeles.Masque, (int)TypeModeles.Service);
            _MetierTicketServiceGestionVente = new GestionTicketService(services);

            string filtreRB = _ParamsValues.GetString("ParamsFiltreRB");
            filterRB = string.IsNullOrEmpty(filtreRB) ? null : ContexteMetier.CreateFilter(filtreRB);

            _Promo = new PromoNF525(this, _ParamsValues.XmlFilter);
            _Promo.Load(ContexteMetier);
        }

        /// <summary>La journée du ticket donné.</summary>
        public static MetierJourneeVente LoadLigVte(ContexteMetier ContexteMetier, long No_LigVte, bool VteExterieur, bool Importation = true)
        {
            long? entvte = ContexteMetier.SqlGet<long?>("SELECT no_entvte FROM ligvte WHERE no_ligvte = {0}", No_LigVte);
            if (entvte == null)
                throw new LException("Le ticket {0} est introuvable", No_LigVte);
            return LoadEntVte(ContexteMetier, entvte.Value, VteExterieur, Importation, false);
        }

        public static MetierJourneeVente LoadEntVte(ContexteMetier ContexteMetier, long No_EntVte, bool VteExterieur, bool Importation, bool Recuperation)
        {
            MetierJourneeVente journee = new MetierJourneeVente();
            journee.Recuperation = Recuperation;
            journee._Charger(ContexteMetier, No_EntVte, VteExterieur, Importation);
            return journee;
        }

        /// <summary>
        /// La journée du magasin et de la caisse à cette date ; une journée nouvelle si elle n'existe pas et
        /// qu'autocreate est posé (enregistrée si sauvegarde l'est), sinon null.
        /// </summary>
        public static MetierJourneeVente AutoCreateVente(ContexteMetier ContexteMetier, DateTime DateVte, long No_Magasin, short Caisse, bool autocreate, bool sauvegarde = false)
        {
            long? existante = ContexteMetier.SqlGet<long?>("SELECT no_entvte FROM entvte WHERE date_vte = {0} AND no_magasin = {1} AND caisse = {2} AND quarantaine = 0 ORDER BY no_entvte LIMIT 1",
                DateVte.Date, No_Magasin, Caisse.ToString(CultureInfo.InvariantCulture));
            bool exterieur = DateVte.Date != DateTime.Now.Date;
            if (existante != null)
                return LoadEntVte(ContexteMetier, existante.Value, exterieur, false, false);
            if (!autocreate)
                return null;
            MetierJourneeVente journee = new MetierJourneeVente();
            journee._EntVte["date_vte"] = DateVte.Date;
            journee._EntVte["no_magasin"] = No_Magasin;
            journee._EntVte["caisse"] = Caisse.ToString(CultureInfo.InvariantCulture);
            journee._EntVte["datecreate"] = DateTime.Now.Date;
            journee._EntVte["ouverture"] = DateTime.Now;
            journee._EntVte["modeecole"] = ContexteMetier.ModeEcoleCaisse;
            journee.VteExterieur = exterieur;
            journee._Preparer(ContexteMetier);
            if (sauvegarde)
                journee.Sauvegarde(ContexteMetier, true);
            return journee;
        }

        public override void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            base.Sauvegarde(ContexteMetier, Reload);
        }

        #endregion

        #region Tickets

        /// <summary>Un ticket nouveau de la journée, au nom du caissier donné.</summary>
        public MetierDebit CreateDebit(ContexteMetier ContexteMetier, long No_Vendeur, bool Importation)
        {
            if (Importation)
                this.Importation = true;
            MetierDebit debit = new MetierDebit(this);
            _LierDebit(ContexteMetier, debit);
            debit.SetCaissier(ContexteMetier, No_Vendeur);
            return debit;
        }

        private void _LierDebit(ContexteMetier ContexteMetier, MetierDebit Debit)
        {
            Debit.NumeroTmp = System.Threading.Interlocked.Increment(ref _NumeroTmp);
            if (GetEntVteNoEntVte() != null)
                Debit._LigVte["no_entvte"] = GetEntVteNoEntVte();
            else
                Debit._LigVte.SetMagicField("no_entvte", _EntVte.GetMagicField("no_entvte"));
            Debit._LigVte["exterieur"] = VteExterieur;
            Debit._LigVte["modeecole"] = ContexteMetier.ModeEcoleCaisse;
            Debit.SetNomLogiciel("");
            _Promo?.SetDebit(Debit);
        }

        /// <summary>Le ticket donné, lu dans cette journée (sans numéro s'il est d'une autre journée).</summary>
        public MetierDebit LoadAnnulationDebit(ContexteMetier ContexteMetier, long No_LigVte)
        {
            MetierDebit debit = new MetierDebit(this);
            debit.Load(ContexteMetier, new ChampWhere("ligvte", string.Format("ligvte.no_ligvte = {0} AND ligvte.no_entvte = {1}", No_LigVte, GetEntVteNoEntVte() ?? 0)));
            _Promo?.SetDebit(debit);
            return debit;
        }

        /// <summary>Copie, dans cette journée, d'un ticket d'une autre journée.</summary>
        public MetierDebit CreateCloneDebit(ContexteMetier ContexteMetier, MetierDebit Debit)
        {
            Debit.CloneNew();
            Debit.MetierJourneeVente = this;
            _LierDebit(ContexteMetier, Debit);
            return Debit;
        }

        /// <summary>Met un ticket en attente (il est repris plus tard dans la journée).</summary>
        public void DebitPause(MetierDebit Debit)
        {
            if (!_DebitsEnPause.Contains(Debit))
                _DebitsEnPause.Add(Debit);
            Debit.SetMemAttente(true);
        }

        public List<MetierDebit> DebitsEnPause
        {
            get { return _DebitsEnPause; }
        }

        /// <summary>Saisie permise sauf journée clôturée ou antérieure à la date limite de l'utilisateur.</summary>
        public AutoriseSaisie IsAutoriseSaisie(ContexteMetier ContexteMetier)
        {
            if (IsFinDeJournee)
                return AutoriseSaisie.JourneeCloturee;
            if (GetEntVteDateVte() < ContexteMetier.UserParams.LimitDate.Date)
                return AutoriseSaisie.DateHorsLimite;
            return AutoriseSaisie.Autorise;
        }

        #endregion

        #region Clôture

        /// <summary>
        /// Clôture la journée : 0 fait, 1 des tickets sont en attente, 2 déjà clôturée, 3 journée non enregistrée.
        /// </summary>
        public int Cloture(ContexteMetier ContexteMetier)
        {
            if (GetEntVteNoEntVte() == null)
                return 3;
            if (IsFinDeJournee)
                return 2;
            if (ContexteMetier.SqlGet<long>("SELECT count(*) FROM ligvte WHERE no_entvte = {0} AND (flag & 1) <> 0 AND quarantaine = 0", GetEntVteNoEntVte()) > 0)
                return 1;
            _EntVte["cloture"] = true;
            _EntVte["findejournee"] = true;
            _EntVte["heurecloture"] = DateTime.Now;
            Sauvegarde(ContexteMetier, true);
            return 0;
        }

        public static string DescriptionErreurCloture(int Code)
        {
            switch (Code)
            {
                case 1: return LoadResources.LoadPack.Translate("Des tickets sont en attente");
                case 2: return LoadResources.LoadPack.Translate("La journée est déjà clôturée");
                case 3: return LoadResources.LoadPack.Translate("La journée n'est pas enregistrée");
                default: return Code.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Le contrôle de la remise en banque à l'aveugle de la journée : un montant à compter par mode de règlement.</summary>
        public MetierRBAvengle LoadRBAvengle(ContexteMetier ContexteMetier)
        {
            MetierRBAvengle rb = new MetierRBAvengle();
            rb.LoadRBAvengle(ContexteMetier, this);
            return rb;
        }

        #endregion

        #region Journée

        public DateTime? DateVte
        {
            get { return (DateTime?)_EntVte["date_vte"]; }
        }

        public DateTime GetEntVteDateVte() { return (DateTime)_EntVte["date_vte"]; }
        public long GetEntVteNoMagasin() { return (long)_EntVte["no_magasin"]; }
        public long? GetEntVteNoEntVte() { return (long?)_EntVte["no_entvte"]; }
        public DateTime? GetEntVteOuverture() { return (DateTime?)_EntVte["ouverture"]; }
        public int GetEntVteCaisse() { return Convert.ToInt32(_EntVte["caisse"] ?? "0", CultureInfo.InvariantCulture); }
        public bool IsFinDeJournee { get { return (bool?)_EntVte["findejournee"] ?? false; } }
        public string GetCodeMagasin() { return _MetierMagasin.Code; }
        public string GetNomMagasin() { return _MetierMagasin.Nom; }

        /// <summary>La journée pour les journaux : magasin, caisse et date.</summary>
        public string GetUMsgLogEntVte()
        {
            return LoadResources.LoadPack.StringFormat("magasin {0} caisse {1} du {2:d}", GetCodeMagasin(), GetEntVteCaisse(), GetEntVteDateVte());
        }

        public IParamsValues UserParams { get { return _ParamsValues; } }

        #endregion

        #region Monnaies

        public long? GetNoMonnaies() { return (long?)_EntVte["no_monnaies"]; }
        public long? GetSecondNoMonnaies() { return (long?)_EntVte["no_double_monnaie"]; }

        public string GetSymboleMonnaire(object No_Monnaies = null)
        {
            Parite parite;
            if (No_Monnaies != null && DicParite.TryGetValue(Convert.ToInt64(No_Monnaies), out parite))
                return parite.Symbole;
            return MonnaiesMagasin.Symbole;
        }

        public string GetSecondeNomMonnaire()
        {
            return MonnaiesSDMagasin?.Libelle ?? "";
        }

        /// <summary>Format des montants : la culture courante avec le symbole de la monnaie (celle du magasin par défaut).</summary>
        public NumberFormatInfo GetNumberFormatInfo(long? No_Monnaies = null)
        {
            NumberFormatInfo format = (NumberFormatInfo)LoadResources.LoadPack.CurrentCulture.NumberFormat.Clone();
            format.CurrencySymbol = GetSymboleMonnaire(No_Monnaies);
            format.CurrencyDecimalDigits = _ParamsValues.LocalComportement.TailleDecimal;
            return format;
        }

        #endregion

        #region Taxes, arrondis, règlements

        private GroupeTaxe _Taxe(long No_Groupe_Taxe)
        {
            GroupeTaxe taxe;
            if (_Taxes.TryGetValue(No_Groupe_Taxe, out taxe))
                return taxe;
            throw new LException("Le groupe de taxes {0} est introuvable", No_Groupe_Taxe);
        }

        public decimal GetTaxe(long No_Groupe_Taxe) { return _Taxe(No_Groupe_Taxe).Taxe1; }
        public decimal GetTaxe1(long No_Groupe_Taxe) { return _Taxe(No_Groupe_Taxe).Taxe1_1; }
        public decimal GetTaxe1_2(long No_Groupe_Taxe) { return _Taxe(No_Groupe_Taxe).Taxe1_2; }
        public decimal GetTaxe2(long No_Groupe_Taxe) { return _Taxe(No_Groupe_Taxe).Taxe2; }
        public int GetCodeTva(long No_Groupe_Taxe) { return _Taxe(No_Groupe_Taxe).CodeTva; }

        /// <summary>Le groupe de taxes au plus fort taux (TVA anticipée des bons vendus).</summary>
        public long MaxNoTVA
        {
            get { return _Taxes.OrderByDescending(t => t.Value.Taxe1).First().Key; }
        }

        public Arrondi GetArrondiRemise() { return _ParamsValues.LocalComportement.OptionVente.ArrondiRemise; }
        public Arrondi GetArrondiSolde() { return _ParamsValues.LocalComportement.OptionVente.ArrondiSolde; }

        public Reglement GetReglement(long No_Reglement)
        {
            return _Reglements.FirstOrDefault(r => (long)r._Reglement["no_reglement"] == No_Reglement);
        }

        /// <summary>Le mode de règlement de ce code (es, ch, cb...), ou null.</summary>
        public TClassTable TGetReglement(string Type_Reg)
        {
            return _Reglements.FirstOrDefault(r => string.Equals(r.Type_Reg?.Trim(), Type_Reg, StringComparison.OrdinalIgnoreCase))?._Reglement;
        }

        /// <summary>Le premier mode de règlement de la famille du comportement qui en a toutes les options, ou null.</summary>
        public TClassTable TGetReglement(ComportementReglement ComportementReglement)
        {
            ComportementReglement options = ComportementReglement & ~ComportementReglement.Criteres & ~ComportementReglement.Valider;
            return _Reglements.FirstOrDefault(r => r.TypeReglement == (ComportementReglement & ComportementReglement.Criteres)
                && (r.ComportementReglement & options) == options)?._Reglement;
        }

        #endregion
    }

    /// <summary>Service vendu sur une ligne de ticket : son critère-modèle et son libellé.</summary>
    public class MetierTicketService
    {
        public readonly long No_CritMod;
        public readonly string Libelle;

        public MetierTicketService(long No_CritMod, string Libelle)
        {
            this.No_CritMod = No_CritMod;
            this.Libelle = Libelle;
        }
    }
}
