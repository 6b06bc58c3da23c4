/*
 * One replication service as the console lists it: its row (id, host, port, name, actions,
 * send/receive marks, last and next synchronisation, store, tokens, quarantine), its parent
 * service and its child services (the services that name it as parent and are still in the
 * list). CompleteName is the service name, or host:port when it has none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RepCommon.Constantes;

namespace Parametrage.Replication
{
    public class RepBrowseMemData
    {
        public string Id = "";

        public bool Updated;

        public string Hostname = "";

        public ushort Port;

        public string ServiceName = "";

        public RepActions Actions;

        public DateTime MediumSndLT;

        public DateTime MediumRcvLT;

        public DateTime AllSndLT;

        public DateTime AllRcvLT;

        public DateTime LastSynchro;

        public DateTime NextSynchro;

        public object[] MagasinDetails;

        public int NbTokens;

        public bool Quarantaine;

        private RepBrowseMemData _Parent;

        private readonly List<RepBrowseMemData> _Enfants = new List<RepBrowseMemData>();

        public RepBrowseMemData Parent
        {
            get { return _Parent; }
            set
            {
                if (value != null && !value._Enfants.Contains(this))
                {
                    value._Enfants.Add(this);
                }
                _Parent = value;
            }
        }

        /// <summary>
        /// A row left out of the list at its last refresh is no longer updated.
        /// </summary>
        public RepBrowseMemData[] Childs
        {
            get { return _Enfants.Where(e => e.Parent == this && e.Updated).ToArray(); }
        }

        public string CompleteName
        {
            get { return string.IsNullOrEmpty(ServiceName) ? (Hostname ?? "") + ":" + Port : ServiceName; }
        }
    }
}
