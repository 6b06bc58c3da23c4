/*
 * Zone de saisie d'une référence d'une table de la base (TableToUse) : le code
 * tapé est cherché dans la table (hors lignes en quarantaine), et le numéro
 * interne de la ligne devient le choix (Choix, ChoixNo, NextGenChoix). La base
 * est celle de la réserve de connexions ListeConnexions, posée par le client à
 * sa connexion.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using LoadResources;
using RepCommon;
using RepGestionSQL;
using TemplateObjet;

namespace AvTextBox
{
    public class AvRechFile : AvAbstractRecherche
    {
        /// <summary>
        /// Tables où chercher. Des valeurs s'écrivent de deux façons dans les écrans : elles ont la même valeur.
        /// </summary>
        public enum table
        {
            MAGASIN,
            magasin = MAGASIN,
            MAGASIN_EMETTEUR,
            Replicateur,
            REPLICATEUR = Replicateur,
            SiteInternet,
            site_internet = SiteInternet,
            Profil,
            Saison,
            Etiquette,
            ClientEtiquette,
            ClaviersTactiles,
            DocumentModele,
            PlanAchat,
            Caissier,
            Classification,
            TYP_PVENTE_MAG
        }

        /// <summary>
        /// Table SQL d'une valeur de table, et ses colonnes du numéro interne et du code.
        /// </summary>
        private class DefinitionTable
        {
            public readonly string Nom;
            public readonly string ColonneNo;
            public readonly string ColonneCode;

            public DefinitionTable(string Nom, string ColonneNo, string ColonneCode)
            {
                this.Nom = Nom;
                this.ColonneNo = ColonneNo;
                this.ColonneCode = ColonneCode;
            }
        }

        private static readonly Dictionary<table, DefinitionTable> _Tables = new Dictionary<table, DefinitionTable>
        {
            { table.MAGASIN, new DefinitionTable("magasin", "no_magasin", "code_magasin") },
            { table.MAGASIN_EMETTEUR, new DefinitionTable("magasin", "no_magasin", "code_magasin") },
            { table.Replicateur, new DefinitionTable("rep_replicateur", "no_rep_replicateur", "no_rep_replicateur") },
            { table.SiteInternet, new DefinitionTable("site_internet", "no_site_internet", "code_site_internet") },
            { table.Profil, new DefinitionTable("profil", "no_profil", "utilisateur") },
            { table.Saison, new DefinitionTable("saison", "no_saison", "code_saison") },
            { table.Etiquette, new DefinitionTable("etiquette", "no_etiquette", "code_etiquette") },
            { table.ClientEtiquette, new DefinitionTable("client_etiquette", "no_client_etiquette", "code_client_etiquette") },
            { table.ClaviersTactiles, new DefinitionTable("clavier_tactile", "no_clavier_tactile", "code_clavier_tactile") },
            { table.DocumentModele, new DefinitionTable("document_modele", "no_document_modele", "code_document_modele") },
            { table.PlanAchat, new DefinitionTable("plan_achat", "no_plan_achat", "code_plan_achat") },
            { table.Caissier, new DefinitionTable("caissier", "no_caissier", "code_caissier") },
            { table.Classification, new DefinitionTable("classification", "no_classification", "t_coderef") },
            { table.TYP_PVENTE_MAG, new DefinitionTable("typ_pvente_mag", "no_typ_pvente_mag", "code_typ_pvente_mag") }
        };

        /// <summary>
        /// Réserve de connexions à la base où chercher (posée par le client à sa connexion).
        /// </summary>
        public static ISqlConnectionsPool ListeConnexions;

        /// <summary>
        /// Table où chercher la référence.
        /// </summary>
        public table TableToUse { get; set; }

        /// <summary>
        /// Taille de la fenêtre de recherche (0, 0 : taille par défaut).
        /// </summary>
        public Size FormSize { get; set; }

        /// <summary>
        /// Numéro interne de la référence choisie (0 : aucune).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long ChoixNo
        {
            get { return long.TryParse(Choix, out long no) ? no : 0; }
            set { Choix = value == 0 ? "" : value.ToString(); }
        }

        /// <summary>
        /// Numéro interne de la référence choisie (null : aucune).
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public long? NextGenChoix
        {
            get { return long.TryParse(Choix, out long no) ? no : (long?)null; }
            set { Choix = value.HasValue ? value.Value.ToString() : ""; }
        }

        protected override string RechercheCode(string No)
        {
            DefinitionTable t = _Tables[TableToUse];
            return _Lire(t, t.ColonneCode, t.ColonneNo + "::text = {0}", No);
        }

        protected override string RechercheNo(string Code)
        {
            DefinitionTable t = _Tables[TableToUse];
            string condition = "lower(" + t.ColonneCode + "::text) = lower({0})";
            if (!string.IsNullOrEmpty(IgnoreRef))
            {
                condition += " AND " + t.ColonneNo + "::text <> {1}";
            }
            return _Lire(t, t.ColonneNo, condition, Code, IgnoreRef);
        }

        /// <summary>
        /// Première valeur de la colonne pour la condition ({n} : les valeurs, passées en paramètres), hors quarantaine ; null sans base ou sans ligne.
        /// </summary>
        private string _Lire(DefinitionTable Table, string Colonne, string Condition, params object[] Valeurs)
        {
            if (ListeConnexions == null || DesignMode)
            {
                return null;
            }
            string resultat = null;
            string sql = "SELECT " + Colonne + "::text FROM " + Table.Nom + " WHERE quarantaine = 0 AND " + Condition + " LIMIT 1";
            using (var traitement = new ProgressTraitment(LString.From("Recherche dans {0}", Table.Nom), null, null))
            using (var lecteur = new SQLDirectReader(ListeConnexions, sql))
            {
                lecteur.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult Resultat)
                {
                    if (Resultat.DataReader.Read() && !Resultat.DataReader.IsDBNull(0))
                    {
                        resultat = Resultat.DataReader.GetString(0);
                    }
                };
                lecteur.Execute(traitement, Valeurs);
            }
            return resultat;
        }
    }
}
