/*
 * Gardien de la licence d'un service : la licence chargée et le numéro unique
 * du réplicateur (NUR, 1 à 16383, les 14 bits bas des identifiants d'opération).
 */
using System;

namespace IOLicence
{
    public class IOLicenceKeeper
    {
        public const int NURMax = 16383;

        public readonly IOLicence Licence;

        public readonly int NUR;

        public IOLicenceKeeper(IOLicence Licence, int NUR)
        {
            if (NUR < 1 || NUR > NURMax)
            {
                throw new ArgumentOutOfRangeException(nameof(NUR), NUR, "Le NUR doit être entre 1 et 16383");
            }
            this.Licence = Licence;
            this.NUR = NUR;
        }
    }
}
