/*
 * Valeurs des paramètres d'un magasin et d'un profil. Chaque paramètre du jeu est lu là où il
 * est gardé (params_base, params_magasin, params_magasin_profil, params_profil, ou le fichier
 * du poste) et prend le type de sa valeur par défaut ; sans valeur enregistrée, il vaut sa
 * valeur par défaut. SetValue change une valeur, Sauvegarde écrit les valeurs changées par le
 * service de réplication (celles du poste, dans son fichier).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using RepGestionBase;
using RepGestionBase.Replication;
using TemplateObjet.ParamsControl;

namespace norroZo.Parametre
{
    public class MetierParametre : IParamsValues
    {
        /// <summary>
        /// Fichier des paramètres gardés sur le poste.
        /// </summary>
        public static string FichierLocal = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gestion", "parametres.xml");

        private readonly ParamsSet _Set;

        /// <summary>
        /// Valeur en texte de chaque paramètre enregistré, par nom en minuscules.
        /// </summary>
        private readonly Dictionary<string, string> _Valeurs = new Dictionary<string, string>();

        /// <summary>
        /// Numéro de la ligne de chaque paramètre enregistré en base, par nom en minuscules.
        /// </summary>
        private readonly Dictionary<string, string> _Numeros = new Dictionary<string, string>();

        private readonly HashSet<string> _Modifies = new HashSet<string>();

        public readonly string NoMagasin;

        private readonly string _NoProfil;

        private readonly IOLicence.IOLicence _Licence;

        public MetierParametre(ParamsSet Set, IOLicence.IOLicence Licence, string NoMagasin, string NoProfil)
        {
            _Set = Set ?? new ParamsSet();
            _Licence = Licence;
            this.NoMagasin = NoMagasin ?? "";
            _NoProfil = NoProfil ?? "";
        }

        /// <summary>
        /// Valeurs des paramètres du jeu pour le magasin et le profil ("" : aucun, seuls les
        /// paramètres communs et du poste sont lus).
        /// </summary>
        public static MetierParametre LoadFromAllMagasinProfil(ContexteMetier c, IOLicence.IOLicence Licence, ParamsSet Set, string NoMagasin, string NoProfil)
        {
            MetierParametre result = new MetierParametre(Set, Licence, NoMagasin, NoProfil);
            result._Lire(c);
            return result;
        }

        private void _Lire(ContexteMetier c)
        {
            _Valeurs.Clear();
            _Numeros.Clear();
            foreach (ParamLocation lieu in new[] { ParamLocation.Base, ParamLocation.Magasin, ParamLocation.MagasinProfil, ParamLocation.UserOnly })
            {
                List<object> valeurs = new List<object>();
                string condition = _Condition(lieu, valeurs);
                if (condition == null || c == null)
                {
                    continue;
                }
                HashSet<string> cles = new HashSet<string>(_Set.Where(p => p.SaveMethod == lieu).Select(p => p.Name.ToLower()));
                c.SqlForEach("SELECT no_" + _Table(lieu) + "::text, params_key, params_value FROM " + _Table(lieu) + " WHERE quarantaine = 0" + condition, r =>
                {
                    string cle = r.GetString(1).ToLower();
                    if (cles.Contains(cle))
                    {
                        _Numeros[cle] = r.GetString(0);
                        _Valeurs[cle] = r.IsDBNull(2) ? "" : r.GetString(2);
                    }
                }, valeurs);
            }
            if (File.Exists(FichierLocal))
            {
                HashSet<string> cles = new HashSet<string>(_Set.Where(p => p.SaveMethod == ParamLocation.Local).Select(p => p.Name.ToLower()));
                foreach (XElement element in XDocument.Load(FichierLocal).Root.Elements("element"))
                {
                    string cle = ((string)element.Attribute("key") ?? "").ToLower();
                    if (cles.Contains(cle))
                    {
                        _Valeurs[cle] = element.Value;
                    }
                }
            }
            LocalComportement = GetValue("LocalComportement") as LocalComportement ?? new LocalComportement();
            _Modifies.Clear();
        }

        private static string _Table(ParamLocation Lieu)
        {
            switch (Lieu)
            {
                case ParamLocation.Magasin: return "params_magasin";
                case ParamLocation.MagasinProfil: return "params_magasin_profil";
                case ParamLocation.UserOnly: return "params_profil";
                default: return "params_base";
            }
        }

        /// <summary>
        /// Condition (ajoutée à « WHERE quarantaine = 0 ») des lignes de ce magasin et de ce profil
        /// pour le lieu, ses valeurs ajoutées à Valeurs ; null quand le magasin ou le profil manque.
        /// </summary>
        private string _Condition(ParamLocation Lieu, List<object> Valeurs)
        {
            bool magasin = Lieu == ParamLocation.Magasin || Lieu == ParamLocation.MagasinProfil;
            bool profil = Lieu == ParamLocation.MagasinProfil || Lieu == ParamLocation.UserOnly;
            if ((magasin && NoMagasin == "") || (profil && _NoProfil == ""))
            {
                return null;
            }
            string condition = "";
            if (magasin)
            {
                Valeurs.Add(long.Parse(NoMagasin));
                condition += " AND no_magasin = {" + (Valeurs.Count - 1) + "}";
            }
            if (profil)
            {
                Valeurs.Add(long.Parse(_NoProfil));
                condition += " AND no_profil = {" + (Valeurs.Count - 1) + "}";
            }
            return condition;
        }

        #region Valeurs
        public object GetValue(string Nom)
        {
            Param p = _Set[Nom];
            if (p == null)
            {
                return null;
            }
            if (_Valeurs.TryGetValue(p.Name.ToLower(), out string texte))
            {
                try
                {
                    return _DepuisTexte(texte, p.DefaultValue);
                }
                catch (Exception e)
                {
                    logger.ULog.AppLog.Warning(e, "Valeur illisible du paramètre «{0}» : {1}", p.Name, texte);
                }
            }
            return p.DefaultValue;
        }

        public string GetString(string Nom)
        {
            Param p = _Set[Nom];
            if (p != null && _Valeurs.TryGetValue(p.Name.ToLower(), out string texte))
            {
                return texte;
            }
            return p == null ? "" : _EnTexte(p.DefaultValue);
        }

        public bool GetBool(string Nom)
        {
            return GetValue(Nom) is bool valeur && valeur;
        }

        public int GetInt32(string Nom)
        {
            object valeur = GetValue(Nom);
            try
            {
                return valeur == null ? 0 : Convert.ToInt32(valeur);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return 0;
            }
        }

        /// <summary>
        /// Paramètre date (sa valeur, son texte relu, sinon DateTime.MinValue).
        /// </summary>
        public DateTime GetDateTime(string Nom)
        {
            object valeur = GetValue(Nom);
            if (valeur is DateTime date)
            {
                return date;
            }
            return DateTime.TryParse(Convert.ToString(valeur, System.Globalization.CultureInfo.InvariantCulture), System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date) ? date : DateTime.MinValue;
        }

        /// <summary>
        /// Date avant laquelle l'utilisateur ne saisit plus de ventes (paramètre ParamLimitDate, 2000 sans réglage).
        /// </summary>
        public DateTime LimitDate
        {
            get
            {
                DateTime limite = GetDateTime("ParamLimitDate");
                return limite == DateTime.MinValue ? new DateTime(2000, 1, 1) : limite;
            }
        }

        /// <summary>
        /// Date de fin de l'exercice de référence des mises à jour des ventes (paramètre ParamDateExercice de l'utilisateur du contexte).
        /// </summary>
        public static DateTime DateExercice(ContexteMetier ContexteMetier)
        {
            return ContexteMetier.UserParams.GetDateTime("ParamDateExercice");
        }

        /// <summary>
        /// Change la valeur du paramètre (gardée à la prochaine Sauvegarde).
        /// </summary>
        public void SetValue(string Nom, object Valeur)
        {
            Param p = _Set[Nom];
            if (p == null)
            {
                throw new ArgumentException(LoadResources.LoadPack.StringFormat("Le paramètre «{0}» n'existe pas.", Nom));
            }
            string cle = p.Name.ToLower();
            _Valeurs[cle] = _EnTexte(Valeur);
            _Modifies.Add(cle);
        }

        /// <summary>
        /// Texte d'une valeur : par son convertisseur de type, sinon en XML.
        /// </summary>
        private static string _EnTexte(object Valeur)
        {
            if (Valeur == null)
            {
                return "";
            }
            TypeConverter convertisseur = TypeDescriptor.GetConverter(Valeur.GetType());
            if (convertisseur.CanConvertTo(typeof(string)) && convertisseur.CanConvertFrom(typeof(string)))
            {
                return convertisseur.ConvertToInvariantString(Valeur);
            }
            using (StringWriter texte = new StringWriter())
            {
                new XmlSerializer(Valeur.GetType()).Serialize(texte, Valeur);
                return texte.ToString();
            }
        }

        /// <summary>
        /// Valeur du type de Modele lue de son texte.
        /// </summary>
        private static object _DepuisTexte(string Texte, object Modele)
        {
            if (Modele == null || Modele is string)
            {
                return Texte;
            }
            TypeConverter convertisseur = TypeDescriptor.GetConverter(Modele.GetType());
            if (convertisseur.CanConvertFrom(typeof(string)))
            {
                return convertisseur.ConvertFromInvariantString(Texte);
            }
            using (StringReader texte = new StringReader(Texte))
            {
                return new XmlSerializer(Modele.GetType()).Deserialize(texte);
            }
        }
        #endregion

        /// <summary>
        /// Écrit les valeurs changées (toutes celles lues ou changées si SeulementModifies est
        /// faux) : en base par le service de réplication, sur le poste dans son fichier.
        /// </summary>
        public void Sauvegarde(ContexteMetier c, bool SeulementModifies)
        {
            Instructions instructions = new Instructions();
            bool local = false;
            foreach (Param p in _Set)
            {
                string cle = p.Name.ToLower();
                if (!_Valeurs.ContainsKey(cle) || (SeulementModifies && !_Modifies.Contains(cle)))
                {
                    continue;
                }
                if (p.SaveMethod == ParamLocation.Local)
                {
                    local = true;
                    continue;
                }
                List<object> valeurs = new List<object>();
                if (_Condition(p.SaveMethod, valeurs) == null)
                {
                    throw new InvalidOperationException(LoadResources.LoadPack.StringFormat("Le paramètre «{0}» se garde par magasin ou par profil : il en faut un.", p.Name));
                }
                string table = _Table(p.SaveMethod);
                if (_Numeros.TryGetValue(cle, out string numero))
                {
                    instructions.Add(new InstructionUpdate(table, new Field("params_value", _Valeurs[cle]), numero));
                    continue;
                }
                List<Field> champs = new List<Field> { new Field("params_key", p.Name), new Field("params_value", _Valeurs[cle]), new Field("flag", 0) };
                if (p.SaveMethod == ParamLocation.Magasin || p.SaveMethod == ParamLocation.MagasinProfil)
                {
                    champs.Add(new Field("no_magasin", NoMagasin));
                }
                if (p.SaveMethod == ParamLocation.MagasinProfil || p.SaveMethod == ParamLocation.UserOnly)
                {
                    champs.Add(new Field("no_profil", _NoProfil));
                }
                instructions.Add(new InstructionInsert(table, champs.ToArray()));
            }
            if (local)
            {
                _EcrireLocal();
            }
            if (instructions.Count > 0)
            {
                c.SendToReplicateur(instructions);
                _Lire(c);
            }
            _Modifies.Clear();
        }

        /// <summary>
        /// Réécrit le fichier du poste avec les valeurs des paramètres du poste (celles des
        /// paramètres inconnus de ce jeu y restent).
        /// </summary>
        private void _EcrireLocal()
        {
            XElement racine = File.Exists(FichierLocal) ? XDocument.Load(FichierLocal).Root : new XElement("parametres");
            foreach (Param p in _Set.Where(p => p.SaveMethod == ParamLocation.Local && _Valeurs.ContainsKey(p.Name.ToLower())))
            {
                racine.Elements("element").Where(e => string.Equals((string)e.Attribute("key"), p.Name, StringComparison.OrdinalIgnoreCase)).Remove();
                racine.Add(new XElement("element", new XAttribute("key", p.Name), _Valeurs[p.Name.ToLower()]));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FichierLocal));
            new XDocument(racine).Save(FichierLocal);
        }

        #region IParamsValues
        public string XmlFilter => "";

        public string No_Profil => _NoProfil;

        public string No_Magasin => NoMagasin;

        public string Username { get; set; } = "";

        public IOLicence.IOLicence Licence => _Licence;

        public ISystemCache SystemCache { get; set; }

        /// <summary>
        /// Comportement local : la valeur du paramètre LocalComportement (gardée en XML), lue avec les autres.
        /// </summary>
        public LocalComportement LocalComportement { get; private set; } = new LocalComportement();
        #endregion
    }
}
