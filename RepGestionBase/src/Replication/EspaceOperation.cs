/*
 * Espace de travail d'un envoi d'opérations dans une transaction : ses résultats (NoReturns),
 * les numéros magiques résolus, les maximums de numéros à sauvegarder, les opérations différées
 * et celles générées, les appels à faire après la validation, et les caches des instructions.
 */
using System;
using System.Collections.Generic;
using RepGestionBase.Replication.Utilities;

namespace RepGestionBase.Replication
{
    public class EspaceOperation
    {
        /// <summary>Un appel à faire une fois la transaction validée.</summary>
        public class DelegateToCall
        {
            private readonly Action _Appel;

            public DelegateToCall(Action Appel)
            {
                _Appel = Appel;
            }

            public void Call()
            {
                _Appel();
            }
        }

        public readonly RepEnvironment Environment;

        public readonly NoReturns Results = new NoReturns();

        public readonly List<GenedOps> GeneratedOps = new List<GenedOps>();

        public readonly List<DelegateToCall> CallsAfterCommit = new List<DelegateToCall>();

        public readonly List<RepJob> JobsAfterCommit = new List<RepJob>();

        public bool HaveOperationDelayed;

        public bool HaveCallsAfterCommit
        {
            get { return CallsAfterCommit.Count > 0; }
        }

        public bool HaveInstrsAfterCommit
        {
            get { return JobsAfterCommit.Count > 0; }
        }

        internal RepJob.OperationWay _OpWay = RepJob.OperationWay.Inner;

        internal bool _CommitDone;

        internal readonly CacheOperationStats _Stats = new CacheOperationStats();

        internal readonly ReplicationDaemon.TriggerContext _TriggersCtx = new ReplicationDaemon.TriggerContext();

        internal readonly Dictionary<TagOperation, Dictionary<string, List<RepJob>>> _DicOperation = new Dictionary<TagOperation, Dictionary<string, List<RepJob>>>();

        internal readonly Dictionary<string, Operation.InfoTableMax> _DicInfoTableMax = new Dictionary<string, Operation.InfoTableMax>();

        internal readonly Dictionary<int, Operation.InfoTableMax> _DicInfoCodeMax = new Dictionary<int, Operation.InfoTableMax>();

        internal readonly Dictionary<uint, NoReturns.IDRetour> _DicMagic = new Dictionary<uint, NoReturns.IDRetour>();

        internal readonly List<NoReturns.IDRetour> _ListMagic = new List<NoReturns.IDRetour>();

        internal Dictionary<uint, AutoCalCul> _DicAutoID;

        internal readonly Dictionary<string, long> _MaxCode = new Dictionary<string, long>();

        internal readonly Dictionary<string, string> _DicCritGrille = new Dictionary<string, string>();

        internal readonly Dictionary<string, bool> _DicCritmod = new Dictionary<string, bool>();

        internal readonly HashSet<string> _DicCountTaille = new HashSet<string>();

        internal readonly HashSet<string> _DicCountTailleGencod = new HashSet<string>();

        internal readonly HashSet<string> _DicCountTailleScriptGencod = new HashSet<string>();

        internal readonly Dictionary<string, bool> _DicCountTailleScriptGencodTaille = new Dictionary<string, bool>();

        internal readonly HashSet<string> _DicLectureArt = new HashSet<string>();

        internal readonly Dictionary<string, string> _DicExistArt = new Dictionary<string, string>();

        internal readonly Dictionary<string, string> _DicMonnaiesMagasin = new Dictionary<string, string>();

        internal readonly Dictionary<string, InstArticle.GuessPrice> _DicGuessPrices = new Dictionary<string, InstArticle.GuessPrice>();

        internal bool _Plan;

        internal List<InstPlantAchat._InfoPlan> _InfoPlans;

        internal List<string> _ListCollection;

        internal Dictionary<string, DateTime[]> _DicCollection;

        public EspaceOperation(RepEnvironment Environment)
        {
            this.Environment = Environment;
        }

        /// <summary>Enregistre le numéro réel d'un numéro magique, rendu au client (une fois : un numéro revu remplace le premier).</summary>
        public void AddMagic(NoReturns.IDRetour Retour)
        {
            NoReturns.IDRetour ancien;
            if (_DicMagic.TryGetValue(Retour.Magic, out ancien))
                _ListMagic.Remove(ancien);
            _DicMagic[Retour.Magic] = Retour;
            _ListMagic.Add(Retour);
        }
    }
}
