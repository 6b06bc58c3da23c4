/*
 * Bon (table bon, son code dans la table code) : avoir, chèque cadeau, bon de fidélité
 * en montant ou en pourcentage, crédit, bon de retour, bon vendu avec sa TVA anticipée.
 * Un règlement du ticket rend un bon (bonlie, lié à la ligne de règlement) ou en émet un
 * quand le client est remboursé ; la famille du règlement dit quel type de bon il prend
 * ou émet. Un bon neuf reçoit son code (type Bon) à son insertion.
 */
using System;
using System.Collections.Generic;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using TemplateObjet.ParamsControl.TypeParametre;

namespace norteRo.Metier.Vente
{
    public class MetierBon : CMetier
    {
        /// <summary>TVA anticipée d'un bon vendu, par taux.</summary>
        [Serializable]
        public class infoTVA
        {
            public int CodeTva;
            public decimal TauxTVA;
            public decimal MontantTVA;
        }

        private class Ref_Bon : TRefTable
        {
            public Ref_Bon(string Alias, TypeRW TypeRW)
                : base("bon", Alias)
            {
                this.TypeRW = TypeRW;
                EvConstruction += delegate (object sender, TRefTable.EventArgsConstruction e)
                {
                    TClassTable code = new TClassTable(e.Parent, new TRefTable("code", TypeRW));
                    code.SetLecture("type", (int)TTypeDeCode.Bon);
                    code.AddAutoCalcul(new AutoCodeBarres("29<id>______<key>", TTypeDeCode.Bon, TTypeDeCode.Bon));
                    e.Parent.SetLecture("n_retour", 0);
                    e.Parent.SetLecture("flag", 0);
                    e.Parent.SetLecture("seuil", 0m);
                    e.Parent.SetLecture("pluscher", false);
                };
            }
        }

        /// <summary>Familles de règlement qui prennent un bon et le type de ce bon.</summary>
        private static readonly Dictionary<ComportementReglement, TType_Bon> _Retours = new Dictionary<ComportementReglement, TType_Bon>
        {
            { ComportementReglement.Avoir, TType_Bon.AVOIR },
            { ComportementReglement.Cadeau, TType_Bon.Cadeau },
            { ComportementReglement.RemiseBonretour, TType_Bon.FIDELITE },
            { ComportementReglement.Credit, TType_Bon.Credit },
            { ComportementReglement.Retourabon, TType_Bon.Rbe },
            { ComportementReglement.BonAchat, TType_Bon.VENTE }
        };

        /// <summary>Familles de règlement qui émettent un bon quand le client est remboursé.</summary>
        private static readonly ComportementReglement[] _Emissions =
        {
            ComportementReglement.Avoir, ComportementReglement.Credit, ComportementReglement.Retourabon, ComportementReglement.BonAchat
        };

        private TClassTable _Bon;

        public List<infoTVA> list_info_tva;

        public MetierBon()
        {
        }

        private MetierBon(TClassTable Bon)
        {
            _Bon = Bon;
            SetRacines(Bon);
        }

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Bon = new TClassTable(Parent, new Ref_Bon("bon", TypeRW.RW), ContexteCMetier);
            return new TClassTable[] { _Bon };
        }

        /// <summary>Accroche la table bon (sous cet alias) à la ligne donnée.</summary>
        public static void AddRefBon(TClassTable Parent, string Alias, TypeRW TypeRW)
        {
            new TClassTable(Parent, new Ref_Bon(Alias, TypeRW));
        }

        /// <summary>Le bon porté par cette ligne (bonlie d'un règlement).</summary>
        public static MetierBon CreateBon(TClassTable Bon)
        {
            return new MetierBon(Bon);
        }

        public static MetierBon LoadFromBon(ContexteMetier ContexteMetier, long No_Bon)
        {
            MetierBon bon = new MetierBon();
            bon.Load(ContexteMetier, new ChampWhere("bon", "bon.no_bon = " + No_Bon));
            return bon;
        }

