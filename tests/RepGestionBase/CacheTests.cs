using System;
using System.Collections.Generic;
using RepGestionBase;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Caches des données de la base : un à un, en bloc, et leur magasin invalidé par table.
    /// </summary>
    [Collection("Base")]
    public class CacheTests
    {
        [Fact]
        public void LesCachesGardentEtInvalidentLeursDonnees()
        {
            RepDaemon.ServiceReplication demon = Base.Service();
            using (ContexteReplicateur ctx = demon.Contexte())
            {
                int lectures = 0;
                USingleCache<long, string> unParUn = new USingleCache<long, string>("libellés", (c, cle) => { lectures++; return c.SqlGet<string>("SELECT 'libellé ' || {0}::text", cle); }, "essai");
                Assert.Equal("libellé 4", unParUn.Fetch(ctx, 4));
                Assert.Equal("libellé 4", unParUn.Fetch(ctx, 4));
                Assert.Equal(1, lectures);
                unParUn.Invalidate(ctx, 4);
                unParUn.Fetch(ctx, 4);
                Assert.Equal(2, lectures);

                int chargements = 0;
                UBulkCache<int, int> enBloc = new UBulkCache<int, int>(null, false, "carrés", (c, donnees) =>
                {
                    chargements++;
                    c.SqlForEach("SELECT n, n * n FROM generate_series(1, 5) AS n", r => donnees[r.GetInt32(0)] = r.GetInt32(1));
                }, "carres");
                Assert.Equal(16, enBloc.Fetch(ctx, 4));
                Assert.Equal(0, enBloc.Fetch(ctx, 9));
                Assert.Equal(1, chargements);

                UCacheStore magasin = new UCacheStore();
                magasin.Add(unParUn);
                magasin.Add(enBloc);
                Assert.Same(unParUn, magasin.Get<long, string>());
                Assert.Same(enBloc, magasin.GetOrCreate<int, int>(() => null));
                Assert.Throws<LoadResources.LException>(() => magasin.Add(unParUn));

                magasin.Invalidate(ctx, new[] { "carres" });
                enBloc.Fetch(ctx, 1);
                Assert.Equal(2, chargements);
                unParUn.Fetch(ctx, 4);
                Assert.Equal(2, lectures);
                magasin.InvalidateAll(ctx);
                unParUn.Fetch(ctx, 4);
                Assert.Equal(3, lectures);
            }
        }
    }
}
