/*
 * Wraps another stream so that line breaks never reach it raw. Write replaces every CR (13) and LF
 * (10) byte with a caller-chosen escape prefix followed by 'r' or 'n', and Read turns each escape
 * back into the single byte. Writes pass straight through to the base stream. Reads go through an
 * 8 KB internal buffer that Read refills and DecodeReadBuffer drains. Bytes too few to hold a
 * whole escape stay in that buffer between calls, because an escape may be split across two reads
 * of the base stream; they are released unchanged only once the base stream reports its end.
 * Seeking, Length and Position are not supported.
 */
using System;
using System.Text;
using System.IO;

namespace NetworkLayer.Utilitaires
{
    public class CRLFProtectedStreamEncoder : Stream
    {
        /// <summary>
        /// Both escapes share the same prefix and length, which lets DecodeReadBuffer test the same
        /// window against both in one pass.
        /// </summary>
        readonly byte[] _EscapeSequenceLF;
        readonly byte[] _EscapeSequenceCR;
        readonly int _EscapeSequenceLen;

        public readonly Stream BaseStream;

        /// <summary>
        /// Builds each escape as the prefix plus one letter. Example: prefix "#" gives Base 1, an
        /// escape length of 2, a CR escape "#r" and an LF escape "#n".
        /// </summary>
        public CRLFProtectedStreamEncoder(Stream BaseStream, byte[] EchapSequence)
        {
            this.BaseStream = BaseStream;
            int Base = EchapSequence.Length;
            _EscapeSequenceLen = Base + 1;
            _EscapeSequenceCR = new byte[_EscapeSequenceLen];
            _EscapeSequenceLF = new byte[_EscapeSequenceLen];
            Array.Copy(EchapSequence, _EscapeSequenceCR, Base);
            Array.Copy(EchapSequence, _EscapeSequenceLF, Base);
            _EscapeSequenceCR[Base] = (byte)'r';
            _EscapeSequenceLF[Base] = (byte)'n';
        }

        /// <summary>
        /// The string prefix is converted with the ASCII encoding, so each character becomes one
        /// byte and any non-ASCII character becomes '?'.
        /// </summary>
        public CRLFProtectedStreamEncoder(Stream BaseStream, string EchapSequence) : this(BaseStream, UTF8Encoding.ASCII.GetBytes(EchapSequence)) { }

        /// <summary>
        /// Created by the first Read; _ReadBufferValidLen counts the undecoded bytes held at its
        /// start.
        /// </summary>
        byte[] _ReadBuffer = null;
        int _ReadBufferValidLen;

        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        public override long Length
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Decodes the undecoded bytes at the start of _ReadBuffer into OutBuffer at offset and
        /// returns how many bytes it wrote; count is the room left for output. The unconsumed tail
        /// is then moved to the front of a fresh buffer of the same size. Trace with prefix "#":
        /// buffer "a#r#nb" (6 bytes) is scanned while i &lt;= 4. "#r" at 1 emits "a" then 13, "#n"
        /// at 3 emits 10, and the loop stops at i=5, so "b" stays buffered unless Finalize is set.
        /// </summary>
        private int DecodeReadBuffer(byte[] OutBuffer, int offset, int count, bool Finalize)
        {
            int OutLen = 0;
            int CopyLen = 0;
            int i = 0, iStart = 0;
            // Stops once fewer bytes remain than an escape holds, since they could be the start of
            // an escape whose end has not been read yet.
            while ((i <= _ReadBufferValidLen - _EscapeSequenceLen) && (count > 0))
            {
                bool IsLF = true;
                bool IsCR = true;
                // Compares the window with both escapes at once and leaves early as soon as it
                // differs from both.
                for (int j = 0; j < _EscapeSequenceLen; j++)
                {
                    byte c = _ReadBuffer[i + j];
                    if (c != _EscapeSequenceLF[j])
                    {
                        IsLF = false;
                        if (!IsCR)
                            break;
                    }
                    if (c != _EscapeSequenceCR[j])
                    {
                        IsCR = false;
                        if (!IsLF)
                            break;
                    }
                }
                if (IsLF || IsCR)
                {
                    // Plain bytes since iStart are copied in one block before the decoded byte;
                    // their share of count was already taken as i moved past them.
                    CopyLen = i - iStart;
                    if (CopyLen > 0)
                    {
                        Array.Copy(_ReadBuffer, iStart, OutBuffer, offset, CopyLen);
                        offset += CopyLen;
                    }
                    if (IsCR)
                    {
                        OutBuffer[offset++] = 13;
                    }
                    else
                    {
                        OutBuffer[offset++] = 10;
                    }
                    count--;
                    OutLen += CopyLen + 1;
                    // Skips the whole escape so its letter is not scanned again.
                    i += _EscapeSequenceLen;
                    iStart = i;

                }
                else
                {
                    count--;
                    i++;
                }
            }
            CopyLen = i - iStart;
            if (CopyLen > 0)
            {
                Array.Copy(_ReadBuffer, iStart, OutBuffer, offset, CopyLen);
                offset += CopyLen;
                OutLen += CopyLen;
            }

            // At end of input, bytes held back for a possible escape are released unchanged, up to
            // count.
            if (Finalize && count > 0)
            {
                CopyLen = _ReadBufferValidLen - i;
                if (CopyLen > count)
                {
                    Array.Copy(_ReadBuffer, i, OutBuffer, offset, count);
                    OutLen += count;
                    i += count;
                }
                else if (CopyLen > 0)
                {
                    Array.Copy(_ReadBuffer, i, OutBuffer, offset, CopyLen);
                    OutLen += CopyLen;
                    i += CopyLen;
                }
            }

            // i now equals the number of consumed bytes, so what remains is the unconsumed tail.
            _ReadBufferValidLen -= i;
            if (_ReadBufferValidLen > 0)
            {   // On garde les caractères
                byte[] tempBuffer = new byte[_ReadBuffer.Length];
                Array.Copy(_ReadBuffer, i, tempBuffer, 0, _ReadBufferValidLen);
                _ReadBuffer = tempBuffer;
            }

            return OutLen;
        }

