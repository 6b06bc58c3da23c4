/*
 * Theme files from the program's menu: Enregistrer writes the current theme to a file; Appliquer
 * applies the theme of a file and opens ThemeAccept, which keeps it, keeps it for this session or
 * goes back to the theme that was current before.
 */
using System.IO;
using System.Windows.Forms;

namespace Parametrage
{
    public static class ThemesFichier
    {
        public static void Enregistrer(string Fichier)
        {
            File.WriteAllText(Fichier, ThemeFileContent.CreateWithCurrent().ToXml());
        }

        public static Form Appliquer(string Fichier, Form Proprietaire)
        {
            ThemeFileContent theme = ThemeFileContent.LoadFromXML(File.ReadAllText(Fichier));
            ThemeAccept choix = new ThemeAccept { OldTheme = ThemeFileContent.CreateWithCurrent() };
            theme.ApplyToCurrent();
            choix.ShowOwned(Proprietaire);
            return choix;
        }
    }
}
