using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NetworkLayer.Utilitaires;
using Xunit;

namespace Tests.NetworkLayer
{
    public class CookieAwareWebClientTests
    {
        [Fact]
        public void GardeLesCookiesEntreDeuxRequetes()
        {
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            int port = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            string prefixe = "http://127.0.0.1:" + port + "/";
            HttpListener serveur = new HttpListener();
            serveur.Prefixes.Add(prefixe);
            serveur.Start();
            Task.Run(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext ctx = serveur.GetContext();
                    if (ctx.Request.Url.AbsolutePath == "/login")
                    {
                        ctx.Response.Headers.Add("Set-Cookie", "session=abc123; Path=/");
                    }
                    byte[] corps = Encoding.UTF8.GetBytes(ctx.Request.Headers["Cookie"] ?? "aucun");
                    ctx.Response.OutputStream.Write(corps, 0, corps.Length);
                    ctx.Response.Close();
                }
            });

            CookieAwareWebClient client = CookieAwareWebClient.GetNetWebClient(new CookieContainer());
            Assert.Equal("aucun", client.DownloadString(prefixe + "login"));
            Assert.Equal("session=abc123", client.DownloadString(prefixe + "page"));
            serveur.Stop();
        }
    }
}
