/*
 * Builds, stores and evaluates a plain-text access list, one rule per line, kept in an in-memory
 * stream. Rules are loaded from a file (by default the ".acl" file beside the protected file) or
 * from a stream. The fluent Allow/Deny methods append rules, and SaveInto or ApplyForFile write
 * them back. WhatCanIDo replays every line in order against a caller's address, identifier and
 * password, so later lines override earlier ones. Rights form a flags enum that rules spell out as
 * text, which Enum.TryParse reads back.
 */
using EmbeddedHttpServer.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace RepGestionBase.Utilitaire
{
    public class ACLHandler
    {
        /// <summary>
        /// Flags combine by bitwise OR. All equals Read|Write|Delete, and "Read,Write" parses to 3.
        /// </summary>
        [Flags]
        public enum AccessRight
        {
            None = 0,
            Read = 1,
            Write = 2,
            Delete = 4,
            All = 7
        }

        /// <summary>
        /// Identifier used by AllowAllForAdmin; WhatCanIDo matches it exactly under a "for" rule.
        /// </summary>
        public const string Admin = "user:16384";
        /// <summary>
        /// Null only for an instance from Create() that has had no load and no append. In that
        /// state SaveInto writes nothing and WhatCanIDo returns None.
        /// </summary>
        private Stream _DataSource;

        public static ACLHandler LoadForFile(string FileHandled)
        {
            ACLHandler Result = new ACLHandler();
            Result.LoadFrom(FileHandled + ".acl");
            return Result;
        }

        public static ACLHandler Create()
        {
            return new ACLHandler();
        }

        public void LoadFrom(string filename)
        {
            // A missing file gives an empty rule list, which evaluates to None.
            if (File.Exists(filename))
            {
                using (var aclStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    LoadFrom(aclStream);
                }
            }
            else
                _DataSource = new MemoryStream();
        }

        public void LoadFrom(Stream sourceStream)
        {
            // Copies the whole source, so the caller may close it afterwards. The copy is left
            // positioned at its end, which does no harm because every reader and writer here seeks
            // first.
            _DataSource = new MemoryStream();
            sourceStream.CopyTo(_DataSource);
        }

        /// <summary>
        /// Droits écrits sans espace (« Read,Write »), car une règle se découpe sur les espaces
        /// </summary>
        private static string Droits(AccessRight right)
        {
            return right.ToString().Replace(" ", "");
        }

        private void Append(string data)
        {
            if (_DataSource == null)
                _DataSource = new MemoryStream();

            // Each rule ends with CRLF so that WhatCanIDo's ReadLine sees exactly one rule per
            // line.
            data += "\r\n";
            byte[] bytesData = Encoding.UTF8.GetBytes(data);

            // Seeks to the end first, because WhatCanIDo and SaveInto move the position back to
            // the start.
            _DataSource.Seek(0, SeekOrigin.End);
            _DataSource.Write(bytesData, 0, bytesData.Length);
        }

        public static string GeneratePassword()
        {
            using (var pwGen = new RNGCryptoServiceProvider())
            {
                byte[] Pw = new byte[128];
                pwGen.GetBytes(Pw);

                // 128 random bytes encode to 172 Base64 characters, one of them '=' padding.
                // Dropping '/', '+' and '=' leaves at most 171 characters, and fewer when those
                // symbols appear.
                return Convert.ToBase64String(Pw).Replace("/", "").Replace("+", "").Replace("=", "");
            }
        }

        public ACLHandler AllowForPassword(AccessRight right, string passwd)
        {
            Append("allow " + Droits(right) + " passwd " + passwd);
            return this;
        }

        public ACLHandler AllowAll()
        {
            // During evaluation this line replaces whatever earlier lines granted with All; only
            // later deny lines can take rights back.
            Append("order allow,deny");
            return this;
        }

        public ACLHandler AllowAllForAdmin()
        {
            // Produces "allow all for user:16384"; "all" parses case-insensitively to
            // AccessRight.All.
            Append("allow all for " + Admin);
            return this;
        }

        /// <summary>
        /// Appends one line per identifier. A null array appends nothing and still returns this for
        /// chaining.
        /// </summary>
        public ACLHandler AllowFor(AccessRight right, params string[] unifiedId)
        {
            if (unifiedId != null)
            {
                foreach (var id in unifiedId)
                {
                    Append("allow " + Droits(right) + " for " + id);
                }
            }
            return this;
        }

        public ACLHandler AllowFrom(AccessRight right, params IPAddress[] addresses)
        {
            if (addresses != null)
            {
                foreach (var current in addresses)
                {
                    Append("allow " + Droits(right) + " from " + current.ToString());
                }
            }
            return this;
        }

        public ACLHandler DenyFor(AccessRight right, params string[] unifiedId)
        {
            if (unifiedId != null)
            {
                foreach (var id in unifiedId)
                {
                    Append("deny " + Droits(right) + " for " + id);
                }
            }
            return this;
        }

        public ACLHandler DenyFrom(AccessRight right, params IPAddress[] addresses)
        {
            if (addresses != null)
            {
                foreach (var current in addresses)
                {
                    Append("deny " + Droits(right) + " from " + current.ToString());
                }
            }
            return this;
        }

        public void ApplyForFile(string filename)
        {
            SaveInto(filename + ".acl");
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so the saved file holds exactly the current
        /// rules.
        /// </summary>
        public void SaveInto(string filename)
        {
            if (_DataSource == null)
                return;
            _DataSource.Seek(0, SeekOrigin.Begin);
            using (var cache = File.Open(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                _DataSource.CopyTo(cache);
        }


        /// <summary>
        /// Starts from None and applies each line in order. "order deny,allow" resets to None and
        /// "order allow,deny" resets to All. Other lines need at least three words, a rights list
        /// Enum.TryParse accepts, and an allow or deny action, or they have no effect. A matching
        /// allow ORs its rights in and a matching deny clears them. Example: "order allow,deny"
        /// then "deny Write,Delete for all" gives 7, then 7 &amp; ~6 = Read.
        /// </summary>
        public AccessRight WhatCanIDo(IPAddress currentAddress = null, string currentUnifiedId = null, string passwd = null)
        {
            AccessRight autorisation = AccessRight.None;
            if (_DataSource != null)
            {
                _DataSource.Seek(0, SeekOrigin.Begin);
                // leaveOpen is true so that disposing the reader keeps _DataSource usable for
                // later appends and evaluations.
                using (var reader = new StreamReader(_DataSource, Encoding.UTF8, false, 0x14000, true))
                {
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine().Trim();
                        var fLine = line.ToLower();
                        if (fLine.ToLower() == "order deny,allow")
                        {
                            autorisation = AccessRight.None;
                            continue;
                        }
                        if (fLine == "order allow,deny")
                        {
                            autorisation = AccessRight.All;
                            continue;
                        }

                        // Splits into at most four parts, so a target may itself contain spaces.
                        var data = line.Split(new[] { ' ' }, 4);

                        if (data.Length > 2)
                        {
                            var actionType = data[0].Trim().ToLower();

                            AccessRight right;
                            if (Enum.TryParse(data[1], true, out right))
                            {
                                bool isCandidate = false;
                                var actionOn = data[2].ToLower();
                                var targetData = "";
                                if (data.Length > 3)
                                {
                                    targetData = data[3];
                                }

                                switch (actionOn)
                                {
                                    case "from":
                                        if (currentAddress != null)
                                        {
                                            // The target is parsed as a subnet and tested against
                                            // the caller's address; without an address the rule
                                            // never matches.
                                            isCandidate = (new IPSubnet(targetData)).IsOnSubnet(currentAddress);
                                        }
                                        break;
                                    case "for":
                                        // "all" matches every caller, even one with no identifier.
                                        // Other targets are compared case-sensitively.
                                        if (targetData == "all")
                                            isCandidate = true;
                                        else if (currentUnifiedId != null)
                                        {
                                            isCandidate = currentUnifiedId == targetData;
                                        }
                                        break;
                                    case "passwd":
                                        // An exact, case-sensitive password match. A null password
                                        // never matches, since targetData is at least an empty
                                        // string.
                                        isCandidate = passwd == targetData;
                                        break;
                                    default:
                                        // Any other word is read as an identifier prefix. "allow
                                        // Read user 42" matches identifier "user:42", and "allow
                                        // Read user all" matches any identifier that starts with
                                        // "user:". The word was lowercased, so identifiers must
                                        // use a lowercase prefix.
                                        if (currentUnifiedId != null && currentUnifiedId.StartsWith(actionOn + ":"))
                                        {
                                            string orgTargetId = currentUnifiedId.Substring(actionOn.Length + 1);
                                            if (orgTargetId == targetData || targetData == "all")
                                                isCandidate = true;
                                        }
                                        break;
                                }
                                if (isCandidate)
                                {
                                    if (actionType == "allow")
                                    {
                                        autorisation |= right;
                                    }
                                    else if (actionType == "deny")
                                    {
                                        autorisation &= ~right;
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return autorisation;
        }
    }
}
