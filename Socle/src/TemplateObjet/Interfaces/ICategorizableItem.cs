/*
 * Objet rangé dans un arbre de catégories : son titre, son image, son identifiant et le
 * chemin de sa catégorie (« A/B/ »), écrit quand l'arbre est enregistré.
 */
namespace TemplateObjet.Interfaces
{
    public interface ICategorizableItem
    {
        string Titre { get; set; }

        /// <summary>
        /// Le titre et la catégorie peuvent être changés.
        /// </summary>
        bool IsEditable { get; }

        string Image { get; }

        string Id { get; }

        string CategoryPath { set; }
    }
}
