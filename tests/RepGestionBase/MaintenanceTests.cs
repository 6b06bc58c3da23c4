using System.IO;
using System.Net;
using RepCommon.Constantes;
using RepGestionBase.Replication.Utilities;
using RepGestionBase.Utilitaire;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Règles d'accès des fichiers (.acl) et cartes de réplication.
    /// </summary>
    public class MaintenanceTests
    {
        [Fact]
        public void LesReglesAclAutorisentEtRefusent()
        {
            string fichier = Path.GetTempFileName();
            ACLHandler.Create()
                .AllowFor(ACLHandler.AccessRight.Read, "user:5")
                .AllowFrom(ACLHandler.AccessRight.All, IPAddress.Loopback)
                .DenyFrom(ACLHandler.AccessRight.Delete, IPAddress.Loopback)
                .AllowAllForAdmin()
                .ApplyForFile(fichier);
            ACLHandler acl = ACLHandler.LoadForFile(fichier);
            Assert.Equal(ACLHandler.AccessRight.Read | ACLHandler.AccessRight.Write, acl.WhatCanIDo(IPAddress.Loopback));
            Assert.Equal(ACLHandler.AccessRight.Read, acl.WhatCanIDo(null, "user:5"));
            Assert.Equal(ACLHandler.AccessRight.All, acl.WhatCanIDo(null, ACLHandler.Admin));
            Assert.Equal(ACLHandler.AccessRight.None, acl.WhatCanIDo(IPAddress.IPv6Loopback, "user:6"));
            Assert.Equal(ACLHandler.AccessRight.None, ACLHandler.LoadForFile(fichier + ".absent").WhatCanIDo(IPAddress.Loopback));
            File.Delete(fichier + ".acl");
            File.Delete(fichier);
        }

        [Fact]
        public void UneCarteSeSauveSeRelitEtSeCompare()
        {
            RepMap a = new RepMap();
            a[RepPriorities.Normal, 1] = 10;
            a[RepPriorities.Normal, 1] = 4;
            a[RepPriorities.HIGH, 2] = 7;
            RepMap relue = RepMap.CreateFromString(a.SaveToString());
            Assert.Equal(10ul, relue[RepPriorities.Normal, 1]);
            Assert.Equal(7ul, relue[RepPriorities.HIGH, 2]);
            Assert.Equal(0ul, relue[RepPriorities.Normal, 3]);

            RepMap b = new RepMap();
            b[RepPriorities.Normal, 1] = 6;
            b[RepPriorities.HIGH, 2] = 9;
            RepMap min = RepMap.MinimumOf(a, b), max = RepMap.MaximumOf(new[] { a, b });
            Assert.Equal(6ul, min[RepPriorities.Normal, 1]);
            Assert.Equal(7ul, min[RepPriorities.HIGH, 2]);
            Assert.Equal(10ul, max[RepPriorities.Normal, 1]);
            Assert.Equal(9ul, max[RepPriorities.HIGH, 2]);
            Assert.Equal(10ul, a.GetMaxIDForNUR(1));
        }
    }
}
