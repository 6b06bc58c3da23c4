/*
 * Describes a mail attachment backed by a file on disk, with a name cleaned of invalid file-name
 * characters, a MIME content type, a delete-after-send flag and a size read lazily from the file.
 * CreateFromFile points at an existing file, and CreateFromStream copies the stream into a
 * temporary file and then delegates to CreateFromFile with deleteAfterSent true. CreateFromLog
 * writes the matching log lines of the last day into a temporary file. Each factory leaves
 * DataFilename naming the file whose bytes will be sent.
 */
using System;
using System.Collections.Generic;
using TemplateObjet;
using LoadResources;
using logger;
using System.IO;
using TemplateObjet.API;
using NetworkLayer;

namespace RepGestionBase.Utilitaire.IMessage
{
    public class UMessageAttachment
    {
        /// <summary>
        /// Une piece jointe genere par Rensaren peux etre zippé, sauf si elle est marquée l'inverse
        /// /!\ Ne produit pas l'autorisation
        /// </summary>
        public bool IsZippable { get; set; }

        public string Name
        {
            get { return _Name; }
            set { _Name = FormatString.Replace(value, Path.GetInvalidFileNameChars(), '_'); }
        }
        public string ContentType
        {
            get { return _ContentType; }
            set { _ContentType = value; }
        }

        public string DataFilename
        {
            get { return _DataFilename; }
            set { _DataFilename = value; }
        }           

