using System;
using evroBex;
using norteRo.QueVeuxTu;
using RepCommon;
using RepGestionBase;
using TemplateObjet.ParamsControl;

namespace Tests.Ventes
{
    /// <summary>
    /// Un magasin de vente sur la base de test : monnaie, taxe à 20 %, deux articles avec leur code,
    /// les espèces (ou tous les modes de règlement : chèque, avoir, remises de fidélité), un caissier ; le profil du
    /// contexte est celui de l'administrateur. Vente : un ticket de ces deux articles réglé en espèces.
    /// </summary>
    public static class Magasin
    {
        public const long No = (1L << 14) + 1, Vendeur = (1L << 14) + 1;

        public const string Code1 = "3000000000011", Code2 = "3000000000028";

        public static readonly DateTime Jour = DateTime.Today;

        private static readonly string[] _Tables = { "entvte", "ligvte", "detvte", "tvavte", "modreg", "grandticket", "libelleproduit", "operations", "mappage",
            "monnaies", "magasin", "rev_entite", "groupe_taxe", "sous_famille", "modele", "critmod", "libtaille", "article", "code", "critcode", "collection",
            "reglement", "rev_reglement", "vendeur", "rev_user", "maxtable" };

        public static void Remplir(ContexteReplicateur Ctx, bool TousLesReglements = false)
        {
            ((ParametresParDefaut)Ctx.UserParams).No_Profil = "16384";
            Ctx.SqlExecute("DELETE FROM " + string.Join("; DELETE FROM ", _Tables));
            Ctx.SqlExecute(string.Format(@"
                UPDATE profil SET no_rev_user = {0} WHERE no_profil = 16384;
                INSERT INTO monnaies (no_monnaies, code_int_a, parite, symbole, libelle) VALUES ({0}, 'EUR', 1, '€', 'Euro');
                INSERT INTO rev_entite (no_rev_entite, code_entite, nom) VALUES ({0}, 'E1', 'Boutique');
                INSERT INTO magasin (no_magasin, code_magasin, libelle, no_monnaies, no_rev_entite) VALUES ({0}, '1', 'Paris', {0}, {0});
                INSERT INTO groupe_taxe (no_groupe_taxe, taxe1, code_tva) VALUES (16384, 1.2, 1);
                INSERT INTO sous_famille (no_sous_famille, no_groupe_taxe, code_rfs, libelle) VALUES ({0}, 16384, 'CH', 'Chemises');
                INSERT INTO collection (no_collection, libelle) VALUES ({0}, 'Été');
                INSERT INTO modele (no_modele, no_sous_famille, no_groupe_taxe, code_modele, libelle) VALUES ({0}, {0}, 16384, 'M1', 'Chemise'), ({1}, {0}, 16384, 'M2', 'Pantalon');
                INSERT INTO critmod (no_critmod, no_modele, no_collection, libelle) VALUES ({0}, {0}, {0}, 'Bleu'), ({1}, {1}, {0}, 'Noir');
                INSERT INTO libtaille (no_libtaille, libelle, ordre) VALUES ({0}, 'M', 1);
                INSERT INTO article (no_article, no_critmod, no_magasin, no_libtaille, pva, stock) VALUES ({0}, {0}, {0}, {0}, 30, 10), ({1}, {1}, {0}, {0}, 45.5, 10);
                INSERT INTO code (no_code, code, type) VALUES ({0}, '{2}', 0), ({1}, '{3}', 0);
                INSERT INTO critcode (no_critmod, no_libtaille, no_code) VALUES ({0}, {0}, {0}), ({1}, {0}, {1});
                INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, libellecourt, no_monnaies, flag) SELECT n, t, l, t, {0}, f FROM ({5}) AS r(n, t, l, f);
                INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, no_monnaies, flag) SELECT n, n, t, l, {0}, f FROM ({5}) AS r(n, t, l, f);
                INSERT INTO rev_user (no_rev_user, code_user, nom, prenom) VALUES ({0}, 7, 'Martin', 'Léa');
                INSERT INTO vendeur (no_vendeur, code_vendeur, nom, prenom, no_rev_user) VALUES ({0}, '7', 'Martin', 'Léa', {0})",
                No, No + 16384, Code1, Code2, (int)(ComportementReglement.Espece | ComportementReglement.Valider), _Reglements(TousLesReglements ? 6 : 1)));
        }

        /// <summary>Les modes de règlement (les espèces seules, ou tous) : numéro, code, libellé, comportement.</summary>
        private static string _Reglements(int Nb)
        {
            object[][] r =
            {
                new object[] { "es", "Espèces", ComportementReglement.Espece },
                new object[] { "ch", "Chèque", ComportementReglement.Cheque },
                new object[] { "ra", "Avoir", ComportementReglement.Avoir },
                new object[] { "rf", "Remise fidélité", ComportementReglement.RemiseCarteClient | ComportementReglement.RemiseAuto },
                new object[] { "ru", "Remise unique", ComportementReglement.RUCarteClient | ComportementReglement.RemiseAuto },
                new object[] { "rb", "Remise", ComportementReglement.RemiseAchat | ComportementReglement.AcceptRemise }
            };
            string[] lignes = new string[Nb];
            for (int i = 0; i < Nb; i++)
                lignes[i] = string.Format("SELECT {0}::bigint, '{1}', '{2}', {3}", No + 16384 * i, r[i][0], r[i][1], (int)((ComportementReglement)r[i][2] | ComportementReglement.Valider));
            return string.Join(" UNION ALL ", lignes);
        }

        /// <summary>Le ticket de vente des deux articles (2 × 30 et 45,50) réglé en espèces, enregistré.</summary>
        public static MetierDebit Vente(ContexteReplicateur Ctx)
        {
            MetierJourneeVente journee = MetierJourneeVente.AutoCreateVente(Ctx, Jour, No, 1, true, true);
            MetierDebit debit = journee.CreateDebit(Ctx, Vendeur, false);
            debit.AddDetail(Ctx, Code1, TAction.Vente, 2);
            debit.AddDetail(Ctx, Code2, TAction.Vente, 1);
            debit.AddModReg("es", debit.GetTotalDetail());
            debit.Sauvegarde(Ctx);
            return debit;
        }
    }
}
