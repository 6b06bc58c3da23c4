/*
 * Copie d'un flux dans un autre par blocs, annulable entre deux blocs, qui
 * compte les octets copiés.
 */
using System;
using System.IO;

namespace TemplateObjet.Streaming
{
    public static class CopieFlux
    {
        public const int TailleBloc = 81920;

        /// <summary>
        /// Copie Source dans Destination ; Apres est appelé après chaque bloc avec sa taille
        /// (il peut lever l'annulation). Rend le nombre d'octets copiés.
        /// </summary>
        public static long Copier(Stream Source, Stream Destination, Action<int> Apres)
        {
            byte[] tampon = new byte[TailleBloc];
            long total = 0;
            int lus;
            while ((lus = Source.Read(tampon, 0, tampon.Length)) > 0)
            {
                Destination.Write(tampon, 0, lus);
                total += lus;
                Apres?.Invoke(lus);
            }
            return total;
        }
    }
}
