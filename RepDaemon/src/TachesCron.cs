/*
 * Le plugin « RepDaemon » : les tâches planifiées du service lui-même, que chaque service
 * reçoit à sa création (CronTache.CreateCronTaskForNewRep) : purge du dossier temporaire,
 * recherche de mises à jour, remise en exploitation des opérations en erreur, maintenance
 * de la base (balayage de la quarantaine, VACUUM) ; les vues des statistiques de la vitrine
 * (MaterialView de norteRo) ; et la mise à jour des ventes avec la clôture des journées
 * (MAJJourneeNF525 de piu-Ventes), réglée par la tâche.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IOLicence;
using LoadResources;
using norroZo.Utilitaire;
using PlugIns;
using RepCommon;
using RepCommon.Utilitaires;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire;
using evroBex;

namespace RepDaemon
{
    public class PluginRepDaemon : Plugin
    {
        protected override string GetName()
        {
            return "RepDaemon";
        }

        protected override PluginEntry[] GetEntries()
        {
            string groupe = LoadPack.Translate("Service de réplication");
            return new PluginEntry[]
            {
                new PluginCronTache(LoadPack.Translate("Purge du répertoire temporaire"), typeof(TachesCron.PurgeTempFiles), null, groupe, new CSTRights[0]),
                new PluginCronTache(LoadPack.Translate("Recherche de mises à jour"), typeof(TachesCron.SearchUpdate), null, groupe, new CSTRights[0]),
                new PluginCronTache(LoadPack.Translate("Remise en exploitation des opérations râtées"), typeof(TachesCron.RepostOperations), null, groupe, new CSTRights[0]),
                new PluginCronTache(LoadPack.Translate("Maintenance de la base"), typeof(TachesCron.BDDMaintenance), null, groupe, new CSTRights[0]),
                new PluginCronTache(LoadPack.Translate("Vues des statistiques de la vitrine"), typeof(TachesCron.MaterialView), null, groupe, new CSTRights[0]),
                new PluginCronTache(LoadPack.Translate("Mise à jour des ventes et clôture"), typeof(TachesCron.MAJVentes), "RepCommon.ParameCaisse, piu-Ventes", groupe, new CSTRights[0])
            };
        }
    }
}

namespace RepDaemon.TachesCron
{
    /// <summary>
    /// Supprime du dossier temporaire du service les fichiers et dossiers de plus d'un jour.
    /// </summary>
    public class PurgeTempFiles : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            DateTime limite = DateTime.Now.AddDays(-1);
            int nb = 0;
            DirectoryInfo dossier = new DirectoryInfo(ctx.TmpExePath);
            if (dossier.Exists)
                foreach (FileSystemInfo element in dossier.GetFileSystemInfos())
                {
                    ctx.ProgressTraitment.CancelCheck();
                    if (element.LastWriteTime >= limite)
                        continue;
                    if (element is DirectoryInfo)
                        ((DirectoryInfo)element).Delete(true);
                    else
                        element.Delete();
                    nb++;
                }
            OutArgs.Message = LoadPack.StringFormat("{0} élément(s) supprimé(s) de {1}", nb, ctx.TmpExePath);
        }
    }

    /// <summary>
    /// Demande au service de planifier sa mise à jour ; ce service ne se met pas à jour lui-même.
    /// </summary>
    public class SearchUpdate : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            ctx.Daemon.PlanUpdate(new ParamMajRensaren { DatePrevue = DateTime.Now }, ctx.ProgressTraitment);
        }
    }

    /// <summary>
    /// Rejoue les opérations enregistrées en erreur ; celles qui échouent encore restent en erreur.
    /// </summary>
    public class RepostOperations : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            int reussies = 0;
            List<string> erreurs = new List<string>();
            foreach (long id in ctx.SqlList<long>("SELECT op_id FROM operations WHERE flag & {0} <> 0 ORDER BY pk_id", (int)OperationFlag.Error))
            {
                RepJob job = RepJob.LoadFromBase(ctx.ProgressTraitment, ctx.SqlConnection, (ulong)id);
                job.F = OperationFlag.NonDefini;
                ctx.SqlExecute("DELETE FROM operations WHERE op_id = {0} AND flag & {1} <> 0", id, (int)OperationFlag.Error);
                try
                {
                    new Operation(job).TraitementOperation(ctx);
                    reussies++;
                }
                catch (Exception e)
                {
                    job.StoreWithError(ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection, e);
                    erreurs.Add(LoadPack.StringFormat("Opération {0} : {1}", job, e.Message));
                }
            }
            OutArgs.IsError = erreurs.Count > 0;
            OutArgs.Message = LoadPack.StringFormat("{0} opération(s) rejouée(s)", reussies) + (erreurs.Count > 0 ? "\n" + string.Join("\n", erreurs) : "");
        }
    }

    /// <summary>
    /// Balaie les lignes en quarantaine et les codes-barres orphelins des tables de la base (Balai ; les tables
    /// rep_* de la réplication sont des tables système, qu'il laisse), puis la nettoie et l'analyse (VACUUM ANALYZE).
    /// </summary>
    public class BDDMaintenance : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            InfoTables schema = new InfoTables();
            ctx.SqlForEach("SELECT table_name, column_name FROM information_schema.columns WHERE table_schema = ANY (current_schemas(false)) ORDER BY table_name, ordinal_position", (DataZalvaren r) =>
            {
                InfoTable table = schema.ReturnObject(r.GetString(0));
                if (table == null)
                    schema.Add(table = new InfoTable(r.GetString(0), r.GetString(0).StartsWith("rep_") ? TypeTable.Systeme : TypeTable.Normal));
                table.Champs.Add(new InfoChamp(r.GetString(1)));
            });
            OutArgs.Message = LoadPack.StringFormat("{0} ligne(s) en quarantaine supprimée(s)", new Balai().Balayage(ctx.ProgressTraitment, ctx.SqlConnection, ctx.RepEnvironment, schema));
            using (ctx.LogDoing("Maintenance de la base"))
                ctx.SqlExecute("VACUUM ANALYZE");
        }
    }

    /// <summary>
    /// Crée et rafraîchit les vues matérialisées des statistiques de la vitrine.
    /// </summary>
    public class MaterialView : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            norteRo.Utilitaire.MaterialView.traitement(ctx);
        }
    }

    /// <summary>
    /// Met à jour le stock par les ventes de la période, clôture les journées et corrige les stocks négatifs,
    /// selon les réglages de la tâche (ParameCaisse en XML).
    /// </summary>
    public class MAJVentes : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            ParameCaisse args = (ParameCaisse)TemplateObjet.Serialization.XmlSerialiseurs.Pour(typeof(ParameCaisse)).Deserialize(new StringReader(Config));
            new MAJJourneeNF525(args).MettreAJour(ctx);
        }
    }
}
