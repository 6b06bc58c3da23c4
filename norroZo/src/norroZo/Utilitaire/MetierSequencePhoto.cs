/*
 * Manages one slideshow row ("sequencephoto") together with its ordered list rows
 * ("listesequencephoto"), each of which owns one photo row, and also provides static helpers that
 * find, build and fetch photo files on disk. On the static side, GetPhotoPathFor maps a photo
 * number and size to a folder. GetPhotoFileAsync first checks that folder, then, while holding
 * _FetchPhotoMutex, resizes an original found on disk, extracts the base64 data column from the
 * local database, or downloads the photo through the ClientFiles API. On the instance side, the
 * constructor wires the load and save events: loading counts rows to report progress and then
 * injects images at _PhotoSize, while saving removes duplicates, renumbers the rows, sends
 * replication instructions and then drops deleted rows from memory. Mutating methods take
 * base.MutexRead, and most of them reset the _CacheCountPhoto cache.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Linq;
using System.Drawing.Drawing2D;
using logger;
using LoadResources;
using RepGestionBase.Replication;
using RepMetier;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;
using System.IO;
using RepCommon;
using IOLicence;
using System.Threading;
using RepClient.Api;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;
using System.Threading.Tasks;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;
using EmbeddedHttpServer.Core;
using System.Net;

namespace norroZo.Utilitaire
{
	/// <summary>
	/// Description résumée de Metier.
	/// </summary>
	public class MetierSequencePhoto : CMetier
	{
		/// <summary>
		/// Used both as the table alias in the load filters and as the key passed to
		/// ReturnCondition; the progress count query rewrites the "sequencephoto." prefixes it
		/// produces to "l.".
		/// </summary>
		private const string AliasSequencePhoto = "sequencephoto";
		/// <summary>
		/// One-slot semaphore shared by all instances that serialises photo file writes and
		/// database extraction. It is not reentrant, so code that already holds it must call
		/// _RetrieveFromDbAsync rather than RetrieveFromDb or RetrieveFromDbAsync, or it would wait
		/// forever.
		/// </summary>
		private static readonly SemaphoreSlim _FetchPhotoMutex = new SemaphoreSlim(1);
		/// <summary>
		/// Counting semaphore with two slots, so at most two callers hold it at the same time.
		/// </summary>
		internal static readonly Semaphore _DownloadPhotoFromParentSync = new Semaphore(2, 2);

		/// <summary>
		/// Size used by _ReloadPhotos; it starts from the ParamsDiversLocalPhotoSize user parameter
		/// and changes only through ChangePhotoSize.
		/// </summary>
		public PhotoSize PhotoSize
		{
			get { return _PhotoSize; }
		}

		#region Taille des photos

		/// <summary>
		/// Retourn la taille du buffer du thumbnail pour la chaine décrivant le type
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static Size GetSizeFromType(PhotoSize type)
		{
			// Returns the bounding box passed to the thumbnail builder and used to name the cache
			// folder; SIZE_ORIGINAL and any value not listed both give 8192x8192.
			switch (type)
			{
				case PhotoSize.SIZE_64x64: return new Size(64, 64);
				case PhotoSize.SIZE_128x128: return new Size(128, 128);
				case PhotoSize.SIZE_256x256: return new Size(256, 256);
				case PhotoSize.SIZE_512x512: return new Size(512, 512);
				case PhotoSize.SIZE_1024x1024: return new Size(1024, 1024);
				case PhotoSize.SIZE_ORIGINAL: return new Size(8192, 8192);
				default: return new Size(8192, 8192);
			}
		}

		#region Méthodes statiques d'accès à la file-base des photos

		/// <summary>
		/// Construit le chemin d'une photo en fonction de sa taille (0-Taille originelle).
		/// </summary>
		/// <param name="noPhoto"></param>
		public static string GetPhotoPathFor(ReplicationDaemon system, long noPhoto, PhotoSize type)
		{
			// For thumbnails, only the folder name comes from the size, e.g. SIZE_256x256 gives
			// "256x256".
			var thumbSize = GetSizeFromType(type);
			string photoPath;
			// Thumbnails live under ZonePath/web-cache/medias/photos/<W>x<H> and originals under
			// ZonePath/medias/photos, so the two trees never share a folder.
			if (type != PhotoSize.SIZE_ORIGINAL)
				photoPath = Path.Combine(system.Config.ZonePath, "web-cache", "medias", "photos", thumbSize.Width + "x" + thumbSize.Height);
			else
				photoPath = Path.Combine(system.Config.ZonePath, "medias", "photos");
			// Each decimal digit becomes one nested folder, e.g. photo 4711 at 128x128 gives
			// .../128x128/4/7/1/1, and the file itself is named 4711.<ext>.
			foreach (char c in noPhoto.ToString())
				photoPath = Path.Combine(photoPath, c.ToString());

			return photoPath;
		}

		/// <summary>
		/// Vérifier l'ésistence d'une photo sur le disque. Retoune le chemin si trouvé sinon null.
		/// </summary>
		/// <param name="system"></param>
		/// <param name="noPhoto"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		public static string CheckPhotoFileExists(ReplicationDaemon system, long noPhoto, PhotoSize type)
		{
			// The extension is not fixed, because it depends on the source that wrote the file, so
			// any file named "<number>.*" in the folder counts as a match.
			var photoPath = GetPhotoPathFor(system, noPhoto, type);

			// Returns the first match; if several extensions exist for the same number,
			// enumeration order decides which one is returned.
			if (Directory.Exists(photoPath))
				foreach (var filename in Directory.EnumerateFiles(photoPath, noPhoto + ".*"))
					return Path.Combine(photoPath, filename);

			return null;
		}

		public static void DeletePhotoFiles(ReplicationDaemon system, long noPhoto)
		{
			// Goes through every PhotoSize value, SIZE_ORIGINAL included, so the original is
			// removed along with every cached size of the photo.
			foreach (PhotoSize type in Enum.GetValues(typeof(PhotoSize)))
			{
				var photo_path = GetPhotoPathFor(system, noPhoto, type);

				if (Directory.Exists(photo_path))
					foreach (var filename in Directory.EnumerateFiles(photo_path, noPhoto + ".*"))
					{
						var file_path = Path.Combine(photo_path, filename);
						// The check skips a file that disappeared between enumeration and
						// deletion.
						if (File.Exists(file_path))
							File.Delete(file_path);
					}
			}
		}

		static void AssureDirectoryExists(string path)
		{
			// CreateDirectory also creates missing parents, so the whole digit chain is built in
			// one call.
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
		}

		/// <summary></summary>
		/// <param name="noPhoto">Numero d'enregistrement de la photo</param>
		/// <param name="photoSize">Une constante de la classe <see cref="PhotoSize"/></param>
		public static Image GetPhotoImage(ContexteMetier ctx, long noPhoto, PhotoSize photoSize = PhotoSize.SIZE_ORIGINAL)
		{
			// The source stream is disposed here, but the memory copy is not, because it must stay
			// alive as long as the returned Image.
			using (var image_st = GetPhotoStream(ctx, noPhoto, photoSize))
			{
				if (image_st != null)
				{
					// l'image lit son flux tant qu'elle vit : elle reçoit une copie en mémoire, pas le flux fermé ici
					var image_mem = new MemoryStream();
					image_st.CopyTo(image_mem);
					return Image.FromStream(image_mem);
				}
				// Null means GetPhotoStream found nothing: the local path was null or "", or the
				// remote response was empty.
				return null;
			}
		}

		/// <summary></summary>
		/// <param name="noPhoto">Numero d'enregistrement de la photo</param>
		/// <param name="photoSize">Une constante de la classe <see cref="PhotoSize"/></param>
		public static Image GetPhotoImage(ContexteMetier ctx, string noPhoto, PhotoSize photoSize = PhotoSize.SIZE_ORIGINAL)
		{ return GetPhotoImage(ctx, Convert.ToInt64(noPhoto), photoSize); }

		/// <summary>
		/// Convert.ToInt64 throws OverflowException for numbers above long.MaxValue.
		/// </summary>
		public static Stream GetPhotoStream(ContexteMetier ctx, ulong noPhoto, PhotoSize photoSize = PhotoSize.SIZE_ORIGINAL)
		{ return GetPhotoStream(ctx, Convert.ToInt64(noPhoto), photoSize); }

		/// <summary>
		/// A non-numeric string throws FormatException, and a null string converts to photo 0.
		/// </summary>
		public static Stream GetPhotoStream(ContexteMetier ctx, string noPhoto, PhotoSize photoSize = PhotoSize.SIZE_ORIGINAL)
		{ return GetPhotoStream(ctx, Convert.ToInt64(noPhoto), photoSize); }

		/// <summary></summary>
		public static Stream GetPhotoStream(ContexteMetier ctx, long noPhoto, PhotoSize photoSize = PhotoSize.SIZE_ORIGINAL)
		{
			// A replication context reads the local file, fetching it first if needed; any other
			// context asks the remote ClientFiles API. In both cases the caller owns the returned
			// stream and must dispose it.
			if (ctx is ContexteReplicateur ctxrepl)
			{
				var localUri = GetPhotoFile(ctxrepl, noPhoto, photoSize);

				// GetPhotoFile returns null when the photo row is unknown and "" when every source
				// failed; both end as a null stream.
				if (localUri != null && localUri != "")
					return File.Open(localUri, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			else
			{
				System.IO.MemoryStream photoStream = new System.IO.MemoryStream();
				// The remote read is given an explicit Timeout of 20000 in RestJsonApiArgs.
				var callArgs = new RestJsonApiArgs()
				{
					Timeout = 20000
				};

				// photoStream is read right after this call, so the code relies on MediaGetPhoto
				// running the callback before it returns.
				ctx.APIs.GetApi<ClientFiles>().MediaGetPhoto((args) =>
				{
					args.ResponseStream.CopyTo(photoStream);
				}, noPhoto, photoSize, apiCallArgs: callArgs);

				// An empty response is treated as a missing photo; the stream is rewound because
				// CopyTo leaves its position at the end.
				if (photoStream.Length > 0)
				{
					photoStream.Seek(0, SeekOrigin.Begin);
					return photoStream;
				}
			}

			return null;
		}

		/// <summary>
		/// Lit un flux de la base de données et le sauvegarde dans un fichier.
		/// </summary>
		/// <param name="system"></param>
		/// <param name="noPhoto"></param>
		/// <param name="src"></param>
		/// <param name="fileExtension">exemple: ".jpg"</param>
		/// <param name="photoSize"></param>
		public static async Task SavePhotoFileFromStream(ReplicationDaemon system, long noPhoto, Stream src, string fileExtension, PhotoSize photoSize = PhotoSize.SIZE_ORIGINAL)
		{
			// The target is the folder for the requested size, named "<number><fileExtension>",
			// with fileExtension including its dot.
			var filename = Path.Combine(GetPhotoPathFor(system, noPhoto, photoSize), noPhoto + fileExtension);
			// Clears every size of this photo first, so thumbnails built from an older original
			// cannot stay next to the new file.
			DeletePhotoFiles(system, noPhoto);
			AssureDirectoryExists(Path.GetDirectoryName(filename));

			_FetchPhotoMutex.Wait();
			try
			{
				// File.OpenWrite does not truncate an existing file, so the earlier deletion is
				// what makes the target start empty; src is copied from its current position and
				// is left open for the caller.
				using (var dst = File.OpenWrite(filename))
					await src.CopyToAsync(dst).ConfigureAwait(false);
			}
			finally { _FetchPhotoMutex.Release(); }
		}

		/// <summary>
		/// Retourner le chemin du fichier de la photo sur le bureau, son téléchargement sur le serveur superviseur en cas d'abscence sur le bureau,
		/// ou sa récupération en base de données.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="noPhoto"></param>
		/// <param name="photoSize"></param>
		/// <returns></returns>
		public static string GetPhotoFile(ContexteReplicateur ctx, long noPhoto, PhotoSize? photoSize = null)
		{
			// Blocking wrapper that returns the same values as the async version: a path, null
			// when the photo row is unknown, or "" when the file could not be produced.
			return GetPhotoFileAsync(ctx, noPhoto, photoSize).ConfigureAwait(false).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Récupérer le chemin du fichier de la photo depuis la base de donnée.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="noPhoto"></param>
		/// <returns></returns>
		public static string RetrieveFromDb(ContexteReplicateur ctx, long noPhoto)
		{
			// Holds the shared mutex for the whole extraction; a caller already inside that mutex
			// must use _RetrieveFromDbAsync instead.
			_FetchPhotoMutex.Wait();
			try
			{
				return _RetrieveFromDbAsync(ctx, noPhoto).ConfigureAwait(false).GetAwaiter().GetResult();
			}
			finally { _FetchPhotoMutex.Release(); }
		}

		/// <summary>
		/// Récupérer le chemin du fichier de la photo depuis la base de donnée.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="noPhoto"></param>
		/// <returns></returns>
		public static async Task<string> RetrieveFromDbAsync(ContexteReplicateur ctx, long noPhoto)
		{
			// Same locking rule as RetrieveFromDb, but the wait is asynchronous.
			await _FetchPhotoMutex.WaitAsync().ConfigureAwait(false);
			try { return await _RetrieveFromDbAsync(ctx, noPhoto).ConfigureAwait(false); }
			finally { _FetchPhotoMutex.Release(); }
		}

		private static async Task<string> _RetrieveFromDbAsync(ContexteReplicateur ctx, long noPhoto)
		{
			// In the interpolated string, "{{0}}" becomes a literal "{0}" placeholder, which
			// SqlListAsync fills with noPhoto.
			var data = (await ctx.SqlListAsync<string>($"SELECT data FROM photo WHERE no_photo = {{0}}", noPhoto).ConfigureAwait(false)).FirstOrDefault();
			// An empty or missing data column gives null, which is also the result once an earlier
			// extraction has cleared the column.
			if (data == null || data == "") return null;

			// Removes every size, so thumbnails of an older image cannot outlive the new original.
			DeletePhotoFiles(ctx.Daemon, noPhoto);
			var photo_path = GetPhotoPathFor(ctx.Daemon, noPhoto, PhotoSize.SIZE_ORIGINAL);
			if (!Directory.Exists(photo_path))
				Directory.CreateDirectory(photo_path);
			// Convert.FromBase64String throws FormatException if the column holds invalid base64.
			var bytes = Convert.FromBase64String(data);

			string imgOriginal;
			// The image is decoded only to learn its real format; the original bytes are written
			// unchanged, without re-encoding.
			using (var image = Image.FromStream(new MemoryStream(bytes)))
			{
				var extension = ".jpg";

				// Takes the first entry of the matching GDI+ encoder's extension list, e.g.
				// "*.JPG;*.JPEG;*.JPE;*.JFIF" gives "*.JPG", which Substring(1) and ToLower turn
				// into ".jpg".
				foreach (var ext in System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders().FirstOrDefault(x => x.FormatID == image.RawFormat.Guid).FilenameExtension.Split(';'))
				{
					extension = ext.Substring(1).ToLower();
					break;
				}

				imgOriginal = Path.Combine(photo_path, noPhoto + extension);
				AssureDirectoryExists(Path.GetDirectoryName(imgOriginal));
				using (var photoFile = File.Create(imgOriginal))
					await photoFile.WriteAsync(bytes, 0, bytes.Length).ConfigureAwait(false);
			}

			// The column is cleared only after the file has been written, so from then on the disk
			// file is the only copy, and a later extraction gets "" and returns null.
			await ctx.SqlExecuteAsync($"UPDATE photo SET data = '' WHERE no_photo = {{0}}", noPhoto);
			return imgOriginal;
		}

		/// <summary>
		/// Retourner le chemin du fichier de la photo sur le bureau, son téléchargement sur le serveur superviseur en cas d'abscence sur le bureau,
		/// ou sa récupération en base de données.
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="noPhoto"></param>
		/// <param name="photoSize"></param>
		/// <returns></returns>
		public static async Task<string> GetPhotoFileAsync(ContexteReplicateur ctx, long noPhoto, PhotoSize? photoSize = null)
		{
			// A null size falls back to the ParamsDiversLocalPhotoSize user parameter, the same
			// parameter the constructor uses.
			var resolvedPhotoSize = photoSize ?? (PhotoSize)ctx.UserParams.GetInt32("ParamsDiversLocalPhotoSize");
			var photoPath = GetPhotoPathFor(ctx.Daemon, noPhoto, resolvedPhotoSize);
			// Fast path with no lock: an existing file of the requested size is returned at once.
			var filename = CheckPhotoFileExists(ctx.Daemon, noPhoto, resolvedPhotoSize);
			if (filename != null)
				return filename;

			// On vérifie que la photo est présente sur le bureau
			var noPhotoList = await ctx.SqlListAsync<long>("SELECT no_photo FROM photo WHERE no_photo = {0}", noPhoto).ConfigureAwait(false);
			// Null is kept for a photo number unknown to the local database, while "" at the end
			// means the row exists but no file could be produced.
			if (noPhotoList.Count == 0)
				return null;

			// Everything below that writes files runs under the shared mutex; the mutex is
			// released in the finally block on every return and exception.
			await _FetchPhotoMutex.WaitAsync().ConfigureAwait(false);
			try
			{
				// Check Again in case of other request (priority waiter)
				filename = CheckPhotoFileExists(ctx.Daemon, noPhoto, resolvedPhotoSize);
				if (filename != null)
					return filename;

				// Crop Original File Exists
				if (resolvedPhotoSize != PhotoSize.SIZE_ORIGINAL)
				{
					// Resizing an original already on disk is tried first, e.g. SIZE_256x256
					// builds a 256x256 box from it and keeps the original's extension.
					var imgOriginal = CheckPhotoFileExists(ctx.Daemon, noPhoto, PhotoSize.SIZE_ORIGINAL);
					if (imgOriginal != null)
					{
						// If resizing fails, a warning is logged and the code moves on to database
						// extraction or download.
						try
						{
							if (!Directory.Exists(photoPath))
								Directory.CreateDirectory(photoPath);
							filename = Path.Combine(photoPath, noPhoto + Path.GetExtension(imgOriginal));
							await HttpResource.BuildThumbnailAsync(imgOriginal, filename, GetSizeFromType(resolvedPhotoSize), ctx.ProgressTraitment.CancellationToken, 30)
								.ConfigureAwait(false);
							return filename;
						}
						catch (Exception ex) { ctx.Logs.Warning(ex, "impossible de retailler la photo n°{0} à partir de l'originale", noPhoto); }
					}
				}

				// Extraction à partir de la base de données du bureau
				if (ctx.IsTLR)
				{
					// NOTE: S'il n'existe pas d'images sur le bureau, l'image serait récupéré depuis la base de donnée où elle serait stocké.
					// NOTE: Pour éviter que cette image soit à nouveau stocké dans la base.
					var imgOriginal = await _RetrieveFromDbAsync(ctx, noPhoto).ConfigureAwait(false);
					// Here the photo comes from the local database's data column, through the
					// private worker because the mutex is already held.
					if (imgOriginal != null)
					{
						// If resizing this freshly extracted original fails, the method ends with
						// "" even though the original is now on disk.
						if (resolvedPhotoSize != PhotoSize.SIZE_ORIGINAL)
						{
							try
							{
								if (!Directory.Exists(photoPath))
									Directory.CreateDirectory(photoPath);
								filename = Path.Combine(photoPath, noPhoto + Path.GetExtension(imgOriginal));
								await HttpResource.BuildThumbnailAsync(imgOriginal, filename, GetSizeFromType(resolvedPhotoSize), ctx.ProgressTraitment.CancellationToken, 30)
									.ConfigureAwait(false);
								return filename;
							}
							catch (Exception ex) { ctx.Logs.Warning(ex, "impossible de retailler la photo n°{0} à partir de l'originale", noPhoto); }
						}
						else return imgOriginal;
					}
				}
				else
				{
					// When the daemon is not connected, "" is returned without logging, and the
					// finally block still releases the mutex.
					if (!ctx.RepEnvironment.Daemon.Connected)
						return "";

					// Extraction accès serveur superviseur
					try
					{
						// WantXferInfo is what makes apiArgs.XferInfo.ContentType available for
						// choosing the extension below.
						var apiArgs = new RestJsonApiArgs().WantXferInfo();
						using (var photoStream = new MemoryStream())
						{
							try
							{
								// A 404 becomes a plain Exception, which the ApiException handler
								// below does not catch, so it reaches the caller of
								// GetPhotoFileAsync, GetPhotoFile or GetPhotoStream.
								await ctx.APIs.GetApi<ClientFiles>().MediaGetPhotoAsync(async (args) =>
								{
									await args.ResponseStream.CopyToAsync(photoStream).ConfigureAwait(false);
								}, noPhoto, resolvedPhotoSize, apiCallArgs: apiArgs).ConfigureAwait(false);
							}
							catch (WebException ex) when (ex.Response is HttpWebResponse resp && resp.StatusCode == HttpStatusCode.NotFound)
							{ throw new Exception("la photo est introuvable !"); }

							// A downloaded file is stored directly in the requested size folder;
							// no original is saved on this path.
							if (photoStream.Length > 0)
							{
								photoStream.Seek(0, SeekOrigin.Begin);

								// The dot is added here, so the extension from
								// GetExtensionFromContentType is used without a leading dot.
								filename = Path.Combine(photoPath, $"{noPhoto}.{HttpResource.GetExtensionFromContentType(apiArgs.XferInfo.ContentType)}");
								AssureDirectoryExists(Path.GetDirectoryName(filename));
								using (var localFile = File.Create(filename))
									await photoStream.CopyToAsync(localFile).ConfigureAwait(false);
								return filename;
							}
						}
					}
					catch (TemplateObjet.API.ApiException ex) { ctx.Logs.Warning(ex, "impossible de télécharger la photo n°{0} depuis le service superviseur", noPhoto); }
				}
			}
			finally { _FetchPhotoMutex.Release(); }

			// Reached when every source failed after the row was found; callers treat "" like a
			// missing file.
			return "";
		}

		#endregion

		/// <summary>
		/// Limiter le diaporama à une seule photo
		/// </summary>
		public bool OnePictureOnly
		{
			// Read by the Image and byte-array AddPhoto overloads, which then reuse the last
			// displayed row instead of adding a new one.
			get { return _OnePictureOnly; }
			set { _OnePictureOnly = value; }
		}

		/// <summary>
		/// Récupérer le pourcentage effectué dans la lecture
		/// </summary>
		public int PercentageLoad
		{
			// Integer percentage updated by the read-event handler that the constructor installs
			// during Load.
			get { return _PercentageLoad; }
		}

		/// <summary>
		/// Gestion de la taille maximum d'une photo (0 pour la valeur par défaut)
		/// </summary>
		public int PhotosSizeMax { get => _PhotosSizeMax; set => _PhotosSizeMax = value; }

		/// <summary></summary>
		public void ChangePhotoSize(ContexteMetier ctx, PhotoSize photoSize)
		{
			// The new size takes effect for files the next time _ReloadPhotos runs.
			_PhotoSize = photoSize;
			// Il est inutile de recharger les photos si Load n'a pas eu lieu au préalable
			if (_PhotoLoaded)
				_ReloadPhotos(ctx);
		}

		void _ReloadPhotos(ContexteMetier ctx)
		{
			// Replaces the in-memory image of each displayed row with the file at _PhotoSize, so
			// TPhoto.Image does not decode the data column.
			foreach (TClassTable ListeSequencePhoto in ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
			{
				var photo = ListeSequencePhoto.GetTable("photo") as TPhoto;
				if (photo == null || photo["no_photo"] == null) continue;

				var no_photo = Convert.ToInt64(photo["no_photo"]);
				// Rows without a stored photo number (null or 0) keep the image they hold in
				// memory.
				if (no_photo == 0) continue;

				// Errors for one photo are swallowed so the loop continues with the next one.
				try
				{
					var img = GetPhotoImage(ctx, no_photo, _PhotoSize);
					if (img != null)
						photo.InjectImage(img);
				}
				catch { }
			}
		}

		/// <summary>
		/// Récupérer une photo depuis son MagicNumber
		/// </summary>
		/// <param name="MagicPhoto"></param>
		/// <returns></returns>
		public Photo GetPhoto(MagicNumber MagicPhoto)
		{
			// Looks the row up by its MagicNumber and wraps it in a Photo view that reads the
			// row's live values.
			RepMetier.TClassTable listesequencephoto = (RepMetier.TClassTable)((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto"))[MagicPhoto];
			return new Photo(listesequencephoto);
		}

		/// <summary>
		/// Récupérer les numéros des photos
		/// </summary>
		/// <returns></returns>
		public List<string> GetNoPhotos()
		{
			List<string> listPhoto = new List<string>();

			// ToString produces decimal text, which fits the string overloads of GetPhotoImage and
			// GetPhotoStream.
			foreach (RepMetier.TClassTable ListeSequencePhoto in ((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
				listPhoto.Add(ListeSequencePhoto.GetTable("photo")["no_photo"].ToString());
			return listPhoto;
		}

		/// <summary>
		/// Récupérer les numéro des photos (typemedia = Achat)
		/// </summary>
		/// <returns></returns>
		public List<long> GetNoPhotos(TypeMedia typeMedia = TypeMedia.None)
		{
			List<long> sequencesPhotos = new List<long>();
			foreach (RepMetier.TClassTable ListeSequencePhoto in ((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
			{
				var table = ListeSequencePhoto.GetTable("photo");
				// With typeMedia None (or any value other than Achat), rows whose typemedia is
				// null or not Achat are kept; with Achat, only rows whose typemedia is Achat are
				// kept.
				if ((table["typemedia"] == null || (int)table["typemedia"] != (int)TypeMedia.Achat) && typeMedia != TypeMedia.Achat)
				{
					sequencesPhotos.Add((Int64)table["no_photo"]);
					continue;
				}

				if (table["typemedia"] != null && (int)table["typemedia"] == (int)TypeMedia.Achat && typeMedia == TypeMedia.Achat)
				{
					sequencesPhotos.Add((Int64)table["no_photo"]);
				}
			}
			return sequencesPhotos;
		}

		/// <summary>
		/// Compter les photos visibles du diaporama
		/// </summary>
		/// <returns></returns>
		public int CountPhoto()
		{
			// -1 marks the count as stale; the count is rebuilt lazily from displayed rows,
			// skipping rows marked for deletion and quarantined photos.
			if (_CacheCountPhoto < 0)
			{
				int count = 0;
				try
				{
					foreach (TClassTable ListeSequencePhoto in ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
					{
						if (ListeSequencePhoto.A_Supprimer)
							continue;

						var photo = ListeSequencePhoto.GetTable("photo");
						// A null quarantaine counts as not quarantined.
						if (photo["quarantaine"] == null || (TypeQuarantaine)photo["quarantaine"] == TypeQuarantaine.NonQuarantaine)
							count++;
					}
					_CacheCountPhoto = count;
				}
				catch
				{
					// After a failure the cache stays at -1, so the call returns 0 and the next
					// call tries again.
					_CacheCountPhoto = -1;
				}
			}

			if (_CacheCountPhoto > 0)
				return _CacheCountPhoto;
			return 0;
		}

		#endregion

		#region Variables

		/// <summary>
		/// -1 means "recompute"; load, save, and most of the add and delete methods set it back to
		/// -1.
		/// </summary>
		int _CacheCountPhoto = -1;
		/// <summary>
		/// Table whose row number _NoRefLien gets its no_sequencephoto set during save; it stays
		/// empty until SetLien is called.
		/// </summary>
		string _TableLien = "";
		string _NomRefLien = "";

		#endregion

		#region Constructeur

		public MetierSequencePhoto(IParamsValues ParamsValues)
		{
			// Base-class settings for how saves are sent; RepPriorities can be changed later
			// through SetRepPriorities.
			TransactionClient = true;
			RepPriorities = RepPriorities.Interactif;
			TailleBlockInstructions = 1;

			_ParamsValues = ParamsValues;
			// The initial size comes from the same user parameter that GetPhotoFileAsync uses as
			// its fallback.
			_PhotoSize = (PhotoSize)ParamsValues.GetInt32("ParamsDiversLocalPhotoSize");

			// Before each load, the counters reset; _NbPhoto starts at 1 so the division in the
			// progress handler can never divide by zero.
			EvAvantLoad += (sender, e) =>
			{
				_CacheCountPhoto = -1;
				_PercentageLoad = 0;
				_NbPhoto = 1;
				_CptPhoto = 0;

				// With no condition for the alias, no count query runs and _NbPhoto stays at 1, so
				// each row read adds 100 to the percentage.
				string condCritere = e.ReturnCondition(AliasSequencePhoto);
				if (condCritere != "")
				{
					// Example: the filter "sequencephoto.no_sequencephoto = 12" built by
					// LoadFromSequencePhoto becomes "l.no_sequencephoto = 12", which counts the
					// list rows of slideshow 12.
					SQLDirectReader SqlQueryPhoto = new SQLDirectReader(e.ContexteMetier.Pool, $"SELECT COUNT(no_photo) FROM listesequencephoto AS l WHERE {condCritere.Replace(AliasSequencePhoto + '.', "l.")}");
					SqlQueryPhoto.DatasTraitment += (Reader, SqlDataResult) =>
					{
						if (SqlDataResult.DataReader.Read())
							_NbPhoto = SqlDataResult.DataReader.GetInt32(0);
					};
					SqlQueryPhoto.Execute(e.ContexteMetier.ProgressTraitment);
				}

				// A slideshow with no rows still divides by 1.
				if (_NbPhoto == 0)
					_NbPhoto = 1;

				// TPhoto raises this event for each photo row read. With 8 photos, 3 reads give
				// 300/8 = 37 because integer division truncates.
				e.ContexteDeLecture.EvContexteDeLecture += delegate (object sender2, EventArgs e2)
				{
					_CptPhoto++;
					_PercentageLoad = (_CptPhoto * 100) / _NbPhoto;
				};
			};

			// After load, the count is invalidated, ChangePhotoSize is allowed to reload, and
			// images are injected at _PhotoSize.
			EvApresLoad += (sender, e) =>
			{
				_CacheCountPhoto = -1;
				_PhotoLoaded = true;
				_ReloadPhotos(e.ContexteMetier);
			};

			// Walks every list row, not just the displayed ones. Rows marked for deletion set
			// _ModifOrdre, later duplicates of a photo number are deleted, and the remaining rows
			// get consecutive indexes. Example: rows A(5), B(7), C(5) give A index 0, B index 1,
			// and C deleted.
			EvAvantSauvegarde += delegate (object sender, ContexteMetierEventArgs e)
			{
				int i = 0;
				HashSet<long> hashSet = new HashSet<long>();
				List<TClassTable> delLst = new List<TClassTable>();

				foreach (RepMetier.TClassTable ListeSequencePhoto in (((((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto"))))))
				{
					if (ListeSequencePhoto.A_Supprimer)
					{
						_ModifOrdre = true;
						continue;
					}
					if ((ListeSequencePhoto["no_photo"] != null && hashSet.Contains((Int64)ListeSequencePhoto["no_photo"])))
					{
						delLst.Add(ListeSequencePhoto);
						continue;
					}

					if ((ListeSequencePhoto["no_photo"] != null))
						hashSet.Add((long)ListeSequencePhoto["no_photo"]);

					ListeSequencePhoto["index"] = i++;
					// A changed index also marks the order as modified, so the full list is sent
					// again before commit.
					if (ListeSequencePhoto.GetIsModifDonnee("index"))
						_ModifOrdre = true;
				}

				foreach (TClassTable cl in delLst)
					cl.Delete();
				// When no row keeps an index, the whole slideshow is deleted.
				if (i == 0)
					DeleleSequencePhoto();
			};
			// Builds one batch for the replicator: the whole list when the order changed and at
			// least one row remains, the link-table update when SetLien was used, and the
			// quarantine of the previous slideshow when one was set.
			EvApresSauvegardeAvantCommit +=
				delegate (object sender, ContexteMetierNoReturnsEnTransactionEventArgs e)
				{
					Instructions instructions = new Instructions();

					List<Fields> LstListeSequencePhotos = new List<Fields>();
					int cpt = 0;

					foreach (RepMetier.TClassTable l in ((((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto")))))
					{
						if (!l.A_Supprimer)
						{
							cpt++;
							LstListeSequencePhotos.Add(l.AutoFields(e.ContexteDeSauvegarde, true));
						}
					}

					//Inserer la nouvelle liste
					if (_ModifOrdre && cpt != 0)
					{
						// All surviving rows go in a single instruction keyed on no_sequencephoto.
						var instLL = new InstBlockLienMagic("listesequencephoto", LstListeSequencePhotos.ToArray(), "no_sequencephoto");
						instructions.Add(instLL);
					}

					//Cablage de transaction
					if (_NoRefLien != 0)
					{
						// When the slideshow is deleted, the linked row's no_sequencephoto is set
						// to "%nil%"; otherwise it is set from the slideshow.
						Instruction ins = null;

						if (_SequencePhoto.A_Supprimer)
							ins = new InsUpdateMagic(_TableLien, new Field[] { new Field("no_sequencephoto", "%nil%") }, _NoRefLien.ToString());
						else
						{
							Fields fields = new Fields();

							// A magic field, when the row has one, is preferred to the stored
							// number, which in turn is preferred to "%nil%".
							MagicField NewMagicSequencePhoto = _SequencePhoto.GetMagicField("no_sequencephoto");
							if (NewMagicSequencePhoto != null)
								fields.Add(NewMagicSequencePhoto);
							else if (_SequencePhoto["no_sequencephoto"] != null)
								fields.Add(new Field("no_sequencephoto", (long)_SequencePhoto["no_sequencephoto"]));
							else
								fields.Add(new Field("no_sequencephoto", "%nil%"));

							ins = new InsUpdateMagic(_TableLien, fields, _NoRefLien.ToString());
						}

						instructions.Add(ins);
					}

					// The previous slideshow gets quarantaine = 1 only when at most one critmod
					// row still refers to it; "{0}" in the condition is filled from the
					// No_SequencePhoto field.
					if (_NoOLDSequencePhoto != null)
					{
						// Suppression du diaporama rendu inactif si plus utilisé
						InstructionUpdateWithCondition insUpdateOldSequencePhoto = new InstructionUpdateWithCondition("SequencePhoto",
																														new Field[] { new Field("quarantaine", 1) },
																														"no_sequencephoto = '{0}' AND (SELECT count(*) FROM critmod WHERE no_sequencephoto = '{0}') <= 1",
																														new Field[] { new Field("No_SequencePhoto", (long)_NoOLDSequencePhoto) },
																														false
																														)
						{
							Erreur = false
						};
						instructions.Add(insUpdateOldSequencePhoto);
					}

					// One send per save with the current RepPriorities; its result is collected in
					// e.NoReturns.
					e.NoReturns.Add(e.ContexteMetier.SendToReplicateur(instructions, this.RepPriorities, JobTypes));
				};

			// Rows marked for deletion are first collected and then removed, so the collection is
			// not changed while it is being enumerated, and later loops and counts no longer see
			// them.
			EvApresSauvegarde += delegate (object sender, ContexteMetierNoReturnsEventArgs e)
			{
				//Supprimer les enregistrements marqué comme supprimés en mémoire

				List<TClassTable> delLst = new List<TClassTable>();
				TClassTables t = _SequencePhoto.GetTables("listesequencephoto");

				foreach (TClassTable ListeSequencePhotos in (TClassTable)t)
					if (ListeSequencePhotos.A_Supprimer)
						delLst.Add(ListeSequencePhotos);

				if (delLst.Count > 0)
					t.RemoveRange(delLst);

				_CacheCountPhoto = -1;
			};
		}

		#endregion

		#region Création

		/// <summary>
		/// _SequencePhoto is assigned only here, and Ref_SequencePhoto's construction event
		/// attaches the listesequencephoto collection that every instance method reads.
		/// </summary>
		protected override RepMetier.TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
		{
			_SequencePhoto = new TClassTable(Parent, new Ref_SequencePhoto(), ContexteCMetier);
			_CacheCountPhoto = -1;

			return new TClassTable[] { _SequencePhoto };
		}

		#endregion

		#region Enregistrement

		/// <summary>
		/// Returns true for each instruction on the photo table and false otherwise; the other
		/// arguments are ignored.
		/// </summary>
		protected override bool ConditionCoupureInstruction(Instructions InsTemp, Instruction InsEnCours, int ConditionCoupureInstruction)
		{ return InsEnCours.Table == "photo"; }

		#endregion

		#region Variables

		TClassTable _SequencePhoto;
		bool _OnePictureOnly;

		/// <summary>
		/// Set during the before-save pass and read before commit to decide whether the full list
		/// is sent.
		/// </summary>
		bool _ModifOrdre;

		IParamsValues _ParamsValues;
		PhotoSize _PhotoSize;

		int _PhotosSizeMax;

		int _PercentageLoad;
		int _NbPhoto;
		int _CptPhoto;
		/// <summary>
		/// Becomes true after the first load; until then ChangePhotoSize only stores the size.
		/// </summary>
		bool _PhotoLoaded;

		#endregion

		#region Méthodes

		/// <summary>
		/// Taille max des photos
		/// </summary>
		/// <returns></returns>
		public int GetPhotoMaxSize()
		{
			// 0 means the DiaporamaInsertPhotoMaxSize behaviour value is used; any other value,
			// negatives included, is returned as is.
			if (_PhotosSizeMax == 0)
				return _ParamsValues.LocalComportement.DiaporamaInsertPhotoMaxSize;
			else
				return _PhotosSizeMax;
		}

		/// <summary>
		/// Récupérer le nom du diaporama
		/// </summary>
		/// <returns></returns>
		public string GetSequencePhotoNom()
		{ return (string)_SequencePhoto["nom"]; }

		/// <summary>
		/// Récupérer le numéro du diaporama
		/// </summary>
		public long GetSequencePhotoNoSequencePhoto()
		{
			// A slideshow that has not been saved has no number yet and reports 0.
			if (_SequencePhoto["no_sequencephoto"] == null)
				return 0;
			return (long)_SequencePhoto["no_sequencephoto"];
		}

		/// <summary>
		/// Récupérer toutes les photos du diaporama
		/// </summary>
		/// <returns></returns>
		public List<Photo> GetPhotos()
		{
			List<Photo> listPhoto = new List<Photo>();

			// Quarantined photos are skipped, and rows already marked for deletion also have their
			// photo child deleted by this call.
			foreach (TClassTable ListeSequencePhoto in ((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).A_Afficher)
			{
				var photo = ListeSequencePhoto.GetTable("photo");
				if (photo["quarantaine"] != null && (TypeQuarantaine)photo["quarantaine"] != TypeQuarantaine.NonQuarantaine)
				{ continue; }

				if (!ListeSequencePhoto.A_Supprimer)
					listPhoto.Add(new Photo(ListeSequencePhoto));
				else
					photo.Delete();
			}

			return listPhoto;
		}

		/// <summary>
		/// Ajoute une photo vide
		/// </summary>
		public MagicNumber AddPhoto(long No_Photo, TypeMedia TypeMedia = TypeMedia.None)
		{
			// Refers to a photo that is already stored, by its number only: the photo child is set
			// to null and no image data is added to the row.
			lock (base.MutexRead)
			{
				TClassTable listesequencephoto = _SequencePhoto.GetTables("listesequencephoto").AddNewClassTable();

				listesequencephoto.SetTableWrite("photo", (TClassTable)null);
				listesequencephoto["no_photo"] = No_Photo;
				return listesequencephoto.MagicNumber;
			}
		}

		/// <summary>
		/// Ajoute une photo vide
		/// </summary>
		public MagicNumber AddPhoto(TypeMedia TypeMedia = TypeMedia.None)
		{
			lock (base.MutexRead)
			{
				TClassTable listesequencephoto = _SequencePhoto.GetTables("listesequencephoto").AddNewClassTable();

				_CacheCountPhoto = -1;

				TPhoto photo = (TPhoto)listesequencephoto.GetTable("photo");

				// Order of precedence: the base parameter, then the profile parameter overrides
				// it, then an explicit TypeMedia overrides both. Example: base 2, profile 0,
				// TypeMedia None gives 2.
				if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase") != 0)
					photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase");
				if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil") != 0)
					photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil");
				if (TypeMedia != TypeMedia.None)
					photo["typemedia"] = (int)TypeMedia;

				return listesequencephoto.MagicNumber;
			}
		}

		/// <summary>
		/// Ajoute une photo à partir d'un fichier local
		/// </summary>
		public MagicNumber AddPhoto(string FileName, TypeMedia TypeMedia = TypeMedia.None)
		{
			lock (base.MutexRead)
			{
				// An empty name returns null without adding a row.
				if (FileName == "")
					return null;

				try
				{
					// The nested AddPhoto takes the same lock again, which Monitor allows on the
					// same thread. GDI+ reports unsupported files as OutOfMemoryException, which
					// is turned into a translated "Fichier incompatible" error.
					using (Image img = Image.FromFile(FileName, true))
						return AddPhoto(img, GetImageFormat(FileName), TypeMedia);
				}
				catch (System.OutOfMemoryException)
				{
					throw new UEG_Exception(16777379, LoadPack.Translate("Fichier incompatible"));
				}
			}
		}

		public static System.Drawing.Imaging.ImageFormat GetImageFormat(string FileName)
		{
			System.Drawing.Imaging.ImageFormat ImageFormat = null;
			// Only the extension is used, e.g. "scan.TIF" gives ".tif", which is not listed and so
			// falls back to Jpeg.
			switch (new FileInfo(FileName).Extension.ToLower())
			{
				case ".gif": ImageFormat = System.Drawing.Imaging.ImageFormat.Gif; break;
				case ".png": ImageFormat = System.Drawing.Imaging.ImageFormat.Png; break;
				case ".bmp": ImageFormat = System.Drawing.Imaging.ImageFormat.Bmp; break;
				case ".jpg":
				case ".jpeg": ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg; break;
				case ".exif": ImageFormat = System.Drawing.Imaging.ImageFormat.Exif; break;
				case ".tiff": ImageFormat = System.Drawing.Imaging.ImageFormat.Tiff; break;
				default: ImageFormat = System.Drawing.Imaging.ImageFormat.Jpeg; break;
			}
			return ImageFormat;
		}

		/// <summary>
		/// Ajoute une photo à partir d'un Image en mémoire
		/// </summary>
		public MagicNumber AddPhoto(Image Photo, System.Drawing.Imaging.ImageFormat ImageFormat, TypeMedia TypeMedia = TypeMedia.None)
		{
			lock (base.MutexRead)
			{
				TClassTables listesequencephotos = (TClassTables)_SequencePhoto.GetTables("listesequencephoto");
				TClassTable listesequencephoto = null;

				// With OnePictureOnly set, the last displayed row is reused and its image
				// replaced; a new row is added only when none is displayed.
				if (OnePictureOnly)
					foreach (TClassTable ListeSequencePhoto in listesequencephotos.A_Afficher)
						listesequencephoto = ListeSequencePhoto;

				if (listesequencephoto == null)
					listesequencephoto = listesequencephotos.AddNewClassTable();

				TPhoto photo = (TPhoto)listesequencephoto.GetTable("photo");

				if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase") != 0)
					photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase");
				if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil") != 0)
					photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil");
				if (TypeMedia != TypeMedia.None)
					photo["typemedia"] = (int)TypeMedia;

				// The image is resized to GetPhotoMaxSize and re-encoded before it is stored.
				photo.SetImage(Photo, ImageFormat, GetPhotoMaxSize());
				_CacheCountPhoto = -1;

				return listesequencephoto.MagicNumber;
			}
		}

		/// <summary>
		/// Ajoute une photo à partir de ses données binaires
		/// </summary>
		public MagicNumber AddPhoto(string MD5, byte[] PhotoBytes, TypeMedia TypeMedia = TypeMedia.None)
		{
			lock (base.MutexRead)
			{
				TClassTables listesequencephotos = (TClassTables)_SequencePhoto.GetTables("listesequencephoto");
				TClassTable listesequencephoto = null;
				if (OnePictureOnly)
					foreach (TClassTable ListeSequencePhoto in listesequencephotos.A_Afficher)
						listesequencephoto = ListeSequencePhoto;

				if (listesequencephoto == null)
					listesequencephoto = listesequencephotos.AddNewClassTable();

				TPhoto photo = (TPhoto)listesequencephoto.GetTable("photo");

				if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase") != 0)
					photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentBase");
				if (_ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil") != 0)
					photo["typemedia"] = _ParamsValues.GetInt32("ParamsPhotoTypeMediaCurrentProfil");
				if (TypeMedia != TypeMedia.None)
					photo["typemedia"] = (int)TypeMedia;

				// The bytes are stored as given, without resizing, with the caller's MD5 and no
				// imageformat.
				photo.SetImage(MD5, PhotoBytes);
				_CacheCountPhoto = -1;

				return listesequencephoto.MagicNumber;
			}
		}

		/// <summary>
		/// Suprime la Photo du diaporama
		/// </summary>
		public void DeletePhoto(long No_Photo)
		{
			lock (base.MutexRead)
			{
				RepGestionBase.Replication.MagicNumber magicPhoto = null;
				// Searches every row, displayed or not, and deletes only the first with this
				// number; an unknown number does nothing.
				foreach (RepMetier.TClassTable ListeSequencePhoto in (((((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto"))))))
				{
					if (ListeSequencePhoto["no_photo"] != null && (Int64)ListeSequencePhoto["no_photo"] == No_Photo)
					{
						magicPhoto = ListeSequencePhoto.MagicNumber;
						break;
					}
				}

				if (magicPhoto != null)
				{
					((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto")).Delete(magicPhoto);
					_CacheCountPhoto = -1;
				}
			}
		}

		/// <summary>
		/// Suprime la Photo du diaporama
		/// </summary>
		public void DeletePhoto(MagicNumber MagicListPhoto)
		{
			lock (base.MutexRead)
			{
				((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto")).Delete(MagicListPhoto);
				_CacheCountPhoto = -1;
			}
		}

		/// <summary>
		/// Suprime toutes les photos du diaporama
		/// </summary>
		public void DeleteAllPhoto()
		{
			lock (base.MutexRead)
			{
				((RepMetier.TClassTable)_SequencePhoto.GetTables("listesequencephoto")).Delete();
				_CacheCountPhoto = -1;
			}
		}

		/// <summary>
		/// Supprimer le diaporama
		/// </summary>
		public void DeleleSequencePhoto()
		{
			lock (base.MutexRead)
			{
				// Marks the whole slideshow; on the next save, a link set with SetLien is changed
				// to "%nil%".
				_SequencePhoto.Delete();
				_CacheCountPhoto = -1;
			}
		}

		/// <summary>
		/// Attribut un nom au diaporama
		/// </summary>
		/// <param name="Nom"></param>
		public void SetSequencePhotoNom(string Nom)
		{
			// Names are stored trimmed and in lower case.
			_SequencePhoto["nom"] = Nom.Trim().ToLower();
		}

		/// <summary>
		/// Modifier l'image d'une photo à l'aide d'un chemin (FileName)
		/// </summary>
		public void SetSequencePhotoPhoto(MagicNumber MagicListPhoto, string FileName)
		{
			try
			{
				// Unsupported files are turned into the same translated error as in AddPhoto.
				using (Image img = Image.FromFile(FileName, true))
				{
					SetSequencePhotoPhoto(MagicListPhoto, img, GetImageFormat(FileName));
				}
			}
			catch (System.OutOfMemoryException)
			{
				throw new UEG_Exception(16777379, LoadPack.Translate("Fichier incompatible"));
			}
		}

		/// <summary>
		/// Modifier l'image d'une photo à partir d'un Image en mémoire
		/// </summary>
		public void SetSequencePhotoPhoto(MagicNumber MagicListPhoto, Image Photo, System.Drawing.Imaging.ImageFormat ImageFormat)
		{
			// Unlike AddPhoto, this leaves typemedia and the photo count cache unchanged.
			TClassTable listesequencephoto = (TClassTable)((TClassTable)_SequencePhoto.GetTables("listesequencephoto"))[MagicListPhoto];
			((TPhoto)listesequencephoto.GetTable("photo")).SetImage(Photo, ImageFormat, GetPhotoMaxSize());
		}

		public void SetSequencePhotoPhotoPosition(MagicNumber MagicListPhoto, int Pos, bool Fixe)
		{
			((TClassTable)_SequencePhoto.GetTables("listesequencephoto")).SetTablePosition(MagicListPhoto, Pos, Fixe);
		}

		/// <summary>
		/// Puts the photos listed in no_photoWeb first, in the given order, and then those in
		/// no_photoAchat, tagging them Web or Achat. Example: web [7, 9] and achat [5] with rows
		/// for 5 and 7 put 7 at position 0 as Web and 5 at position 1 as Achat.
		/// </summary>
		public void Aligment(long[] no_photoWeb, long[] no_photoAchat)
		{
			var tClassTables = (TClassTables)_SequencePhoto.GetTables("listesequencephoto");
			Dictionary<long, TClassTable> listesequencephotosDictio = new Dictionary<long, TClassTable>();

			foreach (TClassTable ListeSequencePhotos in tClassTables)
			{
				if (ListeSequencePhotos["no_photo"] == null) continue;
				var lp = (Int64)ListeSequencePhotos["no_photo"];
				// Rows without a photo number are left out, and for a repeated number the first
				// row is kept.
				if (!listesequencephotosDictio.ContainsKey(lp))
					listesequencephotosDictio.Add(lp, ListeSequencePhotos);
			}

			int i = 0;
			foreach (var item in no_photoWeb)
			{
				// Numbers missing from the slideshow are skipped and take no position.
				if (listesequencephotosDictio.ContainsKey(item))
				{
					tClassTables.SetTablePosition(listesequencephotosDictio[item].MagicNumber, i++, true);
					listesequencephotosDictio[item].GetTable("photo")["typemedia"] = (int)TypeMedia.Web;
				}
			}

			foreach (var item in no_photoAchat)
			{
				if (listesequencephotosDictio.ContainsKey(item))
				{
					tClassTables.SetTablePosition(listesequencephotosDictio[item].MagicNumber, i++, true);
					listesequencephotosDictio[item].GetTable("photo")["typemedia"] = (int)TypeMedia.Achat;
				}
			}
		}

		/// <summary>
		/// Attribut l'ancienne nouvelle sequencephoto a supprimer s'il n'est plus utilisé
		/// </summary>
		public void SetOldNoSequencePhoto(long? NoSequencePhoto)
		{ _NoOLDSequencePhoto = NoSequencePhoto; }

		public void SetOldNoSequencePhoto(string NoSequencePhoto)
		{
			// "" and "%nil%" both mean there is no previous slideshow; any other text must be
			// numeric or Convert.ToInt64 throws.
			if (NoSequencePhoto == "" || NoSequencePhoto == "%nil%")
				SetOldNoSequencePhoto((long?)null);
			else
				SetOldNoSequencePhoto(Convert.ToInt64(NoSequencePhoto));
		}

		/// <summary>
		/// When set, the before-commit handler quarantines this slideshow if it is no longer
		/// referenced.
		/// </summary>
		long? _NoOLDSequencePhoto = null;

		/// <summary>
		/// Attribut le diapo actu a la table de lien 
		/// </summary>
		/// <param name="NoRef"></param>
		public void SetLien(string Table, string NomRef, long NoRef)
		{
			_TableLien = Table;
			_NomRefLien = NomRef;
			_NoRefLien = NoRef;
		}

		/// <summary>
		/// Convert.ToInt64 throws for non-numeric text.
		/// </summary>
		public void SetLien(string Table, string NomRef, string NoRef)
		{ SetLien(Table, NomRef, Convert.ToInt64(NoRef)); }

		/// <summary>
		/// 0 means SetLien was never called, so saving sends no link update.
		/// </summary>
		long _NoRefLien = 0;

		/// <summary>
		/// Charger un diaporama a l'aide de son numéro
		/// </summary>
		/// <param name="Contexte"></param>
		/// <param name="No_SequencePhoto"></param>
		public static MetierSequencePhoto LoadFromSequencePhoto(ContexteMetier Contexte, string No_SequencePhoto)
		{
			// Text that does not parse leaves 0, so the filter loads slideshow 0 instead of
			// throwing.
			long.TryParse(No_SequencePhoto, out long noSequencePhoto);
			MetierSequencePhoto msp = new MetierSequencePhoto(Contexte.UserParams);
			// The list rows are read in ascending index order, which is the order written by the
			// before-save pass.
			msp.Load(Contexte, new ChampWhere(AliasSequencePhoto, $"{AliasSequencePhoto}.no_sequencephoto = {noSequencePhoto}", "", ""),
							   new ChampWhere("listesequencephoto", "", "listesequencephoto.index ASC", string.Empty));
			return msp;
		}

		public void Load(ContexteMetier Contexte, string No_SequencePhoto)
		{
			long.TryParse(No_SequencePhoto, out long noSequencePhoto);
			// Same filters as LoadFromSequencePhoto, but applied to this instance.
			base.Load(Contexte, new ChampWhere(AliasSequencePhoto, $"{AliasSequencePhoto}.no_sequencephoto = {noSequencePhoto}", "", ""),
							   new ChampWhere("listesequencephoto", "", "listesequencephoto.index ASC", string.Empty));
		}

		/// <summary>
		/// Charger un diaporama a l'aide de son numéro
		/// </summary>
		/// <param name="Contexte"></param>
		/// <param name="No_SequencePhoto"></param>
		public static MetierSequencePhoto LoadFromSequencePhoto(ContexteMetier Contexte, long No_SequencePhoto)
		{
			MetierSequencePhoto msp = new MetierSequencePhoto(Contexte.UserParams);
			msp.Load(Contexte, new ChampWhere(AliasSequencePhoto, $"{AliasSequencePhoto}.no_sequencephoto = {No_SequencePhoto}", "", ""),
							   new ChampWhere("listesequencephoto", "", "listesequencephoto.index ASC", string.Empty));
			return msp;
		}

		/// <summary>
		/// Cloner le Metier Diaporama
		/// </summary>
		/// <returns></returns>
		public MetierSequencePhoto Clone()
		{
			// The copy is new and unsaved: it has no slideshow number, no link and no old number,
			// and it uses the default maximum size.
			MetierSequencePhoto result = new MetierSequencePhoto(_ParamsValues);

			// Photo.Image returns the image injected by _ReloadPhotos when there is one, so
			// cloning a loaded slideshow copies images at _PhotoSize, re-encoded through AddPhoto.
			foreach (Photo p in GetPhotos())
				result.AddPhoto(p.Image, p.ImageFormat, p.typeMedia.GetValueOrDefault());
			result.SetSequencePhotoNom(this.GetSequencePhotoNom());

			return result;
		}

		public override List<int> ListCheckData(ContexteMetier ContexteMetier)
		{
			// No data checks are made; the list is always empty.
			return new List<int>();
		}

		public void SetRepPriorities(RepPriorities RepPriorities)
		{
			// This priority is passed to SendToReplicateur on the next save.
			this.RepPriorities = RepPriorities;
		}

		#endregion

		#region Classe

		/// <summary>
		/// Représente une photos
		/// </summary>
		public class Photo
		{
			#region Variables

			TPhoto _Photo;
			/// <summary>
			/// Photo keeps references to the list row and its photo child, so every accessor reads
			/// the current values.
			/// </summary>
			TClassTable _ListeSequencePhoto;

			#endregion

			#region Accesseurs

			/// <summary>
			/// Récupérer le MagicRef de la Photo
			/// </summary>
			public MagicNumber MagicRef { get { return _ListeSequencePhoto.MagicNumber; } }

			#endregion

			#region Constructeur

			internal Photo(TClassTable listesequencephoto)
			{
				_ListeSequencePhoto = listesequencephoto;
				_Photo = (TPhoto)listesequencephoto.GetTable("photo");
			}

			#endregion

			#region Accesseur

			/// <summary>
			/// Récupérer le checksum
			/// </summary>
			public string MD5 { get { return (string)_Photo["md5"]; } }

			/// <summary>
			/// Récupérer la taille de la photo
			/// </summary>
			public int Size { get { return (int)_Photo["size"]; } }

			/// <summary>
			/// Récupérer les données binaires
			/// </summary>
			public string Data { get { return (string)_Photo["data"]; } }

			/// <summary>
			/// Récupérer le visuel de la photo
			/// </summary>
			public Image Image { get { return _Photo.Image; } }

			/// <summary>
			/// Récupérer le format de l'image
			/// </summary>
			public System.Drawing.Imaging.ImageFormat ImageFormat { get { return _Photo.ImageFormat; } }

			/// <summary>
			/// Récupérer le numéro de la photo
			/// </summary>
			public long No_Photo
			{
				get
				{
					// Unsaved photos report 0.
					if (_Photo["no_photo"] == null)
						return 0;
					return (long)_Photo["no_photo"];
				}
			}

			/// <summary>
			/// Récupérer le flag de violation de quarantaine
			/// </summary>
			public TypeQuarantaine Quarantaine
			{
				get
				{
					return (TypeQuarantaine)_Photo["quarantaine"];
				}
			}

			/// <summary>
			/// Récupérer ou attribuer le type de média
			/// </summary>
			public TypeMedia? typeMedia
			{
				get
				{
					// typemedia is stored as an int; the double cast gives null when it is unset.
					return (TypeMedia?)(int?)_Photo["typemedia"];
				}
				set
				{
					// Assigning null clears the column.
					_Photo["typemedia"] = ((int?)value);
				}
			}

			#endregion
		}

		class Ref_SequencePhoto : TRefTable
		{
			public Ref_SequencePhoto()
				: base("sequencephoto")
			{
				EvConstruction += delegate (object sender, EventArgsConstruction e)
				{
					// Attaches the listesequencephoto collection to each new slideshow row; this
					// is the collection that GetTables("listesequencephoto") returns.
					new TClassTables(e.Parent, new Ref_ListeSequencePhoto());

					e.Parent.Comportement.Force(TypeRW.RW, "quarantaine");

					e.Parent.SetLecture("nom", LoadResources.LoadPack.Translate("Diaporama"));
				};
			}
		}

		/// <summary>
		/// Cette table regroupe les photos avec les sequences
		/// </summary>
		class Ref_ListeSequencePhoto : TRefTable
		{
			public Ref_ListeSequencePhoto()
				: base("listesequencephoto")
			{
				// List rows use InsModify, while photo rows use InsertOnly.
				TypeInsWrite = TypeInsWrite.InsModify;

				EvConstruction += delegate (object sender, EventArgsConstruction e)
				{
					// Each list row gets a TPhoto child when it is built, which is why
					// GetTable("photo") can be cast to TPhoto.
					new TPhoto(e.Parent);
				};
			}
		}

		/// <summary>
		/// Contenu d'une photo
		/// </summary>
		class TPhoto : TClassTable
		{
			public TPhoto(TClassTable Parent)
				: base(Parent, new Ref_Photo())
			{
				EvImplementation += delegate (object sender, RepMetier.ContexteDeLecture.ContexteDeLectureEventArgs e)
				{
					// Raised for each photo row read; it drives the PercentageLoad counter
					// installed in the constructor.
					e.ContexteDeLecture.OnEvContexteDeLecture();
				};
			}

			/// <summary>
			/// Filled by InjectImage or SetImage, or decoded once from the data column on first
			/// read.
			/// </summary>
			Image _Image;

			internal void InjectImage(Image img)
			{ _Image = img; }

			public Image Image
			{
				get
				{
					// A row with no injected image is decoded from its base64 data on first access
					// and then cached.
					if (_Image == null)
						_Image = StringSQL.ImgFromBase64((string)this["data"]);
					return _Image;
				}
			}

			public void SetImage(Image Image, System.Drawing.Imaging.ImageFormat ImageFormat, int TailleMax)
			{
				// The image is resized first; the md5 and size are computed from the encoded
				// bytes, so they match the data column once it is decoded from base64.
				_Image = LoadPack.RetailImg(Image, TailleMax);

				byte[] PhotosBytes = LoadPack.HiResSaveImg(_Image, ImageFormat, null);

				string Hash = Md5Hash.HexaHash(PhotosBytes);

				this["data"] = Convert.ToBase64String(PhotosBytes);

				this["md5"] = Hash;
				this["size"] = PhotosBytes.Length;
				// Stored as an ImageFormat object; the ImageFormat getter also accepts the string
				// form read back from the database.
				this["imageformat"] = ImageFormat;
				// quarantaine = 0 makes the photo count in CountPhoto and appear in GetPhotos.
				this["quarantaine"] = 0;

				this.SetCreation();
			}

			public System.Drawing.Imaging.ImageFormat ImageFormat
			{
				get
				{
					// Null or "" gives Jpeg, and a string such as "Png" goes through
					// ImageFormatConverter to give ImageFormat.Png.
					if (this["imageformat"] == null || this["imageformat"] as string == "")
						return System.Drawing.Imaging.ImageFormat.Jpeg;
					else if (this["imageformat"] is string)
						return (System.Drawing.Imaging.ImageFormat)new ImageFormatConverter().ConvertFromString((string)this["imageformat"]);
					else
						return (System.Drawing.Imaging.ImageFormat)this["imageformat"];
				}
			}

			public void SetImage(string Md5, byte[] PhotoBytes)
			{
				// No imageformat is set here, so ImageFormat returns Jpeg unless one was set
				// before.
				this["data"] = Convert.ToBase64String(PhotoBytes);

				this["md5"] = Md5;
				this["size"] = PhotoBytes.Length;
				this["quarantaine"] = 0;

				this.SetCreation();
			}
		}

		/// <summary>
		/// Classe de référence de photo
		/// </summary>
		class Ref_Photo : TRefTable
		{
			public Ref_Photo()
				: base("photo")
			{
				TypeInsWrite = TypeInsWrite.InsertOnly;

				EvConstruction += delegate (object sender, EventArgsConstruction e)
				{
				};
			}

			/// <summary>
			/// Manual instructions for photo rows are always InsertPhoto built from the fields; obj
			/// and table are ignored.
			/// </summary>
			public override Instruction OnCreateInstructionForManual(TClassTable obj, string table, Fields fields)
			{
				return new InsertPhoto(fields);
			}
		}

		#endregion
	}
}
