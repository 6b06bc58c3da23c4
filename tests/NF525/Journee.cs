using System;
using System.Globalization;
using RepGestionBase;
using RepGestionBase.Replication;

namespace Tests.NF525
{
    /// <summary>
    /// Une journée de vente du service de NUR 1, le 18/12/2026 : un ticket (ligne, taxe, règlement), son duplicata,
    /// son grand total, une facture et les grands totaux du jour, du mois et de l'exercice, signés par InsSignerVente.
    /// </summary>
    public static class Journee
    {
        public static readonly DateTime Jour = new DateTime(2026, 12, 18);

        public const long No = (1L << 14) + 1;

        public const string CodeJour = "202612181", CodeMois = "2026121";

        private static readonly string[] _Tables = { "entvte", "ligvte", "detvte", "tvavte", "modreg", "rev_reglement", "monnaies", "rev_entite",
            "rev_user", "libelleproduit", "duplicata", "facture", "ligvtefacture", "mvtmagasinfacture", "facturelien", "facturelig", "tvafacture",
            "facturemodreg", "grandticket", "grandtotal", "grandtotalperiode", "grandtotalperiodeexercice" };

        public static void Remplir(ContexteReplicateur Ctx)
        {
            Ctx.SqlExecute("DELETE FROM " + string.Join("; DELETE FROM ", _Tables));
            Ctx.SqlExecute(string.Format(CultureInfo.InvariantCulture, @"
                INSERT INTO rev_entite (no_rev_entite, code_entite, nom, raisonsociale, ville) VALUES ({0}, 'E1', 'Boutique', 'Boutique SARL', 'Paris');
                INSERT INTO rev_user (no_rev_user, code_user, nom, prenom) VALUES ({0}, {0}, 'Martin', 'Léa');
                INSERT INTO entvte (no_entvte, date_vte, datecreate, ouverture, caisse) VALUES ({0}, '2026-12-18', '2026-12-18', '2026-12-18 08:00', '1');
                INSERT INTO ligvte (no_ligvte, no_entvte, pvtttc, pvtht, heure, ticket, no_rev_entite, no_rev_user, no_rev_profil, n_ligne, version)
                    VALUES ({0}, {0}, 12.5, 10.42, '2026-12-18 10:00', 1, {0}, {0}, {0}, 1, 10);
                INSERT INTO tvavte (no_tvavte, no_ligvte, code_tva, taxe1, pvtttc, pvtht, tva) VALUES ({0}, {0}, 'T1', 20, 12.5, 10.42, 2.08);
                INSERT INTO libelleproduit (no_libelleproduit, libelle) VALUES ({0}, 'Chemise');
                INSERT INTO detvte (no_detvte, no_ligvte, code_ligne, code, qt_vte, code_tva, taxe1, pv, pvtttc, heure, no_rev_user, no_libelleproduit)
                    VALUES ({0}, {0}, 1, 'C1', 1, 'T1', 20, 12.5, 12.5, '2026-12-18 10:00', {0}, {0});
                INSERT INTO monnaies VALUES ({0}, 'EUR');
                INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, no_monnaies, libelledevise) VALUES ({0}, 'es', 'Espèces', {0}, 'Euro');
                INSERT INTO modreg (no_modreg, no_ligvte, rg, no_rev_reglement, taux, valeurdevise) VALUES ({0}, {0}, 12.5, {0}, 1, 12.5);
                INSERT INTO duplicata (no_duplicata, no_ligvte, ticket, heure, version, motif, no_rev_user) VALUES ({0}, {0}, 1, '2026-12-18 11:00', 10, 'Perte', {0});
                INSERT INTO facture (no_facture, codefsoc, annee, codefacture, sens, datecreation, heure, no_rev_entite, no_rev_profil, no_membre, pvtht, tva, pvtttc, version, typeversion, dateexigibilite)
                    VALUES ({0}, 'F', '2026', 1, 1, '2026-12-18', '2026-12-18 12:00', {0}, {0}, {0}, 10.42, 2.08, 12.5, 10, 1, '2026-12-18');
                INSERT INTO ligvtefacture VALUES ({0}, {0}, {0});
                INSERT INTO facturelien VALUES ({0}, {0});
                INSERT INTO facturelig (no_facturelig, no_facturelien, nligne, libelleproduit, qt_vte, code_tva, taxe1, pvtttc, dateliv) VALUES ({0}, {0}, 1, 'Chemise', 1, 'T1', 20, 12.5, '2026-12-18');
                INSERT INTO tvafacture (no_tvafacture, no_facture, code_tva, taxe1, pvtht, tva) VALUES ({0}, {0}, 'T1', 20, 10.42, 2.08);
                INSERT INTO facturemodreg VALUES ({0}, {0}, {0}, 'es', 'Espèces', 12.5);
                INSERT INTO grandticket VALUES ({0}, 'T1:12.50', '2026-12-18 10:00', 12.5, 12.5, 12.5);
                INSERT INTO grandtotal VALUES ({0}, {1}, '2026-12-18 20:00', 10, 'T1:12.50', 12.5, 12.5, 12.5, NULL, 'T1:12.50', 12.5, 12.5, 12.5);
                INSERT INTO grandtotalperiode VALUES ({0}, {2}, '2026-12-31 20:00', 10, 'T1:12.50', 12.5, 12.5, 12.5, NULL, 'T1:12.50', 12.5, 12.5, 12.5);
                INSERT INTO grandtotalperiodeexercice VALUES ({0}, {2}, '2026-12-31 20:00', 10, 'T1:12.50', 12.5, 12.5, 12.5, NULL, 'T1:12.50', 12.5, 12.5, 12.5)",
                No, CodeJour, CodeMois));
            Instructions envoi = new Instructions();
            foreach (string[] doc in new[] { new[] { "ligvte", "no_ligvte", No.ToString() }, new[] { "duplicata", "no_duplicata", No.ToString() },
                new[] { "grandticket", "no_ligvte", No.ToString() }, new[] { "facture", "no_facture", No.ToString() },
                new[] { "grandtotal", "code_grandtotal", CodeJour }, new[] { "grandtotalperiode", "code_grandtotalperiode", CodeMois },
                new[] { "grandtotalperiodeexercice", "code_grandtotalperiodeexercice", CodeMois } })
            {
                envoi.Add(new InsSignerVente(doc[0], new MagicField(doc[1], doc[2], MagicNumber.CreateMagic())));
            }
            Ctx.SendToReplicateur(envoi);
        }
    }
}
