/*
 * Adresse de l'API web d'un service de réplication : hôte et port, et l'URI de base.
 */
using System;

namespace RepClient
{
    public class WebAPI
    {
        public readonly string Host;

        public readonly int Port;

        public WebAPI(string Host, int Port)
        {
            this.Host = Host;
            this.Port = Port;
        }

        /// <summary>
        /// URI de base des appels (http://hôte:port/).
        /// </summary>
        public Uri BaseUri
        {
            get { return new UriBuilder("http", Host, Port).Uri; }
        }
    }
}
