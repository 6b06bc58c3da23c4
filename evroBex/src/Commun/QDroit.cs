/*
 * Droit qu'un ticket demande avant sa validation : un droit d'accès et le droit de le
 * justifier, ou un pourcentage de solde ou de remise accordé au-delà du plafond (-1
 * pour la part non concernée). Deux demandes égales n'en font qu'une.
 */
using System;

namespace IOLicence
{
    public class QDroit : IEquatable<QDroit>
    {
        public readonly CSTRights Acces;
        public readonly CSTRights Justification;
        /// <summary>Pourcentage de solde demandé, -1 sinon.</summary>
        public readonly decimal P100Solde = -1;
        /// <summary>Pourcentage de remise demandé, -1 sinon.</summary>
        public readonly decimal P100Remise = -1;

        public QDroit(CSTRights Acces, CSTRights Justification)
        {
            this.Acces = Acces;
            this.Justification = Justification;
        }

        public QDroit(decimal P100Solde, decimal P100Remise)
        {
            this.P100Solde = P100Solde;
            this.P100Remise = P100Remise;
        }

        public bool Equals(QDroit Autre)
        {
            return Autre != null && Acces == Autre.Acces && Justification == Autre.Justification
                && P100Solde == Autre.P100Solde && P100Remise == Autre.P100Remise;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as QDroit);
        }

        public override int GetHashCode()
        {
            return ((int)Acces * 397) ^ (int)Justification ^ P100Solde.GetHashCode() ^ (P100Remise.GetHashCode() << 1);
        }
    }
}
