/*
 * Runs a user-defined query against the central server on a background action and shows the
 * returned rows in the memory browse. Reload stores the arguments, cancels any load still running,
 * then runs _ChargeListe off the form's thread; when that succeeds, the resulting list becomes
 * Liste and the display is regenerated. The running ProgressTraitment is shared with CancelReload
 * under lock(this), while _LoadMutex makes a new load wait until the previous one has released it.
 * Derived classes supply FormatQuery to build the query from the arguments, and FillData to turn
 * the result rows into objects.
 */
using DesignProgress;
using Listes;
using RepGestionBase;
using RepGestionBase.Utilitaires;
using System.Collections.Generic;
using System.Windows.Forms;
using LoadResources;
using TemplateObjet;

namespace AvControl
{
    /// <summary>
    /// Un browse mémoire de type query, où les paramètres d'entrée sont définissables par l'utilisateur. La requête est envoyée au central par ce biais-ci.
    /// A surcharger pour créer les paramètres nécessaires, et les requêtes à associer.
    /// Usage rapide : 
    /// BrowseMemLiveQuery<MonType, string> browse = new ...;
    /// browse.Reload("Ma valeur");
    /// </summary>
    public abstract class BrowseMemLiveQuery<T, ConfType> : BrowseMem<T> where T : new()
    {
        // Pour ne pas lancer plusieurs load en parallèle.
        private readonly object _LoadMutex = new object();
        /// <summary>
        /// Progress of the load in flight, or null when none is running. It is set by the worker
        /// and cleared on success or by CancelReload, always under lock(this).
        /// </summary>
        private ProgressTraitment _LoadTraitment = null;
        /// <summary>
        /// Last arguments passed to Reload, kept for derived classes.
        /// </summary>
        protected ConfType Args = default(ConfType);

        public BrowseMemLiveQuery() : base()
        {
            UneLigneSur_2 = true;
        }

        public void Reload(ConfType Args)
        {
            Form OwnerForm = base.FindForm();
            // With no live owner form, nothing is loaded and the current list is left unchanged.
            if (OwnerForm == null || OwnerForm.IsDisposed) return;

            this.Args = Args;
            Traitment t = new Traitment() { QuietTime = -1, DeactiveLesSaisie = false };
            // Filled by the worker closure and read by the success closure, which runs only after
            // the worker has finished.
            List<T> liste = null;
            CancelReload();

            LienSGBDM.SGBDM.Action(base.FindForm(), (c) =>
            {
                // Published so that a later Reload or CancelReload can stop this load.
                lock (this) _LoadTraitment = c.ProgressTraitment;
                liste = _ChargeListe(c, Args);
            },
                delegate(Traitment tx)
                {
                    Liste = liste;
                    GeneListeNonThread();
                    lock (this) _LoadTraitment = null;
                }, delegate(Traitment tx, System.Exception ee)
                {
                    // A CancelException is the only error this handler answers true for.
                    if (ee is CancelException) return true;
                    return false;
                }, true
                );
        }

        public void CancelReload()
        {
            lock (this)
            {
                if (_LoadTraitment != null)
                {
                    // The reference is cleared right away, so a second call does nothing.
                    _LoadTraitment.SystemCancel();
                    _LoadTraitment = null;
                }
            }
        }

        private List<T> _ChargeListe(ContexteMetier ContexteMetier, ConfType Args)
        {
            bool bNoData = false;
            List<T> ret = new List<T>();
            try
            {
                // If the previous load still holds the monitor, this waits until it is released or
                // the wait is cancelled.
                ContexteMetier.ProgressTraitment.CancelableEnterMonitor(_LoadMutex);
                try
                {
                    UIInformLoading(LoadPack.Translate("Chargement des informations depuis le central..."));
                    try
                    {
                        LiveQuery q = new LiveQuery();
                        FormatQuery(ContexteMetier, q, Args);
                        LiveQuery.LiveResults r = q.Query(ContexteMetier.ProgressTraitment, LienSGBDM.SGBDM.Replicateur);
                        if (r == null)
                        {
                            bNoData = true;
                            // No result: the error message is shown and the list is empty.
                            return new List<T>();
                        }
                        else
                        {
                            T[] rx = new T[r.lignes.Count];
                            // The array has one slot per result row. Slots that FillData leaves
                            // null are dropped, so three rows with one null slot give a list of
                            // two items.
                            FillData(r.lignes, ref rx);
                            foreach (T l in rx)
                            {
                                if (l != null)
                                    ret.Add(l);
                            }
                        }
                    }
                    finally
                    {
                        // Any other exception still reaches UIInformLoaded before it propagates.
                        if (bNoData)
                            DisplayError("Impossible de récupérer les informations à partir du central !");
                        else UIInformLoaded();
                    }
                }
                finally
                {
                    // The exit is reached only after the enter has succeeded, because the try
                    // block starts after it.
                    System.Threading.Monitor.Exit(_LoadMutex);
                }
            }
            catch (CancelException)
            {
            }
            // After a cancellation this returns the items gathered so far, which may be none.
            return ret;
        }

        protected abstract void FormatQuery(ContexteMetier ContexteMetier, LiveQuery Query, ConfType Args);
        protected abstract void FillData(List<string[]> Results, ref T[] DataRow);
    }
}
