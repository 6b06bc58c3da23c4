/*
 * Exception : la requête n'est écrite que pour PostgreSQL et la connexion est d'un autre type.
 */
using System;

namespace RepCommon
{
    public class TypeBaseNonSupporter : Exception
    {
        public TypeBaseNonSupporter()
            : base(LoadResources.LoadPack.Translate("Type de base de données non supporté"))
        {
        }
    }
}
