/*
 * Tâche planifiée d'importation des photos d'un dossier : chaque fichier porte le code du modèle
 * qu'il illustre (« REF123.jpg », « REF123_2.jpg » pour la deuxième photo) ; ses photos, dans
 * l'ordre des noms, sont ajoutées au diaporama de chaque critère-modèle du modèle (créé s'il n'en
 * a pas). Un fichier sans modèle est signalé et laissé dans le dossier.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LoadResources;
using norroZo.Utilitaire;
using Referencier.Utilitaires;
using RepGestionBase;

namespace mellaNia.TacheCron
{
    public class TacheCronPhotoParDossier : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            ArgsPhotoParDossier args = ArgsPhotoParDossier.LoadFromXML(Config);
            int photos = 0, erreurs = 0;
            foreach (IGrouping<string, string> modele in Directory.GetFiles(args.Dossier, args.Filtre).OrderBy(f => f, StringComparer.OrdinalIgnoreCase).GroupBy(f => _CodeModele(f, args.Separateur), StringComparer.OrdinalIgnoreCase))
            {
                List<long> critmods = ctx.SqlList<long>("SELECT c.no_critmod FROM critmod AS c JOIN modele AS m USING (no_modele) WHERE lower(m.code_modele) = lower({0}) AND c.quarantaine = 0 AND m.quarantaine = 0", modele.Key);
                if (critmods.Count == 0)
                {
                    erreurs++;
                    ctx.Logs.Warning("{0}", LoadPack.StringFormat("Aucun modèle de code {0} pour {1}", modele.Key, string.Join(", ", modele.Select(Path.GetFileName))));
                    continue;
                }
                foreach (long critmod in critmods)
                {
                    long? sequence = ctx.SqlGet<long?>("SELECT no_sequencephoto FROM critmod WHERE no_critmod = {0}", critmod);
                    MetierSequencePhoto diaporama = sequence == null ? new MetierSequencePhoto(ctx.UserParams) : MetierSequencePhoto.LoadFromSequencePhoto(ctx, sequence.Value);
                    if (sequence == null)
                        diaporama.SetSequencePhotoNom(modele.Key);
                    foreach (string fichier in modele)
                        diaporama.AddPhoto(fichier);
                    diaporama.SetLien("critmod", "no_critmod", critmod);
                    diaporama.Sauvegarde(ctx);
                }
                photos += modele.Count();
                ctx.Logs.Info("{0}", LoadPack.StringFormat("{0} : {1} photo(s) sur {2} critère(s)-modèle(s)", modele.Key, modele.Count(), critmods.Count));
                if (args.Supprimer)
                {
                    foreach (string fichier in modele)
                        File.Delete(fichier);
                }
            }
            OutArgs.IsError = erreurs > 0;
            OutArgs.Message = LoadPack.StringFormat("{0} photo(s) importée(s), {1} modèle(s) introuvable(s)", photos, erreurs);
        }

        /// <summary>
        /// Le code du modèle d'un fichier : son nom sans extension, moins le rang de la photo qui suit le séparateur.
        /// </summary>
        private static string _CodeModele(string Fichier, char Separateur)
        {
            string nom = Path.GetFileNameWithoutExtension(Fichier);
            int position = nom.LastIndexOf(Separateur);
            return position > 0 && nom.Substring(position + 1).All(char.IsDigit) && position < nom.Length - 1 ? nom.Substring(0, position) : nom;
        }
    }
}
