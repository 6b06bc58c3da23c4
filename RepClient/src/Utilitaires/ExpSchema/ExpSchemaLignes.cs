/*
 * Lignes du schéma de réplication exporté : un service (avec ses tâches planifiées et ses jetons
 * par type), une tâche planifiée, une société, un magasin, un groupe de magasins (par codes), un
 * profil, un groupe de profils et sa composition, une valeur de paramètre de chaque niveau, une
 * monnaie et une séquence de photos. Les numéros sont gardés en texte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using IOLicence;

namespace RepClient.Utilitaires.ExpSchema
{
    public class ExpSchemaRep
    {
        public string No_Rep_Replicateur;
        public string No_Magasin;
        public string No_Replicateur_Maitre;
        public string URL;
        public int Port;
        public string CompleteName;
        public string PEMCertificate;
        public string RepConf;
        public string ExtraConf;
        public int CodeMagasin;
        public string ParentServiceURL;
        public int ParentServicePort;
        public string No_Groupe_Magasins;
        public int Action;
        public List<ExpSchemaCronTab> ListesCronTab = new List<ExpSchemaCronTab>();

        /// <summary>
        /// Nombre de jetons du service par type.
        /// </summary>
        [XmlIgnore]
        public Dictionary<TokenKind, int> NbJetons = new Dictionary<TokenKind, int>();

        /// <summary>
        /// NbJetons sous la forme écrite en XML.
        /// </summary>
        public ExpSchemaJetons[] Jetons
        {
            get { return NbJetons.Select(j => new ExpSchemaJetons { Type = j.Key, Nombre = j.Value }).ToArray(); }
            set { NbJetons = (value ?? new ExpSchemaJetons[0]).ToDictionary(j => j.Type, j => j.Nombre); }
        }
    }

    public class ExpSchemaJetons
    {
        public TokenKind Type;
        public int Nombre;
    }

    public class ExpSchemaCronTab
    {
        public string Libelle;
        public string User;
        public string Minutes;
        public string Heures;
        public string Jom;
        public string Mois;
        public string Annee;
        public string Jos;
        public string Operation;
        public string Args;
        public string Options;
        public DateTime Lastexecution;
        public DateTime Nextexecution;
    }

    public class ExpSchemaSociete
    {
        public string No_societe;
        public string No_pays;
        public string No_sequencephoto;
        public string Nom;
        public string Adresse1;
        public string Adresse2;
        public string Adresse3;
        public string Code_postal;
        public string Ville;
        public string Tel;
        public string Fax;
        public DateTime Date_exercice;
        public string Siret;
        public string Ordrecheque;
        public string Mail;
        public string Web;
    }

    public class ExpSchemaMagasin
    {
        public string No_magasin;
        public string Code_Magasin;
        public string No_societe;
        public string No_pays;
        public string No_monnaies;
        /// <summary>
        /// Null tant qu'il n'est pas lu : l'export ne le lit que si la ligne n'a pas "" (un objet neuf doit donc le laisser passer).
        /// </summary>
        public string No_double_monnaie;
        public string Nom;
        public string Adresse1;
        public string Adresse2;
        public string Adresse3;
        public string Code_postal;
        public string Ville;
        public string Tel1;
        public string Tel2;
        public string Tel3;
        public string Fax;
        public string Mail;
        public string Web;
        public int Flag;
        public string Code_depot;
        public string JourOuverture;
    }

    public class ExpSchemaGroupeMagasins
    {
        public string No_Groupe_Magasins;
        public string Libelle;

        /// <summary>
        /// Codes des magasins du groupe.
        /// </summary>
        public List<int> Magasins = new List<int>();
    }

    public class ExpSchemaProfil
    {
        public string No_profil;
        public string No_sequencephoto;
        public string No_magasin;
        public string Utilisateur;
        public string Password;
        public string Type_prog;
        public string Sqlpoint;
        public string Rights;
        public string Startprog;
        public string Icon;
        public int Flag;
        public string Datafilters;
        public string Tel;
        public string Poste;
        public string Mail;
        public int Work;
        public DateTime Workhourstart;
        public DateTime Workhourend;
        public string Workstrdays;
        public string Workstrmonths;
        public int Outsideallowed;
    }

    public class ExpSchemaGroupeProfils
    {
        public string no_groupe_profils;
        public string groupname;
        public string rights;
    }

    public class ExpSchemaGroupeProfilsComposition
    {
        public string groupname;

        /// <summary>
        /// Utilisateur du profil membre du groupe.
        /// </summary>
        public string profils;
        public bool actif;
    }

    public class ExpSchemaParamBase
    {
        public string No_ParamsBase;
        public string Params_key;
        public string Params_value;
        public int Flag;
    }

    public class ExpSchemaParamMagasin
    {
        public string No_params_magasin;
        public string No_magasin;
        public string Params_key;
        public string Params_value;
        public int Flag;
    }

    public class ExpSchemaParamMagasinProfil
    {
        public string No_params_magasin_profil;
        public string No_magasin;
        public string No_profil;
        public string Params_key;
        public string Params_value;
        public int Flag;
    }

    public class ExpSchemaParamProfil
    {
        public string No_params_profil;
        public string No_profil;
        public string Params_key;
        public string Params_value;
        public int Flag;
    }

    public class ExpSchemaMonnaie
    {
        public string no_monnaie;
        public string nom;
        public string symbole;
        public string code_int;
        public string flag;
    }

    /// <summary>
    /// Séquence de photos (l'export n'en remplit pas).
    /// </summary>
    public class ExpSchemaSequencePhoto
    {
        public string No_sequencephoto;
    }
}
