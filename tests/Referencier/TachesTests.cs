using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using NetworkLayer.Utilitaires;
using norroZo.Utilitaire;
using Referencier.Utilitaires;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Referencier
{
    /// <summary>
    /// Exportation EDI des commandes et importation des photos d'un dossier. Les numéros du jeu d'essai ont le NUR 9.
    /// </summary>
    [Collection("Base")]
    public class TachesTests
    {
        private const long Magasin = 6000009, Modele = 6016393, Critmod = 6032777, Taille = 6049161, Article = 6065545, Code = 6081929, Commande = 6098313;

        private static string Dossier()
        {
            string dossier = Path.Combine(Path.GetTempPath(), "referencier-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            return dossier;
        }

        [Fact]
        public void LesCommandesSontExporteesEnUnEchangeEancomOrders()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            try
            {
                ctx.SqlExecute("DELETE FROM detcde; DELETE FROM ligcde; DELETE FROM entcde; DELETE FROM critcode WHERE no_critmod = {0}; DELETE FROM code WHERE no_code = {1}", Critmod, Code);
                ctx.SqlExecute("DELETE FROM article WHERE no_article = {0}; DELETE FROM libtaille WHERE no_libtaille = {1}; DELETE FROM critmod WHERE no_critmod = {2}; DELETE FROM modele WHERE no_modele = {3}; DELETE FROM magasin WHERE no_magasin = {4}", Article, Taille, Critmod, Modele, Magasin);
                ctx.SqlExecute("INSERT INTO magasin (no_magasin, libelle) VALUES ({0}, 'Paris+Nord+'); INSERT INTO modele (no_modele, code_modele) VALUES ({1}, 'E100'); INSERT INTO critmod (no_critmod, no_modele) VALUES ({2}, {1})", Magasin, Modele, Critmod);
                ctx.SqlExecute("INSERT INTO libtaille (no_libtaille, libelle) VALUES ({0}, 'T:'); INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille) VALUES ({1}, {2}, {3}, {0})", Taille, Article, Critmod, Magasin);
                ctx.SqlExecute("INSERT INTO code (no_code, code, type) VALUES ({0}, '3000000000097', 3); INSERT INTO critcode (no_critmod, no_libtaille, no_code) VALUES ({1}, {2}, {0})", Code, Critmod, Taille);
                ctx.SqlExecute("INSERT INTO entcde (no_entcde, no_magasin, date_ent) VALUES ({0}, {1}, '2026-03-02'); INSERT INTO ligcde (no_ligcde, no_entcde, no_critmod) VALUES ({0}, {0}, {2}); INSERT INTO detcde (no_detcde, no_ligcde, no_article, qt_cde) VALUES ({0}, {0}, {3}, 4)", Commande, Magasin, Critmod, Article);
                string dossier = Dossier();
                ArgsExportationEDI args = new ArgsExportationEDI { Emetteur = "3010000000001", Destinataire = "3020000000002", Contact = new string('A', 34) + "+ en trop", Destination = new VNWURL { Protocol = "file", Path = dossier } };
                Taches.ExportEDI tache = new Taches.ExportEDI { Config = args.ToXml() };
                Taches.Refusee(tache, ctx);

                CronTache.CronTacheRunOutArgs sortie = new CronTache.CronTacheRunOutArgs();
                tache.Lancer(ctx, sortie);

                Assert.False(sortie.IsError, sortie.Message);
                string[] lignes = File.ReadAllLines(Directory.GetFiles(dossier, "ORDERS-*.edi").Single());
                string reference = lignes[1].Split('+')[5].TrimEnd('\'');
                Assert.Equal("UNA:+.? '", lignes[0]);
                Assert.StartsWith("UNB+UNOC:3+3010000000001:14+3020000000002:14+", lignes[1]);
                Assert.Equal(new[]
                {
                    "UNH+1+ORDERS:D:96A:UN:EAN008'", "BGM+220+" + Commande + "+9'", "DTM+137:20260302:102'", "NAD+BY+3010000000001::9++Paris?+Nord?+'",
                    "CTA+OC+:" + new string('A', 34) + "?+'", "NAD+SU+3020000000002::9'", "LIN+1++3000000000097:EN'", "PIA+1+E100:SA'", "IMD+F+98+T?:'", "QTY+21:4'",
                    "UNS+S'", "UNT+12+1'", "UNZ+1+" + reference + "'"
                }, lignes.Skip(2));
            }
            finally
            {
                // un magasin de plus changerait les duplications d'articles des autres tests
                ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin = {0}", Magasin);
            }
        }

        [Fact]
        public void LesPhotosDUnDossierVontAuDiaporamaDeLeurModele()
        {
            RepDaemon.ServiceReplication service = Base.ServiceDemarre();
            try
            {
                using (ContexteReplicateur ctx = service.Contexte())
                {
                    ctx.SqlExecute("DELETE FROM critmod WHERE no_critmod = {0}; DELETE FROM modele WHERE no_modele = {1}", Critmod, Modele);
                    ctx.SqlExecute("INSERT INTO modele (no_modele, code_modele) VALUES ({0}, 'R700'); INSERT INTO critmod (no_critmod, no_modele) VALUES ({1}, {0})", Modele, Critmod);
                    string dossier = Dossier();
                    foreach (string nom in new[] { "R700_1.png", "r700_2.png", "INCONNU.png" })
                    {
                        using (Bitmap image = new Bitmap(4, 4))
                            image.Save(Path.Combine(dossier, nom), ImageFormat.Png);
                    }
                    ArgsPhotoParDossier args = new ArgsPhotoParDossier { Dossier = dossier, Filtre = "*.png", Supprimer = true };
                    Taches.PhotoParDossier tache = new Taches.PhotoParDossier { Config = args.ToXml() };
                    Taches.Refusee(tache, ctx);

                    CronTache.CronTacheRunOutArgs sortie = new CronTache.CronTacheRunOutArgs();
                    tache.Lancer(ctx, sortie);

                    Assert.True(sortie.IsError);
                    Assert.Equal("2 photo(s) importée(s), 1 modèle(s) introuvable(s)", sortie.Message);
                    long sequence = ctx.SqlGet<long>("SELECT no_sequencephoto FROM critmod WHERE no_critmod = {0}", Critmod);
                    Assert.Equal("r700", ctx.SqlGet<string>("SELECT nom FROM sequencephoto WHERE no_sequencephoto = {0}", sequence));
                    Assert.Equal(2L, ctx.SqlGet<long>("SELECT count(*) FROM listesequencephoto WHERE no_sequencephoto = {0}", sequence));
                    Assert.Equal(new[] { "INCONNU.png" }, Directory.GetFiles(dossier).Select(Path.GetFileName));
                }
            }
            finally
            {
                service.Arreter();
            }
        }
    }
}
