/*
 * Clé de contrôle EAN-13 d'un code (ses chiffres seuls), qui marque une transaction
 * de bon promotionnel saisi en caisse.
 */
using System.Linq;

namespace RepCommon
{
    public static class Ean13
    {
        public static int CleRLMC(string Code)
        {
            return RepGestionBase.Replication.AutoCodeBarres.Cle(new string((Code ?? "").Where(char.IsDigit).ToArray()));
        }
    }
}
