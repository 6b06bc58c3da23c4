/*
 * Collection typée de base des listes de l'application (sérialisable en XML).
 */
using System.Collections.ObjectModel;

namespace TemplateObjet
{
    public class CollectionClass<T> : Collection<T>
    {
    }
}
