/*
 * Erreur d'un appel d'API (service superviseur, services REST) : l'appel n'a pas pu aboutir.
 */
using System;

namespace TemplateObjet.API
{
    public class ApiException : Exception
    {
        public ApiException(string Message, Exception Cause = null)
            : base(Message, Cause)
        {
        }
    }
}
