/*
 * Tâche planifiée d'exportation EDI : les commandes passées depuis la dernière exécution sans
 * erreur sont écrites en un échange EANCOM D96A (UNA, UNB, groupe UNG/UNE si les arguments
 * nomment les applications, un message ORDERS par commande, UNZ), un segment par ligne, puis
 * déposé à l'adresse des arguments. Une ligne de commande donne LIN (gencod), PIA (code du
 * modèle), IMD (taille) et QTY (quantité commandée).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using LoadResources;
using mellaNia.EDI.Block;
using norroZo.Utilitaire;
using Referencier.Utilitaires;
using RepCommon;
using RepGestionBase;

namespace mellaNia.TacheCron
{
    public class TacheCronExportEDI : CronTache
    {
        protected override void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
        {
            ArgsExportationEDI args = ArgsExportationEDI.LoadFromXML(Config);
            UNA una = new UNA();
            DateTime maintenant = DateTime.Now;
            string reference = maintenant.ToString("yyMMddHHmmss");

            UNB unb = new UNB(una) { ReferenceDeControle = reference };
            unb.S002.IdentificationDeLEmetteur = args.Emetteur;
            unb.S002.QualifiantDuCodeIdentificationEmetteur = "14";
            unb.S003.IdentificationDuDestinataire = args.Destinataire;
            unb.S003.QualifiantDuCodeIdentificationDestinataire = "14";
            unb.S004.DateDePreparation = maintenant.ToString("yyMMdd");
            unb.S004.HeureDePreparation = maintenant.ToString("HHmm");
            unb.S005.MotDePasseOuReferenceDuDestinataire = args.MotDePasse;
            List<string> echange = new List<string> { una.WriteEDI(), unb.WriteEDI() };

            bool groupe = args.ApplicationEmetteur != "";
            if (groupe)
            {
                UNG ung = new UNG(una) { IdentificationDuGroupeFonctionnel = "ORDERS", ReferenceDuGroupe = reference, S004 = unb.S004 };
                ung.S006.IdentificationDeLEmetteur = args.ApplicationEmetteur;
                ung.S006.QualifiantDuCodeDIdentificationEmetteur = "14";
                ung.S007.IdentificationDuDestinataireDeLApplication = args.ApplicationDestinataire;
                ung.S007.QualifiantDuCodeDIdentificationApplication = "14";
                ung.S008.NumeroDeLaVersionDuMessage = "D";
                ung.S008.NumeroDEdition = "96A";
                echange.Add(ung.WriteEDI());
            }

            List<Tuple<long, DateTime, string>> commandes = new List<Tuple<long, DateTime, string>>();
            ctx.SqlForEach("SELECT e.no_entcde, e.date_ent, m.libelle FROM entcde AS e LEFT JOIN magasin AS m USING (no_magasin) WHERE e.quarantaine = 0 AND NOT e.annulation AND e.date_ent >= {0} ORDER BY e.no_entcde",
                r => commandes.Add(Tuple.Create(r.Get<long>(0), r.Get<DateTime>(1), r.Get<string>(2) ?? "")), LastExecutionWithoutError.Date);
            for (int i = 0; i < commandes.Count; i++)
            {
                echange.AddRange(_Commande(ctx, una, args, (i + 1).ToString(), commandes[i]));
            }

            if (groupe)
                echange.Add(new UNE(una) { NombreDeMessages = commandes.Count.ToString(), ReferenceDuGroupe = reference }.WriteEDI());
            echange.Add(new UNZ(una) { NombreDeMessagesOuGroupes = (groupe ? 1 : commandes.Count).ToString(), ReferenceDeControle = reference }.WriteEDI());

            if (commandes.Count == 0)
            {
                OutArgs.Message = LoadPack.Translate("Aucune commande à exporter");
                return;
            }
            string nom = string.Format(args.NomFichier, maintenant);
            Directory.CreateDirectory(ctx.TmpExePath);
            string fichier = Path.Combine(ctx.TmpExePath, Guid.NewGuid().ToString("N"));
            File.WriteAllText(fichier, string.Join("\r\n", echange) + "\r\n", Encoding.GetEncoding("iso-8859-1"));
            SendFiles(ctx, args.Destination, "", "", "", nom, "", new[] { fichier }, new[] { nom }, true, false);
            OutArgs.Message = LoadPack.StringFormat("{0} commande(s) exportée(s) dans {1}", commandes.Count, nom);
        }

        /// <summary>
        /// Les segments du message ORDERS d'une commande (numéro, date, magasin), de UNH à UNT.
        /// </summary>
        private static IEnumerable<string> _Commande(ContexteReplicateur ctx, UNA una, ArgsExportationEDI args, string Reference, Tuple<long, DateTime, string> Commande)
        {
            List<SegmentEDIFACT> segments = new List<SegmentEDIFACT>();
            UNH unh = new UNH(una) { ReferenceDuMessage = Reference };
            unh.S009.IdentificationTypeDeMessage = "ORDERS";
            unh.S009.CodeAttribueParLAssociation = "EAN008";
            BGM bgm = new BGM(una) { NumeroDuDocumentOuMessage = Commande.Item1.ToString(), FonctionDuMessage = "9" };
            bgm.C002.NomDuDocumentOuMessageEnCode = "220";
            NAD acheteur = new NAD(una) { QualifiantDeLIntervenant = "BY" };
            acheteur.C082.IdentificationDeLintervenant = args.Emetteur;
            acheteur.C082.OrganismeResponsableDeLaListeDeCodes = "9";
            acheteur.C080.NomDeLIntervenant0 = Commande.Item3;
            segments.AddRange(new SegmentEDIFACT[] { unh, bgm, new DTM(una) { QualifiantDeDate = "137", Date = Commande.Item2.ToString("yyyyMMdd"), FormatDeDate = "102" }, acheteur });
            if (args.Contact != "")
            {
                CTA contact = new CTA(una) { FonctionDuContact = "OC" };
                contact.C056.ServiceOuCollaborateur = args.Contact;
                segments.Add(contact);
            }
            NAD fournisseur = new NAD(una) { QualifiantDeLIntervenant = "SU" };
            fournisseur.C082.IdentificationDeLintervenant = args.Destinataire;
            fournisseur.C082.OrganismeResponsableDeLaListeDeCodes = "9";
            segments.Add(fournisseur);

            int ligne = 0;
            ctx.SqlForEach("SELECT (SELECT c.code FROM critcode AS cc JOIN code AS c USING (no_code) WHERE cc.no_critmod = a.no_critmod AND cc.no_libtaille = a.no_libtaille AND c.type = {1} ORDER BY c.no_code LIMIT 1), m.code_modele, t.libelle, d.qt_cde"
                + " FROM ligcde AS l JOIN detcde AS d USING (no_ligcde) JOIN article AS a USING (no_article) JOIN critmod AS cm ON cm.no_critmod = a.no_critmod JOIN modele AS m ON m.no_modele = cm.no_modele"
                + " LEFT JOIN libtaille AS t ON t.no_libtaille = a.no_libtaille WHERE l.no_entcde = {0} AND d.quarantaine = 0 AND d.qt_cde > 0 ORDER BY d.no_detcde", r =>
            {
                LIN lin = new LIN(una) { NumeroDeLigne = (++ligne).ToString() };
                lin.C212.CodeDeLObjet = r.Get<string>(0);
                lin.C212.TypeDeCodeDeLObjet = "EN";
                PIA pia = new PIA(una) { QualifiantDuProduit = "1" };
                pia.C212.CodeDeLObjet = r.Get<string>(1);
                pia.C212.TypeDeCodeDeLObjet = "SA";
                IMD taille = new IMD(una) { TypeDeDescription = "F", Caracteristique = "98" };
                taille.C273.ItemDecritpion = r.Get<string>(2);
                QTY quantite = new QTY(una);
                quantite.C186.QualifiantDeQuantite = "21";
                quantite.C186.Quantite = r.Get<decimal>(3).ToString("0.###", CultureInfo.InvariantCulture);
                segments.AddRange(new SegmentEDIFACT[] { lin, pia, taille, quantite });
            }, Commande.Item1, (int)TTypeDeCode.EAN13);
            segments.Add(new UNS(una));
            segments.Add(new UNT(una) { NombreDeSegments = (segments.Count + 1).ToString(), ReferenceDuMessage = Reference });
            return segments.Select(s => s.WriteEDI());
        }
    }
}
