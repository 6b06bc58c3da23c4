/*
 * Chronomètre des transferts et échanges réseau.
 */
using System;
using System.Diagnostics;

namespace NetworkLayer
{
    public class TALDABEXChrono
    {
        private readonly Stopwatch _Chrono = new Stopwatch();

        public void Start()
        {
            _Chrono.Start();
        }

        public void Stop()
        {
            _Chrono.Stop();
        }

        public TimeSpan ElapsedTime
        {
            get { return _Chrono.Elapsed; }
        }
    }
}
