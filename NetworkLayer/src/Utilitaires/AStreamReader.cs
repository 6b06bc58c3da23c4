/*
 * Reads UTF-8 text lines from a seekable stream through a 256-byte buffer, either from the start
 * toward the end or from the end toward the start, so that the last line comes first. ReadLine
 * calls Restart when needed, which places the stream at the start or end for the current
 * direction, then hands off to ReadForward or ReadBackward. Both scans share the buffer, cursor,
 * end-of-file flag and a pending-break flag, which together let a CR LF pair split across two
 * buffer fills count as one line break. Revert flips the direction and makes the next ReadLine
 * restart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;



namespace NetworkLayer.Utilitaires
{
    public class AStreamReader
    {
        /// <summary>
        /// True once the last chunk has been loaded and the cursor has run past it: beyond the
        /// valid bytes when reading forward, below index 0 when reading backward. At that point
        /// ReadLine returns an empty string instead of null, so callers stop on this property.
        /// </summary>
        public bool EndOfStream
        {
            get { return _EndOfFile && (_LectureNormale ? _PositionInBuffer >= _BufferValidLen : _PositionInBuffer < 0); }
        }

        /// <summary>
        /// FileShare.ReadWrite lets other handles keep writing to the file while it is being read.
        /// </summary>
        public AStreamReader(string Path)
            : this(new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        { }

        private bool _EndOfFile = false;

        private int _PositionInBuffer = 0;

        private int _BufferValidLen = 0;

        private byte[] _Buffer = new byte[256];

        private bool _LectureNormale = true;

        /// <summary>
        /// Set when a line break was the last byte scanned in a buffer, so the partner byte of a CR
        /// LF pair is skipped in the next fill: a leading LF when reading forward, a trailing CR
        /// when reading backward.
        /// </summary>
        private bool _IgnoreNextLF = false;

        public AStreamReader(Stream BaseStream)
        {
            _StringDecoder = UTF8Encoding.UTF8.GetDecoder();

            _BaseStream = BaseStream;

            // Seeking is required because Restart and backward reading reposition the stream.
            if (!_BaseStream.CanSeek)
            {
                throw new ArgumentException("AStreamReader nécessite un flux qui supporte le positionnage...");
            }
        }

        private System.Text.Decoder _StringDecoder;

        /// <summary>
        /// Only state is reset here; clearing _Inited makes the next ReadLine call Restart, which
        /// repositions the stream for the new direction.
        /// </summary>
        public void Revert()
        {
            _LectureNormale = !_LectureNormale;
            _BufferValidLen = 0;
            _IgnoreNextLF = false;
            _Inited = false;
        }

        bool _Inited = false;

        public void Restart()
        {
            if (_LectureNormale)
            {
                _BaseStream.Seek(0, SeekOrigin.Begin);
            }
            else
            {
                _BaseStream.Seek(0, SeekOrigin.End);
            }

            _Inited = true;

            _EndOfFile = false;
            _BufferValidLen = 0;
            _PositionInBuffer = 0;
            _IgnoreNextLF = false;
            if (!_LectureNormale && _BaseStream.Length > 0)
            {
                // la ligne vide qui suit une fin de ligne finale est sautée
                _BaseStream.Seek(-1, SeekOrigin.End);
                int Fin = _BaseStream.ReadByte();
                if (Fin == 0x0A || Fin == 0x0D)
                {
                    // For a file ending in "x\r\n", this call consumes the LF, skips the CR and
                    // returns an empty string that is discarded, so the first ReadLine returns
                    // "x".
                    ReadBackward();
                }
            }
        }

        public string ReadLine()
        {
            if (!_Inited)
            {
                Restart();
            }

            if (_LectureNormale)
            {
                return ReadForward();
            }
            else
            {
                return ReadBackward();
            }
        }

        private string ReadBackward()
        {
            System.Collections.Generic.List<byte> SOut = new System.Collections.Generic.List<byte>();

            while (true)
            {
                // PositionStart is the rightmost unread byte; the scan moves left to a CR, an LF
                // or index -1. For the buffer "ab\ncd" with cursor 4, it stops at index 2, so
                // PositionEnd is 3, lenin is 2 and "cd" is prepended.
                int PositionStart = _PositionInBuffer;
                bool newlinefound = false;

                while (!newlinefound && _PositionInBuffer >= 0 && _BufferValidLen > 0)
                {
                    if (_Buffer[_PositionInBuffer] == 0x0A || _Buffer[_PositionInBuffer] == 0x0D)
                    {
                        newlinefound = true;
                        break;
                    }
                    _PositionInBuffer--;
                }

                int PositionEnd = _PositionInBuffer + 1;
                int lenin = PositionStart - PositionEnd + 1;
                if (lenin > 0)
                {
                    byte[] SChar = new byte[lenin];
                    Array.Copy(_Buffer, PositionEnd, SChar, 0, lenin);
                    SOut.InsertRange(0, SChar);
                }
                if (newlinefound)
                {
                    // Step over the LF; a CR just before it makes the pair one break. When the
                    // break sat at index 0, its CR may be at the end of the earlier chunk, so the
                    // check is deferred through _IgnoreNextLF.
                    _PositionInBuffer--;
                    if (_PositionInBuffer >= 0)
                    {
                        if (_Buffer[_PositionInBuffer] == 0xD)
                        {
                            _PositionInBuffer--;
                        }
                    }
                    else
                    {
                        _IgnoreNextLF = true;
                    }

                    if (SOut.Count > 0)
                    {
                        char[] ChOut = new char[SOut.Count];
                        // The bytes of the whole line are collected before decoding, so a
                        // multi-byte character split across chunks still decodes correctly.
                        int OutLen = _StringDecoder.GetChars(SOut.ToArray(), 0, SOut.Count, ChOut, 0, true);
                        return new string(ChOut, 0, OutLen);
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    // lecture dans le buffer terminé : au début du fichier, la première ligne est complète
                    if (_EndOfFile)
                    {
                        char[] ChOut = new char[SOut.Count];
                        return new string(ChOut, 0, _StringDecoder.GetChars(SOut.ToArray(), 0, SOut.Count, ChOut, 0, true));
                    }

                    int SeekBackward = 0;

                    // Step back a full buffer, or only as far as offset 0 when fewer bytes remain
                    // before the loaded region.
                    if (_BaseStream.Position >= _Buffer.Length)
                    {
                        SeekBackward = _Buffer.Length;
                    }
                    else
                    {
                        SeekBackward = (int)_BaseStream.Position;
                    }
                    _BaseStream.Seek(-SeekBackward, SeekOrigin.Current);
                    _BufferValidLen = _BaseStream.Read(_Buffer, 0, SeekBackward);
                    // pour une lecture de type backward, il faudra faire un seek inverse pour se repositioner
                    _BaseStream.Seek(-SeekBackward, SeekOrigin.Current);
                    _PositionInBuffer = _BufferValidLen - 1;
                    if (_IgnoreNextLF && _PositionInBuffer >= 0 && _Buffer[_PositionInBuffer] == 0xD)
                    {
                        _PositionInBuffer--;
                    }
                    _IgnoreNextLF = false;

                    // A partial step means this chunk starts at offset 0, so no earlier data
                    // remains.
                    if (SeekBackward < _Buffer.Length)
                    {
                        _EndOfFile = true;
                    }
                }
            }
        }
        private string ReadForward()
        {
            System.Text.StringBuilder StringOut = new System.Text.StringBuilder();

            System.Char[] CharBuffer = new char[_Buffer.Length];

            while (true)
            {
                int PositionStart = _PositionInBuffer;
                bool newlinefound = false;

                // Scan right from the cursor until a CR or LF is found or the valid bytes run out.
                while (!newlinefound && _PositionInBuffer < _BufferValidLen)
                {
                    if (_Buffer[_PositionInBuffer] == 0xA || _Buffer[_PositionInBuffer] == 0xD)
                    {
                        newlinefound = true;
                        break;
                    }
                    _PositionInBuffer++;
                }


                int lenin = _PositionInBuffer - PositionStart;
                if (lenin > 0)
                {
                    // With flush set to false, an incomplete UTF-8 sequence at the end of a chunk
                    // stays in the decoder and is completed by the next chunk's bytes.
                    int lenout = _StringDecoder.GetChars(_Buffer, PositionStart, lenin, CharBuffer, 0, false);
                    if (lenout > 0)
                    {
                        StringOut.Append(CharBuffer, 0, lenout);
                    }
                }

                if (newlinefound)
                {
                    // Step over the CR or LF, and also over an LF that directly follows it. If the
                    // break was the last buffered byte, the LF check moves to the next fill.
                    _PositionInBuffer++;
                    if (_PositionInBuffer < _BufferValidLen)
                    {
                        if (_Buffer[_PositionInBuffer] == 0xA)
                        {
                            _PositionInBuffer++;
                        }
                    }
                    else
                    {
                        _IgnoreNextLF = true;
                    }

                    return StringOut.ToString();
                }
                else
                {
                    // lecture dans le buffer terminé : en fin de fichier, la dernière ligne est complète
                    if (_EndOfFile)
                    {
                        return StringOut.ToString();
                    }
                    _BufferValidLen = _BaseStream.Read(_Buffer, 0, _Buffer.Length);
                    _PositionInBuffer = 0;
                    if (_IgnoreNextLF && _Buffer[0] == 0xA)
                    {
                        _PositionInBuffer++;
                    }
                    _IgnoreNextLF = false;

                    // A short read is treated as the last chunk of the stream.
                    if (_BufferValidLen < _Buffer.Length)
                    {
                        _EndOfFile = true;
                    }
                }
            }
        }

        Stream _BaseStream;

        /// <summary>
        /// This also closes a stream that the path constructor opened.
        /// </summary>
        public void Close()
        {
            _BaseStream.Close();
        }
    }
}
