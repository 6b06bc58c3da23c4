/*
 * Type de carte client (table typecarte) : ses réglages en XML (options communes,
 * fidélité, points, remise, sélecteurs de cadeaux), les magasins où il vaut
 * (typecartemagasin, aucun : tous) et les types appliqués aux niveaux achetés 1 à 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using TemplateObjet;

namespace ralrifen_Clients
{
    public class MetierTypeCarteClient
    {
        /// <summary>Sélecteur de cadeaux : un montant de points, ou un filtre d'articles offerts pour Donnee points.</summary>
        [Serializable]
        public class Selecteur
        {
            public TypeSelecteur Type;
            public decimal Donnee;
            /// <summary>Filtre XML des articles (Type Filtre).</summary>
            public string ParamSelecteur = "";
            public TypeQuarantaine Quarantaine;
        }

        /// <summary>Réglages d'un type de carte (colonne typecarte.options).</summary>
        public class Options : SerializableXml<Options>
        {
            public TOptionCarte Carte = new TOptionCarte();
            public TFidelite Fidelite;
            public TPoint Point;
            public TRemise Remise;
            public List<Selecteur> Selecteurs = new List<Selecteur>();
        }

        public readonly long No_TypeCarte;
        private readonly Options _Options;
        private readonly HashSet<long> _Magasins;
        private readonly MetierTypeCarteClient[] _Niveaux = new MetierTypeCarteClient[4];

        private MetierTypeCarteClient(long No_TypeCarte, Options Options, HashSet<long> Magasins)
        {
            this.No_TypeCarte = No_TypeCarte;
            _Options = Options ?? new Options();
            _Magasins = Magasins;
        }

        /// <summary>Le type, ses magasins et les types de ses niveaux ; null s'il n'existe pas.</summary>
        public static MetierTypeCarteClient Load(ContexteMetier ContexteMetier, long No_TypeCarte)
        {
            MetierTypeCarteClient type = null;
            long?[] niveaux = new long?[4];
            ContexteMetier.SqlForEach("SELECT options, no_typecarte1, no_typecarte2, no_typecarte3 FROM typecarte WHERE no_typecarte = {0}", r =>
            {
                type = new MetierTypeCarteClient(No_TypeCarte, Options.LoadFromXML(r.IsDBNull(0) ? null : r.GetString(0)), new HashSet<long>());
                for (int i = 1; i <= 3; i++)
                    niveaux[i] = r.IsDBNull(i) ? (long?)null : r.GetInt64(i);
            }, No_TypeCarte);
            if (type != null)
                type._Magasins.UnionWith(ContexteMetier.SqlList<long>("SELECT no_magasin FROM typecartemagasin WHERE no_typecarte = {0}", No_TypeCarte));
            if (type != null)
                for (int i = 1; i <= 3; i++)
                    if (niveaux[i] != null && niveaux[i] != No_TypeCarte)
                        type._Niveaux[i] = Load(ContexteMetier, niveaux[i].Value);
            return type;
        }

        /// <summary>Le type du niveau acheté (1 à 3), ou null.</summary>
        internal MetierTypeCarteClient Niveau(int CarteIndex)
        {
            return CarteIndex >= 1 && CarteIndex <= 3 ? _Niveaux[CarteIndex] : null;
        }

        public bool IsMagasin(long No_Magasin)
        {
            return _Magasins.Count == 0 || _Magasins.Contains(No_Magasin);
        }

        public TOptionCarte GetOptionCarte() { return _Options.Carte; }
        public TFidelite GetOptionFidelite() { return _Options.Fidelite; }
        public TPoint GetOptionPoint() { return _Options.Point; }
        public TRemise GetOptionRemise() { return _Options.Remise; }
        public List<Selecteur> GetSelecteurs() { return _Options.Selecteurs; }

        /// <summary>Le déclenchement des paliers de l'action de la carte (fidélité, sinon points).</summary>
        public TDeclancheur GetOptionDeclancheur()
        {
            return (TDeclancheur)_Options.Fidelite ?? _Options.Point;
        }
    }
}
