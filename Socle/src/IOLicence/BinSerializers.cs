/*
 * Écriture binaire des droits : un ensemble de CSTRights en octets (un bit par
 * droit) et retour.
 */
using System;

namespace IOLicence.BinSerializers
{
    public static class RightsBinSerializer
    {
        public static byte[] ToBytes(Rights Droits)
        {
            int max = 0;
            foreach (CSTRights r in Droits) max = Math.Max(max, (int)r);
            byte[] octets = new byte[max / 8 + 1];
            foreach (CSTRights r in Droits) octets[(int)r / 8] |= (byte)(1 << ((int)r % 8));
            return octets;
        }

        public static Rights FromBytes(byte[] Octets)
        {
            var droits = new Rights();
            for (int i = 0; i < Octets.Length * 8; i++)
            {
                if ((Octets[i / 8] & (1 << (i % 8))) != 0) droits.Add((CSTRights)i);
            }
            return droits;
        }
    }
}
