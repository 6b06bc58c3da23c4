/*
 * Mise en forme imposée d'une colonne de liste : une colonne personnalisée « mag » présente
 * un magasin à partir des valeurs de sa cellule (ProcedureFormatage.PMagasin).
 */
using Listes;
using RepCommon;

namespace Browse
{
    public enum FormatHeaderType
    {
        ColonnePersonalisee
    }

    public static class AutoFormat
    {
        public static void ForceFormat(BColumnHeader Colonne, FormatHeaderType Type, string Nom)
        {
            if (Type == FormatHeaderType.ColonnePersonalisee && Nom == "mag")
            {
                Colonne.FormatChamp = ColumnCasing.Procedure;
                Colonne.procStyle = ProcedureFormatage.PMagasin;
            }
        }
    }
}
