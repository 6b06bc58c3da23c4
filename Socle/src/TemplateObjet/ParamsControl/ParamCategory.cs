/*
 * Catégorie de paramètres : son nom, celui de sa catégorie parente (les catégories
 * forment un arbre), son titre et sa description.
 */
namespace TemplateObjet.ParamsControl
{
    public class ParamCategory
    {
        public readonly string Parent;

        public readonly string Name;

        public readonly string Title;

        public readonly string Description;

        public ParamCategory(string Parent, string Name, string Title, string Description)
        {
            this.Parent = Parent ?? "";
            this.Name = Name;
            this.Title = Title;
            this.Description = Description;
        }
    }
}
