/*
 * Droits : les droits (CSTRights) accordés à un utilisateur ou par la licence, leur
 * écriture en texte (noms séparés par « ; », « * » pour tous), et les sortes de jetons
 * (programmes) auxquelles un profil appartient.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IOLicence
{
    /// <summary>
    /// Droits d'action vérifiés avant un traitement. Un droit sans description (AUCUN, ACCES) n'est
    /// pas modifiable : il est toujours accordé. La catégorie range le droit dans l'arbre des droits
    /// (niveaux séparés par « \ »).
    /// </summary>
    public enum CSTRights
    {
        [Description("")]
        AUCUN = 0,
        [Description("")]
        NODROIT = 0,
        Action1 = 1,
        [Description("")]
        ACCES = 2,

        [Description("Modifier les droits des profils"), Category("Système")]
        sys_ModRights = 10,

        [Description("Gérer les réplicateurs"), Category("Réplication")]
        rgGestionReplicateur = 20,
        [Description("Configurer le service de réplication"), Category("Réplication")]
        rgConfRepService = 21,
        [Description("Configurer les jetons des réplicateurs"), Category("Réplication")]
        rgConfRepJetons = 22,

        [Description("Fonctions d'import et d'export"), Category("Import - Export")]
        CST_RIGHT_Import_Fonction = 30,
        [Description("Lancer une importation"), Category("Import - Export")]
        CST_RIGHT_Import_Import = 31,

        [Description("Modifier le prix de vente"), Category("Ventes\\Prix")]
        VENTE_MODIFIER_PVT_ACCESS = 100,
        [Description("Modifier le prix de vente : justification"), Category("Ventes\\Prix")]
        VENTE_MODIFIER_PVT_JUSTIFY = 101,
        [Description("Ajouter un solde"), Category("Ventes\\Prix")]
        VENTE_AJOUTER_SOLDE_ACCESS = 102,
        [Description("Ajouter un solde : justification"), Category("Ventes\\Prix")]
        VENTE_AJOUTER_SOLDE_JUSTIFY = 103,
        [Description("Vendre un article sans prix"), Category("Ventes\\Articles")]
        ARTICLE_VENDRE_SANS_PRIX_ACCESS = 104,
        [Description("Vendre un article sans prix : justification"), Category("Ventes\\Articles")]
        ARTICLE_VENDRE_SANS_PRIX_JUSTIFY = 105,
        [Description("Vendre un article en stock négatif"), Category("Ventes\\Articles")]
        ARTICLE_VENDRE_STOCK_NEGATIF_ACCESS = 106,
        [Description("Vendre un article en stock négatif : justification"), Category("Ventes\\Articles")]
        ARTICLE_VENDRE_STOCK_NEGATIF_JUSTIFY = 107,
        [Description("Vendre un article en quarantaine"), Category("Ventes\\Articles")]
        VENTES__VENTE_ARTICLE_QUARANTAINE_ACCESS = 108,
        [Description("Vendre un article en quarantaine : justification"), Category("Ventes\\Articles")]
        VENTES__VENTE_ARTICLE_QUARANTAINE_JUSTIFY = 109,
        [Description("Modifier la remise fidélité d'un membre"), Category("Ventes\\Fidélité")]
        VENTES__MEMBRE_MODIFIER_RFS_ACCESS = 110,
        [Description("Modifier la remise fidélité d'un membre : justification"), Category("Ventes\\Fidélité")]
        VENTES__MEMBRE_MODIFIER_RFS_JUSTIFY = 111,
        [Description("Accepter une remise sans libellé"), Category("Ventes\\Remises")]
        VENTE_ACCEPTER_REMISE_SANS_LIBELLE_ACCESS = 112,
        [Description("Modifier une remise"), Category("Ventes\\Remises")]
        MODIF_REMISE = 113,
        [Description("Modifier une remise : justification"), Category("Ventes\\Remises")]
        MODIF_REMISE2 = 114,
        [Description("Rembourser au plus l'encaissé"), Category("Ventes\\Règlements")]
        REMBOURSER_ENCAISSE_AU_PLUS_ACCESS = 115,

        [Description("Règlement en espèces"), Category("Ventes\\Règlements")]
        RC_ESPECES = 200,
        [Description("Règlement en espèces : justification"), Category("Ventes\\Règlements")]
        Q_ESPECES = 201,
        [Description("Espèces données"), Category("Ventes\\Règlements")]
        RC_ESPECE_DONNEE = 202,
        [Description("Espèces données : justification"), Category("Ventes\\Règlements")]
        Q_ESPECE_DONNEE = 203,
        [Description("Règlement privé"), Category("Ventes\\Règlements")]
        RC_PRIVE = 204,
        [Description("Règlement privé : justification"), Category("Ventes\\Règlements")]
        Q_PRIVE = 205,
        [Description("Règlement référencé"), Category("Ventes\\Règlements\\Référencés")]
        BLOCAGE_REF_ANY = 210,
        [Description("Règlement référencé : justification"), Category("Ventes\\Règlements\\Référencés")]
        QUESTION_REF_ANY = 211,
        [Description("Règlement privé référencé"), Category("Ventes\\Règlements\\Référencés")]
        BLOCAGE_PRIVE_REF = 212,
        [Description("Règlement privé référencé : justification"), Category("Ventes\\Règlements\\Référencés")]
        QUESTION_PRIVE_REF = 213,
        [Description("Règlement privé"), Category("Ventes\\Règlements\\Référencés")]
        BLOCAGE_PRIVE_ANY = 214,
        [Description("Règlement privé : justification"), Category("Ventes\\Règlements\\Référencés")]
        QUESTION_PRIVE_ANY = 215,
        [Description("Règlement obligatoire"), Category("Ventes\\Règlements\\Référencés")]
        BLOCAGE_OBLIGATOIRE_ANY = 216,
        [Description("Règlement obligatoire : justification"), Category("Ventes\\Règlements\\Référencés")]
        QUESTION_OBLIGATOIRE_ANY = 217,
        [Description("Chèque avec banque"), Category("Ventes\\Règlements\\Chèques")]
        BLOCAGE_CHEQUE_AVEC_BANQUE = 218,
        [Description("Chèque avec banque : justification"), Category("Ventes\\Règlements\\Chèques")]
        QUESTION_CHEQUE_AVEC_BANQUE = 219,
        [Description("Chèque sans banque"), Category("Ventes\\Règlements\\Chèques")]
        BLOCAGE_CHEQUE_SANS_BANQUE = 220,
        [Description("Chèque sans banque : justification"), Category("Ventes\\Règlements\\Chèques")]
        QUESTION_CHEQUE_SANS_BANQUE = 221,
        [Description("Règlement"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_ANY = 222,
        [Description("Règlement : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_ANY = 223,
        [Description("Règlement privé codé"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_PRIVE = 224,
        [Description("Règlement privé codé : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_PRIVE = 225,
        [Description("Règlement remboursable"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_REMBOURSABLE = 226,
        [Description("Règlement remboursable : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_REMBOURSABLE = 227,
        [Description("Règlement remboursable avec code"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_REMBOURSABLE_CODE = 228,
        [Description("Règlement remboursable avec code : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_REMBOURSABLE_CODE = 229,
        [Description("Règlement de solde"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_SOLDEPAIEMENT = 230,
        [Description("Règlement de solde : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_SOLDEPAIEMENT = 231,
        [Description("Règlement taxé"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_TAXE = 232,
        [Description("Règlement taxé : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_TAXE = 233,
        [Description("Modifier la taxe d'un règlement"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_TAXE_MODIF = 234,
        [Description("Modifier la taxe d'un règlement : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_TAXE_MODIF = 235,
        [Description("Règlement par carte bancaire capturée"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_CBCAP = 236,
        [Description("Règlement par carte bancaire capturée : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_CBCAP = 237,
        [Description("Corriger une carte bancaire capturée"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_CBCAP_CORRECTION = 238,
        [Description("Corriger une carte bancaire capturée : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_CBCAP_CORRECTION = 239,
        [Description("Règlement MyBuzz"), Category("Ventes\\Règlements\\Codes")]
        BLOCAGE_RC_MYBUZZ = 240,
        [Description("Règlement MyBuzz : justification"), Category("Ventes\\Règlements\\Codes")]
        QUESTION_RC_MYBUZZ = 241,

        [Description("Initialiser la valeur d'un bon de retour"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_BONRETOUR = 300,
        [Description("Initialiser la valeur d'un bon de retour : justification"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_BONRETOUR2 = 301,
        [Description("Initialiser la valeur d'un chèque cadeau"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_CHEQUE_CADEAU = 302,
        [Description("Initialiser la valeur d'un chèque cadeau : justification"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_CHEQUE_CADEAU2 = 303,
        [Description("Initialiser la valeur d'un cadeau"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_CADEAUX = 304,
        [Description("Initialiser la valeur d'un cadeau : justification"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_CADEAUX2 = 305,
        [Description("Initialiser la valeur d'un privilège"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_PRIVILEGE = 306,
        [Description("Initialiser la valeur d'un privilège : justification"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_PRIVILEGE2 = 307,
        [Description("Initialiser la valeur d'un retour"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_RETOUR = 308,
        [Description("Initialiser la valeur d'un retour : justification"), Category("Ventes\\Bons\\Initialisation")]
        INIT_VALEUR_RETOUR2 = 309,
        [Description("Consommer un bon de retour"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_BONRETOUR = 320,
        [Description("Consommer un bon de retour : justification"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_BONRETOUR2 = 321,
        [Description("Consommer un chèque cadeau"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_CHEQUE_CADEAU = 322,
        [Description("Consommer un chèque cadeau : justification"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_CHEQUE_CADEAU2 = 323,
        [Description("Consommer un cadeau"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_CADEAUX = 324,
        [Description("Consommer un cadeau : justification"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_CADEAUX2 = 325,
        [Description("Consommer un privilège"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_PRIVILEGE = 326,
        [Description("Consommer un privilège : justification"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_PRIVILEGE2 = 327,
        [Description("Consommer un retour"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_RETOUR = 328,
        [Description("Consommer un retour : justification"), Category("Ventes\\Bons\\Consommation")]
        CONS_VALEUR_RETOUR2 = 329,

        [Description("Modifier un bon"), Category("Gestion de stock")]
        GESTIONSTOCK__BON_MODIFIER_ACCESS = 400,
        [Description("Modifier un bon : justification"), Category("Gestion de stock")]
        GESTIONSTOCK__BON_MODIFIER_JUSTIFY = 401
    }

    /// <summary>
    /// Sorte de programme (jeton de licence) d'un profil : colonne profil.type_prog.
    /// </summary>
    public enum TokenKind
    {
        None = 0,
        Studio = 1,
        Rensaren = 2
    }

    public class Rights : HashSet<CSTRights>
    {
        public Rights()
        {
        }

        /// <summary>
        /// Tous : chaque droit est accordé (profil administrateur) ; sinon aucun.
        /// </summary>
        public Rights(bool Tous)
        {
            if (Tous)
                UnionWith(Enum.GetValues(typeof(CSTRights)).Cast<CSTRights>());
        }

        public Rights(IEnumerable<CSTRights> Droits) : base(Droits)
        {
        }

        public bool this[CSTRights Droit]
        {
            get { return Contains(Droit); }
            set
            {
                if (value)
                    Add(Droit);
                else
                    Remove(Droit);
            }
        }

        public bool ContainsAll(params CSTRights[] Droits)
        {
            return Droits.All(Contains);
        }

        public bool ContainsAtLeastOne(params CSTRights[] Droits)
        {
            return Droits.Any(Contains);
        }

        public void LogicalOr(Rights Droits)
        {
            UnionWith(Droits);
        }

        public void LogicalAnd(Rights Droits)
        {
            IntersectWith(Droits);
        }

        /// <summary>
        /// Les noms des droits accordés, séparés par « ; » (« * » : tous).
        /// </summary>
        public string SaveToString()
        {
            if (Enum.GetValues(typeof(CSTRights)).Cast<CSTRights>().All(Contains))
                return "*";
            return string.Join(";", this.Distinct().OrderBy(d => (int)d).Select(d => d.ToString()));
        }

        /// <summary>
        /// Droits écrits par SaveToString ; un nom inconnu lève une FormatException si Strict, sinon il est ignoré.
        /// </summary>
        public static Rights FromString(string Texte, bool Strict)
        {
            if ((Texte ?? "").Trim() == "*")
                return new Rights(true);
            Rights droits = new Rights();
            foreach (string nom in (Texte ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (Enum.TryParse(nom.Trim(), out CSTRights droit) && Enum.IsDefined(typeof(CSTRights), droit))
                    droits.Add(droit);
                else if (Strict)
                    throw new FormatException("Droit inconnu : " + nom);
            }
            return droits;
        }
    }

    /// <summary>
    /// Droits que la licence accorde à une sorte de jeton.
    /// </summary>
    public static class OriginalToken
    {
        /// <summary>
        /// Les droits de la licence (la même liste pour chaque sorte de jeton) ; aucun sans licence valide.
        /// </summary>
        public static Rights GetMasterRights(IOLicence Licence, TokenKind Kind)
        {
            if (Licence == null || Licence.LicenceID == null || Kind == TokenKind.None)
                return new Rights();
            return new Rights(Licence.Droits);
        }
    }
}