        public static TType_Bon? GetTypeBonRetour(ComportementReglement ComportementReglement)
        {
            TType_Bon type;
            return _Retours.TryGetValue(ComportementReglement & ComportementReglement.Criteres, out type) ? type : (TType_Bon?)null;
        }

        public static TType_Bon? GetTypeBonEmission(ComportementReglement ComportementReglement)
        {
            ComportementReglement famille = ComportementReglement & ComportementReglement.Criteres;
            return Array.IndexOf(_Emissions, famille) >= 0 ? _Retours[famille] : (TType_Bon?)null;
        }

        /// <summary>La famille de règlement qui prend ce bon.</summary>
        public ComportementReglement GetTypeReglementBon()
        {
            foreach (KeyValuePair<ComportementReglement, TType_Bon> kv in _Retours)
                if (kv.Value == GetBonTypeBon())
                    return kv.Key;
            return ComportementReglement.Avoir;
        }

        public long? GetBonNoBon() { return (long?)_Bon["no_bon"]; }
        public string GetBonCode() { return (string)_Bon.GetTable("code")["code"]; }
        public TType_Bon GetBonTypeBon() { return _Bon["type_bon"] == null ? 0 : (TType_Bon)(int)_Bon["type_bon"]; }
        public DateTime GetBonDateEmis() { return (DateTime)_Bon["date_emis"]; }
        public DateTime? GetBonDateValidite() { return (DateTime?)_Bon["date_validite"]; }
        public decimal GetBonMontant() { return (decimal?)_Bon["montant"] ?? 0m; }
        public decimal? GetBonP100() { return (decimal?)_Bon["pourcentage"]; }
        public bool GetBonPlusCher() { return (bool?)_Bon["pluscher"] ?? false; }
        public decimal GetSeuil() { return (decimal?)_Bon["seuil"] ?? 0m; }
        public int GetBonFlag() { return (int?)_Bon["flag"] ?? 0; }
        public int GetBonNRetour() { return (int?)_Bon["n_retour"] ?? 0; }
        public long? GetBonNoMembre() { return (long?)_Bon["no_membre"]; }
        public long GetBonNoMonnaies() { return (long)_Bon["no_monnaies"]; }
        public long? GetBonNoModReg() { return (long?)_Bon["no_modreg"]; }
        public long? GetBonNoSiEntCdeCli() { return (long?)_Bon["no_si_entcdecli"]; }
        public TypeQuarantaine GetBonQuarantaine() { return (TypeQuarantaine)((int?)_Bon["quarantaine"] ?? 0); }
        public bool IsPourcentage() { return GetBonP100() != null; }
        /// <summary>Bon de fidélité (remise).</summary>
        public bool IsRF() { return GetBonTypeBon() == TType_Bon.FIDELITE; }

        public int TypeRb
        {
            get { return (int?)_Bon["typerb"] ?? 0; }
            set { _Bon["typerb"] = value; }
        }

        public void SetBonTypeBon(ContexteMetier ContexteMetier, TType_Bon TypeBon) { _Bon["type_bon"] = (int)TypeBon; }

        /// <summary>Le type du bon qu'émet la famille de règlement donnée.</summary>
        public void SetBonTypeBon(ContexteMetier ContexteMetier, ComportementReglement ComportementReglement)
        {
            SetBonTypeBon(ContexteMetier, GetTypeBonEmission(ComportementReglement) ?? TType_Bon.AVOIR);
        }

