using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using AvForm;
using LienSGBDM;
using LoadResources;
using NetworkLayer.Comm;
using RepClient;
using RepDaemon;
using TemplateObjet;
using TemplateRecord;
using Tests.RepGestionBase;
using Xunit;

namespace Tests.Parametrage
{
    /// <summary>
    /// La fiche d'un service de réplication, ouverte par son nom de type : création (avec son
    /// certificat pris dans le magasin du système et ses tâches planifiées), modification et refus
    /// d'une fiche incomplète (sous Xvfb, service lancé).
    /// </summary>
    [Collection("Base")]
    public class VisualRepRecordTests : IDisposable
    {
        /// <summary>
        /// Certificat auto-signé (public) d'un service « rep2.local ».
        /// </summary>
        internal const string Certificat = "MIICBjCCAW+gAwIBAgIUMYVz93euwunk3jtdP3cfneot9i8wDQYJKoZIhvcNAQELBQAwFTETMBEGA1UEAwwKcmVwMi5sb2NhbDAeFw0yNjEyMTgxMzIxMTdaFw0zNjEyMTUxMzIxMTdaMBUxEzARBgNVBAMMCnJlcDIubG9jYWwwgZ8wDQYJKoZIhvcNAQEBBQADgY0AMIGJAoGBAKK5p+2ywuPNImzaXJxMb2u7+Z8swUlXhcV9NSmndWBVLu8R3RZax2c6nccAB5QWeVIf5G2+uDxrnfD3C/y3t3Fi4A9tQvSxKp//ubx/b9+A6fWE5Y4tO5VsHaD1YRF1+gcm8zEDgbg2OA4VsbEEGNO3xnVS6W20JCRFCxwITmsXAgMBAAGjUzBRMB0GA1UdDgQWBBRaqr5dQQ6fAXILxLL/AM5jjKfGVTAfBgNVHSMEGDAWgBRaqr5dQQ6fAXILxLL/AM5jjKfGVTAPBgNVHRMBAf8EBTADAQH/MA0GCSqGSIb3DQEBCwUAA4GBAHEkPzeYJdvkZaIEFdmsImtzkNw6Vhptiolfiy0a1EypegNPe1G/yvbltjnbZl363KugTFaF5+62OvYSQHq83M1SV9TWzoq+gZQyyPmVH3JMREzOu+S+wOjfWbiQHnS/arl62duEX9lwcXHjKSbynoNEo1m1GQRMHJummYRHiP+J";

        internal const string TypeFiche = "Parametrage.Replication.VisualRepRecord, Parametrage";

        private readonly ServiceReplication _Service = Base.ServiceDemarre();

        public void Dispose()
        {
            SGBDM.Deconnecter();
            using (var ctx = _Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM rep_replicateur WHERE no_rep_replicateur <> 1");
                ctx.SqlExecute("DELETE FROM crontab");
                ctx.SqlExecute("DELETE FROM magasin WHERE no_magasin = 16385");
            }
            _Service.Arreter();
        }

        internal static void Saisir(Control Fiche, string Nom, string Texte)
        {
            Fiche.Controls.Find(Nom, true).Single().Text = Texte;
        }

        private static void Valider(Form Fenetre)
        {
            ((Button)Fenetre.Controls.Find("vOk", true).Single()).PerformClick();
        }

        [Fact]
        public void LeCertificatDuServiceSImporteDepuisLeServiceEtCrypteLaLiaison()
        {
            string dossier = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string p12 = Path.Combine(dossier, "service.p12");
            // PKCS#12 chiffré en 3DES, que Mono sait lire
            Process.Start("sh", $"-c \"cd {dossier} && openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -keyout cle.pem -out cert.pem 2>/dev/null && openssl pkcs12 -export -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1 -in cert.pem -inkey cle.pem -passout pass:secret -out service.p12\"").WaitForExit();
            Reglages reglages = Base.Reglages();
            reglages.Cryptage = TALDABEXCrypting.Always;
            reglages.MethodeCryptage = TALDABEXCryptingMethod.DES3;
            reglages.Certificat = p12;
            reglages.MotDePasseCertificat = "secret";
            ServiceReplication service = Base.ServiceDemarre(reglages);
            SGBDM.Connecter(new ProgressTraitment(LString.From("fiche"), null, null), "127.0.0.1", _Service.ListeningPort, "admin", "secret", Base.Reglages().Base);
            try
            {
                using (Reponses reponses = new Reponses())
                using (Form parent = new Form())
                {
                    parent.Show();
                    Form fenetre = RecordSQLObject.Ouvrir(TypeFiche, "", parent, () => { });
                    RecordSQLObject fiche = fenetre.Controls.OfType<RecordSQLObject>().Single();
                    Saisir(fiche, "vTextBox1", "127.0.0.1");
                    Saisir(fiche, "vTextBox2", service.ListeningPort.ToString());
                    ((MenuItem)fiche.GetType().GetField("vMenuItem2", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fiche)).PerformClick();
                    string empreinte = new X509Certificate2(p12, "secret").Thumbprint;
                    ThemesTests.Attendre(() => fiche.Controls.Find("vLabelCertif", true).Single().Text.Contains(empreinte), () => string.Join("\n", reponses.Messages));
                    fenetre.Close();
                }
                // La clé de session d'un poste passe sous la clé du certificat, puis la liaison est cryptée.
                RepStream poste = new RepStream();
                poste.Open(new ProgressTraitment(LString.From("poste"), null, null), "127.0.0.1", "admin", "secret", new OpenConfig { ignore_certificate = true }, service.ListeningPort);
                Assert.Equal("16384", poste.CurrentUser.No_Profil);
                poste.Close();
            }
            finally
            {
                service.Arreter();
                Directory.Delete(dossier, true);
            }
        }

