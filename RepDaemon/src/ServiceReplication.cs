/*
 * Le service de réplication : le démon concret qui sert les postes et les outils sur sa base.
 * Il démarre (clé de signature, valeurs internes, segmentation, cartes de réplication, statistiques,
 * plugins), écoute, tient la session de chaque liaison, pousse les notifications aux sessions visées,
 * exécute sa file de travaux (RepQueuedWork) à leur date et, chaque minute, ses tâches planifiées
 * (table crontab) arrivées à échéance. Ses messages (SendUMessage) partent par les envois de norroZo.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using IOLicence;
using LoadResources;
using NetworkLayer.Comm;
using NetworkLayer.Utilitaires;
using RepClient.Api;
using RepClient.Utilitaires;
using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionBase.Utilitaire.IMessage;
using norroZo.IMail;
using norroZo.Parametre;
using norroZo.Right;
using norroZo.Utilitaire;
using PlugIns;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace RepDaemon
{
    /// <summary>
    /// La session d'une liaison : son type et, une fois connecté, l'utilisateur, son profil et ses droits.
    /// </summary>
    public class Session
    {
        public SessionType Type = SessionType.Postes;

        public bool Connecte;

        public string Utilisateur = "";

        public string NoProfil = "";

        public Rights Droits = new Rights();
    }

    public class ServiceReplication : ReplicationDaemon
    {
        private class Travail
        {
            public RepQueuedWork Work;
            public DateTime Date;
        }

        public readonly Reglages Reglages;

        private readonly List<Travail> _File = new List<Travail>();
        private readonly AutoResetEvent _Reveil = new AutoResetEvent(false);
        private readonly ApiClientsManager _Apis = new ApiClientsManager();
        private readonly ParametresParDefaut _Parametres = new ParametresParDefaut();
        private int _NbReplicateurs = 1;
        private bool _Connecte;

        public ServiceReplication(Reglages Reglages, IVNWQuery[] Requetes)
            : base(Requetes)
        {
            this.Reglages = Reglages;
            Logs = new logger.ULog("RepDaemon");
            SqlPool.Configure(Reglages.Base);
            _Parametres.SystemCache = new CacheSysteme(this);
            _environment = new IOLicenceKeeper(Licence, Reglages.NUR);
            _config = new RepConfig
            {
                ZonePath = Reglages.Zone,
                TmpExePath = Path.Combine(Reglages.Zone, "tmp"),
                ListenPort = Reglages.Port,
                Proxy = VNWURL.FromString(Reglages.Proxy),
                RemoteConfiguration = new RepRemoteConfig { NoMagasin = Reglages.NoMagasin }
            };
            Env.NoReplicateur = Reglages.NoReplicateur.ToString();
            _Parametres.No_Magasin = Reglages.NoMagasin;
            _Parametres.Licence = Licence;
            _Apis.GetApi<ClientFiles>().BaseURL = Reglages.Superviseur;
            ListenAddress = IPAddress.Parse(Reglages.Adresse);
            ListenPort = Reglages.Port;
            Crypting = Reglages.Cryptage;
            CryptingMethod = Reglages.MethodeCryptage;
            if (Reglages.Certificat != "")
                ServiceCertificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(Reglages.Certificat, Reglages.MotDePasseCertificat);
            SlotContextCreation += (TALDABEXDaemon d, out object contexte) => contexte = new Session();
        }

        /// <summary>
        /// Démarre le service : base, valeurs internes, segmentation, cartes de réplication, statistiques,
        /// puis l'écoute et la file de travaux.
        /// </summary>
        public void Demarrer()
        {
            Directory.CreateDirectory(Config.ZonePath);
            Directory.CreateDirectory(Config.TmpExePath);
            Directory.CreateDirectory(Path.Combine(Config.ZonePath, "spool", "umessage"));
            _CleDeSignature();
            // Les plugins d'abord : ils déclarent les paramètres que le service lit.
            PluginManager.DefaultManager.Charger(AppDomain.CurrentDomain.BaseDirectory);
            ProgressTraitment tt = CreateTraitment(LString.From("Démarrage"), "init");
            using (ContexteReplicateur ctx = CreateContext(tt))
            {
                InitInternalValuesAsync(ctx).Wait();
                PrepareSegmentationCache(ctx);
                LocalReplicationMap = RepMap.BuildFromBase(ctx);
                LocalOldOpsReplicationMap = RepMap.CreateFromString(GetInternalValue(InternalDataTypes.CLEANED_REPMAP, ""));
                _NbReplicateurs = Math.Max(1, ctx.SqlGet<int>("SELECT count(*) FROM rep_replicateur WHERE quarantaine = 0"));
                RepRemoteConfig conf = RepRemoteConfig.LoadFromXML(ctx.SqlGet<string>("SELECT repconf FROM rep_replicateur WHERE no_rep_replicateur = {0}", Reglages.NoReplicateur));
                if (conf != null)
                {
                    conf.NoMagasin = Reglages.NoMagasin;
                    Config.RemoteConfiguration = conf;
                    Zipping = conf.EnableZipping ? TALDABEXZipping.Auto : TALDABEXZipping.Never;
                }
                RefreshDbStatsAsync(ctx).Wait();
            }
            _Connecte = true;
            Start();
            new Thread(_FileTravaux) { Name = "travaux", IsBackground = true }.Start();
            new Thread(_Planificateur) { Name = "cron", IsBackground = true }.Start();
            Logs.Info(LoadPack.StringFormat("Service {0} (NUR {1}) démarré sur le port {2}", Reglages.NoReplicateur, Reglages.NUR, ListeningPort));
        }

        /// <summary>
        /// La clé de signature NF525 du service, dans le dossier cles de sa zone : créée au premier démarrage.
        /// </summary>
        private void _CleDeSignature()
        {
            string dossier = Path.Combine(Config.ZonePath, "cles");
            Directory.CreateDirectory(dossier);
            logger.Crypte.DossierCles = dossier;
            string privee = Path.Combine(dossier, logger.Crypte.FichierClePrivee);
            if (File.Exists(privee))
                return;
            using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider(2048))
            {
                File.WriteAllText(Path.Combine(dossier, logger.Crypte.FichierClePublique), rsa.ToXmlString(false));
                File.WriteAllText(privee, rsa.ToXmlString(true));
            }
            Logs.Info(LoadPack.StringFormat("Clé de signature créée dans {0}", dossier));
        }

        public void Arreter()
        {
            _Connecte = false;
            Stop();
            _Reveil.Set();
            Logs.Info(LoadPack.Translate("Service arrêté"));
        }

        public override bool TestingMode => Reglages.ModeTest;

        public override int NbReplicateurs => _NbReplicateurs;

        public override bool Connected => _Connecte;

        public override bool IsTLR => Reglages.TeteDeReseau;

        public override bool HaveChild => IsTLR && _NbReplicateurs > 1;

        /// <summary>Les paramètres que déclarent les plugins chargés.</summary>
        public override ParamsSet ParamsSet
        {
            get
            {
                ParamsSet set = new ParamsSet();
                foreach (Plugin plugin in PluginManager.DefaultManager)
                    plugin.SetParamsList(set);
                return set;
            }
        }

        /// <summary>Envoie un message unifié (l'expéditeur donné remplace le profil de l'utilisateur).</summary>
        public override void SendUMessage(ContexteMetier ctx, string subject, string msgBody, string[] destinataires, string targetDirectory = null, UMessageAttachment[] Attachements = null, string expediteur = null)
        {
            UMessage message = new UMessage { Subject = subject, BigBody = msgBody, TargetDirectory = targetDirectory };
            message.AddRecipients(destinataires);
            foreach (UMessageAttachment piece in Attachements ?? new UMessageAttachment[0])
                if (piece != null)
                    message.AddAttachment(piece);
            message.Send(ctx, expediteur);
        }

        private void _Planificateur()
        {
            try
            {
                while (true)
                {
                    CoreTraitment.CancelableSleep((60 - DateTime.Now.Second) * 1000);
                    ExecuterTachesCron();
                }
            }
            catch (CancelException)
            {
            }
        }

        /// <summary>
        /// Exécute, l'une après l'autre, les tâches planifiées du service (ou sans service désigné) dont la prochaine exécution est passée ;
        /// rend leur nombre. Chaque tâche enregistre ses dates d'exécution et envoie son rapport.
        /// </summary>
        public int ExecuterTachesCron()
        {
            int nb = 0;
            using (ProgressTraitment tt = CreateTraitment(LString.From("Tâches planifiées"), "cron"))
            using (ContexteReplicateur ctx = CreateContext(tt))
            {
                try
                {
                    foreach (long no in ctx.SqlList<long>("SELECT no_crontab FROM crontab WHERE quarantaine = 0 AND (no_rep_replicateur = {0} OR no_rep_replicateur IS NULL) AND (nextexecution IS NULL OR nextexecution <= {1}) ORDER BY nextexecution", Reglages.NoReplicateur, DateTime.UtcNow))
                    {
                        try
                        {
                            CronTache tache = CronTache.CreateFromDefinition(CronTache.LoadDefinitionAsync(ctx, no).GetAwaiter().GetResult());
                            nb++;
                            // La tâche s'exécute dans le contexte du profil de sa définition (sans profil : celui du service).
                            using (ContexteReplicateur ctxTache = CreateContext(tt, tache.NoProfil == "0" ? null : tache.NoProfil))
                                tache.Run(ctxTache, LoadPack.StringFormat("le service n°{0}", Reglages.NoReplicateur));
                        }
                        catch (Exception e)
                        {
                            ctx.Logs.Error(e, "Tâche planifiée n°{0}", no);
                        }
                    }
                }
                catch (Exception e)
                {
                    ctx.Logs.Error(e, "Lecture des tâches planifiées");
                }
            }
            return nb;
        }

        /// <summary>Met un travail en file : il s'exécutera à sa date, tout de suite si elle est passée.</summary>
        public override void EnqueueWork(ContexteReplicateur ctx, RepQueuedWork Work, DateTime executionDate = default(DateTime))
        {
            if (!Work.OnEnqueue(ctx.ProgressTraitment, ctx.SqlConnection, this))
                return;
            lock (_File)
                _File.Add(new Travail { Work = Work, Date = executionDate });
            _Reveil.Set();
        }

        private void _FileTravaux()
        {
            while (!CoreTraitment.IsCanceled)
            {
                Travail aFaire = null;
                TimeSpan attente = TimeSpan.FromSeconds(30);
                lock (_File)
                {
                    Travail prochain = _File.OrderBy(t => t.Date).FirstOrDefault();
                    if (prochain != null && prochain.Date <= DateTime.Now)
                    {
                        aFaire = prochain;
                        _File.Remove(prochain);
                    }
                    else if (prochain != null)
                        attente = TimeSpan.FromMilliseconds(Math.Min(attente.TotalMilliseconds, (prochain.Date - DateTime.Now).TotalMilliseconds + 10));
                }
                if (aFaire == null)
                {
                    _Reveil.WaitOne(attente);
                    continue;
                }
                using (ProgressTraitment tt = CreateTraitment(LString.From("Travail {0}", aFaire.Work.GetType().Name), "travail"))
                {
                    try
                    {
                        aFaire.Work.Run(tt, this, aFaire.Date == default(DateTime) ? DateTime.Now : aFaire.Date);
                    }
                    catch (Exception e)
                    {
                        tt.Logs.Error(e);
                    }
                }
            }
        }

        /// <summary>Prévient les postes connectés, sauf celui d'où viennent les opérations, qu'il y a de nouvelles opérations.</summary>
        public override void SignalNewOperations(RepPriorities Priority, RepJob.OperationWay OpWay, int IdSlot = -1)
        {
            TALDABEXSlot exclu = Slots.FirstOrDefault(s => s.Id == IdSlot);
            Notify(CoreTraitment, "NEWOPS", Priority, SessionType.Postes, exclu);
        }

        public override void RefreshQueueStats()
        {
            BackgroundTaskRun(ctx => RefreshDbStatsAsync(ctx), "stats");
        }

        public override void OnNewDelayedOperations()
        {
            RefreshQueueStats();
        }

        /// <summary>Envoie une notification aux sessions du type visé, sauf à la liaison exclue.</summary>
        public override void Notify(ProgressTraitment BroadcastTraitment, string NoticeMsg, object NoticeData, SessionType MaskSend, TALDABEXSlot Exception = null)
        {
            string donnees = NoticeData as string
                ?? NoticeData?.GetType().GetMethod("ToXml", Type.EmptyTypes)?.Invoke(NoticeData, null) as string
                ?? Convert.ToString(NoticeData);
            foreach (TALDABEXSlot slot in Slots)
            {
                Session session = slot.ContextData as Session;
                if (slot == Exception || session == null || (session.Type & MaskSend) == 0)
                    continue;
                slot.TrySendPacket(BroadcastTraitment, TALDABEXPacket.BuildNotice(NoticeMsg, donnees));
            }
        }

        public override void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, int Percent)
        {
            Notify(BroadcastTraitment, "PROGRESS", InProgressTraitment + "\t" + Percent, SessionType.Postes);
        }

        public override void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, string NoProfil, int Percent)
        {
            foreach (TALDABEXSlot slot in Slots.Where(s => (s.ContextData as Session)?.NoProfil == NoProfil))
                slot.TrySendPacket(BroadcastTraitment, TALDABEXPacket.BuildNotice("PROGRESS", InProgressTraitment + "\t" + Percent));
        }

        public override void PlanUpdate(ParamMajRensaren UpdateArgs, ProgressTraitment Traitment)
        {
            Traitment.Logs.Info(LoadPack.Translate("Mise à jour du programme non planifiée : ce service ne se met pas à jour lui-même"));
        }

        public override ApiClientsManager GetApiManager() => _Apis;

        public override RepEnvironment CreateEnvironment()
        {
            _Parametres.LocalComportement = _ComportementDuMagasin();
            return new RepEnvironment(this, 0, NbReplicateurs, Reglages.NoMagasin, new Rights(), _Parametres, "");
        }

        /// <summary>
        /// Le comportement local du magasin du service (son paramètre LocalComportement), gardé en cache jusqu'à ce
        /// qu'une opération écrive params_magasin.
        /// </summary>
        private LocalComportement _ComportementDuMagasin()
        {
            return Caches.GetOrCreate(() => new USingleCache<string, LocalComportement>("comportement local", (c, no) =>
            {
                using (ProgressTraitment tt = CreateTraitment(LString.From("Comportement local")))
                {
                    DbConnection cnx = SqlPool.GetConnection(tt);
                    try
                    {
                        using (ContexteReplicateur ctx = new ContexteReplicateur(tt, new RepEnvironment(this, 0, NbReplicateurs, no, new Rights(), _Parametres, ""), cnx))
                            return MetierParametre.LoadFromAllMagasinProfil(ctx, Licence, ParamsSet, no, "").LocalComportement;
                    }
                    finally
                    {
                        SqlPool.Delock(cnx);
                    }
                }
            }, "params_magasin")).Fetch(null, Reglages.NoMagasin);
        }

        /// <summary>Un contexte du service ; pour un profil, il porte son numéro, le nom de son utilisateur et ses droits.</summary>
        public override ContexteReplicateur CreateContext(ProgressTraitment progressTraitment, string noProfil = null)
        {
            ContexteReplicateur ctx = base.CreateContext(progressTraitment, noProfil);
            if (!string.IsNullOrEmpty(noProfil))
            {
                ctx.ChangeParams(new ParametresParDefaut { No_Profil = noProfil, Username = _Parametres.SystemCache.Profils.GetByNo(noProfil).Nom, No_Magasin = _Parametres.No_Magasin,
                    Licence = _Parametres.Licence, SystemCache = _Parametres.SystemCache, LocalComportement = _Parametres.LocalComportement });
                ctx.ChangeRights(MetierParametreRight.GetCacheRights(ctx, noProfil));
            }
            return ctx;
        }
    }
}
