using System;
using System.Collections.Generic;

/// <summary>
/// Module de communication avec le Méta-central
/// </summary>
namespace norroZo
{
    using RepClient;
    using RepCommon;
    using RepGestionBase;
    using RepGestionSQL;
    using RepMetier;

    public class MetaCentral
    {
        /// <summary>
        /// Version de communication
        /// </summary>
        public const long Version = 6;

        /// <summary>
        /// Clé dans la configuration de l'application contenant les paramétres du comportement avec le Méta-central
        /// </summary>
        public const string MetaComportementCfgKey = "cfg.MetaComportement";

        [System.ComponentModel.Description("Paramétres du lien Méta-Central/TLR")]
        public class MetaComportement : IAppConfig
        {
            [System.ComponentModel.Description("Force le contrôle de tout le stock")]
            public bool ForceControlStock = false;

            [System.ComponentModel.Description("Force l'envoie de tout les modèles quelque soit le magasin")]
            public bool ForceAllMagasin = false;

            [System.ComponentModel.Description("Synchronise toute la structure")]
            public bool SyncroAll = false;

            [System.ComponentModel.Description("Synchronise tous les modèles")]
            public bool SyncroModele = false;

            [System.ComponentModel.Description("Synchronise tous les clients du Méta-central sur le TLR")]
            public bool SyncroClientMeta = false;

            [System.ComponentModel.Description("Synchronise tous les clients du TLR sur le Méta-Central")]
            public bool SyncroClientLocal = false;           

            [System.ComponentModel.Description("Synchronise tous les compteurs de passages du TLR sur le Méta-Central")]
            public bool SyncroCompeurPassage = false;

            [System.ComponentModel.Description("Contrôle sur la catégorie 1")]
            public bool TestCat1 = false;

            [System.ComponentModel.Description("Contrôle sur la catégorie 2")]
            public bool TestCat2 = false;

            [System.ComponentModel.Description("Contrôle sur la catégorie 3")]
            public bool TestCat3 = false;

            [System.ComponentModel.Description("Contrôle sur la catégorie 4")]
            public bool TestCat4 = false;

            [System.ComponentModel.Description("Contrôle sur le niveau 1")]
            public bool TestNiv1 = true;

            [System.ComponentModel.Description("Contrôle sur le niveau 2")]
            public bool TestNiv2 = true;

            [System.ComponentModel.Description("Contrôle sur le niveau 3")]
            public bool TestNiv3 = false;

            [System.ComponentModel.Description("Contrôle sur le niveau 4")]
            public bool TestNiv4 = false;            

            [System.ComponentModel.Description("Contrôle sur la classification")]
            public bool Testclassif = false;

            [System.ComponentModel.Description("Active la gestion des clients entre le TLR et le Métal-Central")]
            public bool GestionClient = false;

            [System.ComponentModel.Description("Nom de l'appelant")]
            public string Nom { get; set; }

            [System.ComponentModel.Description("Préfix de la structure sur le TLR")]
            public string Prefix = "+";

            [System.ComponentModel.Description("Numéro de caissier sur le Méta-Central")]
            public long? NoCaisse = 16690;

            [System.ComponentModel.Description("Numéro de la classification par défaut sur le article inconnue en vente")]
            public long? NoClassification = 16384;

            [System.ComponentModel.Description("Préfix de clé extérieur des clients")]
            public string PrefixClient = "meta";

            [System.ComponentModel.Description("Numéro de magasin des clients sur le Méta-Central")]
            public long? NoMagasinClient = 16384;

            [System.ComponentModel.Description("Code de magasin des clients sur le Méta-Central")]
            public string CodeMagasinCLient = "";
            
            [System.ComponentModel.Description("Numéro de version de communication")]
            public long Version = MetaCentral.Version;

            [System.ComponentModel.Description("Liste des codes magasins utiliser pour les modèles")]
            public List<int> Magasins = new List<int>();
        }

        [System.ComponentModel.Description("Etat du serveur")]
        public class EtatServeur
        {
            [System.ComponentModel.Description("Numéro de licence du serveur")]
            public string ServeurLicenceID;
            [System.ComponentModel.Description("Numéri de licence de l'application appelante")]
            public string AppelLicenceID;
            [System.ComponentModel.Description("Tag du Méta-Central maximum de vente")]
            public string TagVente;
            [System.ComponentModel.Description("Tag du Méta-Central maximum de mouvement")]
            public string TagMouvement;
            [System.ComponentModel.Description("Le serveur est-il en mode isolé ou école")]
            public bool? IsolatedMode;
            [System.ComponentModel.Description("Paramétres du lien Méta-Central/TLR")]
            public MetaComportement MetaComportement = new MetaComportement();
        }

