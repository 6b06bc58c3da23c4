/*
 * Journal d'audit NF525 : les événements fiscaux numérotés (20 archivage de
 * période, 30 archivage d'exercice, 90 défaut d'intégrité, 126 et 127 ajout et suppression
 * d'un point de vente, 190 annulation d'un ticket, 320 à 420 abandon, annulation ou article
 * offert d'une vente, changement de règlement, fonctions éditeur)
 * écrits dans les fichiers d'audit du système de journaux, et repris dans le journal.
 */
using System;

namespace logger
{
    /// <summary>
    /// Fonctions éditeur tracées à l'audit NF525 ; la valeur est le numéro de la fonction.
    /// </summary>
    public enum FonctionEditeurAuditNF525
    {
        A140_E_RetourBon = 140,
        ajouterVenteEnAttente = 141,
        recupererVente = 142,
        Import1 = 143
    }

    public class ULogNF525
    {
        private readonly ULog _Log;

        internal ULogNF525(ULog Log)
        {
            _Log = Log;
        }

        private void _Audit(int Code, string Evenement, string Texte)
        {
            _Log.Log(LogLevel.Info, "Audit NF525 {0} {1} : {2}", Code, Evenement, Texte);
            ULogSystem systeme = _Log.LogSystem;
            if (systeme == null)
            {
                _Log.Log(LogLevel.Warning, "Audit NF525 {0} non écrit : aucun système de journaux", Code);
                return;
            }
            systeme.EcrireAudit(DateTimeOffset.Now, Code, Evenement, Texte);
        }

        public void Audit20_ArchivageFiscalPeriode(string Texte)
        {
            _Audit(20, "ArchivageFiscalPeriode", Texte);
        }

        public void Audit30_ArchivageFiscalExercice(string Texte)
        {
            _Audit(30, "ArchivageFiscalExercice", Texte);
        }

        public void Audit90_DefautIntegrite(string Texte)
        {
            _Audit(90, "DefautIntegrite", Texte);
        }

        public void Audit126_AjoutPointDeVente(string Texte)
        {
            _Audit(126, "AjoutPointDeVente", Texte);
        }

        public void Audit127_SuppressionPointDeVente(string Texte)
        {
            _Audit(127, "SuppressionPointDeVente", Texte);
        }

        public void Audit190_AnnulationComptableTicket(string Texte)
        {
            _Audit(190, "AnnulationComptableTicket", Texte);
        }

        public void Audit320_Abandonvente(string Texte)
        {
            _Audit(320, "Abandonvente", Texte);
        }

        public void Audit323_AnnulationArticle(string Vente, string Texte)
        {
            _Audit(323, "AnnulationArticle", Vente + " " + Texte);
        }

        public void Audit328_PassageArticleOfferte(string Vente, string Texte)
        {
            _Audit(328, "PassageArticleOfferte", Vente + " " + Texte);
        }

        public void Audit420_ChangementModeReg(string Document, string Modifications, string Justification)
        {
            _Audit(420, "ChangementModeReg", Document + " " + Modifications + (string.IsNullOrEmpty(Justification) ? "" : " " + Justification));
        }

        public void AuditFonctionEditeur(FonctionEditeurAuditNF525 Fonction, string Texte)
        {
            _Audit((int)Fonction, Fonction.ToString(), Texte);
        }
    }
}
