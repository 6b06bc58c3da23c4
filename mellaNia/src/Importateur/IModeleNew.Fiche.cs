/*
 * Importateur des modèles d'un fichier fournisseur (partie principale) : la fiche d'un modèle
 * (StructureModele, gardée en JSON dans tmpmodele, le « showroom »), sa lecture depuis les champs
 * des lignes du fichier, les recherches et chargements dont RechercheExistant a besoin, la mise
 * en attente dans tmpmodele, et la création du modèle (grille et tailles, modèle, critère-modèle,
 * tailles ouvertes et codes-barres) depuis une fiche en attente.
 * Un numéro 16384 désigne une valeur du fichier sans correspondance dans la base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using mellaNia.Common;
using Newtonsoft.Json;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;

namespace mellaNia.Importateur
{
    /// <summary>
    /// Importateur de fiches du référenceur.
    /// </summary>
    public interface IModeleRef
    {
    }

    public partial class IModeleNew
    {
        public class GroupRef
        {
            public long? No;
            public string LibelleRensaren = "";
            public string LibelleFourn = "";
        }

        public class structureTaille
        {
            public string Taille = "";
            public string Gencod = "";
            public string GencodBis = "";
            public decimal? StockAlert;
        }

        public class StuctureGrille
        {
            public string groupeclassification = "";
            public long no_rfs;
        }

        public class StructureModele
        {
            public string Code_Modele = "";
            public string Libelle = "";
            public GroupRef Marque = new GroupRef(), Categorie1 = new GroupRef(), Categorie2 = new GroupRef(), Categorie3 = new GroupRef(), Categorie4 = new GroupRef();
            public GroupRef Classification = new GroupRef(), Collection = new GroupRef(), GrilleTaille = new GroupRef();
            public GroupRef Niveau1 = new GroupRef(), Niveau2 = new GroupRef(), Niveau3 = new GroupRef(), Niveau4 = new GroupRef();
            public long? No_Modele, No_CritMod, No_SequencePhoto;
            public long No_Saison;
            public List<GroupRef> NoMagasins = new List<GroupRef>();
            public bool DejaImporter;
            public string clegrille = "";

            /// <summary>
            /// Les tailles par libellé.
            /// </summary>
            [JsonIgnore]
            public Dictionary<string, structureTaille> _Tailles = new Dictionary<string, structureTaille>();

            [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
            public List<structureTaille> Tailles
            {
                get { return _Tailles.Values.ToList(); }
                set { _Tailles = value.ToDictionary(t => t.Taille); }
            }

            public GroupRef[] Niveaux()
            {
                return new[] { Niveau1, Niveau2, Niveau3, Niveau4 };
            }
        }

        private const long Aucun = 16384L;

        private readonly Dictionary<string, StructureModele> _Fiches = new Dictionary<string, StructureModele>();
        private readonly Dictionary<string, StuctureGrille> _DicGrille = new Dictionary<string, StuctureGrille>();
        private readonly Dictionary<long, long?> dicMarque = new Dictionary<long, long?>();
        private readonly long? Fournisseur;
        private readonly long _No_Collection;

        /// <summary>
        /// Les fiches mises en attente sont à transformer en modèles (tmpmodele.datemodele posée).
        /// </summary>
        public bool CreationAutomatique;

        public IModeleNew(InfoImportation InfoImportation, IExtracteur IExtracteur, string FileName, long No_Saison, long No_Collection, long? Fournisseur)
            : base(InfoImportation, IExtracteur, FileName, No_Saison)
        {
            _No_Collection = No_Collection;
            this.Fournisseur = Fournisseur;
        }

        /// <summary>
        /// Ajoute la ligne lue (les champs de l'importation) à la fiche de son modèle : une ligne par taille.
        /// </summary>
        public void AjouterLigne(ContexteMetier ctx)
        {
            string code = _InfoImportation[ChampDImportation.Code_Modele].Champ;
            if (string.IsNullOrEmpty(code))
            {
                MessageErr(LoadPack.Translate("Ligne sans code modèle"));
                return;
            }
            string[] niveaux = { _Valeur(ChampDImportation.Niveau1), _Valeur(ChampDImportation.Niveau2), _Valeur(ChampDImportation.Niveau3), _Valeur(ChampDImportation.Niveau4) };
            string cle = code.ToLower() + "|" + _Valeur(ChampDImportation.Marque).ToLower() + "|" + string.Join("|", niveaux).ToLower();
            if (!_Fiches.TryGetValue(cle, out StructureModele st))
            {
                st = new StructureModele { Code_Modele = code, Libelle = _Valeur(ChampDImportation.Libelle), No_Saison = _No_Saison };
                st.Collection.No = _No_Collection;
                st.Marque = _Reference(ctx, "marque", ChampDImportation.Marque);
                st.Categorie1 = _Reference(ctx, "categorie1", ChampDImportation.Categorie1);
                st.Categorie2 = _Reference(ctx, "categorie2", ChampDImportation.Categorie2);
                st.Categorie3 = _Reference(ctx, "categorie3", ChampDImportation.Categorie3);
                st.Categorie4 = _Reference(ctx, "categorie4", ChampDImportation.Categorie4);
                string rfs = _Valeur(ChampDImportation.Classification);
                st.Classification = new GroupRef { LibelleFourn = rfs, No = rfs == "" ? null : (ctx.SqlGet<long?>("SELECT no_sous_famille FROM ref_sous_famille WHERE code_sous_famille = {0}", rfs) ?? Aucun) };
                for (int i = 0; i < 4; i++)
                {
                    st.Niveaux()[i].LibelleFourn = st.Niveaux()[i].LibelleRensaren = niveaux[i];
                }
                _Fiches.Add(cle, st);
            }
            string taille = _Valeur(ChampDImportation.Taille);
            decimal alerte;
            st._Tailles[taille] = new structureTaille
            {
                Taille = taille,
                Gencod = _Valeur(ChampDImportation.Gencod),
                GencodBis = _Valeur(ChampDImportation.GencodBis),
                StockAlert = decimal.TryParse(_Valeur(ChampDImportation.StockAlert).Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out alerte) ? alerte : (decimal?)null
            };
        }

        /// <summary>
        /// Cherche chaque fiche lue dans la base et dans le showroom, puis la met en attente ; rend le nombre de fiches traitées.
        /// </summary>
        public int MettreEnAttente(ContexteMetier ctx)
        {
            foreach (StructureModele st in _Fiches.Values)
            {
                st.clegrille = CodageGrille(st);
                _DicGrille[st.clegrille] = new StuctureGrille { groupeclassification = st.Classification.LibelleFourn, no_rfs = st.Classification.No ?? Aucun };
                try
                {
                    RechercheExistant(ctx, st);
                }
                catch (Exception e)
                {
                    MessageErr(CodageModele(st) + " : " + e.Message);
                }
            }
            return _Fiches.Count;
        }

        private string _Valeur(ChampDImportation Champ)
        {
            Common.InfoChamp champ = _InfoImportation[Champ];
            return champ.Actif ? champ.Champ ?? "" : "";
        }

        private GroupRef _Reference(ContexteMetier ctx, string Table, ChampDImportation Champ)
        {
            string libelle = _Valeur(Champ);
            return new GroupRef { LibelleFourn = libelle, LibelleRensaren = libelle, No = libelle == "" ? null : _Trouver(ctx, Table, libelle) };
        }

        private static long? _Trouver(ContexteMetier ctx, string Table, string Libelle)
        {
            return ctx.SqlGet<long?>("SELECT no_" + Table + " FROM " + Table + " WHERE lower(libelle) = lower({0}) AND quarantaine = 0 ORDER BY 1 LIMIT 1", Libelle);
        }

        private static long _Inserer(ContexteMetier ctx, string Table, params Field[] Champs)
        {
            MagicField cle = new MagicField("no_" + Table);
            NoReturns retours = ctx.SendToReplicateur(new InsInsertMagic(Table, new Field[] { cle }.Concat(Champs).ToArray()));
            return long.Parse(retours.ListMagic.Single(m => m.Magic == cle.MagicID).Valeur);
        }

        private string CodageModele(StructureModele st)
        {
            return string.Join(" / ", new[] { st.Code_Modele, st.Marque.LibelleFourn }.Concat(st.Niveaux().Select(n => n.LibelleFourn)).Where(s => !string.IsNullOrEmpty(s)));
        }

        private string CodageGrille(StructureModele st)
        {
            return string.Join("-", getListeTaille(st));
        }

        private List<string> getListeTaille(StructureModele st)
        {
            return st._Tailles.Keys.ToList();
        }

        /// <summary>
        /// Vrai pour un numéro connu de la base.
        /// </summary>
        private bool _AModifier(long? No)
        {
            return No.HasValue && No.Value != Aucun;
        }

        /// <summary>
        /// Prend le critère-modèle trouvé et son modèle ; vrai quand le libellé du fichier diffère de celui du modèle.
        /// </summary>
        private bool _ControleModification(ContexteMetier ctx, long No_CritMod, StructureModele st)
        {
            string libelle = null;
            ctx.SqlForEach("SELECT c.no_modele, m.libelle FROM critmod AS c JOIN modele AS m USING (no_modele) WHERE c.no_critmod = {0}", r =>
            {
                st.No_Modele = r.Get<long>(0);
                libelle = r.Get<string>(1);
            }, No_CritMod);
            st.No_CritMod = No_CritMod;
            return st.Libelle != "" && st.Libelle != (libelle ?? "");
        }

        /// <summary>
        /// Vrai quand chaque code du fichier est déjà lié au critère-modèle.
        /// </summary>
        private bool _ControlGencod(ContexteMetier ctx, List<string> Gencods, StructureModele st)
        {
            return ctx.SqlGet<long>("SELECT count(DISTINCT c.code) FROM code AS c JOIN critcode AS cc USING (no_code) WHERE cc.no_critmod = {0} AND c.code IN {1}", st.No_CritMod, Gencods.ToArray()) >= Gencods.Count;
        }

        /// <summary>
        /// La fiche du showroom complétée par celle du fichier : les valeurs données par le fichier l'emportent, les tailles absentes du fichier restent.
        /// </summary>
        private StructureModele fusionFiche(ContexteMetier ctx, StructureModele st, long No_TmpModele)
        {
            string json = ctx.SqlGet<string>("SELECT modele::text FROM tmpmodele WHERE no_tmpmodele = {0}", No_TmpModele);
            StructureModele stocke = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<StructureModele>(json);
            if (stocke == null)
                return st;
            foreach (KeyValuePair<string, structureTaille> taille in stocke._Tailles.Where(t => !st._Tailles.ContainsKey(t.Key)))
            {
                st._Tailles.Add(taille.Key, taille.Value);
            }
            st.No_Modele = st.No_Modele ?? stocke.No_Modele;
            st.No_CritMod = st.No_CritMod ?? stocke.No_CritMod;
            if (st.Libelle == "")
                st.Libelle = stocke.Libelle;
            return st;
        }

        /// <summary>
        /// Quand le fichier donne les alertes de stock, les écrit sur les tailles ouvertes du critère-modèle existant.
        /// </summary>
        private void MettreAJourQuantitesShowroom(ContexteMetier ctx, StructureModele st)
        {
            if (_InfoImportation[ChampDImportation.StockAlert].Actif && st.No_CritMod != null)
                _EcrireAlertes(ctx, st, st.No_CritMod.Value);
        }

        private static void _EcrireAlertes(ContexteMetier ctx, StructureModele st, long No_CritMod)
        {
            Instructions instructions = new Instructions();
            foreach (structureTaille t in st._Tailles.Values.Where(t => t.StockAlert != null))
            {
                instructions.Add(new InstructionUpdateWithCondition("dispotaille", new[] { new Field("stockalerte", t.StockAlert) }, "no_critmod = '{0}' AND no_libtaille IN (SELECT no_libtaille FROM libtaille WHERE lower(libelle) = lower('{1}'))", new[] { new Field("critmod", No_CritMod), new Field("libelle", t.Taille) }, false));
            }
            if (instructions.Count > 0)
                ctx.SendToReplicateur(instructions);
        }

        private void LoadCritmod(ContexteMetier ctx, long No_CritMod, long No_Magasin, StructureModele st, long? No_Saison)
        {
            ctx.SqlForEach("SELECT no_modele, no_saison FROM critmod WHERE no_critmod = {0}", r =>
            {
                st.No_Modele = r.Get<long>(0);
                st.No_Saison = No_Saison ?? r.Get<long>(1);
            }, No_CritMod);
            if (st.NoMagasins.Count == 0)
                st.NoMagasins.Add(new GroupRef { No = No_Magasin });
            if (st.No_Modele != null)
                _LoadModele(ctx, st.No_Modele.Value, st, false);
        }

        /// <summary>
        /// Prend du modèle de la base sa grille et, quand le fichier ne les donne pas (ou Force), sa marque, ses catégories et sa sous-famille.
        /// </summary>
        private void _LoadModele(ContexteMetier ctx, long No_Modele, StructureModele st, bool Force)
        {
            ctx.SqlForEach("SELECT m.no_grille_taille, g.libelle, m.no_marque, m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille FROM modele AS m LEFT JOIN grille_taille AS g USING (no_grille_taille) WHERE m.no_modele = {0}", r =>
            {
                st.No_Modele = No_Modele;
                if (Force || st.GrilleTaille.No == null)
                {
                    st.GrilleTaille.No = r.Get<long?>(0);
                    st.GrilleTaille.LibelleRensaren = r.Get<string>(1) ?? "";
                }
                GroupRef[] refs = { st.Marque, st.Categorie1, st.Categorie2, st.Categorie3, st.Categorie4, st.Classification };
                for (int i = 0; i < refs.Length; i++)
                {
                    if (Force || !_AModifier(refs[i].No))
                        refs[i].No = r.Get<long?>(2 + i);
                }
            }, No_Modele);
        }

        /// <summary>
        /// Diaporama du critère-modèle (ou d'un autre critère-modèle du modèle) qui illustre la fiche.
        /// </summary>
        private void _CalculPhoto(ContexteMetier ctx, StructureModele st)
        {
            st.No_SequencePhoto = ctx.SqlGet<long?>("SELECT no_sequencephoto FROM critmod WHERE (no_critmod = {0} OR no_modele = {1}) AND no_sequencephoto IS NOT NULL ORDER BY no_critmod = {0} DESC LIMIT 1", st.No_CritMod ?? 0, st.No_Modele ?? 0);
        }

        /// <summary>
        /// La grille de la fiche : celle du modèle, sinon une grille qui a toutes ses tailles (de préférence une grille de la marque
        /// ou de la sous-famille), sinon une grille à créer, nommée d'après ses tailles.
        /// </summary>
        private GroupRef GestionTaille(ContexteMetier ctx, GroupRef Grille, List<string> Tailles, string Modele, string CodeGrille, string GroupeClassification, long No_Rfs, long No_Marque)
        {
            if (Grille != null && Grille.No != null)
                return Grille;
            long? no = ctx.SqlGet<long?>("SELECT l.no_grille_taille FROM libtaille AS l WHERE l.quarantaine = 0 GROUP BY l.no_grille_taille HAVING array_agg(lower(l.libelle)) @> ARRAY{0} ORDER BY (SELECT count(*) FROM modele AS m WHERE m.no_grille_taille = l.no_grille_taille AND (m.no_marque = {1} OR m.no_sous_famille = {2})) DESC, count(*) LIMIT 1",
                Tailles.Select(t => t.ToLower()).ToArray(), No_Marque, No_Rfs);
            if (no != null)
                return new GroupRef { No = no, LibelleRensaren = ctx.SqlGet<string>("SELECT libelle FROM grille_taille WHERE no_grille_taille = {0}", no) ?? "", LibelleFourn = CodeGrille };
            _IExtracteur.Message(LoadPack.StringFormat("{0} : nouvelle grille {1} (groupe {2})", Modele, CodeGrille, GroupeClassification));
            return new GroupRef { LibelleFourn = CodeGrille };
        }

        private long? GetFournVsMarque(ContexteMetier ctx, GroupRef Marque, long? Fournisseur, Dictionary<long, long?> dicMarque)
        {
            if (!_AModifier(Marque.No))
                return Fournisseur;
            if (!dicMarque.TryGetValue(Marque.No.Value, out long? fournisseur))
                dicMarque[Marque.No.Value] = fournisseur = ctx.SqlGet<long?>("SELECT no_fournisseur FROM marque WHERE no_marque = {0}", Marque.No.Value);
            return fournisseur ?? Fournisseur;
        }

        private Field[] _ChampsTmpModele(StructureModele st, long? Fournisseur, string Source)
        {
            return new[]
            {
                new Field("no_modele", st.No_Modele), new Field("no_critmod", st.No_CritMod), new Field("no_collection", st.Collection.No),
                new Field("no_fournisseur", Fournisseur), new Field("libelle", Source), new Field("modele", JsonConvert.SerializeObject(st)),
                new Field("datemodification", DateTime.Now), new Field("datemodele", CreationAutomatique ? (object)DateTime.Now : null),
                new Field("auto_importation", CreationAutomatique)
            };
        }

        private Instruction InstTmpModele(ContexteMetier ctx, StructureModele st, long? Fournisseur, string Source)
        {
            return new InsInsertMagic("tmpmodele", new Field[] { new MagicField("no_tmpmodele") }.Concat(_ChampsTmpModele(st, Fournisseur, Source)).ToArray());
        }

        private void UpdateTmpModele(ContexteMetier ctx, long No_TmpModele, StructureModele st, long? Fournisseur, string Source)
        {
            _IExtracteur.Message(LoadPack.StringFormat("{1} : {0}", CodageModele(st), "Mise à jour du showroom"));
            ctx.SendToReplicateur(new InsUpdateMagic("tmpmodele", _ChampsTmpModele(st, GetFournVsMarque(ctx, st.Marque, Fournisseur, dicMarque), Source), No_TmpModele.ToString()));
        }

        /// <summary>
        /// Crée dans la base le modèle d'une fiche en attente : sa grille et ses tailles, le modèle, le critère-modèle (niveaux,
        /// collection, saison), les tailles ouvertes et les codes-barres. Rend le texte de l'erreur, vide si tout est créé.
        /// </summary>
        public static string CreationModele(ContexteReplicateur ctx, StructureModele st, bool Auto)
        {
            try
            {
                if (string.IsNullOrEmpty(st.Code_Modele) || st._Tailles.Count == 0)
                    return LoadPack.Translate("Fiche sans code modèle ou sans taille");
                string nomGrille = st.GrilleTaille.LibelleFourn != "" ? st.GrilleTaille.LibelleFourn : string.Join("-", st._Tailles.Keys);
                long grille = st.GrilleTaille.No ?? _Trouver(ctx, "grille_taille", nomGrille) ?? _Inserer(ctx, "grille_taille", new Field("libelle", nomGrille));
                Dictionary<string, long> tailles = new Dictionary<string, long>();
                foreach (string taille in st._Tailles.Keys)
                {
                    tailles[taille] = ctx.SqlGet<long?>("SELECT no_libtaille FROM libtaille WHERE no_grille_taille = {0} AND lower(libelle) = lower({1}) AND quarantaine = 0", grille, taille)
                        ?? _Inserer(ctx, "libtaille", new Field("no_grille_taille", grille), new Field("libelle", taille), new Field("ordre", tailles.Count + 1));
                }

                long modele = st.No_Modele ?? ctx.SqlGet<long?>("SELECT no_modele FROM modele WHERE lower(code_modele) = lower({0}) AND no_marque = {1} AND quarantaine = 0", st.Code_Modele, st.Marque.No ?? 0)
                    ?? _Inserer(ctx, "modele", new Field("code_modele", st.Code_Modele), new Field("libelle", st.Libelle), new Field("no_marque", st.Marque.No ?? 0), new Field("no_grille_taille", grille),
                        new Field("no_categorie1", st.Categorie1.No ?? 0), new Field("no_categorie2", st.Categorie2.No ?? 0), new Field("no_categorie3", st.Categorie3.No ?? 0), new Field("no_categorie4", st.Categorie4.No ?? 0),
                        new Field("no_sous_famille", st.Classification.No == Aucun ? 0 : st.Classification.No ?? 0));

                long[] niveaux = new long[4];
                for (int i = 0; i < 4; i++)
                {
                    string libelle = st.Niveaux()[i].LibelleRensaren != "" ? st.Niveaux()[i].LibelleRensaren : st.Niveaux()[i].LibelleFourn;
                    niveaux[i] = libelle == "" ? 0 : _Trouver(ctx, "niveau" + (i + 1), libelle) ?? _Inserer(ctx, "niveau" + (i + 1), new Field("libelle", libelle));
                }
                long critmod = st.No_CritMod ?? ctx.SqlGet<long?>("SELECT no_critmod FROM critmod WHERE no_modele = {0} AND no_niveau1 = {1} AND no_niveau2 = {2} AND no_niveau3 = {3} AND no_niveau4 = {4} AND no_collection = {5} AND quarantaine = 0",
                    modele, niveaux[0], niveaux[1], niveaux[2], niveaux[3], st.Collection.No ?? 0)
                    ?? _Inserer(ctx, "critmod", new Field("no_modele", modele), new Field("no_collection", st.Collection.No ?? 0), new Field("no_saison", st.No_Saison), new Field("libelle", st.Libelle),
                        new Field("no_niveau1", niveaux[0]), new Field("no_niveau2", niveaux[1]), new Field("no_niveau3", niveaux[2]), new Field("no_niveau4", niveaux[3]));

                foreach (structureTaille t in st._Tailles.Values)
                {
                    foreach (string gencod in new[] { t.Gencod, t.GencodBis }.Where(g => !string.IsNullOrEmpty(g)).Distinct())
                    {
                        if (ctx.SqlGet<long>("SELECT count(*) FROM code AS c JOIN critcode AS cc USING (no_code) WHERE c.code = {0} AND cc.no_critmod = {1} AND cc.no_libtaille = {2}", gencod, critmod, tailles[t.Taille]) == 0)
                            ctx.SendToReplicateur(new InstGencodMagic(new Fields(new Field[] { new MagicField("no_code"), new Field("code", gencod), new Field("type", (int)TTypeDeCode.EAN13) }), new MagicField("no_critmod", critmod.ToString(), 0u), tailles[t.Taille]));
                    }
                    if (ctx.SqlGet<long>("SELECT count(*) FROM dispotaille WHERE no_critmod = {0} AND no_libtaille = {1}", critmod, tailles[t.Taille]) == 0)
                        _Inserer(ctx, "dispotaille", new Field("no_critmod", critmod), new Field("no_libtaille", tailles[t.Taille]));
                }
                _EcrireAlertes(ctx, st, critmod);
                st.No_Modele = modele;
                st.No_CritMod = critmod;
                return "";
            }
            catch (Exception e)
            {
                return LoadPack.StringFormat("{0} : {1}", st.Code_Modele, e.Message);
            }
        }
    }
}
