/*
 * Reads a zip archive once while checking it against a signature listing stored in a signature.txt
 * entry. VerifierArchive walks every entry. The listing's lines are parsed into expected
 * signatures per file name. Every other entry is hashed on its own and also fed into one
 * archive-wide hash. Results live in a name-keyed dictionary that EstCeQueFichierIntegre and
 * ObtientIntegrites read afterwards, so VerifierArchive must run first. Each check compares a
 * computed hash with its stored signature through logger.Crypte.VerifierHash.
 */
using ICSharpCode.SharpZipLib.Zip;
using NetworkLayer.Utilitaires;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using TemplateObjet;

namespace RepGestionBase
{
    public class SignedZipInputStream : ZipInputStream
    {
        /// <summary>
        /// Pairs the expected signature from the listing with the hash computed from the archive
        /// for one name; either side may be missing.
        /// </summary>
        private class SignInfo
        {
            public string Signature;
            public byte[] Hash;

            /// <summary>
            /// Re-verifies on every read. A missing hash or signature, an empty hash, or a
            /// signature shorter than 19 characters gives false without calling VerifierHash. So a
            /// file that is listed but absent, or present but unlisted, counts as not intact.
            /// </summary>
            public bool Correct { get
                {
                    if (Hash == null || Signature == null || Signature.Length < 19 || Hash.Length == 0)
                        return false;

                    return logger.Crypte.VerifierHash(Hash, Signature);
                }
            }

        }
        /// <summary>
        /// Null until VerifierArchive runs, and the query methods throw in that state. The key "*"
        /// holds the whole-archive result.
        /// </summary>
        private Dictionary<string, SignInfo> _Integrites;

        public SignedZipInputStream(Stream inputStream) : base(inputStream)
        {

        }

        private SignInfo GetOrCreateSignInfo(string fichier)
        {
            if(!_Integrites.ContainsKey(fichier))
            {
                var info = new SignInfo();
                _Integrites.Add(fichier, info);
                return info;
            }
            return _Integrites[fichier];
        }

        public bool VerifierArchive(ProgressTraitment traitment)
        {
            _Integrites = new Dictionary<string, SignInfo>();

            var hashListe = logger.Crypte.CreerAlgorithmeDeHash();
            // Every non-signature entry is copied into this stream, so hashListe ends up hashing
            // all their bytes concatenated in archive order.
            using (var nullStream = new CryptoStream(Stream.Null, hashListe, CryptoStreamMode.Write))
            {
                ZipEntry entry = null;

                while ((entry = GetNextEntry()) != null)
                {
                    // A fresh algorithm per entry, because its Hash is only read once the
                    // algorithm has been finalized.
                    HashAlgorithm signature = logger.Crypte.CreerAlgorithmeDeHash();

                    if (string.Equals(entry.Name, "signature.txt", StringComparison.OrdinalIgnoreCase))
                    {
                        // The listing's lines, as written by this StreamWriter with their line
                        // endings, are hashed with the same per-entry algorithm so that the last
                        // line can sign them.
                        using (StreamWriter allHashStream = new StreamWriter(new CryptoStream(Stream.Null, signature, CryptoStreamMode.Write)))
                        using (StreamReader sigReader = new StreamReader(new NonClosingStream(this)))
                        {
                            int lignes = 0;
                            while (!sigReader.EndOfStream)
                            {
                                string line = sigReader.ReadLine();
                                // La dernière ligne signe les précédentes ; seule, elle est la signature de toute l'archive (Signature.txt d'InsArchive).
                                if(++lignes > 1 && sigReader.EndOfStream)
                                {
                                    // Closing finalizes the CryptoStream, which makes
                                    // signature.Hash readable.
                                    allHashStream.Close();
                                    if (logger.Crypte.VerifierHash(signature.Hash, line))
                                        continue;
                                    // A bad listing signature wipes every result, so afterwards no
                                    // file counts as intact and ObtientIntegrites(true) is empty.
                                    _Integrites = new Dictionary<string, SignInfo>();
                                    return false;
                                }
                                allHashStream.WriteLine(line);
                                var sp = line.Split('\t');
                                // A line without a tab is the archive-wide signature. A
                                // "name<TAB>signature" line sets a per-file signature, and a later
                                // duplicate name overwrites the earlier one.
                                if(sp.Length == 1)
                                {
                                    GetOrCreateSignInfo("*").Signature = sp[0];
                                }
                                else
                                {
                                    GetOrCreateSignInfo(sp[0]).Signature = sp[1];
                                }
                            }

                            // The listing itself never enters the archive-wide hash.
                            continue;
                        }
                    }

                    // Writes go through a NonClosingStream around nullStream, so each entry's
                    // bytes feed both its own hash and the archive-wide one.
                    using (var writer = new CryptoStream(new NonClosingStream(nullStream), signature, CryptoStreamMode.Write))
                    {
                        traitment.Copy(this, writer);
                    }

                    // Keyed by the entry name exactly as stored in the zip, which is the name
                    // callers must pass to EstCeQueFichierIntegre.
                    GetOrCreateSignInfo(entry.Name).Hash = signature.Hash;
                }
            }

            // Read after nullStream's using block has ended, once hashListe has been finalized.
            var integrity = GetOrCreateSignInfo("*");
            integrity.Hash = hashListe.Hash;

            // The return value reflects only the archive-wide signature; per-file verdicts are
            // read through the methods below.
            return integrity.Correct;

        }

        public bool EstCeQueFichierIntegre(string fichier)
        {
            if(_Integrites == null)
                throw new Exception("L'intégrité de l'archive n'a pas été vérifié !");
            // Names found neither in the listing nor in the archive are reported as not intact.
            if (!_Integrites.ContainsKey(fichier))
                return false;
            return _Integrites[fichier].Correct;
        }

        /// <summary>
        /// Returns the names whose verdict equals the flag: intact ones by default, failing ones
        /// with false. The "*" key can appear in either list.
        /// </summary>
        public List<string> ObtientIntegrites(bool fichiersIntegres = true)
        {
            if (_Integrites == null)
                throw new Exception("L'intégrité de l'archive n'a pas été vérifié !");

            List<string> lFichiers = new List<string>();
            foreach (var kvp in _Integrites)
            {
                if(fichiersIntegres == kvp.Value.Correct)
                {
                    lFichiers.Add(kvp.Key);
                }

            }

            return lFichiers;
        }
    }
}