        /// <summary>
        /// A _Size of -1 means not yet known: the first read opens DataFilename and caches its
        /// length, and later reads return the cached value even if the file changes; a missing file
        /// makes File.Open throw.
        /// </summary>
        public long Size
        {
            get
            {
                if (_Size < 0) using (Stream ST = System.IO.File.Open(DataFilename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    _Size = ST.Length;
                }

                return _Size;
            }
        }

        bool _DeleteAfterSent;
        bool _AutoName;

        public bool DeleteAfterSent
        {
            get { return _DeleteAfterSent; }
        }
        public bool AutoName
        {
            get { return _AutoName; }
        }


        string _Name = "";
        string _ContentType = "";
        string _DataFilename = "";
        long _Size = -1;

        public UMessageAttachment()
        {
            this.IsZippable = true;
        }

        /// <summary>
        /// _Size and _AutoName are not copied, so the clone's AutoName is false and its first Size
        /// read reopens the file.
        /// </summary>
        public UMessageAttachment Clone()
        {
            return new UMessageAttachment()
            {
                _Name = this._Name,
                _ContentType = this._ContentType,
                _DataFilename = this._DataFilename,
                _DeleteAfterSent = this._DeleteAfterSent,
                IsZippable = this.IsZippable
            };
        }

        /// <summary>
        /// Filters by the log's CtxLogId, with no context filter.
        /// </summary>
        public static UMessageAttachment CreateFromLog(ICancelable traitment, ULog log, string attachmentName = null)
        {
            return (CreateFromLog(traitment, log.LogSystem, null, log.CtxLogId, attachmentName));
        }

        public static UMessageAttachment CreateFromLog(ICancelable traitment, ULogSystem logSystem, string fromCtxID = null, string fromLogID = null, string attachmentName = null)
        {
            // At least one filter is required; when both are set, a line must match both.
            if (fromLogID == null && fromCtxID == null)
                throw new ArgumentException("Il manque un argument fromLogID ou fromCtxID");

            UMessageAttachment um = new UMessageAttachment();

            um.ContentType = "rensaren/log-alias";

            // Without a name the file is called journal-<id>.log, using the context id when it is
            // given, e.g. fromCtxID abc gives journal-abc.log.
            if (attachmentName == null || attachmentName == "")
            {
                if (fromCtxID != null)
                    um.Name = LoadPack.StringFormat("journal-{0}.log", fromCtxID);
                else
                    um.Name = LoadPack.StringFormat("journal-{0}.log", fromLogID);
                um._AutoName = false;
            }
            else
                um.Name = attachmentName;
            um._DeleteAfterSent = true;
            // GetTempFileName creates an empty temporary file, and the delete-after-send flag set
            // just above marks it for removal.
            um._DataFilename = System.IO.Path.GetTempFileName();

            using (StreamWriter sr = System.IO.File.CreateText(um._DataFilename))
            {
                // Reads entries timestamped from 24 hours before now up to now.
                ULogReader lr = new ULogReader(logSystem,
                    new int[] { logSystem.NUR },
                    DateTime.Now.AddDays(-1),
                    DateTime.Now,
                    true); // On recupere les fichiers attachés

                try
                {
                    ULogParsedLine pl = null;

                    while ((pl = lr.ReadNext()) != null)
                    {
                        // A null filter accepts every line.
                        if ((fromCtxID == null || fromCtxID == pl.CtxId) &&
                            (fromLogID == null || fromLogID == pl.CtxLogId))
                        {
                            // Each line is written as the short date, the long time, the level's
                            // description in brackets and then the body, in local time and in the
                            // current culture's formats.
                            DateTime dt = pl.Horodatage.ToLocalTime().DateTime;

                            sr.Write(dt.ToShortDateString());
                            sr.Write(" ");
                            sr.Write(dt.ToLongTimeString());
                            sr.Write(" [");
                            sr.Write(EnumDescription.ReturnDescription(pl.Level));
                            sr.Write("] ");
                            sr.WriteLine(pl.LineBody);
                        }
                    }
                }
                finally
                {
                    // The reader is disposed even when reading throws; the writer is closed by its
                    // using block.
                    lr.Dispose();
                }
            }

            return um;
        }

        /// <summary>
        /// Creation simple d'une pièce jointe depuis un fichier sur disque
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="attachmentName"></param>
        /// <param name="contentType">Type de contenu au format MIME</param>
        /// <param name="deleteAfterSent">Supprimer le fichier source après l'envoi (pour fichiers temporaires ?)</param>
        /// <returns></returns>
        public static UMessageAttachment CreateFromFile(
            string filename,
            string attachmentName = null,
            string contentType = null,
            bool deleteAfterSent = false)
        {
            UMessageAttachment um = new UMessageAttachment();

            if (attachmentName == null || attachmentName == "")
            {
                um.Name = Path.GetFileName(filename);
                um._AutoName = true;
            }
            else
                um.Name = attachmentName;

            um._ContentType = contentType;
            um._DeleteAfterSent = deleteAfterSent;

            // When no content type is given, it is guessed from the attachment name, not from the
            // data file's name.
            if (um._ContentType == null || um._ContentType == "")
                um._ContentType = um.AutodetectContentType();

            um._DataFilename = filename;

            um.IsZippable = true;

            return um;
        }


        /// <summary>
        /// Uses the text after the last dot, lower-cased: rapport.PDF gives application/pdf,
        /// archive.tar.gz is judged only by .gz and gets application/octet-stream, and so does a
        /// name without a dot.
        /// </summary>
        public string AutodetectContentType()
        {
            if (this.Name == "" || this.Name == null)
                return "application/octet-stream";

            int pt = this.Name.LastIndexOf('.');
            if (pt >= 0)
            {
                switch (this.Name.Substring(pt).ToLower())
                {
                    case ".pdf":
                        return "application/pdf";
                    case ".zip":
                        return "application/zip";
                    case ".csv":
                    case ".txt":
                    case ".text":
                        return "text/plain";
                    case ".jpg":
                    case ".jpeg":
                        return "image/jpeg";
                    default:
                        return "application/octet-stream";
                }
            }
            return "application/octet-stream";
        }

        /// <summary>
        /// Copies from the stream's current position to its end without rewinding or closing the
        /// stream; the temporary copy is flagged for deletion after sending.
        /// </summary>
        public static UMessageAttachment CreateFromStream(System.IO.Stream stream, string attachmentName, string contentType = null)
        {
            string file = System.IO.Path.GetTempFileName();
            using (Stream writter = System.IO.File.OpenWrite(file))
            {
                stream.CopyTo(writter);
            }
            return CreateFromFile(file, attachmentName, contentType, true);
        }
    }
}
