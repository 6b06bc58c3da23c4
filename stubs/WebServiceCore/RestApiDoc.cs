/*
 * Remplaçant de la bibliothèque WebServiceCore (le service web hôte des API REST), qui
 * n'est pas servie : seul l'attribut qui documente une classe ou un champ d'API (texte,
 * page de documentation détaillée), que les objets des ventes WebConnect portent.
 */
using System;

namespace WebServiceCore.RestApi
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public class RestApiDocAttribute : Attribute
    {
        public readonly string Description;

        /// <summary>Nom de la page de documentation détaillée.</summary>
        public string Readme;

        public RestApiDocAttribute(string Description)
        {
            this.Description = Description;
        }
    }
}
