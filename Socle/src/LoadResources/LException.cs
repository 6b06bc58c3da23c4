/*
 * Exception au message localisable : un format (traduit) et ses arguments,
 * avec l'exception d'origine s'il y en a une.
 */
using System;

namespace LoadResources
{
    public class LException : Exception
    {
        public LException(string Format, params object[] Args)
            : base(LoadPack.StringFormat(Format, Args))
        {
        }

        public LException(Exception Inner, string Format, params object[] Args)
            : base(LoadPack.StringFormat(Format, Args), Inner)
        {
        }
    }
}
