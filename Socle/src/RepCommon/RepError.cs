/*
 * Erreur renvoyée par le service de réplication à ses clients (sérialisée en XML) :
 * si elle vient de la base, son classement (SqlCommonError) et son libellé, et toujours
 * le message d'origine. RepException (côté client) la relit et la met en forme.
 */
using System;
using System.Text;
using LoadResources;
using Npgsql;

namespace RepCommon
{
    [Serializable]
    public class RepError : TemplateObjet.SerializableXml<RepError>
    {
        /// <summary>
        /// Vrai si l'erreur vient de la base de données.
        /// </summary>
        public bool BaseError;

        public StringSQL.SqlCommonError BaseTypeError = StringSQL.SqlCommonError.NoError;

        /// <summary>
        /// Libellé du classement de l'erreur de la base.
        /// </summary>
        public string BaseStringError = "";

        /// <summary>
        /// Message d'origine (avec le code SQLSTATE pour une erreur de la base).
        /// </summary>
        public string BaseStringRawError = "";

        public RepError()
        {
        }

        public RepError(Exception Erreur)
        {
            PostgresException erreurBase = StringSQL.TrouverErreurBase(Erreur);
            if (erreurBase == null)
            {
                BaseStringRawError = Erreur?.Message ?? "";
                return;
            }
            BaseError = true;
            BaseTypeError = StringSQL.GetSqlCommonError(erreurBase);
            BaseStringError = _Libelle(BaseTypeError);
            BaseStringRawError = erreurBase.SqlState + ": " + erreurBase.MessageText;
            if (!string.IsNullOrEmpty(erreurBase.Detail))
            {
                BaseStringRawError += "\n" + erreurBase.Detail;
            }
        }

        private static string _Libelle(StringSQL.SqlCommonError Type)
        {
            switch (Type)
            {
                case StringSQL.SqlCommonError.UndefinedTable:
                    return LoadPack.Translate("Table inconnue dans la base de données");
                case StringSQL.SqlCommonError.UndefinedColumn:
                    return LoadPack.Translate("Colonne inconnue dans la base de données");
                case StringSQL.SqlCommonError.UniqueViolation:
                    return LoadPack.Translate("Cette donnée existe déjà dans la base de données");
                case StringSQL.SqlCommonError.ForeignKeyViolation:
                    return LoadPack.Translate("Donnée liée absente, ou encore utilisée ailleurs, dans la base de données");
                case StringSQL.SqlCommonError.NotNullViolation:
                    return LoadPack.Translate("Valeur obligatoire absente");
                case StringSQL.SqlCommonError.Deadlock:
                    return LoadPack.Translate("Interblocage dans la base de données");
                case StringSQL.SqlCommonError.Other:
                    return LoadPack.Translate("Erreur de la base de données");
                default:
                    return "";
            }
        }

        /// <summary>
        /// Le texte de l'erreur, chaque ligne précédée de StartOfEachLine.
        /// </summary>
        public string GetFormated(string StartOfEachLine)
        {
            string texte = BaseError && BaseTypeError != StringSQL.SqlCommonError.NoError
                ? BaseStringError + "\n" + BaseStringRawError
                : BaseStringRawError;
            var resultat = new StringBuilder();
            foreach (string ligne in (texte ?? "").Replace("\r\n", "\n").Split('\n'))
            {
                if (resultat.Length > 0)
                {
                    resultat.Append(Environment.NewLine);
                }
                resultat.Append(StartOfEachLine).Append(ligne);
            }
            return resultat.ToString();
        }
    }
}
