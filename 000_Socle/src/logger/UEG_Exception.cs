/*
 * Exception numérotée de l'application : un code (l'octet haut désigne la partie)
 * et ses arguments. La table des textes n'étant pas fournie, le message montre
 * le numéro et les arguments.
 */
using System;
using System.Linq;

namespace logger
{
    public class UEG_Exception : Exception
    {
        public readonly int Code;

        public readonly object[] Arguments;

        public UEG_Exception(int Code, params object[] Arguments)
            : this(null, Code, Arguments)
        {
        }

        public UEG_Exception(Exception Inner, int Code, params object[] Arguments)
            : base(FormatMessage(Code, Arguments), Inner)
        {
            this.Code = Code;
            this.Arguments = Arguments ?? new object[0];
        }

        private static string FormatMessage(int Code, object[] Arguments)
        {
            string message = string.Format("UEG 0x{0:X8}", Code);
            if (Arguments != null && Arguments.Length > 0)
            {
                message += " (" + string.Join(", ", Arguments.Select(a => a == null ? "null" : a.ToString())) + ")";
            }
            return message;
        }
    }
}
