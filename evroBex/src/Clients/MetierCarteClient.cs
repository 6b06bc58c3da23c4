/*
 * Carte de fidélité d'un client (table carte, ses codes dans codecarte/code, son membre
 * dans membre) et son type (typecarte : réglages en XML, magasins où il vaut, types des
 * niveaux achetés). La « méta-carte » est le cumul des cartes de la famille du membre
 * (compteurs, validité, points à durée limitée) que la fidélité du ticket lit ; le niveau
 * (carteindex) choisit le type appliqué parmi ceux des niveaux achetés.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepMetier;
using TemplateObjet;

namespace ralrifen_Clients
{
    public class MetierCarteClient : CMetier
    {
        /// <summary>Un code de la carte.</summary>
        public class CodeCarte
        {
            public string Code;
        }

        /// <summary>Cadeau de fidélité : un article (code ou critère-modèle et taille), un montant ou un pourcentage (chèque s'il est émis en bon).</summary>
        [Serializable]
        public class InfoCadeaux
        {
            public string Libelle;
            public string code_barre;
            public long? No_CritMod;
            public long? No_LibTaille;
            public decimal? Montant;
            public decimal? Pourcentage;
            public bool PlusCher;
            public decimal Seuil;
            /// <summary>Points que coûte le cadeau (-1 : aucun).</summary>
            public int Point;
            public bool cheque;
        }

        private class Ref_Carte : TRefTable
        {
            public Ref_Carte(TypeRW TypeRW)
                : base("carte", TypeRW)
            {
                EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    new TClassTable(e.Parent, new TRefTable("membre", TypeRW.Read));
                };
            }
        }

        private TClassTable _Carte;
        private int? _CarteIndexLu;
        private int? _CarteIndexOld;
        private List<CodeCarte> _Codes = new List<CodeCarte>();
        private List<long> _NoMembres = new List<long>();
        private int _NArticle, _NPassage, _NPoint, _PointFlottant;
        private decimal _Vente, _MontantCadeaux;
        private DateTime? _DateValiditeMeta;

        public MetierTypeCarteClient MetierTypeCarteClientOriginal { get; private set; }

        /// <summary>Le type appliqué : celui du niveau acheté (carteindex) s'il en a un, sinon celui de la carte.</summary>
        public MetierTypeCarteClient MetierTypeCarteClient
        {
            get { return MetierTypeCarteClientOriginal?.Niveau(CarteIndex) ?? MetierTypeCarteClientOriginal; }
        }

        public List<InfoCadeaux> Cadeaux = new List<InfoCadeaux>();

        /// <summary>La vente achète un niveau de carte.</summary>
        public bool Achat { get; set; }

        /// <summary>La période de la carte est finie à la date de vente : ses compteurs repartent de zéro.</summary>
        public bool Reset { get; private set; }

        public MetierCarteClient()
        {
        }

        /// <summary>La carte portée par cette ligne (carte d'un ticket).</summary>
        public MetierCarteClient(ContexteMetier ContexteMetier, TClassTable CarteClient)
        {
            _Carte = CarteClient;
            SetRacines(CarteClient);
        }

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Carte = new TClassTable(Parent, new Ref_Carte(TypeRW.RW), ContexteCMetier);
            return new TClassTable[] { _Carte };
        }

        public static TRefTable GetRefCarte(TypeRW TypeRW)
        {
            return new Ref_Carte(TypeRW);
        }

        /// <summary>Lit le type de la carte, ses codes et le membre ; le niveau lu devient celui à restaurer.</summary>
        protected void CompleteLoad(ContexteMetier ContexteMetier)
        {
            if (_Carte["no_membre"] != null && _Carte.GetTable("membre")["no_membre"] == null)
                _Carte.GetTable("membre").Read(ContexteMetier, new ChampWhere("membre", "membre.no_membre = " + (long)_Carte["no_membre"]));
            if (_Carte["no_typecarte"] != null)
                MetierTypeCarteClientOriginal = MetierTypeCarteClient.Load(ContexteMetier, (long)_Carte["no_typecarte"]);
            _Codes = ContexteMetier.SqlList<string>("SELECT c.code FROM codecarte AS cc LEFT JOIN code AS c USING(no_code) WHERE cc.no_carte = {0} AND cc.quarantaine = 0 ORDER BY cc.no_codecarte", GetCarteNoCarte())
                .Select(c => new CodeCarte { Code = c }).ToList();
            _CarteIndexLu = (int?)_Carte["carteindex"] ?? 0;
            _CarteIndexOld = _CarteIndexLu;
        }

        private static MetierCarteClient _Charger(ContexteMetier ContexteMetier, long No_Carte)
        {
            MetierCarteClient carte = new MetierCarteClient();
            carte.Load(ContexteMetier, new ChampWhere("carte", "carte.no_carte = " + No_Carte));
            carte.CompleteLoad(ContexteMetier);
            return carte;
        }

        public static MetierCarteClient LoadFromCarteClient(ContexteMetier ContexteMetier, long No_Carte)
        {
            return _Charger(ContexteMetier, No_Carte);
        }

        /// <summary>Les cartes (hors quarantaine) d'une famille de clients, d'un membre, d'un code ou d'un e-mail.</summary>
        public static List<MetierCarteClient> LoadFromCarteClient(ContexteMetier ContexteMetier, long? No_FamilleClient = null, long? NoMembre = null, long? No_Carte = null, string Code = null, string Mail = null)
        {
            string condition;
            object valeur;
            if (NoMembre != null)
            {
                condition = "ca.no_membre = {0}";
                valeur = NoMembre.Value;
            }
            else if (No_FamilleClient != null)
            {
                condition = "me.no_familleclient = {0}";
                valeur = No_FamilleClient.Value;
            }
            else if (No_Carte != null)
            {
                condition = "ca.no_carte = {0}";
                valeur = No_Carte.Value;
            }
            else if (Code != null)
            {
                condition = "ca.no_carte IN (SELECT cc.no_carte FROM codecarte AS cc LEFT JOIN code AS c USING(no_code) WHERE c.code = {0})";
                valeur = Code.Trim().ToLower().TrimStart('0');
            }
            else if (Mail != null)
            {
                condition = "lower(me.mail1) = lower({0})";
                valeur = Mail.Trim();
            }
            else
                return new List<MetierCarteClient>();
            return ContexteMetier.SqlList<long>("SELECT ca.no_carte FROM carte AS ca LEFT JOIN membre AS me USING(no_membre) WHERE ca.quarantaine = 0 AND " + condition + " ORDER BY ca.no_carte", valeur)
                .Select(no => _Charger(ContexteMetier, no)).ToList();
        }

        /// <summary>
        /// Range les cartes : valides à la date, valides et du magasin (leur type y vaut), et les autres.
        /// </summary>
        public static void TriDesCartes(ContexteMetier ContexteMetier, List<MetierCarteClient> Cartes, out List<MetierCarteClient> CarteValide, out List<MetierCarteClient> CarteMagasin, out List<MetierCarteClient> AutreCarte, long No_Magasin, DateTime DateVte)
        {
            CarteValide = new List<MetierCarteClient>();
            CarteMagasin = new List<MetierCarteClient>();
            AutreCarte = new List<MetierCarteClient>();
            foreach (MetierCarteClient carte in Cartes)
            {
                if (carte.GetCarteClientDateValidite() == null || carte.GetCarteClientDateValidite() >= DateVte.Date)
                {
                    CarteValide.Add(carte);
                    if (carte.MetierTypeCarteClientOriginal != null && carte.MetierTypeCarteClientOriginal.IsMagasin(No_Magasin))
                        CarteMagasin.Add(carte);
                }
                else
                    AutreCarte.Add(carte);
            }
        }

        /// <summary>
        /// Cumule les cartes de la famille du membre (sinon la carte seule) à la date de vente : compteurs,
        /// fin de validité la plus lointaine, points à durée limitée encore valables.
        /// </summary>
        public void LoadMetaCarte(ContexteMetier ContexteMetier, DateTime DateVte)
        {
            long? membre = GetCarteClientNoMembre();
            _NoMembres = membre == null ? new List<long>() : ContexteMetier.SqlList<long>(
                "SELECT m.no_membre FROM membre AS m WHERE m.no_membre = {0} OR (m.no_familleclient IS NOT NULL AND m.no_familleclient = (SELECT no_familleclient FROM membre WHERE no_membre = {0}))", membre.Value);
            string cartes = membre == null ? "ca.no_carte = {0}" : "ca.no_membre IN (" + StringSQL.GenerationIN(_NoMembres) + ")";
            ContexteMetier.SqlForEach("SELECT COALESCE(sum(n_article), 0), COALESCE(sum(n_passage), 0), COALESCE(sum(n_point), 0), COALESCE(sum(vente), 0), COALESCE(sum(montant_cadeaux), 0), max(date_validite) FROM carte AS ca WHERE ca.quarantaine = 0 AND " + cartes, r =>
            {
                _NArticle = r.GetInt32(0);
                _NPassage = r.GetInt32(1);
                _NPoint = r.GetInt32(2);
                _Vente = r.GetDecimal(3);
                _MontantCadeaux = r.GetDecimal(4);
                _DateValiditeMeta = r.IsDBNull(5) ? (DateTime?)null : r.GetDateTime(5);
            }, GetCarteNoCarte());
            int mois = MetierTypeCarteClient?.GetOptionPoint()?.NMoisPointFlottant ?? 0;
            _PointFlottant = ContexteMetier.SqlGet<int>("SELECT COALESCE(sum(p.point - p.pointconso), 0) FROM cartepointflottant AS p LEFT JOIN carte AS ca USING(no_carte) WHERE p.quarantaine = 0 AND " + cartes
                + " AND ({1} = 0 OR p.datecreation + ({1} || ' month')::interval >= {2})", GetCarteNoCarte(), mois, DateVte.Date);
        }

        /// <summary>La carte vaut dans ce magasin : le niveau de sa période est à jour pour la date de vente (Reset si elle est finie).</summary>
        public bool MiseAJourDate(long No_Magasin, DateTime DateVte)
        {
            if (MetierTypeCarteClient == null || !MetierTypeCarteClient.IsMagasin(No_Magasin))
                return false;
            Reset = GetMetaCarteDateValidite() != null && GetMetaCarteDateValidite() < DateVte.Date;
            return true;
        }

        public bool IsCarteValide(long No_Magasin, DateTime DateVte)
        {
            return MetierTypeCarteClientOriginal != null && MetierTypeCarteClientOriginal.IsMagasin(No_Magasin)
                && (GetCarteClientDateValidite() == null || GetCarteClientDateValidite() >= DateVte.Date);
        }

        /// <summary>Nouvelle fin de validité de la carte depuis la date donnée, selon son type (durée en jours).</summary>
        public void CalculDate(long No_Magasin, DateTime Depuis)
        {
            TOptionCarte option = MetierTypeCarteClient?.GetOptionCarte();
            if (option != null && option.NbJour > 0)
            {
                _Carte["date_validite"] = Depuis.Date.AddDays(option.NbJour);
                _DateValiditeMeta = (DateTime)_Carte["date_validite"];
            }
        }

        public int CarteIndex
        {
            get { return (int?)_Carte["carteindex"] ?? 0; }
            set { _Carte["carteindex"] = value; }
        }

        public bool isCarteIndexModif
        {
            get { return CarteIndex != (_CarteIndexLu ?? 0); }
        }

        public void RestaureCarteIndex()
        {
            CarteIndex = _CarteIndexLu ?? 0;
        }

        /// <summary>Le niveau d'avant la vente (la carte reprend l'ancien niveau quand l'achat est rendu).</summary>
        public void RestaureCarteIndexOld()
        {
            CarteIndex = _CarteIndexOld ?? 0;
            _CarteIndexLu = _CarteIndexOld;
        }

        public List<CodeCarte> GetCodes() { return _Codes; }
        public long? GetCarteClientNoCarte() { return (long?)_Carte["no_carte"]; }
        public long GetCarteNoCarte() { return (long)_Carte["no_carte"]; }
        public long? GetCarteClientNoMembre() { return (long?)_Carte["no_membre"]; }
        public DateTime? GetCarteClientDateValidite() { return (DateTime?)_Carte["date_validite"]; }
        /// <summary>Pourcentage de remise de la carte.</summary>
        public decimal GetCarteClientPRemise() { return (decimal?)_Carte["premise"] ?? 0m; }
        public bool IsMembre() { return GetCarteClientNoMembre() != null; }
        public bool IsCadeaux { get { return Cadeaux != null && Cadeaux.Count > 0; } }

        public List<long> GetMetaCartNoMembres() { return _NoMembres; }
        public int GetMetaCarteNArticle() { return _NArticle; }
        public int GetMetaCarteNPassage() { return _NPassage; }
        public int GetMetaCarteNPoint() { return _NPoint; }
        public decimal GetMetaCarteVente() { return _Vente; }
        public decimal GetCarteMetaCarteMontantCadeaux() { return _MontantCadeaux; }
        public DateTime? GetMetaCarteDateValidite() { return _DateValiditeMeta ?? GetCarteClientDateValidite(); }
        public int GetMetaCartePointFlottantRestant(DateTime DateVte) { return _PointFlottant; }

        private string _Membre(string Champ) { return (string)_Carte.GetTable("membre")[Champ] ?? ""; }
        public string GetMembreIdent() { return _Membre("ident"); }
        public string GetMembreNom() { return _Membre("nom"); }
        public string GetMembrePrenom() { return _Membre("prenom"); }
        public string GetMembreAdresse1() { return _Membre("adresse1"); }
        public string GetMembreAdresse2() { return _Membre("adresse2"); }
        public string GetMembreAdresse3() { return _Membre("adresse3"); }
        public string GetMembreCodePostal() { return _Membre("codepostal"); }
        public string GetMembreVille() { return _Membre("ville"); }
        public string GetMembrePays() { return _Membre("pays"); }
        public string GetMembreProvince() { return _Membre("province"); }
        public string GetMembreTel1() { return _Membre("tel1"); }
        public string GetMembreTel2() { return _Membre("tel2"); }
        public string GetMembreMail1() { return _Membre("mail1"); }
        public string GetMembreSexe() { return _Membre("sexe"); }
        public bool GetMembreOkMail() { return (bool?)_Carte.GetTable("membre")["okmail"] ?? false; }
        public bool IsMail { get { return GetMembreMail1().Contains("@"); } }
    }
}
