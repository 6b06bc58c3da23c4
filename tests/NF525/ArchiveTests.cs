using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using LoadResources;
using RepCommon;
using RepDaemon;
using RepGestionBase;
using RepGestionBase.Replication;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.NF525
{
    /// <summary>
    /// Archives fiscales : InsArchive écrit l'archive signée d'une journée, d'un mois ou d'un exercice dans la zone
    /// du service ; la vérification de l'archive et SignedZipInputStream refusent une archive modifiée.
    /// La documentation de l'archive est lue dans l'assemblage piu-Ventes.
    /// </summary>
    [Collection("Base")]
    public class ArchiveTests : IDisposable
    {
        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            _Service.Arreter();
        }

        private string _Archiver(InsArchive.TypeGeneneration Type, string Fichier)
        {
            string chemin = Path.Combine(_Service.Config.ZonePath, "Archives", Fichier);
            File.Delete(chemin);
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Instructions envoi = new Instructions();
                envoi.Add(new InsArchive(Journee.Jour, "", Type) { TypeInstruction = TypeInstruction.UPDATEINSERT });
                ctx.SendToReplicateur(envoi);
            }
            Assert.True(File.Exists(chemin));
            return chemin;
        }

        /// <summary>Les fichiers de l'archive, dans leur ordre, et leur texte (UTF-8, marque d'ordre comprise).</summary>
        private static Dictionary<string, string> _Contenu(string Archive)
        {
            Dictionary<string, string> fichiers = new Dictionary<string, string>();
            using (ZipInputStream zip = new ZipInputStream(File.OpenRead(Archive)))
            {
                ZipEntry entree;
                while ((entree = zip.GetNextEntry()) != null)
                {
                    MemoryStream octets = new MemoryStream();
                    zip.CopyTo(octets);
                    fichiers[entree.Name] = Encoding.UTF8.GetString(octets.ToArray());
                }
            }
            return fichiers;
        }

        [Theory]
        [InlineData(InsArchive.TypeGeneneration.JourDate, "Journee/Archive20261218-NUR1.zip", "AR-R13-611-J-DS-20261218-NUR1.csv")]
        [InlineData(InsArchive.TypeGeneneration.MoisDate, "Mois/Archive202612-NUR1.zip", "AR-R12-63M-M-DS-202612-NUR1.csv")]
        [InlineData(InsArchive.TypeGeneneration.AnneDate, "Annee/Archive202601-202612-NUR1.zip", "AR-R13-63E-E-DS-202601-202612-NUR1.csv")]
        public void LArchiveDeLaPeriodeEstEcriteSigneeDansLaZone(InsArchive.TypeGeneneration Type, string Fichier, string Csv)
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Journee.Remplir(ctx);
            }
            string audit = Path.Combine(_Service.Config.ZonePath, "audit-nf525", "Gestion", "2026");
            Directory.CreateDirectory(audit);
            File.WriteAllText(Path.Combine(audit, "audit-nf525-20261218-NUR1.log"), "20\tArchivageFiscalPeriode\n");
            string archive = _Archiver(Type, Fichier);
            Dictionary<string, string> fichiers = _Contenu(archive);
            Assert.Contains("ArchivageFiscalPeriode", fichiers["audit-nf525/Gestion/audit-nf525-20261218-NUR1.log"]);
            Assert.Contains("Documentation de l'archive", fichiers["Documentation de l'archive.html"]);
            Assert.Contains(",O,,", fichiers[Csv]);
            Assert.False(fichiers.ContainsKey("Erreur.log"));
            Assert.True(Type == InsArchive.TypeGeneneration.AnneDate ? InsArchive.VerificationGrandTotalPeriodeExercice(archive) : InsArchive.VerificationGrandTotalPeriode(archive));
        }

        [Fact]
        public void UnDocumentModifieApresSaSignatureEstReleveDansLArchive()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Journee.Remplir(ctx);
                ctx.SqlExecute("UPDATE tvafacture SET tva = 3");
                // une adresse à accolades, recopiée telle quelle dans les factures
                ctx.SqlExecute("UPDATE rev_entite SET adresse1 = 'Bât {A}'");
            }
            // Une zone sans dossier d'audit NF525.
            if (Directory.Exists(Path.Combine(_Service.Config.ZonePath, "audit-nf525")))
                Directory.Delete(Path.Combine(_Service.Config.ZonePath, "audit-nf525"), true);
            Dictionary<string, string> fichiers = _Contenu(_Archiver(InsArchive.TypeGeneneration.JourDate, "Journee/Archive20261218-NUR1.zip"));
            Assert.Contains("AR-R12-61-J-DS-20261218-NUR1.csv Facture 1-1 ", fichiers["Erreur.log"]);
            // l'erreur nomme la facture elle-même (code société, année, numéro)
            Assert.Contains("Facture 1-1 - F2026", fichiers["Erreur.log"]);
            Assert.Contains(",Bât {A},", fichiers["AR-R12-61-J-DS-20261218-NUR1.csv"]);
        }

        [Fact]
        public void UneArchiveSigneeSOuvreEtUneArchiveModifieeEstRefusee()
        {
            using (ContexteReplicateur ctx = _Service.Contexte())
            {
                Journee.Remplir(ctx);
            }
            string archive = _Archiver(InsArchive.TypeGeneneration.JourDate, "Journee/Archive20261218-NUR1.zip");
            using (SignedZipInputStream zip = new SignedZipInputStream(File.OpenRead(archive)))
            {
                Assert.True(zip.VerifierArchive(_Service.CreateTraitment(LString.From("test"), "test")));
            }

            string modifiee = archive + ".modifiee.zip";
            using (ZipOutputStream sortie = new ZipOutputStream(File.Create(modifiee)))
            {
                foreach (KeyValuePair<string, string> fichier in _Contenu(archive))
                {
                    sortie.PutNextEntry(new ZipEntry(fichier.Key));
                    byte[] octets = Encoding.UTF8.GetBytes(fichier.Value.Replace("Boutique SARL", "Autre SARL"));
                    sortie.Write(octets, 0, octets.Length);
                }
            }
            using (SignedZipInputStream zip = new SignedZipInputStream(File.OpenRead(modifiee)))
            {
                Assert.False(zip.VerifierArchive(_Service.CreateTraitment(LString.From("test"), "test")));
            }
            Assert.False(InsArchive.VerificationGrandTotalPeriode(modifiee));
            File.Delete(modifiee);
        }
    }
}
