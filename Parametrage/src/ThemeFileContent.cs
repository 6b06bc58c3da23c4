/*
 * Holds a visual theme as parameter names mapped to string values and moves it between the running
 * settings and XML. CreateWithCurrent snapshots each parameter whose top root category is named
 * theme and turns the current user's value into text. ApplyToCurrent turns the text back into
 * typed values, sets them on the current user, then reapplies plugin options, user parameters and
 * the theme. Both directions pick the converter from the type of the parameter's default value, so
 * each side can read the other's strings.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using TemplateObjet.ParamsControl;
using Serializer = TemplateObjet.SerializableXml<Parametrage.ThemeFileContent>;

namespace Parametrage
{
    /// <summary>
    /// Classe représentant un thème graphique
    /// </summary>
    public class ThemeFileContent : Serializer, Serializer.ISerializerData
    {
        /// <summary>
        /// Dictionnaire contenant les paramètres du thème
        /// <para>
        /// key -> nom du paramètre
        /// </para>
        /// <para>
        /// string -> valeur du paramètre
        /// </para>
        /// </summary>
        public Dictionary<string, string> ThemesValues = new Dictionary<string, string>();

        /// <summary>
        /// Créer un objet <see cref="ThemeFileContent"/> à partir du thème actuellement appliqué
        /// </summary>
        /// <returns>Une nouvelle instance de <see cref="ThemeFileContent"/></returns>
        public static ThemeFileContent CreateWithCurrent()
        {
            var result = new ThemeFileContent();

            foreach (Param p in Parametre.Params.Set)
            {
                // Parameters with no root category are ignored.
                ParamCategory cat = Parametre.Params.Set.GetTopRootCategory(p);
                if (cat != null)
                {
                    // Lower-casing makes "Theme" or "THEME" match too.
                    if (cat.Name.ToLower() == "theme") {
                        // For example, an integer option whose current value is 12 is stored as
                        // "12".
                        string value = System.ComponentModel.TypeDescriptor.GetConverter(p.DefaultValue.GetType()).ConvertToString(Parametre.CurrentUser.Params.GetValue(p.Name));
                        result.ThemesValues.Add(p.Name, value);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Appliquer le thème sur l'application
        /// </summary>
        public void ApplyToCurrent()
        {
            norroZo.Parametre.MetierParametre param = (norroZo.Parametre.MetierParametre)Parametre.CurrentUser.Params;
            foreach (KeyValuePair<string, string> kv in ThemesValues)
            {
                // Each key is tried on its own. A value that fails to convert or set is logged,
                // and the remaining keys are still applied.
                try
                {
                    Param p = Parametre.Params.Set[kv.Key];
                    if (p != null)
                    {
                        System.ComponentModel.TypeConverter converter = System.ComponentModel.TypeDescriptor.GetConverter(p.DefaultValue.GetType());
                        param.SetValue(p.Name, converter.ConvertFromString(kv.Value));
                    }
                }
                #pragma warning disable CA1031 // Ne pas intercepter les types d'exception généraux
                catch (Exception e)
                #pragma warning restore CA1031 // Ne pas intercepter les types d'exception généraux
                {
                    logger.ULog.AppLog.Warning(e, "Erreur lors de la lecture de l'option «{0}» du thème graphique", kv.Key);
                }
            }
            // These three calls run once after the loop, even when some keys failed, so the values
            // already set take effect.
            PlugIns.PluginManager.DefaultManager.ApplyOptions(Parametre.CurrentUser.Params);
            Parametre.CurrentUser.AppliquerParams();
            Parametre.Params.AppliquerTheme();
        }
        #region Implementation de Serializer.ISerializerData
        /// <summary>
        /// Recupérer le schéma XML.
        /// </summary>
        /// <returns>Null.</returns>
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Lire les données depuis le fichier XML.
        /// </summary>
        /// <param name="reader">Le lecteur de fichier XML.</param>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Clearing first makes a read replace earlier values instead of merging with them.
            ThemesValues.Clear();
            bool isTheme = false;
            // Nodes are skipped until one is named rensaren_theme. Reaching the end without finding
            // it throws InvalidCastException.
            while (reader.Read())
            {
                if (reader.LocalName == "rensaren_theme")
                {
                    isTheme = true;
                    break;
                }
            }
            if (!isTheme)
                throw new InvalidCastException(LoadResources.LoadPack.Translate("Le fichier n'est pas un fichier de thème !"));

            bool hasOptions = false;
            while (reader.Read())
            {
                if (reader.LocalName == "options")
                {
                    hasOptions = true;
                    break;
                }
            }
            // A theme without an options node is accepted and stays empty.
            if (!hasOptions)
                return;

            // Reads to the end of the stream. For <element key="A">12</element> the reader steps
            // to the text node, and A maps to "12". Elements with no key or an empty key are
            // skipped, and a key repeated in the file makes Add throw.
            while (reader.Read())
            {
                //On commence à lire les options dans les balises "element"
                if (reader.NodeType == System.Xml.XmlNodeType.Element && reader.LocalName == "element")
                {
                    var name = reader.GetAttribute("key");
                    if (name != null && name != "")
                    {
                        reader.Read();
                        ThemesValues.Add(name, reader.Value);
                    }
                }
            }
        }
        /// <summary>
        /// Écrire les données sur le fichier XML.
        /// </summary>
        /// <param name="writer">Le rédacteur de fichier XML.</param>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement("rensaren_theme");
            writer.WriteStartElement("options");
            foreach (KeyValuePair<string, string> kv in ThemesValues)
            {
                // Null values are not written, so a reload will lack those keys.
                if (kv.Value != null)
                {
                    writer.WriteStartElement("element");
                    writer.WriteAttributeString("key", kv.Key);
                    writer.WriteString(Convert.ToString(kv.Value));
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }
        #endregion
    }
}
