/*
 * Adresse d'une base PostgreSQL : serveur, port, utilisateur, mot de passe et nom de la
 * base (Path, sans « / »). Elle se lit d'une URL « postgresql://utilisateur:mdp@hôte:port/base »
 * ou d'une chaîne de connexion Npgsql (« Host=...;Database=... », qui porte aussi les
 * autres réglages : Maximum Pool Size, Timeout...).
 */
using System;
using System.Globalization;
using Npgsql;

namespace RepGestionSQL
{
    public class DbURL
    {
        public readonly string Host;

        public readonly int Port;

        public readonly string Utilisateur;

        /// <summary>
        /// Nom de la base, tel que PostgreSQL l'attend (pg_database_size, current_database()).
        /// </summary>
        public readonly string Path;

        /// <summary>
        /// Chaîne de connexion Npgsql complète (avec le mot de passe et les autres réglages donnés).
        /// </summary>
        internal readonly string ChaineConnexion;

        public DbURL(string Adresse)
        {
            if (string.IsNullOrWhiteSpace(Adresse))
            {
                throw new ArgumentException("Adresse de base de données vide", nameof(Adresse));
            }
            NpgsqlConnectionStringBuilder builder;
            int schema = Adresse.IndexOf("://", StringComparison.Ordinal);
            if (schema > 0)
            {
                builder = _DepuisUrl(Adresse, schema);
            }
            else
            {
                builder = new NpgsqlConnectionStringBuilder(Adresse);
            }
            if (string.IsNullOrEmpty(builder.Host))
            {
                builder.Host = "127.0.0.1";
            }
            if (string.IsNullOrEmpty(builder.Database))
            {
                throw new ArgumentException(string.Format("Aucune base de données dans l'adresse «{0}»", Adresse), nameof(Adresse));
            }
            Host = builder.Host;
            Port = builder.Port;
            Utilisateur = builder.Username;
            Path = builder.Database;
            ChaineConnexion = builder.ConnectionString;
        }

        private static NpgsqlConnectionStringBuilder _DepuisUrl(string Adresse, int FinSchema)
        {
            string schema = Adresse.Substring(0, FinSchema).ToLowerInvariant();
            if (schema != "postgresql" && schema != "postgres" && schema != "pgsql")
            {
                throw new ArgumentException(string.Format("Type de base «{0}» non pris en charge (PostgreSQL seulement)", schema));
            }
            Uri uri = new Uri("http" + Adresse.Substring(FinSchema));
            var builder = new NpgsqlConnectionStringBuilder();
            builder.Host = uri.Host;
            if (!uri.IsDefaultPort && uri.Port > 0)
            {
                builder.Port = uri.Port;
            }
            if (uri.UserInfo != "")
            {
                string[] info = uri.UserInfo.Split(new[] { ':' }, 2);
                builder.Username = Uri.UnescapeDataString(info[0]);
                if (info.Length > 1)
                {
                    builder.Password = Uri.UnescapeDataString(info[1]);
                }
            }
            builder.Database = Uri.UnescapeDataString(uri.AbsolutePath.Trim('/'));
            return builder;
        }

        /// <summary>
        /// L'adresse sous forme d'URL, sans le mot de passe.
        /// </summary>
        public override string ToString()
        {
            string utilisateur = string.IsNullOrEmpty(Utilisateur) ? "" : Uri.EscapeDataString(Utilisateur) + "@";
            return string.Format(CultureInfo.InvariantCulture, "postgresql://{0}{1}:{2}/{3}", utilisateur, Host, Port, Uri.EscapeDataString(Path));
        }
    }
}
