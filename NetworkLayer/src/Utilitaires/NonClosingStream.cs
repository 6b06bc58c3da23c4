/*
 * Flux qui passe tout au flux enveloppé sauf sa fermeture : un lecteur ou un
 * écrivain posé dessus peut être libéré sans fermer le flux d'origine.
 */
using System.IO;

namespace NetworkLayer.Utilitaires
{
    public class NonClosingStream : Stream
    {
        private readonly Stream _Flux;

        public NonClosingStream(Stream Flux)
        {
            _Flux = Flux;
        }

        public override bool CanRead => _Flux.CanRead;
        public override bool CanSeek => _Flux.CanSeek;
        public override bool CanWrite => _Flux.CanWrite;
        public override long Length => _Flux.Length;

        public override long Position
        {
            get { return _Flux.Position; }
            set { _Flux.Position = value; }
        }

        public override void Flush()
        {
            _Flux.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return _Flux.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _Flux.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _Flux.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _Flux.Write(buffer, offset, count);
        }

        /// <summary>
        /// Vide le flux enveloppé sans le fermer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _Flux.CanWrite)
            {
                _Flux.Flush();
            }
            base.Dispose(disposing);
        }
    }
}
