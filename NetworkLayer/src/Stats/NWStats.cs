/*
 * Statistiques réseau : compteurs avec débit par seconde sur une fenêtre glissante,
 * regroupés par démon (connexions, octets reçus et émis) et par liaison.
 */
using System;
using System.Collections.Generic;

namespace NetworkLayer.Stats
{
    /// <summary>
    /// Un compteur : total et débit par seconde sur les dernières secondes ; il reporte ses valeurs sur son parent.
    /// </summary>
    public class NWStats
    {
        private static readonly TimeSpan _Fenetre = TimeSpan.FromSeconds(10);

        private readonly NWStats _Parent;

        private readonly Queue<KeyValuePair<DateTime, long>> _Valeurs = new Queue<KeyValuePair<DateTime, long>>();

        private long _SommeFenetre;

        public long Total { get; private set; }

        public NWStats()
        {
        }

        public NWStats(NWStats Parent)
        {
            _Parent = Parent;
        }

        private void _Purge(DateTime Maintenant)
        {
            while (_Valeurs.Count > 0 && Maintenant - _Valeurs.Peek().Key > _Fenetre)
            {
                _SommeFenetre -= _Valeurs.Dequeue().Value;
            }
        }

        public void Collect(long Valeur)
        {
            DateTime maintenant = DateTime.UtcNow;
            lock (_Valeurs)
            {
                Total += Valeur;
                _SommeFenetre += Valeur;
                _Valeurs.Enqueue(new KeyValuePair<DateTime, long>(maintenant, Valeur));
                _Purge(maintenant);
            }
            _Parent?.Collect(Valeur);
        }

        public double ValuePerSecond
        {
            get
            {
                lock (_Valeurs)
                {
                    _Purge(DateTime.UtcNow);
                    return _SommeFenetre / _Fenetre.TotalSeconds;
                }
            }
        }
    }

    /// <summary>
    /// Les compteurs d'un démon pour un type de réseau.
    /// </summary>
    public class TALDABEXDaemonStats
    {
        public readonly NWStats Connects = new NWStats();

        public readonly NWStats Received = new NWStats();

        public readonly NWStats Sent = new NWStats();
    }

    /// <summary>
    /// Les compteurs d'une liaison, reportés sur ceux de son démon.
    /// </summary>
    public class TALDABEXLinkDuplexStats
    {
        public readonly string Name;

        public readonly NWStats Receive;

        public readonly NWStats Send;

        public TALDABEXLinkDuplexStats(TALDABEXDaemonStats Parent, string Name)
        {
            this.Name = Name;
            Receive = new NWStats(Parent?.Received);
            Send = new NWStats(Parent?.Sent);
        }
    }
}