        /// <summary>
        /// Retourne l'état du serveur
        /// </summary>
        /// <param name="ContexteMetier">Contexte métier</param>
        /// <param name="MetaComportement">Comportement du Méta-Central</param>
        /// <param name="LicenceID">Licence de l'application demandeur</param>
        /// <returns>Etat du serveur</returns>
        public static EtatServeur RechercheEtatServeur(ContexteMetier ContexteMetier, MetaComportement MetaComportement, string LicenceID)
        {
            EtatServeur ServeurEtat = new EtatServeur();

            // récupération du numéro de licence du serveur
            ServeurEtat.ServeurLicenceID = GetLicenceID(ContexteMetier);
            ServeurEtat.AppelLicenceID = LicenceID.ToLower();

            // recherche du dernier tag de mouvement sur les tables vente et mouvement
            ServeurEtat.TagVente = MaxTagVente(ContexteMetier, ServeurEtat.AppelLicenceID);
            ServeurEtat.TagMouvement = MaxTagMouvement(ContexteMetier, ServeurEtat.AppelLicenceID);

            // passage des paramétres 
            ServeurEtat.MetaComportement = MetaComportement;

            ServeurEtat.MetaComportement.Version = Version;

            ServeurEtat.IsolatedMode = ContexteMetier.IsolatedMode || ContexteMetier.ModeEcoleCaisse;

            return ServeurEtat;
        }

        private static string idLicence = null;
        /// <summary>
        /// récupération du numéro de licence du serveur
        /// </summary>
        /// <param name="ContexteMetier">Contexte métier</param>
        /// <returns>Numéro de la licence du serveur</returns>
        public static string GetLicenceID(ContexteMetier ContexteMetier)
        {
            if (idLicence == null)
            {
                // si on a un idmeta statique sur le serveur local on le prend comme numéro de licence sinon on prend le numéro de licence du serveur
                idLicence = ((string)ContexteMetier.SQLReader("SELECT data_value FROM internaldatas WHERE data_name = 'IDMETA'"))?.ToLower();
                if (idLicence == null)
                {
                    idLicence = ContexteMetier.IOLicence.LicenceID.ToLower();
                }
            }
            return idLicence;
        }

        /// <summary>
        /// Test si le tag est valide en contenu
        /// </summary>
        /// <param name="tagmeta">tag méta-central TLR</param>
        /// <returns>Vrais si valide</returns>
        public static bool TagExiste(string tagmeta)
        {
            return tagmeta != null && tagmeta != "";
        }

        /// <summary>
        /// Recherche le tag de mouvement maximum des ventes
        /// </summary>
        /// <param name="ContexteMetier">Contexte métier</param>
        /// <param name="LicenceID">licence de l'application appelante</param>
        /// <returns>tag du dernier mouvement</returns>
        public static string MaxTagVente(ContexteMetier ContexteMetier, string LicenceID)
        {
            // on recherche le dernier mouvement des ventes
            string str = (string)ContexteMetier.SQLReader(string.Format("SELECT max(tagmeta) FROM ligvte WHERE tagmeta > '{0}' and tagmeta < '{0}z'", GetTagLike(LicenceID).Replace("'", "''")));
            // si le dernier mouvement n'existe pas, on le créer à zéro
            if (str == null)
            {
                str = GetTagKeyTlr(0, LicenceID);
            }
            return str;
        }

        /// <summary>
        /// Recherche le tag de mouvement maximun des ventes et mouvement
        /// </summary>
        /// <param name="ContexteMetier">Contexte métier</param>
        /// <param name="LicenceID">licence de l'application appelante</param>
        /// <returns>tag du dernier mouvement</returns>
        public static string MaxTagMouvement(ContexteMetier ContexteMetier, string LicenceID)
        {
            // on recherche le dernier mouvement
            string str = (string)ContexteMetier.SQLReader(string.Format("SELECT max(tagmeta) FROM (SELECT max(tagmeta) as tagmeta FROM entcde WHERE tagmeta > '{0}' and tagmeta < '{0}z'\r\n" +
                                "UNION SELECT max(tagmeta) as tagmeta FROM entmvt WHERE tagmeta > '{0}' and tagmeta < '{0}z'\r\n" +
                                "UNION SELECT max(tagmeta) as tagmeta FROM mvtmagasin WHERE tagmeta > '{0}' and tagmeta < '{0}z') as r", GetTagLike(LicenceID).Replace("'", "''")));
            // si le dernier mouvement n'existe pas, on le créer à zéro
            if (str == null)
            {
                str = GetTagKeyTlr(0, LicenceID);
            }
            return str;
        }

