using System;
using System.Collections.Generic;
using IOLicence;
using LoadResources;
using NetworkLayer.Comm;
using RepClient.Api;
using RepCommon;
using RepCommon.Constantes;
using RepCommon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire.IMessage;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Les tests sur la base passent l'un après l'autre : un seul démon écrit à la fois ses numéros d'opérations.
    /// </summary>
    [CollectionDefinition("Base", DisableParallelization = true)]
    public class CollectionBase
    {
    }

    /// <summary>
    /// Démon de réplication des tests, sur la base PostgreSQL de la commande de test (PG_TEST_CONNECTION) :
    /// il garde ce que le service lui signale pour que les tests le lisent.
    /// </summary>
    public class DemonDeTest : ReplicationDaemon
    {
        /// <summary>Paramètres utilisateur des tests : tout à faux, comportement local par défaut.</summary>
        private class Parametres : IParamsValues
        {
            public string XmlFilter => "";
            public string No_Profil => "16384";
            public bool GetBool(string Nom) => false;
            public ISystemCache SystemCache => null;
            public LocalComportement LocalComportement { get; } = new LocalComportement();
        }

        public readonly List<RepPriorities> Signaux = new List<RepPriorities>();
        public readonly List<Tuple<RepQueuedWork, DateTime>> Travaux = new List<Tuple<RepQueuedWork, DateTime>>();
        public int OperationsDifferees;
        private readonly IParamsValues _Parametres = new Parametres();

        public DemonDeTest(int Nur = 1) : base(new IVNWQuery[0])
        {
            string cnx = System.Environment.GetEnvironmentVariable("PG_TEST_CONNECTION");
            if (string.IsNullOrEmpty(cnx))
                throw new InvalidOperationException("PG_TEST_CONNECTION n'est pas défini : lancer les tests par la commande du README");
            SqlPool.Configure(cnx);
            _environment = new IOLicenceKeeper(Licence, Nur);
            _config = new RepConfig { ZonePath = System.IO.Path.GetTempPath() };
            Env.NoReplicateur = "1";
        }

        public ContexteReplicateur Contexte()
        {
            return CreateContext(CreateTraitment(LString.From("test"), "test"));
        }

        public override bool TestingMode => true;
        public override int NbReplicateurs => 1;
        public override bool Connected => true;
        public override bool IsTLR => false;
        public override bool HaveChild => false;
        public override ParamsSet ParamsSet => new ParamsSet();
        public override void SendUMessage(ContexteMetier ctx, string subject, string msgBody, string[] destinataires, string targetDirectory = null, UMessageAttachment[] Attachements = null, string expediteur = null) { }
        public override void EnqueueWork(ContexteReplicateur ctx, RepQueuedWork Work, DateTime executionDate = default(DateTime)) { Travaux.Add(Tuple.Create(Work, executionDate)); }
        public override void SignalNewOperations(RepPriorities Priority, RepJob.OperationWay OpWay, int IdSlot = -1) { lock (Signaux) Signaux.Add(Priority); }
        public override void RefreshQueueStats() { }
        public override void OnNewDelayedOperations() { OperationsDifferees++; }
        public override void Notify(ProgressTraitment BroadcastTraitment, string NoticeMsg, object NoticeData, SessionType MaskSend, TALDABEXSlot Exception = null) { }
        public override void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, int Percent) { }
        public override void PushProgression(ProgressTraitment BroadcastTraitment, string InProgressTraitment, string NoProfil, int Percent) { }
        public override void PlanUpdate(ParamMajRensaren UpdateArgs, ProgressTraitment Traitment) { }
        public override ApiClientsManager GetApiManager() => new ApiClientsManager();
        public override RepEnvironment CreateEnvironment() => new RepEnvironment(this, 0, NbReplicateurs, "0", new Rights(), _Parametres, "");
    }
}