        /// <summary>
        /// Keeps filling and decoding until at least one output byte is produced or count is used
        /// up. A return of 0 therefore comes only from the end of input or a count of 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_ReadBuffer == null)
            {
                _ReadBuffer = new byte[8192];
                _ReadBufferValidLen = 0;
            }
            int OutLen = 0;
            while (count > 0 && OutLen == 0)
            {
                // Free room in the buffer. When the buffer is full, no read is made and the loop
                // decodes what it already holds.
                int NbRead = _ReadBuffer.Length - _ReadBufferValidLen;
                if (NbRead > 0)
                {   //  Il reste de la place dans _ReadBuffer, allons y charger de nouvelles données
                    int NbReadBuffer = BaseStream.Read(_ReadBuffer, _ReadBufferValidLen, NbRead);
                    // The base stream is exhausted, so a last decode with Finalize flushes the
                    // tail that could not form an escape.
                    if (NbReadBuffer == 0)
                    {   // Fin de fichier
                        // L'ultime merge decoding pourrait produire plus que count octets. Mais on ne teste pas.
                        if (_ReadBufferValidLen > 0)
                            OutLen += DecodeReadBuffer(buffer, offset, count, true);
                        return OutLen;
                    }
                    _ReadBufferValidLen += NbReadBuffer;
                }
                // The decoded bytes advance the caller's offset and shrink count, so a further
                // pass writes after them.
                NbRead = DecodeReadBuffer(buffer, offset, count, false);
                count -= NbRead;
                offset += NbRead;
                OutLen += NbRead;
            }
            return OutLen;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Scans for CR and LF bytes. Each plain run before one is written in a single call, then
        /// the matching escape replaces the byte. Example with prefix "#": "a\r\nb" is written as
        /// "a", "#r", "#n", "b".
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            int CopyStart = offset;
            while (count > 0)
            {
                byte c = buffer[offset];
                if (c == 10 || c == 13)
                {
                    int CopyLen = offset - CopyStart;
                    if (CopyLen > 0)
                        BaseStream.Write(buffer, CopyStart, CopyLen);
                    if (c == 10)
                        BaseStream.Write(_EscapeSequenceLF, 0, _EscapeSequenceLen);
                    else
                        BaseStream.Write(_EscapeSequenceCR, 0, _EscapeSequenceLen);
                    CopyStart = ++offset;
                }
                else
                    offset++;
                count--;
            }
            // Writes the run after the last line break, or the whole input when it has none.
            int LenToCopy = offset - CopyStart;
            if (LenToCopy > 0)
                BaseStream.Write(buffer, CopyStart, LenToCopy);
        }
        /// <summary>
        /// Writes go straight to the base stream, so nothing is held here to flush; the base
        /// stream's Flush is not called.
        /// </summary>
        public override void Flush()
        {
        }
    }
}
