/*
 * Le programme du service de réplication : lit ses réglages (le fichier donné en argument, sinon
 * RepDaemon.config.xml à côté du programme), démarre le service et l'arrête proprement sur Ctrl+C
 * ou SIGTERM ; ses journaux s'écrivent dans son dossier de zone. Une base injoignable donne un message clair et le code de sortie 2.
 */
using System;
using System.IO;
using Mono.Unix;
using Mono.Unix.Native;

namespace RepDaemon
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string fichier = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RepDaemon.config.xml");
            Reglages reglages;
            try
            {
                reglages = Reglages.Lire(fichier);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Réglages illisibles ({0}) : {1}", fichier, e.Message);
                return 1;
            }

            // Journaux et audits NF525 du service dans son dossier de zone (audit-nf525, que lit l'archivage).
            logger.ULogSystem.Courant = new logger.ULogSystem(reglages.Zone, reglages.NUR);
            ServiceReplication service = Creer(reglages);
            try
            {
                service.Demarrer();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Démarrage impossible sur la base {0} : {1}", service.SqlPool.DbURL, (e.InnerException ?? e).Message);
                return 2;
            }

            UnixSignal.WaitAny(new[] { new UnixSignal(Signum.SIGINT), new UnixSignal(Signum.SIGTERM) });
            service.Arreter();
            return 0;
        }

        /// <summary>Crée le service avec ses requêtes.</summary>
        public static ServiceReplication Creer(Reglages Reglages)
        {
            return new ServiceReplication(Reglages, new Requete[] { new RequeteLogin(), new RequeteLive(), new RequeteOperation(), new RequeteTransaction(), new RequeteControle(), new RequeteTravail(), new RequeteFichier(), new RequeteImportSchema() });
        }
    }
}
