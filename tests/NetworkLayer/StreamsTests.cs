using System.IO;
using System.Text;
using NetworkLayer.Utilitaires;
using Xunit;

namespace Tests.NetworkLayer
{
    public class StreamsTests
    {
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