        /// <summary>
        /// Retourne la clé extérieur d'un tagmeta 
        /// </summary>
        /// <param name="tagmeta">tagmeta tlr</param>
        /// <param name="LicenceID">licence du système</param>
        /// <returns>clé extérieur</returns>
        public static long GetKeytlr(string tagmeta, string LicenceID = null)
        {
            long key = 0;
            if (TagExiste(tagmeta))
            {
                string[] splittlr = tagmeta.Split('+');
                if (splittlr.Length != 2 || (LicenceID != null && splittlr[0].ToLower() != LicenceID.ToLower()))
                {
                    throw new ArgumentException("tagmeta  incorrecte");
                }
                key = Convert.ToInt64(splittlr[1]);
            }
            return key;
        }

        /// <summary>
        /// Retourne la clé extérieur d'un tagmeta 
        /// </summary>
        /// <param name="tagmeta">tagmeta tlr</param>
        /// <param name="LicenceID">licence du système</param>
        /// <returns>clé extérieur</returns>
        public static long GetNo(string tagmeta, string LicenceID = null)
        {
            long key = 0;
            if (TagExiste(tagmeta))
            {
                string[] splittlr = tagmeta.Split('+');
                if (splittlr.Length != 2 || (LicenceID != null && splittlr[0].ToLower() != LicenceID.ToLower()))
                {
                    throw new ArgumentException("tagmeta  incorrecte");
                }
                key = Convert.ToInt64(splittlr[1]);
            }
            return key;
        }
        
        /// <summary>
        /// Séparateur entre la licence et le numéro dans un tag méta-central
        /// </summary>
        public const char SpeTag = '+';

        /// <summary>
        /// Retourne le tag pour les recherches
        /// </summary>
        /// <param name="LicenceID">Numéro de licence </param>
        /// <returns>tag</returns>
        public static string GetTagLike(string LicenceID)
        {
            return string.Format("{0}{1}", LicenceID.ToLower(), SpeTag);
        }


        /// <summary>
        /// Calcul d'un tag méta-central avec la licence du site local
        /// </summary>
        /// <param name="keytlr">Clé extérieur</param>
        /// <param name="LicenceID">Numéro de licence</param>
        /// <returns>Retourne le tag widget méta-central</returns>
        public static string GetTagKeyTlr(long keytlr, string LicenceID)
        {
            return string.Format("{0}{1}{2:00000000000}", LicenceID.ToLower(), SpeTag, keytlr);
        }

        /// <summary>
        /// Calcul d'un tag méta-central avec la licence du site local
        /// </summary>
        /// <param name="No">Numéro interne</param>
        /// <param name="LicenceID">Numéro de licence</param>
        /// <returns>Retourne le tag widget méta-central</returns>
        public static string GetTag(long? No, string LicenceID)
        {
            return string.Format("{0}{1}{2}", LicenceID.ToLower(), SpeTag, No);
        }

        /// <summary>
        /// Retourne le numéro interne correspondant que le tag méta-central
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="tagmeta"></param>
        /// <param name="table"></param>
        /// <param name="Erreur"></param>
        /// <returns>Numéro interne du magasin si trouvé sinon null</returns>
        public static long? GetNoInterne(ContexteMetier ContexteMetier, string tagmeta, string table, string Erreur)
        {
            long? NoInterne = null;
            if (MetaCentral.TagExiste(tagmeta))
            {
                if (tagmeta.IndexOf(GetLicenceID(ContexteMetier)) >= 0)
                {
                    NoInterne = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_{0} FROM {0} WHERE no_{0} = '{1}'", table, GetKeytlr(tagmeta, GetLicenceID(ContexteMetier))));
                }
                else
                {
                    NoInterne = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_{0} FROM {0} WHERE tagmeta = '{1}'", table, tagmeta.Replace("'", "''")));
                }
                if (NoInterne == null && Erreur != "")
                {
                    ContexteMetier.Logs.Warning(Erreur, tagmeta);

                }
            }
            return NoInterne;
        }

        /// <summary>
        /// Retourne le numéro interne correspondant que le tag méta-central
        /// </summary>
        /// <param name="ContexteMetier"></param>
        /// <param name="tagmeta"></param>
        /// <param name="table"></param>
        /// <param name="Erreur"></param>
        /// <returns>Numéro interne du magasin si trouvé sinon null</returns>
        public static long? GetNoInterneKeytlr(ContexteMetier ContexteMetier, string tagmeta, string table, string Erreur)
        {
            long? NoInterne = null;
            if (MetaCentral.TagExiste(tagmeta))
            {
                if (tagmeta.IndexOf(GetLicenceID(ContexteMetier)) >= 0)
                {
                    NoInterne = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_{0} FROM {0} WHERE keytlr = '{1}'", table, GetKeytlr(tagmeta, GetLicenceID(ContexteMetier))));
                }
                else
                {
                    NoInterne = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_{0} FROM {0} WHERE tagmeta = '{1}'", table, tagmeta.Replace("'", "''")));
                }
                if (NoInterne == null && Erreur != "")
                {
                    ContexteMetier.Logs.Warning(Erreur, tagmeta);

                }
            }
            return NoInterne;
        }
    }
}
