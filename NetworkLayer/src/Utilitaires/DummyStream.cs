/*
 * A stream that stores nothing. Writes are discarded, reads return 0 as at end of stream, and
 * Length, Position and Seek always give 0. It can be used where a writable, seekable Stream is
 * required but the data is not wanted.
 */
using System.IO;

namespace NetworkLayer.Utilitaires
{
    public class DummyStream : Stream
    {
        /// <summary>
        /// CanRead is false, although Read can still be called and returns 0.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return true;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override void Flush()
        {
        }

        public override long Length
        {
            get
            {
                return 0;
            }
        }

        public override long Position
        {
            get
            {
                return 0;
            }
            set
            {
                return;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return 0;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return 0;
        }

        public override void SetLength(long value)
        {
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
        }
    }
}
