/*
 * Nom et version du logiciel écrits sur les ventes : le nom du produit et sa version
 * rangée dans un entier (16 bits par partie : majeure, mineure, construction, révision).
 */
using System;
using System.Reflection;

namespace LoadResources
{
    public static partial class LoadPack
    {
        /// <summary>
        /// Nom du logiciel (le produit lancé).
        /// </summary>
        public static string Nomlogiciel
        {
            get { return ProductName; }
        }

        /// <summary>
        /// Version du programme lancé (sinon de ce socle) rangée dans un entier.
        /// </summary>
        public static long GetVersionLong()
        {
            Version v = (Assembly.GetEntryAssembly() ?? typeof(LoadPack).Assembly).GetName().Version;
            return ((long)v.Major << 48) | ((long)(v.Minor & 0xFFFF) << 32) | ((long)(Math.Max(v.Build, 0) & 0xFFFF) << 16) | (long)(Math.Max(v.Revision, 0) & 0xFFFF);
        }

        public static Version GetVersion(long Version)
        {
            return new Version((int)(Version >> 48) & 0xFFFF, (int)(Version >> 32) & 0xFFFF, (int)(Version >> 16) & 0xFFFF, (int)Version & 0xFFFF);
        }
    }
}
