/*
 * Clients des API d'un service : un client par type, créé au premier appel puis partagé.
 */
using System;
using System.Collections.Concurrent;

namespace RepClient.Api
{
    public class ApiClientsManager
    {
        private readonly ConcurrentDictionary<Type, object> _Clients = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// Client de l'API du type donné.
        /// </summary>
        public T GetApi<T>() where T : class, new()
        {
            return (T)_Clients.GetOrAdd(typeof(T), t => new T());
        }
    }
}
