/*
 * Avancement d'un traitement : ses étapes (ProgressStep), l'étape en cours,
 * le nombre d'éléments à traiter dans cette étape et le nombre déjà traités.
 */
using System;
using System.Collections.Generic;

namespace TemplateObjet
{
    /// <summary>
    /// Étape annoncée d'un traitement.
    /// </summary>
    public class ProgressStep
    {
        public readonly string Title;

        public readonly string Description;

        /// <summary>
        /// L'utilisateur peut annuler le traitement pendant cette étape.
        /// </summary>
        public readonly bool Annulable;

        public ProgressStep(string Title, string Description, bool Annulable)
        {
            this.Title = Title ?? "";
            this.Description = Description ?? "";
            this.Annulable = Annulable;
        }
    }

    public class ProgressStats
    {
        private readonly List<ProgressStep> _Steps = new List<ProgressStep>();

        private readonly object _Verrou = new object();

        private long _CurrentNbMade;

        /// <summary>
        /// Nombre d'éléments (lignes, octets...) déjà traités dans l'étape en cours.
        /// </summary>
        public long CurrentNbMade
        {
            get { return System.Threading.Interlocked.Read(ref _CurrentNbMade); }
            set { System.Threading.Interlocked.Exchange(ref _CurrentNbMade, value); }
        }

        /// <summary>
        /// Nombre d'éléments à traiter dans l'étape en cours (0 : inconnu).
        /// </summary>
        public long NbToMake { get; private set; }

        /// <summary>
        /// Indice de l'étape en cours (-1 : aucune).
        /// </summary>
        public int CurrentStepIndex { get; private set; } = -1;

        public int NbSteps
        {
            get
            {
                lock (_Verrou)
                {
                    return _Steps.Count;
                }
            }
        }

        /// <summary>
        /// Étape en cours, ou null.
        /// </summary>
        public ProgressStep CurrentStep
        {
            get
            {
                lock (_Verrou)
                {
                    return CurrentStepIndex >= 0 && CurrentStepIndex < _Steps.Count ? _Steps[CurrentStepIndex] : null;
                }
            }
        }

        /// <summary>
        /// Avancement de l'étape en cours, de 0 à 100 (-1 : inconnu).
        /// </summary>
        public int Percent
        {
            get
            {
                long total = NbToMake;
                if (total <= 0)
                {
                    return -1;
                }
                return (int)Math.Max(0, Math.Min(100, CurrentNbMade * 100 / total));
            }
        }

        public delegate void ChangeGeneralProgressionEventHandler(ProgressStats Stats, int Pourcent);

        /// <summary>
        /// Avancement général (de 0 à 100, selon l'étape atteinte) à chaque changement d'étape.
        /// </summary>
        public event ChangeGeneralProgressionEventHandler ChangeGeneralProgression;

        public ProgressStep this[int Index]
        {
            get
            {
                lock (_Verrou)
                {
                    return _Steps[Index];
                }
            }
        }

        /// <summary>
        /// Oublie les étapes annoncées.
        /// </summary>
        public void ClearSteps()
        {
            lock (_Verrou)
            {
                _Steps.Clear();
                CurrentStepIndex = -1;
                NbToMake = 0;
                CurrentNbMade = 0;
            }
        }

        public void AddStep(ProgressStep Step)
        {
            lock (_Verrou)
            {
                _Steps.Add(Step);
            }
        }

        /// <summary>
        /// Passe à l'étape donnée, qui compte NbToMake éléments ; le compte des éléments traités repart de 0.
        /// </summary>
        public void ChangeToStep(int Index, long NbToMake)
        {
            lock (_Verrou)
            {
                CurrentStepIndex = Index;
                this.NbToMake = NbToMake;
                CurrentNbMade = 0;
            }
            int nb = NbSteps;
            ChangeGeneralProgression?.Invoke(this, nb == 0 ? 0 : Math.Min(100, Index * 100 / nb));
        }
    }
}
