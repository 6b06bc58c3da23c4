using System.IO;
using System.Net;
using RepCommon.Constantes;
using RepGestionBase.ControlCle;
using RepGestionBase.Replication;
using RepGestionBase.Replication.Utilities;
using RepGestionBase.Utilitaire;
using Xunit;

namespace Tests.RepGestionBase
{
    /// <summary>
    /// Règles d'accès des fichiers (.acl), cartes de réplication, numéros d'opérations et contrôles de clés composites.
    /// </summary>
    public class MaintenanceTests
    {
        [Fact]
        public void LesReglesAclAutorisentEtRefusent()
        {
            string fichier = Path.GetTempFileName();
            ACLHandler.Create()
                .AllowFor(ACLHandler.AccessRight.Read, "user:5")
                .AllowFor(ACLHandler.AccessRight.Read | ACLHandler.AccessRight.Write, "user:7")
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
            // droits combinés (« Read, Write »)
            Assert.Equal(ACLHandler.AccessRight.Read | ACLHandler.AccessRight.Write, acl.WhatCanIDo(null, "user:7"));
            // « all » dans la règle vaut pour tout appelant ; un appelant « all » n'a que les règles « all »
            File.WriteAllText(fichier + ".acl", "allow Read user all\r\nallow Write user 5\r\n");
            Assert.Equal(ACLHandler.AccessRight.Read, ACLHandler.LoadForFile(fichier).WhatCanIDo(null, "user:9"));
            Assert.Equal(ACLHandler.AccessRight.Read, ACLHandler.LoadForFile(fichier).WhatCanIDo(null, "user:all"));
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

            RepOA oa = new RepOA(null);
            oa[RepPriorities.Normal] = 12;
            oa[RepPriorities.LowPriority] = 3;
            RepOA oaRelu = RepOA.FromString(null, oa.ToString());
            Assert.Equal(12ul, oaRelu[RepPriorities.Normal]);
            Assert.Equal(3ul, oaRelu[RepPriorities.LowPriority]);
            PriorityOPID op = new PriorityOPID(new PriorityOPID(RepPriorities.HIGH, (5UL << 14) + 2).ToString());
            Assert.Equal(RepPriorities.HIGH, op.Priority);
            Assert.Equal((5UL << 14) + 2, op.OpId);
            Assert.EndsWith(":2/5", op.HumanFormat());
            Assert.Throws<System.ArgumentException>(() => new PriorityOPID("sans tiret"));
        }
        [Fact]
        public void LesNumerosDOperationPortentLeurService()
        {
            ulong op = (42UL << 14) + 3;
            Assert.Equal(3, op.NUR());
            Assert.Equal(42UL, op.ID());
            Assert.Equal("3/42", OpIdUtils.Format(op));
            Assert.Equal(1, OpIdUtils.Compare(op, (41UL << 14) + 9));
            Assert.Equal(0, OpIdUtils.Compare(op, (42UL << 14) + 1));
        }

        [Fact]
        public void UneCleCompositeSansValeurEstSignalee()
        {
            Fields vide = new Fields { new Field("lien", "2") };
            Assert.True(ControleurCle.New("RepGestionBase.ControlCle.K_Magasin_Lien, RepGestionBase", vide).Verifie());
            Fields renseignee = new Fields { new Field("no_magasin", "16385"), new Field("lien", "2") };
            Assert.False(ControleurCle.New("RepGestionBase.ControlCle.K_Magasin_Lien, RepGestionBase", renseignee).Verifie());
            Fields fonction = new Fields { new Field("lien", "6") };
            Assert.False(ControleurCle.New("RepGestionBase.ControlCle.K_Societe_Lien, RepGestionBase", fonction).Verifie());
            Assert.False(ControleurCle.New("RepGestionBase.ControlCle.K_Ean_Type, RepGestionBase", new Fields { new Field("type", 10) }).Verifie());
        }
    }
}
