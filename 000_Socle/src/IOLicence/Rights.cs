/*
 * Droits : les droits (CSTRights) accordés à un utilisateur ou par la licence.
 */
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
    }
}
