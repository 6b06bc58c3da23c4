/*
 * Descriptions des valeurs d'énumération : le texte de leur attribut [Description]
 * (traduit), sinon leur nom ; leur catégorie (attribut [Category]) ; et la lecture d'un
 * attribut posé sur une valeur.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using LoadResources;

namespace TemplateObjet
{
    public static class EnumDescription
    {
        /// <summary>
        /// Attribut du type donné posé sur la valeur, ou null.
        /// </summary>
        public static Attribute ReturnAttribute(Type TypeAttribut, Enum Valeur)
        {
            FieldInfo champ = Valeur.GetType().GetField(Valeur.ToString());
            if (champ == null)
            {
                return null;
            }
            return Attribute.GetCustomAttribute(champ, TypeAttribut);
        }

        /// <summary>
        /// Description de la valeur : son attribut [Description] traduit, sinon son nom.
        /// </summary>
        public static string ReturnDescription(this Enum Valeur)
        {
            var description = ReturnAttribute(typeof(DescriptionAttribute), Valeur) as DescriptionAttribute;
            if (description == null)
            {
                return Valeur.ToString();
            }
            return LoadPack.Translate(description.Description);
        }

        /// <summary>
        /// Description d'une valeur d'énumération donnée comme objet ; un autre objet donne son texte.
        /// </summary>
        public static string ReturnDescription(object Valeur)
        {
            return Valeur is Enum valeur ? ReturnDescription(valeur) : Valeur?.ToString() ?? "";
        }

        /// <summary>
        /// Catégorie de la valeur : son attribut [Category] traduit, sinon "".
        /// </summary>
        public static string ReturnCategory(this Enum Valeur)
        {
            var categorie = ReturnAttribute(typeof(CategoryAttribute), Valeur) as CategoryAttribute;
            return categorie == null ? "" : LoadPack.Translate(categorie.Category);
        }
    }
}
