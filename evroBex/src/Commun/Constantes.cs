/*
 * Noms des tables et des colonnes que le ticket de vente lit et écrit par son arbre
 * de tables (RepGestion.Champs / Tables, ConstantesGestion, ConstantesVente), et les
 * deux noms que le code demande sous RepCommon.Constantes.
 */
namespace RepGestion
{
    public static class Tables
    {
        public const string ligvte = "ligvte";
        public const string detvte = "detvte";
        public const string modreg = "modreg";
        public const string tvavte = "tvavte";
        public const string si_lienvte = "si_lienvte";
        public const string si_entcdecli = "si_entcdecli";
        public const string ligvtelien = "ligvtelien";
        public const string libelleproduit = "libelleproduit";
        public const string lienmodregdetvte = "lienmodregdetvte";
        public const string reglement = "reglement";
        public const string rev_reglement = "rev_reglement";
        public const string rev_entite = "rev_entite";
        public const string rev_user = "rev_user";
        public const string article = "article";
        public const string critmod = "critmod";
        public const string modele = "modele";
        public const string sous_famille = "sous_famille";
        public const string marque = "marque";
        public const string monnaies = "monnaies";
        public const string libtaille = "libtaille";
        /// <summary>Suivi du numéro de niveau (1 à 4).</summary>
        public const string niveau = "niveau";
        /// <summary>Suivi du numéro de catégorie (1 à 4).</summary>
        public const string categorie = "categorie";
    }

    public static class Champs
    {
        public static class ligvte
        {
            public const string libelle = "libelle";
            public const string flag = "flag";
            public const string maj = "maj";
            public const string n_article = "n_article";
            public const string n_passage = "n_passage";
            public const string n_point = "n_point";
            public const string cptbonus = "cptbonus";
            public const string carteindex = "carteindex";
            public const string montant_cadeaux = "montant_cadeaux";
            public const string vente = "vente";
            public const string ticket = "ticket";
            public const string typevente = "typevente";
            public const string tmpn_article = "tmpn_article";
            public const string tmpn_passage = "tmpn_passage";
            public const string tmpn_point = "tmpn_point";
            public const string tmpcptbonus = "tmpcptbonus";
            public const string tmpmontantcadeaux = "tmpmontantcadeaux";
            public const string tmpvente = "tmpvente";
        }

        public static class detvte
        {
            public const string maj = "maj";
            public const string pv = "pv";
            public const string pvuht = "pvuht";
            public const string pvt = "pvt";
            public const string qt_vte = "qt_vte";
            public const string pamp = "pamp";
            public const string remise = "remise";
            public const string remiseht = "remiseht";
            public const string ecotaxeht = "ecotaxeht";
            public const string ecotaxettc = "ecotaxettc";
            public const string pvtttc = "pvtttc";
            public const string pvtht = "pvtht";
            public const string quarantaine = "quarantaine";
            public const string pointcadeaux = "pointcadeaux";
            public const string qteres = "qteres";
            public const string statutvte = "statutvte";
            public const string defectueux = "defectueux";
            public const string taxe1 = "taxe1";
            public const string taxe1_1 = "taxe1_1";
            public const string taxe1_2 = "taxe1_2";
            public const string taxe2 = "taxe2";
            public const string code_tva = "code_tva";
        }

        public static class tvavte
        {
            public const string code_tva = "code_tva";
            public const string taxe1 = "taxe1";
            public const string pvtht = "pvtht";
            public const string pvtttc = "pvtttc";
            public const string tva = "tva";
            public const string remisettc = "remisettc";
            public const string remiseht = "remiseht";
            public const string remiseartttc = "remiseartttc";
            public const string remiseartht = "remiseartht";
            public const string ecotaxeht = "ecotaxeht";
            public const string ecotaxettc = "ecotaxettc";
        }

        public static class vterfs
        {
            public const string no_sous_famille = "no_sous_famille";
            public const string no_groupe_taxe = "no_groupe_taxe";
        }

        public static class libelleproduit
        {
            public const string no_libelleproduit = "no_libelleproduit";
            public const string libelle = "libelle";
            public const string unite = "unite";
            public const string tailleenvente = "tailleenvente";
        }

        public static class modreg
        {
            public const string quarantaine = "quarantaine";
            public const string rg = "rg";
        }

        public static class si_entcdecli
        {
            public const string no_si_entcdecli = "no_si_entcdecli";
        }

        public static class reglement
        {
            public const string no_reglement = "no_reglement";
        }

        public static class client
        {
            public const string carteindex = "carteindex";
        }
    }

    public static class ConstantesGestion
    {
        public static class Champs
        {
            public static class client
            {
                public const string cptbonus = "cptbonus";
            }

            public static class detvte
            {
                /// <summary>Alias de rev_user pour le vendeur d'une ligne.</summary>
                public const string rev_vendeur = "rev_vendeur";
            }
        }
    }
}

namespace RepGestion.Constantes
{
    public static class Tables
    {
        public const string libelleproduit = "libelleproduit";
    }
}

namespace RepCommon.Constantes
{
    public static class Champs
    {
        public static class modele
        {
            public const string coderef = "coderef";
        }
    }
}

namespace norteRo.Metier.Vente
{
    public static class ConstantesVente
    {
        public static class Tables
        {
            /// <summary>Alias de bon pour le bon lié à un règlement.</summary>
            public const string bonlie = "bonlie";
        }

        public static class Champs
        {
            public static class debit
            {
                public const string no_entvte = "no_entvte";
            }

            public static class vente
            {
                /// <summary>Alias de rev_user pour le caissier du ticket.</summary>
                public const string rev_caissier = "rev_caissier";
            }

            public static class detvte
            {
                public const string n_detail = "n_detail";
                public const string maj = "maj";
                public const string n_maj = "n_maj";
            }

            public static class ligvte
            {
                public const string exterieur = "exterieur";
            }
        }
    }
}
