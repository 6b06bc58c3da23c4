using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using NetworkLayer.Utilitaires;
using Xunit;

namespace Tests.NetworkLayer
{
    public class StreamsTests
    {
        [Fact]
        public void AStreamReaderLitEnAvantPuisEnArriere()
        {
            // plus grand que le tampon de 256 octets, fins de ligne mêlées, dernière ligne sans fin de ligne
            List<string> lignes = Enumerable.Range(0, 60).Select(i => "ligne é" + i + new string('x', i % 13)).ToList();
            string texte = string.Concat(lignes.Select((l, i) => l + (i % 2 == 0 ? "\r\n" : "\n")));
            texte = texte.Substring(0, texte.Length - 1) + "fin";
            lignes[lignes.Count - 1] += "fin";
            string fichier = Path.GetTempFileName();
            File.WriteAllText(fichier, texte, new UTF8Encoding(false));

            AStreamReader lecteur = new AStreamReader(fichier);
            List<string> lues = new List<string>();
            while (!lecteur.EndOfStream)
            {
                lues.Add(lecteur.ReadLine());
            }
            Assert.Equal(lignes, lues);

            lecteur.Revert();
            lecteur.Restart();
            lues.Clear();
            while (!lecteur.EndOfStream)
            {
                lues.Add(lecteur.ReadLine());
            }
            lignes.Reverse();
            Assert.Equal(lignes, lues);

            lecteur.Revert();
            lecteur.Restart();
            Assert.Equal(lignes.Last(), lecteur.ReadLine());

            // lu jusqu'au bout, Revert seul repart de l'autre bout
            while (!lecteur.EndOfStream)
            {
                lecteur.ReadLine();
            }
            lecteur.Revert();
            lues.Clear();
            while (!lecteur.EndOfStream)
            {
                lues.Add(lecteur.ReadLine());
                Assert.True(lues.Count <= lignes.Count, "lecture sans fin");
            }
            Assert.Equal(lignes, lues);
            lecteur.Close();
            File.Delete(fichier);
        }

        [Fact]
        public void CRLFProtectedStreamEncoderProtegeEtRestitue()
        {
            Random hasard = new Random(5);
            byte[] donnees = new byte[18000];
            hasard.NextBytes(donnees);
            for (int i = 0; i < donnees.Length; i += 37)
            {
                donnees[i] = (byte)(i % 2 == 0 ? 10 : 13);
            }
            MemoryStream support = new MemoryStream();
            new CRLFProtectedStreamEncoder(support, "\u001b~").Write(donnees, 0, donnees.Length);
            Assert.DoesNotContain((byte)10, support.ToArray());
            Assert.DoesNotContain((byte)13, support.ToArray());

            foreach (int morceau in new[] { 467, 2846, 1 })
            {
                CRLFProtectedStreamEncoder lecteur = new CRLFProtectedStreamEncoder(new MemoryStream(support.ToArray()), "\u001b~");
                MemoryStream relu = new MemoryStream();
                byte[] tampon = new byte[morceau];
                int lu;
                while ((lu = lecteur.Read(tampon, 0, morceau)) > 0)
                {
                    relu.Write(tampon, 0, lu);
                    Assert.True(relu.Length <= donnees.Length, "lecture sans fin");
                }
                Assert.Equal(donnees, relu.ToArray());
            }

            // d'une connexion qui n'a livré qu'une partie, la lecture rend ce qui est arrivé sans attendre la suite
            TcpListener ecoute = new TcpListener(IPAddress.Loopback, 0);
            ecoute.Start();
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, ((IPEndPoint)ecoute.LocalEndpoint).Port);
                using (TcpClient serveur = ecoute.AcceptTcpClient())
                {
                    serveur.GetStream().Write(support.ToArray(), 0, 100);
                    client.GetStream().ReadTimeout = 5000;
                    byte[] tampon = new byte[1000];
                    int lu = new CRLFProtectedStreamEncoder(client.GetStream(), "\u001b~").Read(tampon, 0, tampon.Length);
                    Assert.True(lu > 0);
                    Assert.Equal(donnees.Take(lu), tampon.Take(lu));
                }
            }
            ecoute.Stop();
        }

        [Fact]
        public void DummyStreamAvaleLesEcritures()
        {
            var s = new DummyStream();
            s.Write(new byte[] { 1, 2, 3 }, 0, 3);
            Assert.Equal(0, s.Length);
            Assert.Equal(0, s.Read(new byte[3], 0, 3));
        }
    }
}
