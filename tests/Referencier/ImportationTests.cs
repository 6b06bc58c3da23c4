using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using mellaNia.Common;
using mellaNia.Importateur;
using mellaNia.Utilitaire;
using Newtonsoft.Json;
using norroZo.Utilitaire;
using Referencier.Utilitaires;
using RepGestionBase;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Referencier
{
    /// <summary>
    /// Importation des fichiers fournisseurs : mise en attente des fiches dans tmpmodele (le showroom) puis création
    /// des modèles, de leurs tailles et de leurs codes-barres. Les numéros du jeu d'essai ont le NUR 9.
    /// </summary>
    [Collection("Base")]
    public class ImportationTests
    {
        private const long Marque = 5000009, Collection = 5016393, Alerte = 5032777;

        [Fact]
        public void LesFichesDUnFichierFournisseurSontMisesEnAttenteEtUneLigneSansCodeEstSignalee()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM tmpmodele; DELETE FROM marque WHERE no_marque = {0}", Marque);
                ctx.SqlExecute("INSERT INTO marque (no_marque, libelle, no_fournisseur) VALUES ({0}, 'Acme', 77)", Marque);
                string fichier = Path.GetTempFileName();
                File.WriteAllLines(fichier, new[]
                {
                    "code;libellé;marque;couleur;taille;gencod",
                    "P100;Pull;ACME;Bleu;S;3000000000011",
                    "P100;Pull;ACME;Bleu;M;3000000000028",
                    ";Sans code;ACME;Rouge;S;3000000000035",
                    "P200;Jupe;Autre;Noir;38;3000000000042"
                }, Encoding.UTF8);
                ArgsImportations args = new ArgsImportations { Fichier = fichier, No_Collection = Collection, No_Saison = 3, No_Fournisseur = 55 };
                args.Importation = LecteursTests.Definition(NormeEDI.Aucune, TSeparateur.PointVirgule,
                    new InfoChamp { Nom = ChampDImportation.Code_Modele, Colonne = 1 }, new InfoChamp { Nom = ChampDImportation.Libelle, Colonne = 2 },
                    new InfoChamp { Nom = ChampDImportation.Marque, Colonne = 3 }, new InfoChamp { Nom = ChampDImportation.Niveau1, Colonne = 4 },
                    new InfoChamp { Nom = ChampDImportation.Taille, Colonne = 5 }, new InfoChamp { Nom = ChampDImportation.Gencod, Colonne = 6 });
                args.Importation[OptionImportion.SautLigne] = new InfoOption { Donnee = 1 };
                Taches.Importation tache = new Taches.Importation { Config = args.ToXml() };
                Taches.Refusee(tache, ctx);

                CronTache.CronTacheRunOutArgs sortie = new CronTache.CronTacheRunOutArgs();
                tache.Lancer(ctx, sortie);
                Assert.True(sortie.IsError);
                Assert.EndsWith("2 fiches lues, 1 erreurs", sortie.Message);
                Assert.Equal(new[] { "P100 77 2 " + Marque, "P200 55 1" }, ctx.SqlList<string>("SELECT concat_ws(' ', modele->>'Code_Modele', no_fournisseur, jsonb_array_length(modele->'Tailles'), modele->'Marque'->>'No') FROM tmpmodele WHERE no_collection = {0} ORDER BY 1", Collection));

                // le même fichier relu met à jour les fiches du showroom au lieu d'en ajouter
                tache.Lancer(ctx, new CronTache.CronTacheRunOutArgs());
                Assert.Equal(2L, ctx.SqlGet<long>("SELECT count(*) FROM tmpmodele"));
            }
        }

        [Theory]
        [InlineData(TEncoding.UTF8)]
        [InlineData(TEncoding.Unicode)]
        [InlineData(TEncoding.BigEndianUnicode)]
        [InlineData(TEncoding.UTF32)]
        [InlineData(TEncoding.UTF7)]
        [InlineData(TEncoding.ASCII)]
        [InlineData(TEncoding.Default)]
        public void UnFichierAPositionsFusionneSesEnregistrementsEnteteEtLigneDansChaqueEncodage(TEncoding Encodage)
        {
            string fichier = Path.GetTempFileName();
            Encoding encodage = (Encoding)typeof(Encoding).GetProperty(Encodage.ToString()).GetValue(null);
            // entête (marque), ligne (modèle, libellé), puis une ligne de détail par taille
            File.WriteAllLines(fichier, new[] { "ignorée", "ENT ACME", "LIG P300 Robe", "38 3000000000059", "40 3000000000066" }, encodage);
            InfoImportation info = LecteursTests.Definition(NormeEDI.Aucune, TSeparateur.Aucun,
                new InfoChamp { Nom = ChampDImportation.Taille, Debut = 1, Fin = 2 }, new InfoChamp { Nom = ChampDImportation.Gencod, Debut = 4, Fin = 16 },
                new InfoChamp { Nom = ChampDImportation.Code_Modele, Debut = 21, Fin = 24 }, new InfoChamp { Nom = ChampDImportation.Libelle, Debut = 26, Fin = 29 },
                new InfoChamp { Nom = ChampDImportation.Marque, Debut = 34, Fin = 40 });
            info[OptionImportion.Encoding] = new InfoOption { Donnee = Encodage };
            info[OptionImportion.SautLigne] = new InfoOption { Donnee = 1 };
            info[OptionImportion.FusionEntete] = new InfoOption { Donnee = TBool.True };
            info[OptionImportion.Ligne] = new InfoOption { Donnee = "lig" };
            info[OptionImportion.Entete] = new InfoOption { Donnee = "ENT" };

            List<string> lignes = LecteursTests.Lire(fichier, info, new LecteursTests.Journal(), out int erreurs);

            Assert.Equal(new[] { "38|3000000000059|P300|Robe|ACME", "40|3000000000066|P300|Robe|ACME" }, lignes);
        }

        [Fact]
        public void LesFichesEnAttenteDeviennentDesModelesEtUneFicheEnErreurAlerteLesProfils()
        {
            RepDaemon.ServiceReplication service = Base.Service();
            using (ContexteReplicateur ctx = service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM tmpmodele; DELETE FROM messagerie; UPDATE profil SET infosyst = 0");
                ctx.SqlExecute("DELETE FROM critcode WHERE no_critmod IN (SELECT c.no_critmod FROM critmod c JOIN modele m USING (no_modele) WHERE m.code_modele = 'P500')");
                ctx.SqlExecute("DELETE FROM dispotaille WHERE no_critmod IN (SELECT c.no_critmod FROM critmod c JOIN modele m USING (no_modele) WHERE m.code_modele = 'P500'); DELETE FROM critmod WHERE no_modele IN (SELECT no_modele FROM modele WHERE code_modele = 'P500'); DELETE FROM modele WHERE code_modele = 'P500'");
                ctx.SqlExecute("INSERT INTO profil (no_profil, utilisateur, infosyst) VALUES ({0}, 'alerte', 2) ON CONFLICT (no_profil) DO UPDATE SET infosyst = 2, utilisateur = 'alerte'", Alerte);
                IModeleNew.StructureModele fiche = new IModeleNew.StructureModele { Code_Modele = "P500", Libelle = "Veste" };
                fiche.Collection.No = Collection;
                fiche.Niveau1.LibelleFourn = "Vert";
                fiche._Tailles["S"] = new IModeleNew.structureTaille { Taille = "S", Gencod = "3000000000073" };
                fiche._Tailles["M"] = new IModeleNew.structureTaille { Taille = "M", Gencod = "3000000000080", StockAlert = 2 };
                ctx.SqlExecute("INSERT INTO tmpmodele (no_tmpmodele, no_collection, modele, datemodele) VALUES (9, {0}, {1}::jsonb, now() - interval '2 minutes'), (16393, {0}, {2}::jsonb, now() - interval '2 minutes')",
                    Collection, JsonConvert.SerializeObject(fiche), JsonConvert.SerializeObject(new IModeleNew.StructureModele { Code_Modele = "P501" }));
                // une fiche illisible (un tableau JSON), lue la première : mise en erreur sans arrêter les suivantes
                ctx.SqlExecute("INSERT INTO tmpmodele (no_tmpmodele, no_collection, modele, datemodele) VALUES (32777, {0}, '[]'::jsonb, now() - interval '3 minutes')", Collection);

                UtilitaireTmpModele.controleTmp++;
                Assert.True(UtilitaireTmpModele.Traitement(ctx));

                long critmod = ctx.SqlGet<long>("SELECT c.no_critmod FROM critmod c JOIN modele m USING (no_modele) JOIN niveau1 n USING (no_niveau1) WHERE m.code_modele = 'P500' AND n.libelle = 'Vert' AND c.no_collection = {0}", Collection);
                Assert.Equal(new[] { "M 3000000000080 2.000", "S 3000000000073" }, ctx.SqlList<string>("SELECT concat_ws(' ', t.libelle, c.code, d.stockalerte) FROM critcode cc JOIN code c USING (no_code) JOIN libtaille t USING (no_libtaille) JOIN dispotaille d ON d.no_critmod = cc.no_critmod AND d.no_libtaille = cc.no_libtaille WHERE cc.no_critmod = {0} ORDER BY 1", critmod));
                Assert.Equal(new[] { "9  f", "16393 Fiche sans code modèle ou sans taille f" }, ctx.SqlList<string>("SELECT concat_ws(' ', no_tmpmodele, erreur, datemodele, auto_importation) FROM tmpmodele WHERE no_tmpmodele <> 32777 ORDER BY no_tmpmodele"));
                Assert.True(ctx.SqlGet<bool>("SELECT erreur <> '' AND datemodele IS NULL FROM tmpmodele WHERE no_tmpmodele = 32777"));
                Assert.Equal(1L, ctx.SqlGet<long>("SELECT count(*) FROM messagerie WHERE no_profil = {0} AND boite = 'recu'", Alerte));
            }
        }
    }
}
