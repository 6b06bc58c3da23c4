/*
 * Transferts de stock entre magasins (mouvements entmvt/ligmvt/detmvt) créés par lot, et
 * ajustement des stocks négatifs laissés par les ventes (MetierEntrer). Un transfert entre
 * les quantités sur l'article du magasin récepteur et les sort du même article (critère-
 * modèle et taille) du magasin émetteur ; un ajustement ramène à zéro le stock négatif des
 * articles vendus sur la période.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using logger;
using RepGestionBase;
using RepGestionBase.Replication;

namespace norteRo.Metier.Mouvement
{
    public partial class MetierMvt
    {
        /// <summary>Types de mouvement écrits dans flag_type.</summary>
        public const int FlagTransfert = 128;
        public const int FlagAjustement = 131;

        [Flags]
        public enum TypeUniversalMvt
        {
            /// <summary>Le stock sort au prix d'achat de l'article.</summary>
            SORTIE_STOCK_PA = 1,
            /// <summary>Les coefficients de tous les articles sont recalculés.</summary>
            COEF_ALL = 2
        }

        [Flags]
        public enum PolitiqueDeSaisie
        {
            DEFAUT = 0,
            /// <summary>Les mouvements sont enregistrés (sinon seulement préparés).</summary>
            ENREGISTRER = 1,
            /// <summary>Traitement par lot, sans interface.</summary>
            MODE_BATCH = 2
        }

        /// <summary>Une ligne de transfert : un critère-modèle d'un magasin émetteur vers un récepteur, ses quantités par article récepteur.</summary>
        public class LigneTra
        {
            public class CTailles
            {
                /// <summary>Ordre de la taille dans sa grille.</summary>
                public readonly int Ordre;
                public int Qte;
                public long No_LibTaille;

                public CTailles(int Ordre)
                {
                    this.Ordre = Ordre;
                }
            }

            public long No_MagasinE;
            public long No_MagasinR;
            public long No_CritMod;
            public DateTime DateTra;
            public long No_Collection;
            public Dictionary<string, CTailles> Tailles = new Dictionary<string, CTailles>();
        }

        private long _No_Collection;
        private readonly List<long> _Codes = new List<long>();
        private readonly Instructions _Instructions = new Instructions();

        public long GetMvtEntNoCollection()
        {
            return _No_Collection;
        }

        /// <summary>Numéros des mouvements enregistrés.</summary>
        public IEnumerable<long> GetListCodeEnt()
        {
            return _Codes;
        }

        /// <summary>
        /// Un transfert par magasin émetteur, récepteur, date et collection, avec ses lignes ; enregistré par le
        /// service si la politique le demande (les mouvements sont rangés dans Transferts par cette clé).
        /// </summary>
        public static void ImportationTransfert(ContexteReplicateur ContexteReplicateur, Dictionary<string, LigneTra> Lignes, Dictionary<string, MetierMvt> Transferts, string Commentaire, int Sens,
            TypeUniversalMvt TypeUniversalMvt, PolitiqueDeSaisie PolitiqueDeSaisie, object Source, ULog Log, bool Batch)
        {
            foreach (IGrouping<string, LigneTra> groupe in Lignes.Values.GroupBy(l => string.Format("{0}-{1}-{2:yyyyMMdd}-{3}", l.No_MagasinE, l.No_MagasinR, l.DateTra, l.No_Collection)))
            {
                LigneTra premiere = groupe.First();
                MetierMvt mvt = new MetierMvt { _No_Collection = premiere.No_Collection };
                MagicNumber ent = MagicNumber.CreateMagic();
                mvt._Instructions.Add(new InsInsertMagic("entmvt", new Field("no_magasin", premiere.No_MagasinE), new Field("no_magasin_dest", premiere.No_MagasinR),
                    new Field("date_ent", premiere.DateTra.Date), new Field("no_collection", premiere.No_Collection), new Field("flag_type", FlagTransfert),
                    new Field("commentaire", Commentaire), new MagicField("no_entmvt", "", ent)));
                foreach (LigneTra ligne in groupe)
                {
                    MagicNumber lig = MagicNumber.CreateMagic();
                    mvt._Instructions.Add(new InsInsertMagic("ligmvt", new MagicField("no_entmvt", "", ent), new Field("no_critmod", ligne.No_CritMod),
                        new Field("qt_liv", ligne.Tailles.Values.Sum(t => t.Qte)), new MagicField("no_ligmvt", "", lig)));
                    foreach (KeyValuePair<string, LigneTra.CTailles> taille in ligne.Tailles)
                    {
                        long? emis = ContexteReplicateur.SqlGet<long?>("SELECT no_article FROM article WHERE no_magasin = {0} AND no_critmod = {1} AND no_libtaille = {2} AND quarantaine = 0 LIMIT 1",
                            ligne.No_MagasinE, ligne.No_CritMod, taille.Value.No_LibTaille);
                        if (emis == null)
                        {
                            Log?.Warning("Article du magasin {0} absent pour le critère-modèle {1} (taille {2}) : sortie non faite", ligne.No_MagasinE, ligne.No_CritMod, taille.Value.No_LibTaille);
                            continue;
                        }
                        mvt._Instructions.Add(new InsInsertMagic("detmvt", new MagicField("no_ligmvt", "", lig), new Field("no_article", emis), new Field("qte", taille.Value.Qte)));
                        mvt._Instructions.Add(new InsUpdateMagic("article", new Field[] { new UField("stock", taille.Value.Qte, "-") }, emis));
                        mvt._Instructions.Add(new InsUpdateMagic("article", new Field[] { new UField("stock", taille.Value.Qte, "+") }, taille.Key));
                    }
                }
                if ((PolitiqueDeSaisie & PolitiqueDeSaisie.ENREGISTRER) != 0)
                {
                    NoReturns retours = ContexteReplicateur.SendToReplicateur(mvt._Instructions, RepCommon.Constantes.RepPriorities.HIGH, RepCommon.Constantes.JobTypes.EXPORT,
                        new[] { premiere.No_MagasinE.ToString(), premiere.No_MagasinR.ToString() });
                    NoReturns.IDRetour id = retours?.ListMagic.LastOrDefault(r => r.Magic == ent.Magic);
                    if (id != null)
                        mvt._Codes.Add(Convert.ToInt64(id.Valeur));
                }
                Transferts[groupe.Key] = mvt;
            }
        }
    }

    /// <summary>Entrées de stock hors achats : l'ajustement des stocks négatifs laissés par les ventes.</summary>
    public static class MetierEntrer
    {
        /// <summary>
        /// Ramène à zéro, par un mouvement d'ajustement daté de la fin de période, le stock négatif des articles
        /// du magasin vendus sur la période.
        /// </summary>
        public static void AjustementSurVente(ContexteReplicateur ContexteReplicateur, long No_Magasin, DateTime DateDeb, DateTime DateFin)
        {
            List<Tuple<long, decimal, long>> articles = new List<Tuple<long, decimal, long>>();
            ContexteReplicateur.SqlForEach("SELECT a.no_article, a.stock, a.no_critmod FROM article AS a WHERE a.no_magasin = {0} AND a.stock < 0 AND a.quarantaine = 0 AND a.no_article IN " +
                "(SELECT d.no_article FROM detvte AS d LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) WHERE e.no_magasin = {0} AND e.date_vte >= {1} AND e.date_vte <= {2}) ORDER BY a.no_critmod",
                r => articles.Add(Tuple.Create(r.GetInt64(0), r.GetDecimal(1), r.GetInt64(2))), No_Magasin, DateDeb.Date, DateFin.Date);
            if (articles.Count == 0)
                return;
            Instructions instructions = new Instructions();
            MagicField ent = new MagicField("no_entmvt");
            instructions.Add(new InsInsertMagic("entmvt", new Field("no_magasin", No_Magasin), new Field("date_ent", DateFin.Date), new Field("flag_type", MetierMvt.FlagAjustement),
                new Field("commentaire", LoadResources.LoadPack.StringFormat("Ajustement des ventes du {0:d} au {1:d}", DateDeb, DateFin)), ent));
            foreach (Tuple<long, decimal, long> article in articles)
            {
                MagicField lig = new MagicField("no_ligmvt");
                instructions.Add(new InsInsertMagic("ligmvt", new MagicField("no_entmvt", "", ent.MagicID), new Field("no_critmod", article.Item3), new Field("qt_liv", -article.Item2), lig));
                instructions.Add(new InsInsertMagic("detmvt", new MagicField("no_ligmvt", "", lig.MagicID), new Field("no_article", article.Item1), new Field("qte", -article.Item2)));
                instructions.Add(new InsUpdateMagic("article", new Field[] { new UField("stock", -article.Item2, "+") }, article.Item1));
            }
            ContexteReplicateur.SendToReplicateur(instructions, RepCommon.Constantes.RepPriorities.HIGH, RepCommon.Constantes.JobTypes.EXPORT, new[] { No_Magasin.ToString() });
        }
    }
}
