/*
 * Import d'un schéma de réplication (requête IMPORTSCHREP, le schéma exporté en XML), réservé au
 * profil administrateur : selon ses choix, les sociétés, magasins, monnaies, groupes de magasins
 * et paramètres communs et de magasin ; les profils, leurs groupes et leurs paramètres (les
 * profils absents mis en quarantaine si demandé, sauf l'administrateur) ; les services, leurs
 * tâches planifiées et leurs jetons (les services absents mis en quarantaine si demandé, sauf ce
 * service). Une ligne existante (même numéro) est mise à jour, sinon elle est ajoutée ; chaque
 * valeur prend le type de sa colonne.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IOLicence;
using LoadResources;
using NetworkLayer.Comm;
using RepClient;
using RepClient.Utilitaires.ExpSchema;
using RepGestionBase;
using TemplateObjet;

namespace RepDaemon
{
    public class RequeteImportSchema : Requete
    {
        /// <summary>
        /// Colonnes dont le nom n'est pas celui du champ en minuscules, par table.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> _Colonnes = new Dictionary<string, Dictionary<string, string>>
        {
            { "societe", new Dictionary<string, string> { { "Tel", "tel1" }, { "Mail", "mail1" }, { "Web", "web1" } } },
            { "magasin", new Dictionary<string, string> { { "Mail", "mail1" }, { "Web", "web1" } } },
            { "profil", new Dictionary<string, string> { { "Mail", "email" }, { "Outsideallowed", "outside_allowed" } } },
            { "params_base", new Dictionary<string, string> { { "No_ParamsBase", "no_params_base" } } },
            { "monnaies", new Dictionary<string, string> { { "no_monnaie", "no_monnaies" } } },
            { "rep_replicateur", new Dictionary<string, string> { { "PEMCertificate", "pem_certificate" }, { "CompleteName", "complete_name" } } }
        };

        public override string GetQueryCmd() => Constante.strToken_importschrep;

        public override TALDABEXPacket ValidateQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, out object[] args)
        {
            TALDABEXPacket refus = base.ValidateQuery(slot, tt, ReceivedPacket, out args);
            if (refus == null && ((Session)slot.ContextData).NoProfil != "16384")
                refus = TALDABEXPacket.BuildResponse((int)ErrorCodes.BadArgs, LoadPack.Translate("Seul l'administrateur importe un schéma de réplication"));
            return refus;
        }

        public override TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args)
        {
            ExportSchema schema = ExportSchema.LoadFromXML(ReceivedPacket.Data);
            ServiceReplication service = Service(slot);
            using (ContexteReplicateur ctx = Contexte(slot, tt))
                new Import(ctx, service.Reglages.NUR).Appliquer(schema, service.Reglages.NoReplicateur);
            return Ok("");
        }

        private class Import
        {
            private readonly ContexteReplicateur _Ctx;
            private readonly int _NUR;
            private readonly Dictionary<string, Dictionary<string, string>> _Types = new Dictionary<string, Dictionary<string, string>>();

            public Import(ContexteReplicateur Ctx, int NUR)
            {
                _Ctx = Ctx;
                _NUR = NUR;
            }

            public void Appliquer(ExportSchema Schema, long NoService)
            {
                if (Schema.traiterMagasins)
                {
                    _Lignes("societe", "no_societe", Schema.Societes);
                    _Lignes("monnaies", "no_monnaies", Schema.Monnaies);
                    _Lignes("magasin", "no_magasin", Schema.Magasins);
                    foreach (ExpSchemaGroupeMagasins groupe in Schema.GroupesMagasins)
                    {
                        _Ecrire("groupe_magasins", "no_groupe_magasins", new Dictionary<string, object> { { "no_groupe_magasins", groupe.No_Groupe_Magasins }, { "libelle", groupe.Libelle } });
                        _Ctx.SqlExecute("DELETE FROM magasin_groupe WHERE no_groupe_magasins = {0}", long.Parse(groupe.No_Groupe_Magasins));
                        foreach (int code in groupe.Magasins)
                            _Ctx.SqlExecute("INSERT INTO magasin_groupe (no_magasin_groupe, no_groupe_magasins, no_magasin) SELECT {0}, {1}, no_magasin FROM magasin WHERE code_magasin = {2} LIMIT 1",
                                _Numero("magasin_groupe"), long.Parse(groupe.No_Groupe_Magasins), code.ToString());
                    }
                    _Lignes("params_base", "no_params_base", Schema.ParamsBase);
                    _Lignes("params_magasin", "no_params_magasin", Schema.ParamsMagasin);
                }
                if (Schema.traiterProfils)
                {
                    _Lignes("profil", "no_profil", Schema.Profils);
                    _Lignes("groupe_profils", "no_groupe_profils", Schema.GroupeProfil);
                    foreach (ExpSchemaGroupeProfilsComposition membre in Schema.GroupeProfilsCompositions)
                    {
                        _Ctx.SqlExecute("DELETE FROM groupe_profils_composition WHERE no_groupe_profils IN (SELECT no_groupe_profils FROM groupe_profils WHERE groupname = {0}) AND no_profil IN (SELECT no_profil FROM profil WHERE utilisateur = {1})", membre.groupname, membre.profils);
                        _Ctx.SqlExecute("INSERT INTO groupe_profils_composition (no_groupe_profils_composition, no_groupe_profils, no_profil, actif) SELECT {0}, g.no_groupe_profils, p.no_profil, {1} FROM groupe_profils g, profil p WHERE g.groupname = {2} AND p.utilisateur = {3} LIMIT 1",
                            _Numero("groupe_profils_composition"), membre.actif, membre.groupname, membre.profils);
                    }
                    _Lignes("params_profil", "no_params_profil", Schema.ParamsProfil);
                    _Lignes("params_magasin_profil", "no_params_magasin_profil", Schema.ParamsMagasinProfil);
                    if (Schema.DelProfils)
                        _Ctx.SqlExecute("UPDATE profil SET quarantaine = 1 WHERE no_profil <> 16384 AND NOT (no_profil::text = ANY({0}))", (IEnumerable)Schema.Profils.Select(p => p.No_profil).ToArray());
                }
                if (Schema.traiterServices)
                {
                    foreach (ExpSchemaRep rep in Schema.Services)
                    {
                        _Ecrire("rep_replicateur", "no_rep_replicateur", _Valeurs("rep_replicateur", rep));
                        long no = long.Parse(rep.No_Rep_Replicateur);
                        _Ctx.SqlExecute("DELETE FROM crontab WHERE no_rep_replicateur = {0}", no);
                        foreach (ExpSchemaCronTab tache in rep.ListesCronTab)
                        {
                            Dictionary<string, object> valeurs = _Valeurs("crontab", tache);
                            valeurs.Remove("user");
                            valeurs["no_crontab"] = _Numero("crontab");
                            valeurs["no_rep_replicateur"] = no;
                            valeurs["no_profil"] = _Ctx.SqlGet<string>("SELECT no_profil::text FROM profil WHERE utilisateur = {0}", tache.User ?? "");
                            _Ecrire("crontab", "no_crontab", valeurs);
                        }
                        foreach (TokenKind type in Enum.GetValues(typeof(TokenKind)))
                        {
                            int voulus = rep.NbJetons.TryGetValue(type, out int nb) ? nb : 0;
                            List<long> jetons = _Ctx.SqlList<long>("SELECT no_rep_token FROM rep_token WHERE no_rep_replicateur = {0} AND type = {1} ORDER BY no_rep_token", no, (int)type);
                            for (int i = jetons.Count; i < voulus; i++)
                                _Ctx.SqlExecute("INSERT INTO rep_token (no_rep_token, no_rep_replicateur, type) VALUES ({0}, {1}, {2})", _Numero("rep_token"), no, (int)type);
                            foreach (long jeton in jetons.Skip(voulus))
                                _Ctx.SqlExecute("DELETE FROM rep_token WHERE no_rep_token = {0}", jeton);
                        }
                    }
                    if (Schema.DelServices)
                        _Ctx.SqlExecute("UPDATE rep_replicateur SET quarantaine = 1 WHERE no_rep_replicateur <> {0} AND NOT (no_rep_replicateur::text = ANY({1}))", NoService, (IEnumerable)Schema.Services.Select(s => s.No_Rep_Replicateur).ToArray());
                }
            }

            private void _Lignes<T>(string Table, string Cle, IEnumerable<T> Lignes)
            {
                foreach (T ligne in Lignes ?? new T[0])
                    _Ecrire(Table, Cle, _Valeurs(Table, ligne));
            }

            /// <summary>
            /// Valeurs des champs simples de la ligne, par colonne.
            /// </summary>
            private static Dictionary<string, object> _Valeurs(string Table, object Ligne)
            {
                _Colonnes.TryGetValue(Table, out Dictionary<string, string> noms);
                Dictionary<string, object> valeurs = new Dictionary<string, object>();
                foreach (FieldInfo champ in Ligne.GetType().GetFields().Where(f => !typeof(IEnumerable).IsAssignableFrom(f.FieldType) || f.FieldType == typeof(string)))
                {
                    string colonne = noms != null && noms.TryGetValue(champ.Name, out string nom) ? nom : champ.Name.ToLower();
                    valeurs[colonne] = champ.GetValue(Ligne);
                }
                return valeurs;
            }

            /// <summary>
            /// Ajoute la ligne, ou la met à jour si sa clé existe ; chaque valeur est convertie au type de sa colonne
            /// (un texte vide donne NULL hors des colonnes de texte), les colonnes inconnues de la table sont laissées.
            /// </summary>
            private void _Ecrire(string Table, string Cle, Dictionary<string, object> Valeurs)
            {
                if (!_Types.TryGetValue(Table, out Dictionary<string, string> types))
                    _Types[Table] = types = _Ctx.SqlMap<string, string>("SELECT column_name, data_type FROM information_schema.columns WHERE table_name = {0}", Table);
                List<string> colonnes = Valeurs.Keys.Where(types.ContainsKey).ToList();
                List<object> parametres = new List<object>();
                List<string> expressions = new List<string>();
                foreach (string colonne in colonnes)
                {
                    object valeur = Valeurs[colonne];
                    if (valeur is string texte && texte == "" && types[colonne] != "text" && types[colonne] != "character varying")
                        valeur = null;
                    parametres.Add(valeur);
                    expressions.Add("CAST({" + (parametres.Count - 1) + "}" + (valeur == null || valeur is string ? "::text" : "") + " AS " + types[colonne] + ")");
                }
                _Ctx.SqlExecute("INSERT INTO " + Table + " (" + string.Join(", ", colonnes) + ") VALUES (" + string.Join(", ", expressions) + ") ON CONFLICT (" + Cle + ") DO UPDATE SET "
                    + string.Join(", ", colonnes.Where(c => c != Cle).Select(c => c + " = EXCLUDED." + c)), parametres);
            }

            /// <summary>
            /// Numéro nouveau d'une ligne de la table, pour ce service (identifiant &lt;&lt; 14 | NUR).
            /// </summary>
            private long _Numero(string Table)
            {
                long max = _Ctx.SqlQueryScalar<long>("SELECT COALESCE(MAX(no_" + Table + "), 0) FROM " + Table);
                return (((max >> 14) + 1) << 14) | (long)_NUR;
            }
        }
    }
}
