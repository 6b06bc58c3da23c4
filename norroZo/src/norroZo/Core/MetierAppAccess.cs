/*
 * Un accès d'application externe (table app_access) : son titre, son profil, son service, ses
 * modes (test, lanceur), ses applications (identifiants séparés par des virgules), ses options
 * (réglages de chaque application, en JSON typé), son identifiant unique (guid), et ses états
 * (suspendu, en quarantaine). La liste des applications connues est ici (GetApplications).
 * Les réponses du service central au jumelage : AppBindResponse (demande envoyée) et
 * AppIdResponse (l'accès qu'un appareil reçoit contre son code PIN).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using norroZo.Core.DBTables;
using RepCommon;
using RepGestionBase;
using RepMetier;

namespace norroZo.Core
{
    public class MetierAppAccess : CMetier
    {
        public class AppIdResponse
        {
            public string Guid;
        }

        public class AppBindResponse
        {
            public string Guid;
        }

        private static readonly AppInfo[] _Applications =
        {
            new AppInfo { Id = "WebConnect", Title = "WebConnect", Description = "Liaison d'un site marchand : clients, bons, ventes, réservations et stock", Type = AppInfo.AppType.Simple, RestrictByLicenceOption = "WebConnect" },
            new AppInfo { Id = "ApiRFID", Title = "API RFID", Description = "Lecture et écriture des étiquettes RFID des magasins", Type = AppInfo.AppType.Simple, RestrictByLicenceOption = "ApiRFID" },
            new AppInfo { Id = "Meta", Title = "Méta-central", Description = "Échanges avec le Méta-central", Type = AppInfo.AppType.Simple, RestrictByLicenceOption = "Meta" },
            new AppInfo { Id = "WebCatalog", Title = "Catalogue web", Description = "Catalogue des produits, avec la liaison d'un site marchand", Type = AppInfo.AppType.TEE, SupportLauncherMode = true, RestrictByLicenceOption = "WebCatalog" },
            new AppInfo { Id = "RensarenPlus", Title = "Rensaren+", Description = "Les magasins exposés sur l'appareil", Type = AppInfo.AppType.TEE, SupportLauncherMode = true, RestrictByLicenceOption = "RensarenPlus" },
            new AppInfo { Id = "rayonnage", Title = "Rayonnage", Description = "Rayonnage du magasin", Type = AppInfo.AppType.Invest, SupportLauncherMode = true },
            new AppInfo { Id = "compagnon", Title = "Compagnon", Description = "Le compagnon du vendeur", Type = AppInfo.AppType.Invest, SupportLauncherMode = true },
            new AppInfo { Id = "entreebar", Title = "Entrée de stock", Description = "Entrée de stock par codes-barres", Type = AppInfo.AppType.Invest, SupportLauncherMode = true },
            new AppInfo { Id = "sortiebar", Title = "Sortie de stock", Description = "Sortie de stock par codes-barres", Type = AppInfo.AppType.Invest, SupportLauncherMode = true },
            new AppInfo { Id = "invbar", Title = "Inventaire par code-barres", Description = "Inventaire par codes-barres", Type = AppInfo.AppType.Invest, SupportLauncherMode = true }
        };

        private static readonly JsonSerializerSettings _Json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        private TClassTable _Access;

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Access = new TClassTable(Parent, new Ref_AppAccess(), ContexteCMetier);
            return new[] { _Access };
        }

        /// <summary>
        /// Les applications de cette sorte (Any : toutes) ; un appareil (TEE) reçoit aussi les applications web (Invest).
        /// </summary>
        public static List<AppInfo> GetApplications(AppInfo.AppType Type)
        {
            return _Applications.Where(a => Type == AppInfo.AppType.Any || a.Type == Type || (Type == AppInfo.AppType.TEE && a.Type == AppInfo.AppType.Invest)).ToList();
        }

        /// <summary>
        /// Les applications connues de ces identifiants, dans leur ordre.
        /// </summary>
        public static List<AppInfo> GetAppsInfo(string[] Ids)
        {
            return Ids.Select(i => _Applications.FirstOrDefault(a => a.Id == i)).Where(a => a != null).ToList();
        }

        /// <summary>
        /// L'accès de ce numéro, ou null.
        /// </summary>
        public static MetierAppAccess LoadFromNo(ContexteMetier c, long NoAppAccess)
        {
            MetierAppAccess access = new MetierAppAccess();
            access.Load(c, new ChampWhere("app_access", "app_access.no_app_access = " + NoAppAccess));
            return access.IsCreation() ? null : access;
        }

        public bool IsCreation()
        {
            return _Access.IsCreation();
        }

        public AppInfo[] AppsInfo => GetAppsInfo(GetAppAccessAppsId()).ToArray();

        /// <summary>L'accès est celui d'un prestataire (API), pas d'un appareil.</summary>
        public bool IsApi => AppsInfo.Any(a => a.Type == AppInfo.AppType.Api || a.Type == AppInfo.AppType.Simple);

        /// <summary>Un prestataire se connecte au service racine : son service n'est pas choisi.</summary>
        public bool IsOnlyRoot => IsApi;

        private static bool _Vrai(object Valeur) => Valeur != null && Convert.ToInt32(Valeur) != 0;

        public string GetAppAccessTitle() => (string)_Access["title"] ?? "";
        public void SetAppAccessTitle(string Titre) => _Access["title"] = Titre;
        public long GetAppAccessNoProfil() => Convert.ToInt64(_Access["no_profil"] ?? 0L);
        public void SetAppAccessNoProfil(long NoProfil) => _Access["no_profil"] = NoProfil;
        public long GetAppAccessNoRepReplicateur() => Convert.ToInt64(_Access["no_rep_replicateur"] ?? 0L);
        public void SetAppAccessNoRepReplicateur(long NoRepReplicateur) => _Access["no_rep_replicateur"] = NoRepReplicateur;
        public bool GetAppAccessTestMode() => _Vrai(_Access["test_mode"]);
        public void SetAppAccessTestMode(bool Test) => _Access["test_mode"] = Test ? 1 : 0;
        public bool GetAppAccessLauncherMode() => _Vrai(_Access["launcher_mode"]);
        public void SetAppAccessLauncherMode(bool Lanceur) => _Access["launcher_mode"] = Lanceur ? 1 : 0;
        public bool GetAppAccessSuspended() => _Vrai(_Access["suspended"]);
        public void SetAppAccessSuspended(bool Suspendu) => _Access["suspended"] = Suspendu ? 1 : 0;
        public bool GetAppAccessQuarantaine() => _Vrai(_Access["quarantaine"]);
        public void SetAppAccessQuarantaine(bool Quarantaine) => _Access["quarantaine"] = Quarantaine ? 1 : 0;
        public string GetAppAccessGuid() => (string)_Access["guid"];

        public string[] GetAppAccessAppsId()
        {
            return ((string)_Access["apps_id"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void SetAppAccessAppsId(string[] Ids)
        {
            _Access["apps_id"] = string.Join(",", Ids);
        }

        public void AddAppAccessAppId(string Id)
        {
            SetAppAccessAppsId(GetAppAccessAppsId().Concat(new[] { Id }).Distinct().ToArray());
        }

        public void RemoveAppAccessAppId(string Id)
        {
            SetAppAccessAppsId(GetAppAccessAppsId().Where(i => i != Id).ToArray());
        }

        /// <summary>
        /// Les réglages des applications de l'accès, par clé.
        /// </summary>
        public Dictionary<string, IAppConfig> GetAppAccessOptions()
        {
            string options = (string)_Access["options"];
            return string.IsNullOrEmpty(options) ? new Dictionary<string, IAppConfig>() : JsonConvert.DeserializeObject<Dictionary<string, IAppConfig>>(options, _Json);
        }

        public void SetAppAccessOptions(Dictionary<string, IAppConfig> Options)
        {
            _Access["options"] = JsonConvert.SerializeObject(Options, _Json);
        }

        /// <summary>
        /// Enregistre l'accès ; ikToState : l'accès reçoit sa clé d'identité (guid) s'il n'en a pas encore.
        /// </summary>
        public override void Sauvegarde(ContexteMetier c, bool ikToState = false)
        {
            if (ikToState && GetAppAccessGuid() == null)
                _Access["guid"] = Guid.NewGuid().ToString();
            base.Sauvegarde(c);
        }
    }
}

namespace norroZo.Core.DBTables
{
    /// <summary>
    /// La table app_access ; ses états (suspendu, quarantaine) s'écrivent comme ses autres colonnes.
    /// </summary>
    public class Ref_AppAccess : TRefTable
    {
        public Ref_AppAccess() : base("app_access")
        {
            EvConstruction += (s, e) => e.Parent.Comportement.Force(TypeRW.RW, "quarantaine");
        }
    }
}
