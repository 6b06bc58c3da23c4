/*
 * Droits : les droits (CSTRights) accordés à un utilisateur ou par la licence ; écrits
 * « * » (tous) ou en liste de noms ou numéros séparés par « ; », « , » ou des espaces.
 */
using System;
using System.Collections.Generic;

namespace IOLicence
{
    /// <summary>
    /// Droits d'action vérifiés avant un traitement.
    /// </summary>
    public enum CSTRights
    {
        Action1 = 1
    }

    public class Rights : HashSet<CSTRights>
    {
        public Rights()
        {
        }

        /// <summary>
        /// Tous les droits (vrai), ou aucun.
        /// </summary>
        public Rights(bool Tous)
        {
            if (Tous)
                UnionWith((CSTRights[])Enum.GetValues(typeof(CSTRights)));
        }

        /// <summary>
        /// Droits écrits dans un texte ; un droit inconnu est ignoré, ou lève une erreur si Strict.
        /// </summary>
        public static Rights FromString(string Texte, bool Strict)
        {
            Texte = (Texte ?? "").Trim();
            if (Texte == "*")
                return new Rights(true);
            Rights droits = new Rights();
            foreach (string nom in Texte.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                CSTRights droit;
                if (Enum.TryParse(nom, out droit))
                    droits.Add(droit);
                else if (Strict)
                    throw new FormatException("Droit inconnu : " + nom);
            }
            return droits;
        }

        public void LogicalOr(Rights Autres)
        {
            UnionWith(Autres);
        }

        public void LogicalAnd(Rights Autres)
        {
            IntersectWith(Autres);
        }
    }

    /// <summary>
    /// Programme auquel un profil donne accès (colonne profil.type_prog).
    /// </summary>
    public enum TokenKind
    {
        None = 0,
        Studio = 1,
        Rensaren = 2
    }

    public static class OriginalToken
    {
        /// <summary>
        /// Droits les plus larges qu'un profil du programme peut avoir : ceux que la licence accorde (aucun sans licence).
        /// </summary>
        public static Rights GetMasterRights(IOLicence Licence, TokenKind Programme)
        {
            Rights droits = new Rights();
            if (Licence != null && Licence.LicenceID != null)
                droits.UnionWith(Licence.Droits);
            return droits;
        }
    }
}
