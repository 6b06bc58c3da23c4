/*
 * Signatures NF525 : pour une vente, un duplicata, un grand total de ticket, une facture et les
 * grands totaux journaliers, mensuels et d'exercice, la chaîne à signer (données du document et
 * signature du document précédent du même service, qui chaîne les signatures) et la valeur
 * enregistrée dans la colonne signature : « O » (premier de la chaîne) ou « N », la signature
 * précédente et la signature du document, séparées par des tabulations. Et les formats des
 * données dans ces chaînes et dans les archives.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using logger;
using RepCommon;

namespace RepGestionBase
{
    public static class Signature
    {
        public static string FormatNF525DocumentNoInterne(long No)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}-{1}", No & 16383, No >> 14);
        }

        /// <summary>Un numéro de document dans un code société-année : l'identifiant sur 8 chiffres.</summary>
        public static string FormatNF525DocumentNoInterne2(long No)
        {
            return (No >> 14).ToString("00000000", CultureInfo.InvariantCulture);
        }

        public static string FormatNF525DocumentTicket(long No)
        {
            return FormatNF525DocumentNoInterne(No);
        }

        public static string FormatNF525DocumentDecimal(decimal Valeur)
        {
            return Valeur.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public static string FormatNF525DocumentTaux(decimal Taux)
        {
            return Taux.ToString("0.00", CultureInfo.InvariantCulture);
        }

        public static string FormatNF525DocumentTaxe(decimal Taxe)
        {
            return Taxe.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>Le code d'un grand total (période suivie du NUR), tel quel.</summary>
        public static string FormatNF525DocumentGrandTotalTicket(long Code)
        {
            return Code.ToString(CultureInfo.InvariantCulture);
        }

        public static string FormatNF525DocumentGDH(DateTime Date)
        {
            return Date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }

        public static string FormatNF525DocumentDate(DateTime Date)
        {
            return Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string FormatNF525Version(long Version)
        {
            return Version.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Le libellé du type d'opération d'un document de vente.</summary>
        public static string GetTypeOperation(TypeDebit Type, bool Annulation, bool IsRechargePartielle)
        {
            return Type.ToString().ToUpperInvariant() + (Annulation ? " ANNULATION" : "") + (IsRechargePartielle ? " RECHARGE PARTIELLE" : "");
        }

        /// <summary>La signature du document précédent du même service dans la table, ou null pour le premier.</summary>
        private static string _Precedente(ContexteMetier Ctx, string Table, string Cle, object Valeur, int Nur, string Suffixe = "", string ColonneNur = null)
        {
            string precedente = Ctx.SqlGet<string>(string.Format(CultureInfo.InvariantCulture,
                "SELECT signature{2} FROM {0} WHERE {1} < {{0}} AND {3} & 16383 = {{1}} AND COALESCE(signature{2}, '') <> '' ORDER BY {1} DESC LIMIT 1",
                Table, Cle, Suffixe, ColonneNur ?? Cle), Valeur, Nur);
            if (string.IsNullOrEmpty(precedente))
                return null;
            string[] parties = precedente.Split('\t');
            return parties.Length > 2 ? parties[2] : precedente;
        }

        /// <summary>
        /// La valeur de la colonne signature d'un document : premier, signature précédente (les deux derniers
        /// champs de la chaîne à signer, voir _Chainer) et signature de la chaîne.
        /// </summary>
        private static string _Signer(string ASigner)
        {
            string[] champs = ASigner.Split(',');
            HashAlgorithm hachage = Crypte.CreerAlgorithmeDeHash();
            string signature = Crypte.SignerHash(hachage.ComputeHash(Encoding.UTF8.GetBytes(ASigner)));
            return champs[champs.Length - 2] + "\t" + champs[champs.Length - 1] + "\t" + signature;
        }

        private static string _Chainer(string Donnees, string Precedente)
        {
            return Donnees + "," + (Precedente == null ? "O" : "N") + "," + (Precedente ?? "");
        }

        private static string _Taxes(ContexteMetier Ctx, string Sql, object No)
        {
            StringBuilder taxes = new StringBuilder();
            Ctx.SqlForEach(Sql, r =>
            {
                taxes.Append(r.GetString(0)).Append(':').Append(FormatNF525DocumentTaux(r.GetDecimal(1))).Append(':').Append(FormatNF525DocumentDecimal(r.GetDecimal(2))).Append('|');
            }, No);
            return taxes.ToString();
        }

        public static string GetChaineVenteASigner(ContexteMetier Ctx, long NoLigVte)
        {
            string taxes = _Taxes(Ctx, "SELECT code_tva, taxe1, pvtttc FROM tvavte WHERE no_ligvte = {0} ORDER BY code_tva", NoLigVte);
            string donnees = "";
            Ctx.SqlForEach("SELECT COALESCE(pvtttc, 0), heure, COALESCE(typevente, 0) FROM ligvte WHERE no_ligvte = {0}", r =>
            {
                donnees = string.Join(",", taxes, FormatNF525DocumentDecimal(r.GetDecimal(0)), FormatNF525DocumentGDH(r.GetDateTime(1)),
                    FormatNF525DocumentTicket(NoLigVte), GetTypeOperation((TypeDebit)r.GetInt32(2), false, false));
            }, NoLigVte);
            return _Chainer(donnees, _Precedente(Ctx, "ligvte", "no_ligvte", NoLigVte, (int)(NoLigVte & 16383)));
        }

        public static string GetChaineVente(ContexteMetier Ctx, long NoLigVte)
        {
            return _Signer(GetChaineVenteASigner(Ctx, NoLigVte));
        }

        public static string GetChaineDuplicataASigner(ContexteMetier Ctx, long NoDuplicata)
        {
            string donnees = "";
            Ctx.SqlForEach("SELECT COALESCE(no_ligvte, 0), COALESCE(type_impression, 0), heure, COALESCE(version, 0), COALESCE(motif, '') FROM duplicata WHERE no_duplicata = {0}", r =>
            {
                donnees = string.Join(",", FormatNF525DocumentNoInterne(NoDuplicata), FormatNF525DocumentTicket(r.GetInt64(0)), r.GetString(1),
                    FormatNF525DocumentGDH(r.GetDateTime(2)), r.GetString(3), r.GetString(4));
            }, NoDuplicata);
            return _Chainer(donnees, _Precedente(Ctx, "duplicata", "no_duplicata", NoDuplicata, (int)(NoDuplicata & 16383)));
        }

        public static string GetChaineDuplicata(ContexteMetier Ctx, long NoDuplicata)
        {
            return _Signer(GetChaineDuplicataASigner(Ctx, NoDuplicata));
        }

        public static string GetChaineGrandTicketASigner(ContexteMetier Ctx, long NoLigVte)
        {
            string donnees = "";
            Ctx.SqlForEach("SELECT COALESCE(montantpartaux, ''), heurecloture, COALESCE(gt, 0), COALESCE(gtr, 0), COALESCE(gtp, 0) FROM grandticket WHERE no_ligvte = {0}", r =>
            {
                donnees = string.Join(",", FormatNF525DocumentTicket(NoLigVte), r.GetString(0), FormatNF525DocumentGDH(r.GetDateTime(1)),
                    FormatNF525DocumentDecimal(r.GetDecimal(2)), FormatNF525DocumentDecimal(r.GetDecimal(3)), FormatNF525DocumentDecimal(r.GetDecimal(4)));
            }, NoLigVte);
            return _Chainer(donnees, _Precedente(Ctx, "grandticket", "no_ligvte", NoLigVte, (int)(NoLigVte & 16383)));
        }

        public static string GetChaineGrandTicket(ContexteMetier Ctx, long NoLigVte)
        {
            return _Signer(GetChaineGrandTicketASigner(Ctx, NoLigVte));
        }

        public static string GetChaineFactureASigner(ContexteMetier Ctx, long NoFacture)
        {
            string taxes = _Taxes(Ctx, "SELECT code_tva, taxe1, pvtht + tva FROM tvafacture WHERE no_facture = {0} ORDER BY code_tva", NoFacture);
            string donnees = "";
            Ctx.SqlForEach("SELECT COALESCE(codefsoc, ''), COALESCE(annee, ''), COALESCE(codefacture, 0), datecreation, COALESCE(type, 0) FROM facture WHERE no_facture = {0}", r =>
            {
                donnees = string.Join(",", taxes, r.GetString(0) + r.GetString(1) + FormatNF525DocumentNoInterne2(r.GetInt64(2)),
                    FormatNF525DocumentGDH(r.GetDateTime(3)), r.GetString(4));
            }, NoFacture);
            return _Chainer(donnees, _Precedente(Ctx, "facture", "no_facture", NoFacture, (int)(NoFacture & 16383)));
        }

        public static string GetChaineFacture(ContexteMetier Ctx, long NoFacture)
        {
            return _Signer(GetChaineFactureASigner(Ctx, NoFacture));
        }

        /// <summary>La chaîne d'un grand total de la table, désigné par son code (période et NUR).</summary>
        private static string _GrandTotal(ContexteMetier Ctx, string Table, string Code, int Nur, string Suffixe)
        {
            string donnees = "";
            Ctx.SqlForEach(string.Format(CultureInfo.InvariantCulture,
                "SELECT COALESCE(montantpartaux{1}, ''), heurecloture, COALESCE(gt{1}, 0), COALESCE(gtr{1}, 0), COALESCE(gtp{1}, 0) FROM {0} WHERE code_{0}::text = {{0}}", Table, Suffixe), r =>
            {
                donnees = string.Join(",", Code, r.GetString(0), FormatNF525DocumentGDH(r.GetDateTime(1)),
                    FormatNF525DocumentDecimal(r.GetDecimal(2)), FormatNF525DocumentDecimal(r.GetDecimal(3)), FormatNF525DocumentDecimal(r.GetDecimal(4)));
            }, Code);
            return _Chainer(donnees, _Precedente(Ctx, Table, "code_" + Table + "::text", Code, Nur, Suffixe, "no_" + Table));
        }

        private static string _CodeJour(DateTime Date, int Nur)
        {
            return Date.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + Nur.ToString(CultureInfo.InvariantCulture);
        }

        private static string _CodeMois(DateTime Date, int Nur)
        {
            return Date.ToString("yyyyMM", CultureInfo.InvariantCulture) + Nur.ToString(CultureInfo.InvariantCulture);
        }

        public static string GetChaineGrandTotalJournalierASigner(ContexteMetier Ctx, DateTime Date, int Nur, string Suffixe = "")
        {
            return _GrandTotal(Ctx, "grandtotal", _CodeJour(Date, Nur), Nur, Suffixe);
        }

        public static string GetChaineGrandTotalJournalier(ContexteMetier Ctx, DateTime Date, int Nur, string Suffixe = "")
        {
            return _Signer(GetChaineGrandTotalJournalierASigner(Ctx, Date, Nur, Suffixe));
        }

        public static string GetChaineGrandTotalPeriodeASigner(ContexteMetier Ctx, DateTime Date, int Nur, string Suffixe = "")
        {
            return _GrandTotal(Ctx, "grandtotalperiode", _CodeMois(Date, Nur), Nur, Suffixe);
        }

        public static string GetChaineGrandTotalPeriode(ContexteMetier Ctx, DateTime Date, int Nur, string Suffixe = "")
        {
            return _Signer(GetChaineGrandTotalPeriodeASigner(Ctx, Date, Nur, Suffixe));
        }

        public static string GetChaineGrandTotalPeriodeExerciceASigner(ContexteMetier Ctx, DateTime Date, int Nur, string Suffixe = "")
        {
            return _GrandTotal(Ctx, "grandtotalperiodeexercice", _CodeMois(Date, Nur), Nur, Suffixe);
        }

        public static string GetChaineGrandTotalPeriodeExercice(ContexteMetier Ctx, DateTime Date, int Nur, string Suffixe = "")
        {
            return _Signer(GetChaineGrandTotalPeriodeExerciceASigner(Ctx, Date, Nur, Suffixe));
        }
    }
}
