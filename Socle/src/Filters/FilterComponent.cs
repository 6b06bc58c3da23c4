/*
 * Filtres de données : une sélection de numéros (inclus ou exclus) par critère
 * (marque, famille, magasin...), lue et écrite en XML
 *   <filters quarantine="Yes|No"><filter key="marque"><value mode="Include">12</value>...</filter>
 *   <filters ...>...</filters> (sous-filtres)</filters>
 * et traduite en condition SQL sur les alias de la requête donnée (FilterQuery).
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace Filters.Extractor
{
    /// <summary>
    /// Valeurs choisies pour un critère, et leur sens commun (inclusion s'il y a une valeur incluse).
    /// </summary>
    public class Filter
    {
        public FilterMode SaveMode;

        public readonly System.Collections.Concurrent.ConcurrentDictionary<string, FilterMode> Datas;

        public Filter(System.Collections.Concurrent.ConcurrentDictionary<string, FilterMode> Datas)
        {
            this.Datas = Datas;
            SaveMode = System.Linq.Enumerable.Any(Datas.Values, m => m == FilterMode.Include) ? FilterMode.Include : FilterMode.Exclude;
        }

        /// <summary>
        /// Sens d'une valeur de filtre.
        /// </summary>
        public enum FilterMode
        {
            Include = 0,
            MODE_INCLUSION = Include,
            Exclude = 1,
            MODE_EXCLUSION = Exclude
        }
    }
}

namespace Filters
{
    using Filters.Extractor;

    /// <summary>
    /// Où un critère se trouve : table et colonne filtrées, table de mappage de ses numéros.
    /// </summary>
    public class ExtractInfos
    {
        public string Table;

        public string Champ;

        /// <summary>
        /// Table dont les numéros sont traduits d'un réplicateur à l'autre (table mappage).
        /// </summary>
        public string MappageTable;
    }

    public class FilterCategory
    {
        public ExtractInfos ExtractInfos;
    }

    /// <summary>
    /// Un critère de filtre enregistré.
    /// </summary>
    public class FilterDefinition
    {
        public string Key;

        public FilterCategory Category;
    }

    /// <summary>
    /// Valeurs choisies pour un critère.
    /// </summary>
    public class FilterData
    {
        public readonly ConcurrentDictionary<string, Filter.FilterMode> Datas = new ConcurrentDictionary<string, Filter.FilterMode>();
    }

    public class FilterComponent
    {
        private readonly Dictionary<string, FilterDefinition> _Definitions = new Dictionary<string, FilterDefinition>(StringComparer.OrdinalIgnoreCase);
        private readonly List<FilterComponent> _SousFiltres = new List<FilterComponent>();
        private string _Requete = "";
        private string _SQL;

        /// <summary>
        /// Valeurs choisies par critère.
        /// </summary>
        public readonly Dictionary<string, FilterData> RAWFilter = new Dictionary<string, FilterData>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Données en quarantaine comprises.
        /// </summary>
        public bool Quarantine;

        /// <summary>
        /// Si vrai, un critère non enregistré dans le XML est une erreur ; sinon il est ignoré pour le SQL.
        /// </summary>
        public bool ControlInterphace = true;

        /// <summary>
        /// Si vrai, les critères sont aussi valables dans une clause HAVING (colonnes qualifiées par leur alias).
        /// </summary>
        public bool ActiveHaving;

        public FilterComponent()
        {
        }

        /// <summary>
        /// Enregistre les critères de la hiérarchie article et des magasins.
        /// </summary>
        public void RegisterAllFilters()
        {
            _Enregistrer("magasin", "magasin", "no_magasin", "magasin");
            _Enregistrer("marque", "modele", "no_marque", "marque");
            _Enregistrer("modele", "modele", "no_modele", "modele");
            _Enregistrer("sous_famille", "modele", "no_sous_famille", "sous_famille");
            _Enregistrer("famille", "sous_famille", "no_famille", "famille");
            _Enregistrer("rayon", "famille", "no_rayon", "rayon");
            for (int i = 1; i <= 4; i++)
            {
                _Enregistrer("categorie" + i, "modele", "no_categorie" + i, "categorie" + i);
                _Enregistrer("niveau" + i, "critmod", "no_niveau" + i, "niveau" + i);
            }
            _Enregistrer("critmod", "critmod", "no_critmod", "critmod");
            _Enregistrer("article", "article", "no_article", "article");
            _Enregistrer("collection", "collection", "no_collection", "collection");
            _Invalider();
        }

        private void _Enregistrer(string Cle, string Table, string Champ, string Mappage)
        {
            _Definitions[Cle] = new FilterDefinition
            {
                Key = Cle,
                Category = new FilterCategory { ExtractInfos = new ExtractInfos { Table = Table, Champ = Champ, MappageTable = Mappage } }
            };
        }

        public bool Contains(string Cle)
        {
            return _Definitions.ContainsKey(Cle);
        }

        public FilterDefinition this[string Cle]
        {
            get { return _Definitions[Cle]; }
        }

        /// <summary>
        /// Donne la clause FROM de la requête filtrée : ses alias servent à qualifier les colonnes.
        /// </summary>
        public void FilterQuery(string From)
        {
            _Requete = From ?? "";
            _Invalider();
        }

        /// <summary>
        /// Valeurs choisies pour un critère, ou null s'il n'en a pas.
        /// </summary>
        public Filter GetRawFilter(string Cle)
        {
            FilterData donnees;
            return RAWFilter.TryGetValue(Cle, out donnees) ? new Filter(donnees.Datas) : null;
        }

        /// <summary>
        /// Sous-filtres portés par le filtre.
        /// </summary>
        public IEnumerable<FilterComponent> GetFilterComponentsList()
        {
            return _SousFiltres.ToArray();
        }

        /// <summary>
        /// Oublie la condition SQL calculée (après une modification de RAWFilter).
        /// </summary>
        public void Invalidate()
        {
            _Invalider();
            foreach (FilterComponent sous in _SousFiltres)
            {
                sous.Invalidate();
            }
        }

        private void _Invalider()
        {
            _SQL = null;
        }

        /// <summary>
        /// Filtre en XML.
        /// </summary>
        public string XMLFilter
        {
            get
            {
                var doc = new XmlDocument();
                doc.AppendChild(_Ecrire(doc));
                return doc.OuterXml;
            }
            set
            {
                RAWFilter.Clear();
                _SousFiltres.Clear();
                Quarantine = false;
                _Invalider();
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }
                var doc = new XmlDocument();
                doc.LoadXml(value);
                if (doc.DocumentElement == null || doc.DocumentElement.LocalName != "filters")
                {
                    throw new FormatException("Le filtre XML doit commencer par <filters>");
                }
                _Lire(doc.DocumentElement);
            }
        }

        private XmlElement _Ecrire(XmlDocument Doc)
        {
            XmlElement racine = Doc.CreateElement("filters");
            racine.SetAttribute("quarantine", Quarantine ? "Yes" : "No");
            foreach (var kp in RAWFilter)
            {
                XmlElement filtre = Doc.CreateElement("filter");
                filtre.SetAttribute("key", kp.Key);
                foreach (var valeur in kp.Value.Datas.OrderBy(v => v.Key, StringComparer.Ordinal))
                {
                    XmlElement v = Doc.CreateElement("value");
                    v.SetAttribute("mode", valeur.Value == Filter.FilterMode.Exclude ? "Exclude" : "Include");
                    v.InnerText = valeur.Key;
                    filtre.AppendChild(v);
                }
                racine.AppendChild(filtre);
            }
            foreach (FilterComponent sous in _SousFiltres)
            {
                racine.AppendChild(sous._Ecrire(Doc));
            }
            return racine;
        }

        private void _Lire(XmlElement Racine)
        {
            Quarantine = string.Equals(Racine.GetAttribute("quarantine"), "Yes", StringComparison.OrdinalIgnoreCase);
            foreach (XmlNode n in Racine.ChildNodes)
            {
                if (!(n is XmlElement e))
                {
                    continue;
                }
                if (e.LocalName == "filter")
                {
                    string cle = e.GetAttribute("key");
                    var donnees = new FilterData();
                    foreach (XmlElement v in e.GetElementsByTagName("value"))
                    {
                        Filter.FilterMode mode;
                        if (!Enum.TryParse(v.GetAttribute("mode"), true, out mode))
                        {
                            mode = Filter.FilterMode.Include;
                        }
                        donnees.Datas[v.InnerText.Trim()] = mode;
                    }
                    RAWFilter[cle] = donnees;
                }
                else if (e.LocalName == "filters")
                {
                    var sous = new FilterComponent { ControlInterphace = ControlInterphace, ActiveHaving = ActiveHaving, _Requete = _Requete };
                    foreach (var d in _Definitions) sous._Definitions[d.Key] = d.Value;
                    sous._Lire(e);
                    _SousFiltres.Add(sous);
                }
            }
        }

        /// <summary>
        /// Alias de la table dans la clause FROM donnée (la table elle-même sans alias), ou null.
        /// </summary>
        private string _Alias(string Table)
        {
            Match m = Regex.Match(_Requete, @"\b" + Regex.Escape(Table) + @"\b(?:\s+AS)?\s+([A-Za-z_][A-Za-z0-9_]*)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                string alias = m.Groups[1].Value;
                string[] motsCles = { "LEFT", "RIGHT", "INNER", "JOIN", "ON", "WHERE", "USING", "FULL", "CROSS", "GROUP", "ORDER" };
                if (!motsCles.Contains(alias, StringComparer.OrdinalIgnoreCase))
                {
                    return alias;
                }
            }
            if (Regex.IsMatch(_Requete, @"\b" + Regex.Escape(Table) + @"\b", RegexOptions.IgnoreCase))
            {
                return Table;
            }
            return null;
        }

        /// <summary>
        /// Condition SQL du filtre (vide sans critère), sur les alias de FilterQuery.
        /// </summary>
        public string SQLFilter
        {
            get
            {
                if (_SQL == null)
                {
                    _SQL = _Calculer();
                }
                return _SQL;
            }
        }

        private string _Calculer()
        {
            var conditions = new List<string>();
            foreach (var kp in RAWFilter)
            {
                if (!_Definitions.TryGetValue(kp.Key, out FilterDefinition def))
                {
                    if (ControlInterphace)
                    {
                        throw new ArgumentException(string.Format("Critère de filtre inconnu : {0}", kp.Key));
                    }
                    continue;
                }
                ExtractInfos infos = def.Category.ExtractInfos;
                string alias = _Alias(infos.Table);
                if (alias == null)
                {
                    if (ControlInterphace)
                    {
                        throw new ArgumentException(string.Format("La table {0} du critère {1} n'est pas dans la requête filtrée", infos.Table, kp.Key));
                    }
                    continue;
                }
                string colonne = alias + "." + infos.Champ;
                var inclus = kp.Value.Datas.Where(d => d.Value == Filter.FilterMode.Include).Select(d => _Litteral(d.Key)).ToList();
                var exclus = kp.Value.Datas.Where(d => d.Value == Filter.FilterMode.Exclude).Select(d => _Litteral(d.Key)).ToList();
                if (inclus.Count > 0)
                {
                    conditions.Add(string.Format("{0} IN ({1})", colonne, string.Join(", ", inclus)));
                }
                if (exclus.Count > 0)
                {
                    conditions.Add(string.Format("{0} NOT IN ({1})", colonne, string.Join(", ", exclus)));
                }
            }
            if (!Quarantine)
            {
                foreach (string table in RAWFilter.Keys.Where(k => _Definitions.ContainsKey(k)).Select(k => _Definitions[k].Category.ExtractInfos.Table).Distinct())
                {
                    string alias = _Alias(table);
                    if (alias != null && table != "magasin")
                    {
                        conditions.Add(string.Format("{0}.quarantaine = 0", alias));
                    }
                }
            }
            foreach (FilterComponent sous in _SousFiltres)
            {
                string s = sous.SQLFilter;
                if (s != "")
                {
                    conditions.Add("(" + s + ")");
                }
            }
            return string.Join(" AND ", conditions);
        }

        private static string _Litteral(string Valeur)
        {
            return "'" + Valeur.Replace("'", "''") + "'";
        }
    }

    /// <summary>
    /// Filtre d'un utilisateur : ses paramètres (profil) et la connexion où il s'applique.
    /// </summary>
    public class UserFilterComponent : FilterComponent
    {
        public readonly ISqlConnectionsPoolPrimaire Pool;

        public readonly IParamsValues UserParams;

        public UserFilterComponent(ISqlConnectionsPoolPrimaire Pool, IParamsValues UserParams, string XmlFilter = "")
        {
            this.Pool = Pool;
            this.UserParams = UserParams;
            RegisterAllFilters();
            XMLFilter = XmlFilter;
        }

        /// <summary>
        /// Filtre d'un contexte métier, sur la requête donnée.
        /// </summary>
        public UserFilterComponent(IContexteMetier Contexte, string XmlFilter, string Query = "")
            : this(Contexte.PoolPrimaire, Contexte.UserParams, XmlFilter)
        {
            if (Query != "")
            {
                FilterQuery(Query);
            }
        }
    }
}
