/*
 * Objet métier : un arbre de lignes de tables (TClassTable) construit par NewClass, lu par
 * Load selon des conditions par alias, et enregistré par Sauvegarde en instructions de
 * réplication envoyées au service (par blocs, dans une transaction si TransactionClient).
 * Les événements encadrent la lecture et l'enregistrement ; les numéros des lignes
 * insérées reviennent dans les retours de l'opération.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LoadResources;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    public abstract class CMetier
    {
        /// <summary>
        /// Contexte des lignes d'un métier : le métier qui les porte.
        /// </summary>
        public class ContexteCMetier
        {
            public readonly CMetier CMetier;

            public ContexteCMetier(CMetier CMetier)
            {
                this.CMetier = CMetier;
            }
        }

        /// <summary>Verrou des lectures et modifications de l'arbre.</summary>
        public readonly object MutexRead = new object();

        /// <summary>L'enregistrement se fait dans une transaction du contexte.</summary>
        public bool TransactionClient { get; set; }

        /// <summary>Les opérations de l'enregistrement vont au magasin de la sauvegarde (ContexteDeSauvegarde.SetMagasin).</summary>
        public bool SegmentationMagasin { get; set; }

        public RepPriorities RepPriorities { get; set; } = RepPriorities.DEFAULT;

        public JobTypes JobTypes { get; set; } = JobTypes.User;

        /// <summary>Nombre d'instructions par envoi (0 : un seul envoi), pour la coupure par défaut.</summary>
        public int TailleBlockInstructions { get; set; }

        public event EventHandler<ContexteMetierForLoadEventArgs> EvAvantLoad;
        public event EventHandler<ContexteMetierForLoadEventArgs> EvApresLoad;
        public event EventHandler<ContexteMetierEventArgs> EvAvantSauvegarde;
        /// <summary>Dans la transaction, avant l'envoi des instructions du métier.</summary>
        public event EventHandler<ContexteMetierNoReturnsEnTransactionEventArgs> EvAvantSauvegardeBlock;
        public event EventHandler<ContexteMetierNoReturnsEnTransactionEventArgs> EvApresSauvegardeAvantCommit;
        public event EventHandler<ContexteMetierNoReturnsEventArgs> EvApresSauvegarde;

        protected readonly ContexteCMetier _ContexteCMetier;
        private TClassTable[] _Racines;
        private ChampWhere[] _Conditions;
        private ContexteMetier _Contexte;

        protected CMetier()
        {
            _ContexteCMetier = new ContexteCMetier(this);
            _Racines = NewClass(null, _ContexteCMetier);
        }

        /// <summary>Les tables racines du métier, neuves.</summary>
        protected abstract TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier);

        /// <summary>La racine du métier à cette position.</summary>
        internal TClassTable _Racine(int Position)
        {
            return _Racines[Position];
        }

        /// <summary>Le métier porte la ligne donnée (lue par un autre métier) comme racine.</summary>
        protected void SetRacines(params TClassTable[] Racines)
        {
            _Racines = Racines;
        }

        /// <summary>Journal du dernier contexte qui a lu ou enregistré le métier.</summary>
        public logger.ULog Logs
        {
            get { return _Contexte?.Logs ?? logger.ULog.AppLog; }
        }

        /// <summary>La racine principale n'est pas en base.</summary>
        public bool IsCreation()
        {
            return _Racines[0].IsCreation();
        }

        /// <summary>Champ magique de la racine principale (son numéro à trouver, ou connu).</summary>
        public MagicField GetPrincipalMagicField(string Champ)
        {
            return _Racines[0].GetMagicField(Champ);
        }

        /// <summary>Le métier s'enregistrera comme un nouveau (copie) : ses lignes écrites deviennent nouvelles.</summary>
        public virtual void CloneNew()
        {
            foreach (TClassTable racine in _Racines)
                racine.CloneNew();
        }

        /// <summary>Référence du métier (numéro de sa racine principale).</summary>
        public virtual string RetourRef()
        {
            return Convert.ToString(_Racines[0][_Racines[0].RefTable.ChampCle]);
        }

        /// <summary>Vrai sans erreur ; les codes trouvés sinon.</summary>
        public bool CheckData(ContexteMetier ContexteMetier, out List<int> Erreurs)
        {
            Erreurs = ListCheckData(ContexteMetier);
            return Erreurs.Count == 0;
        }

        /// <summary>Texte du code d'erreur donné dans l'attribut ErreurAttribut de ListCheckData (« n : texte »).</summary>
        public string DescriptionError(int Code)
        {
            var methode = GetType().GetMethod("ListCheckData", new[] { typeof(ContexteMetier) });
            var attribut = (ErreurAttribut)Attribute.GetCustomAttribute(methode, typeof(ErreurAttribut));
            if (attribut != null)
                foreach (string ligne in attribut.Description.Split('\n'))
                {
                    string[] parties = ligne.Split(new[] { ':' }, 2);
                    if (parties.Length == 2 && parties[0].Trim() == Code.ToString())
                        return parties[1].Trim();
                }
            return Code.ToString();
        }

        /// <summary>Codes des erreurs qui empêchent l'enregistrement ; aucun par défaut.</summary>
        public virtual List<int> ListCheckData(ContexteMetier ContexteMetier)
        {
            return new List<int>();
        }

        /// <summary>Vrai quand l'instruction en cours doit commencer un nouvel envoi.</summary>
        protected virtual bool ConditionCoupureInstruction(Instructions InsTemp, Instruction InsEnCours, int ConditionCoupureInstruction)
        {
            return ConditionCoupureInstruction > 0 && InsTemp.Count >= ConditionCoupureInstruction;
        }

        /// <summary>
        /// Lit le métier : chaque racine prend la ligne qui remplit la condition de son alias, puis ses tables filles.
        /// </summary>
        public void Load(ContexteMetier ContexteMetier, params ChampWhere[] Conditions)
        {
            lock (MutexRead)
            {
                _Contexte = ContexteMetier;
                _Conditions = Conditions;
                ContexteDeLecture lecture = new ContexteDeLecture(ContexteMetier, Conditions);
                ContexteMetierForLoadEventArgs e = new ContexteMetierForLoadEventArgs(lecture);
                EvAvantLoad?.Invoke(this, e);
                _Racines = NewClass(null, _ContexteCMetier);
                foreach (TClassTable racine in _Racines)
                {
                    string condition = lecture.Condition(racine.RefTable.Alias);
                    if (condition == "")
                        continue;
                    if (racine is TClassTables)
                        ((TClassTables)racine)._LireListe(lecture, condition);
                    else
                        racine._Lire(lecture, condition, new object[0]);
                }
                EvApresLoad?.Invoke(this, e);
            }
        }

        /// <summary>
        /// Enregistre le métier : les instructions de ses lignes sont envoyées au service, coupées selon
        /// ConditionCoupureInstruction ; les lignes insérées prennent leur numéro. Reload relit ensuite le métier lu.
        /// </summary>
        public virtual void Sauvegarde(ContexteMetier ContexteMetier, bool Reload = false)
        {
            lock (MutexRead)
            {
                _Contexte = ContexteMetier;
                List<int> erreurs = ListCheckData(ContexteMetier);
                if (erreurs.Count > 0)
                    throw new LException("Enregistrement refusé, données incorrectes : {0}", string.Join(", ", erreurs));

                ContexteDeSauvegarde sauvegarde = new ContexteDeSauvegarde(ContexteMetier);
                EvAvantSauvegarde?.Invoke(this, new ContexteMetierEventArgs(ContexteMetier));
                NoReturns retours = new NoReturns();
                if (TransactionClient)
                {
                    // Dans une transaction ouverte par l'appelant, les numéros arrivent à sa validation.
                    ContexteMetier.Transaction().EvReload += (sender, e) =>
                    {
                        foreach (TClassTable racine in _Racines)
                            racine._Enregistree(e.NoReturns);
                    };
                }
                try
                {
                    EvAvantSauvegardeBlock?.Invoke(this, new ContexteMetierNoReturnsEnTransactionEventArgs(sauvegarde, retours));
                    List<Instruction> instructions = new List<Instruction>();
                    foreach (TClassTable racine in _Racines)
                        racine._Ecrire(sauvegarde, instructions);
                    string[] magasins = SegmentationMagasin && sauvegarde.Magasin != null ? new[] { sauvegarde.Magasin.ToString() } : null;
                    Instructions bloc = new Instructions();
                    foreach (Instruction instruction in instructions)
                    {
                        if (bloc.Count > 0 && ConditionCoupureInstruction(bloc, instruction, TailleBlockInstructions))
                        {
                            retours.Add(ContexteMetier.SendToReplicateur(bloc, RepPriorities, JobTypes, magasins));
                            bloc = new Instructions();
                        }
                        bloc.Add(instruction);
                    }
                    if (bloc.Count > 0)
                        retours.Add(ContexteMetier.SendToReplicateur(bloc, RepPriorities, JobTypes, magasins));
                    EvApresSauvegardeAvantCommit?.Invoke(this, new ContexteMetierNoReturnsEnTransactionEventArgs(sauvegarde, retours));
                    if (TransactionClient)
                        retours.Add(ContexteMetier.Commit());
                }
                catch (Exception)
                {
                    if (TransactionClient)
                        ContexteMetier.RollBack();
                    throw;
                }
                foreach (TClassTable racine in _Racines)
                    racine._Enregistree(retours);
                EvApresSauvegarde?.Invoke(this, new ContexteMetierNoReturnsEventArgs(ContexteMetier, retours));
                if (Reload && _Conditions != null)
                    Load(ContexteMetier, _Conditions);
            }
        }
    }

    /// <summary>
    /// Données métier posées sur une ligne de table.
    /// </summary>
    public class MetierData
    {
        protected readonly TClassTable _TClassTable;

        public MetierData(TClassTable TClassTable)
        {
            _TClassTable = TClassTable;
        }

        /// <summary>La ligne qui porte les données.</summary>
        public TClassTable ParentClassTable
        {
            get { return _TClassTable; }
        }

        public object this[string Champ]
        {
            get { return _TClassTable[Champ]; }
            set { _TClassTable[Champ] = value; }
        }

        /// <summary>Chaque lecture pose une donnée nouvelle sur la ligne : deux données de la même ligne sont égales.</summary>
        public override bool Equals(object obj)
        {
            return obj is MetierData d && d.GetType() == GetType() && ReferenceEquals(d._TClassTable, _TClassTable);
        }

        public override int GetHashCode()
        {
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(_TClassTable);
        }
    }
}