        public void SetBonDateEmis(ContexteMetier ContexteMetier, DateTime DateEmis) { _Bon["date_emis"] = DateEmis.Date; }
        public void SetBonDateValidite(DateTime? DateValidite) { _Bon["date_validite"] = DateValidite; }
        public void SetBonMontant(decimal Montant) { _Bon["montant"] = Montant; }
        public void SetBonP100(decimal P100) { _Bon["pourcentage"] = P100; }
        public void SetBonPourcentage(decimal Pourcentage) { SetBonP100(Pourcentage); }
        public void SetBonPlusCher(bool PlusCher) { _Bon["pluscher"] = PlusCher; }
        public void SetSeuil(decimal Seuil) { _Bon["seuil"] = Seuil; }
        public void SetBonFlag(int Flag) { _Bon["flag"] = Flag; }
        public void SetBonLibelle(string Libelle) { _Bon["libelle"] = Libelle; }
        public void SetBonNoMembre(long? No_Membre) { _Bon["no_membre"] = No_Membre; }
        public void SetBonNoMonnaies(long? No_Monnaies) { _Bon["no_monnaies"] = No_Monnaies; }
        public void SetBonNoSiEntCdeCli(long? No_SiEntCdeCli) { _Bon["no_si_entcdecli"] = No_SiEntCdeCli; }
        public void SetBonNoSiEntCdeCli(MagicField No_SiEntCdeCli) { _Bon.SetMagicField("no_si_entcdecli", No_SiEntCdeCli); }

        /// <summary>Le ticket qui émet le bon (nouveau : son champ magique).</summary>
        public void SetBonNoLigVte(MagicField No_LigVte)
        {
            if (No_LigVte.IsRef())
                _Bon.SetMagicField("no_ligvte", No_LigVte);
            else
                _Bon["no_ligvte"] = Convert.ToInt64(No_LigVte.Value);
        }

        /// <summary>Montant du bon appliqué à une base : le pourcentage de la base arrondi, sinon son montant.</summary>
        public decimal GetBonMontant(decimal Base, Arrondi Arrondi, int TailleDecimal)
        {
            if (IsPourcentage())
                return Arrondi.Round(Base * GetBonP100().Value / 100m, TailleDecimal);
            return GetBonMontant();
        }

        /// <summary>
        /// Ce que le bon paie sur un reste à payer : rien sous le seuil, le pourcentage de la base, ou son
        /// montant sans dépasser le reste (un chèque cadeau non sécable paie tout son montant) ; le reste diminue d'autant.
        /// </summary>
        public decimal GetMontant(decimal Base, ref decimal Reste, decimal Total, Arrondi Arrondi, int TailleDecimal, bool NonSecable, decimal Seuil)
        {
            if (Total < Seuil || Reste <= 0)
                return 0m;
            decimal montant = GetBonMontant(Base, Arrondi, TailleDecimal);
            if (!(NonSecable && GetBonTypeBon() == TType_Bon.Cadeau))
                montant = Math.Min(montant, Reste);
            Reste -= montant;
            return montant;
        }

        public List<infoTVA> GetListTVA()
        {
            return list_info_tva ?? (_Bon["infotva"] != null ? SerializableXml<ListeTVA>.LoadFromXML((string)_Bon["infotva"]).Taux : new List<infoTVA>());
        }

        /// <summary>Ajoute la TVA anticipée d'un bon vendu : montant × taux / (1 + taux), gardée avec le bon.</summary>
        public decimal addTVA(int CodeTva, decimal TauxTVA, decimal Montant, IParamsValues Params)
        {
            decimal tva = Math.Round(Montant * TauxTVA / (1 + TauxTVA), Params.LocalComportement.TailleDecimal);
            list_info_tva = GetListTVA();
            list_info_tva.Add(new infoTVA { CodeTva = CodeTva, TauxTVA = TauxTVA, MontantTVA = tva });
            _Bon["infotva"] = new ListeTVA { Taux = list_info_tva }.ToXml();
            return tva;
        }

        /// <summary>TVA anticipée gardée en XML (colonne infotva).</summary>
        public class ListeTVA : SerializableXml<ListeTVA>
        {
            public List<infoTVA> Taux = new List<infoTVA>();
        }
    }
}
