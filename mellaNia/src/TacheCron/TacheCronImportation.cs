/*
 * Tâche planifiée d'importation d'un fichier fournisseur : le fichier est lu selon la définition
 * de ses arguments, chacune de ses fiches est cherchée dans la base et dans le showroom puis mise
 * en attente dans tmpmodele. Les messages et les erreurs de la lecture vont au journal de la tâche ;
 * quand les modèles sont à créer automatiquement, le travail des fiches en attente passe une
 * minute plus tard (une fiche n'est prise qu'une minute après sa mise en attente).
 */
using System;
using LoadResources;
using mellaNia.Common;
using mellaNia.EDI;
using mellaNia.Importateur;
using mellaNia.Utilitaire;
using norroZo.Utilitaire;
using Referencier.Utilitaires;
using RepGestionBase;

namespace mellaNia.TacheCron
{
    public class TacheCronImportation : CronTache, IExtracteur
    {
        private ContexteReplicateur _Ctx;

        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            _Ctx = ctx;
            ArgsImportations args = ArgsImportations.LoadFromXML(Config);
            IModeleNew importateur = new IModeleNew(args.Importation, this, args.Fichier, args.No_Saison, args.No_Collection, args.No_Fournisseur)
            {
                CodeRFS = args.CodeRFS,
                CreationAutomatique = args.CreationAutomatique
            };
            LecteurFile lecteur = LecteurFile.ReturnLecteurEDI(args.Fichier, args.Importation, (source, ligne) => importateur.AjouterLigne(ctx), this, TImp.Modele);
            int erreurs = lecteur.Run(ctx.ProgressTraitment, importateur);
            int fiches = importateur.MettreEnAttente(ctx);

            lock (UtilitaireTmpModele._TmpModeleLock)
            {
                UtilitaireTmpModele.controleTmp++;
            }
            if (args.CreationAutomatique)
                ctx.EnqueueWork(new TravailTmpModele(), DateTime.Now.AddSeconds(61));

            erreurs += importateur.NbErreurs;
            OutArgs.IsError = erreurs > 0;
            OutArgs.Message = LoadPack.StringFormat("{0} : {1} fiches lues, {2} erreurs", args.Fichier, fiches, erreurs);
        }

        public void Message(string Msg)
        {
            _Ctx.Logs.Info("{0}", Msg);
        }

        public void Erreur(string Msg)
        {
            _Ctx.Logs.Warning("{0}", Msg);
        }
    }
}
