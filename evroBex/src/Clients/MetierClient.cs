/*
 * Client (membre, table membre) vu d'une vente : son numéro, le client minimal d'une
 * commande du site marchand (WebConnect), retrouvé par son e-mail ou créé avec une carte, et
 * le client échangé avec le Méta-Central (ses clés extérieures dans cachemembre sous le préfixe
 * des clients, son identité), importé avec une carte. La carte d'un nouveau client a le type
 * de carte du magasin et un code : la vente se lie à son client par elle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepMetier;

namespace ralrifen_Clients
{
    public class MetierClient : CMetier
    {
        private TClassTable _Membre;

        protected override TClassTable[] NewClass(TClassTable Parent, CMetier.ContexteCMetier ContexteCMetier)
        {
            _Membre = new TClassTable(Parent, new TRefTable("membre"), ContexteCMetier);
            return new TClassTable[] { _Membre };
        }

        public static MetierClient LoadFromMembre(ContexteMetier ContexteMetier, long No_Membre)
        {
            MetierClient client = new MetierClient();
            client.Load(ContexteMetier, new ChampWhere("membre", "membre.no_membre = " + No_Membre));
            return client;
        }

        public long GetMembreNoMembre()
        {
            return (long)_Membre["no_membre"];
        }

        /// <summary>
        /// La carte d'un nouveau membre : du premier type de carte valable dans le magasin donné, avec un code (une vente se lie à son client par sa carte).
        /// </summary>
        private static void _AjouterCarte(ContexteMetier ContexteMetier, Instructions Instructions, Field No_Membre, long? No_Magasin)
        {
            MagicField carte = new MagicField("no_carte"), code = new MagicField("no_code");
            Instructions.Add(new InsInsertMagic("carte", No_Membre, carte, new Field("no_typecarte", ContexteMetier.SqlGet<long?>(
                "SELECT t.no_typecarte FROM typecarte AS t JOIN typecartemagasin AS m USING(no_typecarte) WHERE m.no_magasin = {0} AND t.quarantaine = 0 ORDER BY t.no_typecarte LIMIT 1", No_Magasin ?? 0))));
            InsInsertMagic insertCode = new InsInsertMagic("code", new Field("code", ""), new Field("type", (int)TTypeDeCode.Carte), code);
            insertCode.AutoCalCuls.Add(new AutoCodeBarres("28<id>______<key>", TTypeDeCode.Carte, TTypeDeCode.Carte));
            Instructions.Add(insertCode);
            Instructions.Add(new InsInsertMagic("codecarte", new MagicField("no_carte", "", carte.MagicID), new MagicField("no_code", "", code.MagicID), new MagicField("no_codecarte")));
        }

        /// <summary>Client d'une commande du site marchand.</summary>
        public class WebConnectClientMinimal
        {
            [Description("Adresse e-mail du client, qui l'identifie")]
            public string Mail;
            [Description("Nom")]
            public string Nom;
            [Description("Prénom")]
            public string Prenom;
            [Description("Téléphone")]
            public string Telephone;
            [Description("Code postal")]
            public string CodePostal;
            [Description("Ville")]
            public string Ville;

            /// <summary>Le membre de cet e-mail, créé (nom, prénom, téléphone, ville) avec une carte s'il n'existe pas ; null sans e-mail.</summary>
            public MetierClient GetOrCreateMetierClient(ContexteMetier ContexteMetier, WebConnectConfig Config)
            {
                if (string.IsNullOrWhiteSpace(Mail))
                    return null;
                long? no = ContexteMetier.SqlGet<long?>("SELECT no_membre FROM membre WHERE lower(mail1) = lower({0}) AND quarantaine = 0 ORDER BY no_membre LIMIT 1", Mail.Trim());
                if (no == null)
                {
                    MetierClient nouveau = new MetierClient();
                    nouveau._Membre["mail1"] = Mail.Trim();
                    nouveau._Membre["nom"] = Nom ?? "";
                    nouveau._Membre["prenom"] = Prenom ?? "";
                    nouveau._Membre["tel1"] = Telephone ?? "";
                    nouveau._Membre["codepostal"] = CodePostal ?? "";
                    nouveau._Membre["ville"] = Ville ?? "";
                    nouveau._Membre["okmail"] = true;
                    nouveau.Sauvegarde(ContexteMetier);
                    no = (long?)nouveau._Membre["no_membre"];
                    Instructions carte = new Instructions();
                    _AjouterCarte(ContexteMetier, carte, new Field("no_membre", no.Value), Config.NoMagasin);
                    ContexteMetier.SendToReplicateur(carte);
                }
                return LoadFromMembre(ContexteMetier, no.Value);
            }
        }

        /// <summary>Client échangé avec le Méta-Central.</summary>
        public class Client
        {
            [Description("Clés extérieures du client (sous le préfixe des clients)")]
            public List<string> Cles = new List<string>();
            [Description("Nom")]
            public string Nom = "";
            [Description("Prénom")]
            public string Prenom = "";
            [Description("Adresse e-mail")]
            public string Mail = "";
            [Description("Téléphone")]
            public string Tel = "";
            [Description("Code postal")]
            public string CodePostal = "";
            [Description("Ville")]
            public string Ville = "";

            /// <summary>
            /// Le client du membre, ses clés sous le préfixe des clients (une clé « préfixe-numéro » lui est donnée s'il n'en a pas).
            /// </summary>
            public static Client GetClient(ContexteMetier ContexteMetier, norroZo.MetaCentral.MetaComportement MetaComportement, object Filtre, long? No_Membre)
            {
                if (No_Membre == null)
                    return null;
                Client client = null;
                ContexteMetier.SqlForEach("SELECT COALESCE(nom, ''), COALESCE(prenom, ''), COALESCE(mail1, ''), COALESCE(tel1, ''), COALESCE(codepostal, ''), COALESCE(ville, '') FROM membre WHERE no_membre = {0}", r =>
                {
                    client = new Client { Nom = r.GetString(0), Prenom = r.GetString(1), Mail = r.GetString(2), Tel = r.GetString(3), CodePostal = r.GetString(4), Ville = r.GetString(5) };
                }, No_Membre.Value);
                if (client == null)
                    return null;
                client.Cles = ContexteMetier.SqlList<string>("SELECT cle FROM cachemembre WHERE no_membre = {0} AND prefix = {1} ORDER BY cle", No_Membre.Value, MetaComportement.PrefixClient);
                if (client.Cles.Count == 0)
                {
                    string cle = MetaComportement.PrefixClient + "-" + No_Membre.Value;
                    ContexteMetier.SendToReplicateur(new InsInsertMagic("cachemembre", new Field("no_membre", No_Membre.Value), new Field("prefix", MetaComportement.PrefixClient), new Field("cle", cle)));
                    client.Cles.Add(cle);
                }
                return client;
            }

            /// <summary>
            /// Crée (si Creation) le membre d'un client reçu que ses clés ne désignent pas encore, avec une carte et ses clés.
            /// </summary>
            public static void Importation(ContexteMetier ContexteMetier, norroZo.MetaCentral.MetaComportement MetaComportement, Client Client, object Filtre, bool Creation)
            {
                if (Client == null || Client.Cles.Count == 0)
                    return;
                long? existant = ContexteMetier.SqlGet<long?>("SELECT no_membre FROM cachemembre WHERE prefix = {0} AND cle = ANY({1}) LIMIT 1", MetaComportement.PrefixClient, Client.Cles.ToArray());
                if (existant != null || !Creation)
                    return;
                Instructions instructions = new Instructions();
                MagicField membre = new MagicField("no_membre");
                instructions.Add(new InsInsertMagic("membre", new Field("nom", Client.Nom), new Field("prenom", Client.Prenom), new Field("mail1", Client.Mail),
                    new Field("tel1", Client.Tel), new Field("codepostal", Client.CodePostal), new Field("ville", Client.Ville), membre));
                _AjouterCarte(ContexteMetier, instructions, new MagicField("no_membre", "", membre.MagicID), MetaComportement.NoMagasinClient);
                foreach (string cle in Client.Cles)
                    instructions.Add(new InsInsertMagic("cachemembre", new MagicField("no_membre", "", membre.MagicID), new Field("prefix", MetaComportement.PrefixClient), new Field("cle", cle)));
                ContexteMetier.SendToReplicateur(instructions);
            }
        }
    }
}
