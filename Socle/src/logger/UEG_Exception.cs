/*
 * Exception numérotée de l'application : un code (l'octet haut désigne la partie)
 * ou une erreur nommée (valeur d'énumération), et ses arguments. La table des
 * textes n'étant pas fournie, le message montre le numéro (ou le nom) et les
 * arguments.
 */
using System;
using System.Linq;

namespace logger
{
    public class UEG_Exception : Exception
    {
        /// <summary>
        /// Erreurs nommées du réplicateur.
        /// </summary>
        public enum UEGROUPWISEERRORS
        {
            /// <summary>
            /// Un identifiant d'opération de la base porte un autre NUR que celui du service.
            /// </summary>
            OPID_INCOHERENT_NUR = 1
        }

        /// <summary>
        /// Identification de l'erreur : son numéro et, pour une erreur nommée, son nom.
        /// </summary>
        public class UErrorInfo
        {
            public readonly int IdErr;

            public readonly string Nom;

            internal UErrorInfo(int IdErr, string Nom)
            {
                this.IdErr = IdErr;
                this.Nom = Nom;
            }
        }

        /// <summary>Erreur dans les fichiers à envoyer d'une tâche planifiée.</summary>
        public const int ERR16777344 = 16777344;

        /// <summary>Tâche planifiée refusée : licence ou droits insuffisants.</summary>
        public const int ERR33554581 = 33554581;

        public readonly int Code;

        public readonly object[] Arguments;

        public readonly UErrorInfo UError;

        public UEG_Exception(int Code, params object[] Arguments)
            : this(null, Code, Arguments)
        {
        }

        public UEG_Exception(uint Code, params object[] Arguments)
            : this(null, unchecked((int)Code), Arguments)
        {
        }

        public UEG_Exception(Exception Inner, int Code, params object[] Arguments)
            : base(FormatMessage(string.Format("0x{0:X8}", Code), Arguments), Inner)
        {
            this.Code = Code;
            this.Arguments = Arguments ?? new object[0];
            UError = new UErrorInfo(Code, null);
        }

        public UEG_Exception(Enum Erreur, params object[] Arguments)
            : this(null, Erreur, Arguments)
        {
        }

        public UEG_Exception(Exception Inner, Enum Erreur, params object[] Arguments)
            : base(FormatMessage(Erreur.GetType().Name + "." + Erreur, Arguments), Inner)
        {
            Code = Convert.ToInt32(Erreur);
            this.Arguments = Arguments ?? new object[0];
            UError = new UErrorInfo(Code, Erreur.GetType().Name + "." + Erreur);
        }

        private static string FormatMessage(string Numero, object[] Arguments)
        {
            string message = "UEG " + Numero;
            if (Arguments != null && Arguments.Length > 0)
            {
                message += " (" + string.Join(", ", Arguments.Select(a => a == null ? "null" : a.ToString())) + ")";
            }
            return message;
        }

        /// <summary>
        /// Première exception du type donné dans la chaîne (l'exception elle-même puis ses
        /// exceptions internes, y compris celles d'une AggregateException), ou null.
        /// </summary>
        public static Exception ContainsExceptionType(Exception Erreur, Type Type)
        {
            while (Erreur != null)
            {
                if (Type.IsInstanceOfType(Erreur))
                {
                    return Erreur;
                }
                if (Erreur is AggregateException agregat)
                {
                    foreach (Exception interne in agregat.InnerExceptions)
                    {
                        Exception trouvee = ContainsExceptionType(interne, Type);
                        if (trouvee != null)
                        {
                            return trouvee;
                        }
                    }
                    return null;
                }
                Erreur = Erreur.InnerException;
            }
            return null;
        }
    }
}