        [Fact]
        public void UnServiceSeCreeAvecSonCertificatEtSesTachesPuisSeModifie()
        {
            using (var ctx = _Service.Contexte())
            {
                ctx.SqlExecute("DELETE FROM crontab");
                ctx.SqlExecute("INSERT INTO magasin (no_magasin, code_magasin, nom) VALUES (16385, '7', 'Centre') ON CONFLICT (no_magasin) DO UPDATE SET code_magasin = '7'");
            }
            X509Certificate2 certificat = new X509Certificate2(Convert.FromBase64String(Certificat));
            X509Store magasin = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            magasin.Open(OpenFlags.ReadWrite);
            magasin.Add(certificat);
            magasin.Close();
            SGBDM.Connecter(new ProgressTraitment(LString.From("fiche"), null, null), "127.0.0.1", _Service.ListeningPort, "admin", "secret", Base.Reglages().Base);
            try
            {
                using (Form parent = new Form())
                {
                    parent.Show();
                    bool enregistree = false;
                    Form fenetre = RecordSQLObject.Ouvrir(TypeFiche, "", parent, () => enregistree = true);
                    Assert.Equal("Ajout d'un serveur de réplication", fenetre.Text);
                    RecordSQLObject fiche = fenetre.Controls.OfType<RecordSQLObject>().Single();
                    Saisir(fiche, "vTextBox1", "rep2.local");
                    Saisir(fiche, "vTextBox2", "7011");
                    Saisir(fiche, "vTextBox13", "Entrepôt");
                    Saisir(fiche, "avRechFile1", "7");
                    Saisir(fiche, "avRechFileRep", "1");
                    Saisir(fiche, "vTextBoxSmtpHost", "127.0.0.1");
                    // Sans certificat, la fiche n'est pas enregistrée.
                    Valider(fenetre);
                    Assert.False(fenetre.IsDisposed);
                    ((MenuItem)fiche.GetType().GetField("menuItemDepuisStore", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(fiche)).PerformClick();
                    StoreCertificatesChooser choix = Application.OpenForms.OfType<StoreCertificatesChooser>().Single();
                    ListBox liste = (ListBox)choix.Controls.Find("vListe", true).Single();
                    liste.SelectedItem = liste.Items.Cast<X509Certificate2>().First(c => c.Thumbprint == certificat.Thumbprint);
                    ((Button)choix.Controls.Find("vOk", true).Single()).PerformClick();
                    Assert.Contains("rep2.local", fiche.Controls.Find("vLabelCertif", true).Single().Text);
                    Valider(fenetre);
                    ThemesTests.Attendre(() => enregistree && fenetre.IsDisposed);

                    string no;
                    using (var ctx = _Service.Contexte())
                    {
                        no = ctx.SqlGet<string>("SELECT no_rep_replicateur::text FROM rep_replicateur WHERE url = 'rep2.local' AND port = 7011 AND no_magasin = 16385 AND no_replicateur_maitre = 1 AND complete_name = 'entrepôt' AND pem_certificate <> ''");
                        Assert.NotNull(no);
                        Assert.Contains("<RepAlias>Entrepôt</RepAlias>", ctx.SqlGet<string>("SELECT repconf FROM rep_replicateur WHERE no_rep_replicateur::text = {0}", no));
                        Assert.Equal(2, ctx.SqlQueryScalar<long>("SELECT count(*) FROM crontab WHERE libelle IN ('purge du répertoire temporaire', 'maintenance hebdomadaire de la base')"));
                    }

                    // « provisoirement suspendu » ne montre que le bit Disable de l'action du service
                    using (var ctx = _Service.Contexte())
                        ctx.SqlExecute("UPDATE rep_replicateur SET action = 4097 WHERE no_rep_replicateur::text = {0}", no);
                    fenetre = RecordSQLObject.Ouvrir(TypeFiche, no, parent, () => { });
                    Assert.True(((CheckBox)fenetre.Controls.Find("vCheckBoxDeAct", true).Single()).Checked);
                    fenetre.Close();
                    using (var ctx = _Service.Contexte())
                        ctx.SqlExecute("UPDATE rep_replicateur SET action = 4096 WHERE no_rep_replicateur::text = {0}", no);

                    enregistree = false;
                    fenetre = RecordSQLObject.Ouvrir(TypeFiche, no, parent, () => enregistree = true);
                    Assert.Equal("Configuration d'un serveur de réplication", fenetre.Text);
                    fiche = fenetre.Controls.OfType<RecordSQLObject>().Single();
                    Assert.Equal("rep2.local", fiche.Controls.Find("vTextBox1", true).Single().Text);
                    Assert.False(((CheckBox)fiche.Controls.Find("vCheckBoxDeAct", true).Single()).Checked);
                    Saisir(fiche, "vTextBox13", "Réserve");
                    Valider(fenetre);
                    ThemesTests.Attendre(() => enregistree && fenetre.IsDisposed);
                    using (var ctx = _Service.Contexte())
                    {
                        Assert.Equal("réserve", ctx.SqlGet<string>("SELECT complete_name FROM rep_replicateur WHERE no_rep_replicateur::text = {0}", no));
                        Assert.Equal("4096", ctx.SqlGet<string>("SELECT action::text FROM rep_replicateur WHERE no_rep_replicateur::text = {0}", no));
                    }
                }
            }
            finally
            {
                magasin.Open(OpenFlags.ReadWrite);
                magasin.Remove(certificat);
                magasin.Close();
            }
        }
    }
}
