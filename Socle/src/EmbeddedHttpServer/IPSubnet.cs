/*
 * Sous-réseau IP (v4 ou v6) écrit « adresse/longueur » (ou une adresse seule) :
 * dit si une adresse en fait partie.
 */
using System;
using System.Net;

namespace EmbeddedHttpServer.Utils
{
    public class IPSubnet
    {
        private readonly byte[] _Reseau;
        private readonly int _Longueur;

        public IPSubnet(string Texte)
        {
            string[] parties = Texte.Trim().Split('/');
            IPAddress adresse = IPAddress.Parse(parties[0]);
            _Reseau = adresse.GetAddressBytes();
            _Longueur = parties.Length > 1 ? int.Parse(parties[1]) : _Reseau.Length * 8;
            if (_Longueur < 0 || _Longueur > _Reseau.Length * 8)
            {
                throw new FormatException(string.Format("Longueur de masque invalide : {0}", Texte));
            }
        }

        public bool IsOnSubnet(IPAddress Adresse)
        {
            if (Adresse.IsIPv4MappedToIPv6 && _Reseau.Length == 4)
            {
                Adresse = Adresse.MapToIPv4();
            }
            byte[] octets = Adresse.GetAddressBytes();
            if (octets.Length != _Reseau.Length)
            {
                return false;
            }
            int bits = _Longueur;
            for (int i = 0; i < octets.Length && bits > 0; i++, bits -= 8)
            {
                int masque = bits >= 8 ? 0xFF : (0xFF << (8 - bits)) & 0xFF;
                if ((octets[i] & masque) != (_Reseau[i] & masque))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
