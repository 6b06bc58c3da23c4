using Google.Apis.Sheets.v4.Data;
using Renci.SshNet;
using S22.Imap;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Text.RegularExpressions;
using TemplateObjet;

namespace NetworkLayer.Utilitaires
{
	/// <summary>
	/// Ce type représente un client FTP, dont le but est de téléverser, télécharger, lister, ou supprimer
	/// des fichiers sur serveur distant.
	/// C'est un Wrapper pour la classe .Net FtpWebRequest, pour faciliter sont utilisation :
	/// 	Les codes de reponse sont placés dans des évènements
	/// 	Les inscriptions Urls sont normalisées
	/// 	Les barres de progressions sont intégrées aux évènements
	/// 	Les majuscules minuscules sont normalisés
	/// 	Les barres obliques sont normalisées
	/// 	Etc...
	/// La classe est aussi compatible avec un proxy.
	/// </summary>
	public class FtpClient
	{
		/// <summary>
		/// Retourne le port par défaut par rapport au type de protocole FTP.
		/// </summary>
		/// <param name="TypeServeur">Serveur ciblé</param>
		/// <param name="SSL">ssl / tls</param>
		public static ushort PortDefaut(FtpClient.TypeServeur TypeServeur, bool SSL)
		{
			ushort result = 21;
			switch (TypeServeur)
			{
				case TypeServeur.SFTP: result = 22; break;
				case TypeServeur.IMAP: result = 143; if (SSL) { result = 993; } break;
			}
			return result;
		}

		/// <summary>
		/// Retourne l'URL de protocole par rapport aux informations données.
		/// </summary>
		public static string ProtocoleToLibelle(TypeServeur TypeServeur, bool SSL)
		{
			string resultat = "";
			switch (TypeServeur)
			{
				case TypeServeur.FTPActif: resultat = "ftp"; if (SSL) { resultat += "s"; } break;
				case TypeServeur.FTPPassif: resultat = "pftp"; if (SSL) { resultat += "s"; } break;
				case TypeServeur.SFTP: resultat = "sftp"; break;
				case TypeServeur.IMAP: resultat = "imap"; if (SSL) { resultat += "s"; } break;
				case TypeServeur.GoogleSheets: resultat = "sheets"; break;
			}
			return resultat;
		}

		/// <summary>
		/// Retourne les informations par rapport à l'URL de protocole donnée.
		/// </summary>
		/// <remarks>
		/// SSL est un retour de ByRef.
		/// </remarks>
		public static TypeServeur LibelleToProtocole(string libelle, ref bool SSL)
		{
			if (libelle.Length > 0)
			{
				SSL = libelle.ToLower()[libelle.Length - 1] == 's';
			}

			switch (libelle.ToLower())
			{
				case "ftp":
				case "ftps":
					return TypeServeur.FTPActif;
				case "pftp":
				case "pftps":
					return TypeServeur.FTPPassif;
				case "sftp":
					return TypeServeur.SFTP;
				case "imap":
				case "imaps":
					return TypeServeur.IMAP;
				case "sheets":
					return TypeServeur.GoogleSheets;
				default:
					return TypeServeur.FTPPassif;
			}
		}

		private class DonneesFile
		{
			public uint UID;
			public string Name;
			public DateTime? Date;
			public long Size;
			public bool Reading;
			public string OriginaleName;

			public DonneesFile()
			{

			}

			public DonneesFile(uint UID, string Name, DateTime? Date, long Size, bool Reading, string originaleName)
			{
				this.UID = UID;
				this.Name = Name.ToLower();
				this.Date = Date;
				this.Size = Size;
				this.Reading = Reading;
				OriginaleName = originaleName;
			}
		}

		private ImapClient _ClientIMAP;
		private Renci.SshNet.SftpClient _SftpClient;

		Dictionary<string, DonneesFile> _DicCache = new Dictionary<string, DonneesFile>();

		private void ConnectIMAP()
		{
			lock (this)
			{
				if( _ClientIMAP != null && !_ClientIMAP.Authed)
				{
					try { _ClientIMAP.Logout(); } catch { }
					_ClientIMAP.Dispose();
					_ClientIMAP = null;
				}

				if (_ClientIMAP == null)
				{
					ushort port = _ConnectURL.Port;
					if (_ConnectURL.Port == 0)
					{
						port = PortDefaut(TypeServer, SSL);
					}
					_ClientIMAP = new ImapClient(_ConnectURL.Host, port, _ConnectURL.User, _ConnectURL.Password, AuthMethod.Auto, SSL);
				}
			}
		}

		private void DeleteMailbox(string mailbox)
		{
			if( _ClientIMAP == null )
			{
				return;
			}
			_ClientIMAP.DeleteMailbox(mailbox);
		}

		private void CreateMailbox(string mailbox)
		{
			if (_ClientIMAP == null)
			{
				return;
			}
			_ClientIMAP.CreateMailbox(mailbox);
		}

		private DonneesFile GetFileMessage(string FileName, bool All = false)
		{
			if (_ClientIMAP == null || FileName == null || FileName == "")
			{
				return null;
			}
			FileName = FileName.ToLower();

			if (_DicCache.ContainsKey(FileName))
			{
				return _DicCache[FileName];
			}

			IEnumerable<uint> uids = null;

			if (All)
			{
				uids = _ClientIMAP.Search(SearchCondition.All(), MailingBox);
			}
			else
			{
				uids = _ClientIMAP.Search(SearchCondition.Unseen(), MailingBox);
			}

			foreach (uint UID in uids)
			{
				try
				{
					DonneesFile bodyfile = null;
					using (MailMessage message = _ClientIMAP.GetMessage(UID, (b) =>
					{
						try
						{
							if (b.Type.ToString().ToLower() == "application")
							{
								string id = b.Id.ToUpper();
								long size = 0;
								try { size = b.Size; } catch { }
								string filename = "";
								try
								{
									if (b.Disposition.Filename != "" && b.Disposition.Filename != null)
									{
										filename = b.Disposition.Filename;
									}

									if (b.Disposition.Type == ContentDispositionType.Attachment)
									{
										return true;
									}
								}
								catch { }
								try
								{
									if (b.Parameters["name"] != "" && b.Parameters["name"] != null)
									{
										filename = b.Parameters["name"];
									}
								}
								catch { }

								if (filename != "")
								{
									bodyfile = new DonneesFile(UID, filename, new DateTime(), size, false, filename);
									return true;
								}
							}
						}
						catch
						{
						}
						return true;
					}
					, false, MailingBox))
					{
						bool reading = false;

						if (All)
						{
							foreach (MessageFlag flags in _ClientIMAP.GetMessageFlags(UID, MailingBox))
							{
								if (flags == MessageFlag.Seen ||
									flags == MessageFlag.Deleted)
								{
									reading = true;
								}
							}
						}

						if (bodyfile != null)
						{
							bodyfile.Reading = reading;
							bodyfile.Date = message.Date();
							if (!_DicCache.ContainsKey(bodyfile.Name))
							{
								_DicCache.Add(bodyfile.Name, bodyfile);
							}
						}

						foreach (Attachment file in message.Attachments)
						{
							string id = file.ContentId.ToUpper();
							long size = 0;
							try { size = file.ContentStream.Length; } catch { }
							string name = GetNameFile(file.Name);

							if (!_DicCache.ContainsKey(name))
							{
								_DicCache.Add(name, new DonneesFile(UID, name, message.Date(), size, reading, file.Name));
							}
							else
							{
								_DicCache[name] = new DonneesFile(UID, name, message.Date(), size, reading, file.Name);
							}
						}
					}
				}
				catch
				{
					_ClientIMAP.Dispose();
					_ClientIMAP = null;

					ConnectIMAP();
				}
			}

			if (_DicCache.ContainsKey(FileName))
			{
				return _DicCache[FileName];
			}

			return null;
		}

		public static string GetNameFile(string name)
		{
			if (name.StartsWith("=?utf-8?B?"))
			{
				string[] tempo = name.Split(new string[] { "=?utf-8?B?" }, StringSplitOptions.RemoveEmptyEntries);

				string nouv = "";
				foreach (string str in tempo)
				{
					string str2 = str.TrimEnd();
					str2 = str2.Substring(0, str2.Length - 2);
					nouv += Encoding.UTF8.GetString(Convert.FromBase64String(str2));
				}

				name = nouv;
				return name.ToLower();
			}
			return name.ToLower();
		}

		bool calculMailingBox = false;
        string _MailingBox;
		public string MailingBox
		{
			get
			{
				if (!calculMailingBox)
				{
					if (_ConnectURL.Path.IndexOf(":") < 0)
					{
						_MailingBox = _ConnectURL.Path.Trim().Trim(new char[] { '/' }).Trim(new char[] { '\\' });

						if (_MailingBox == "")
						{
							_MailingBox = null;
						}
					}
					calculMailingBox = true;
				}
				return _MailingBox;
			}
		}

		private void RemoveMessage(string FileName)
		{
			if( _ClientIMAP == null)
			{
				return;
			}

			DonneesFile bodyfile = GetFileMessage(FileName, true);

			if( bodyfile != null)
			{
				_ClientIMAP.DeleteMessage(bodyfile.UID, MailingBox);
				bodyfile.Reading = true;
			}
		}

		private Stream OpenFileNonReadMessage(string FileName)
		{
			if (_ClientIMAP == null)
			{
				return null;
			}

			DonneesFile info = GetFileMessage(FileName, false);

			if (info != null)
			{
				try
				{
					DonneesFile bodyfile = null;
					MailMessage message = _ClientIMAP.GetMessage(info.UID, (b) =>
					{
						try
						{
							if (b.Type.ToString().ToLower() == "application")
							{
								string id = b.Id.ToUpper();
								long size = 0;
								try { size = b.Size; } catch { }
								string filename = "";
								try
								{
									if (b.Disposition.Filename != "" && b.Disposition.Filename != null)
									{
										filename = b.Disposition.Filename;
									}

									if (b.Disposition.Type == ContentDispositionType.Attachment)
									{
										return true;
									}
								}
								catch { }
								try
								{
									if (b.Parameters["name"] != "" && b.Parameters["name"] != null)
									{
										filename = b.Parameters["name"];
									}
								}
								catch { }

								if (filename != "")
								{
									bodyfile = new DonneesFile(info.UID, filename, new DateTime(), size, false, filename);
									return true;
								}
							}
						}
						catch
						{
							_ClientIMAP.Dispose();
							_ClientIMAP = null;

							ConnectIMAP();
						}
						return false;
					}
					, true, MailingBox);

					if (bodyfile != null && bodyfile.Name == FileName.ToLower())
					{
						MemoryStream stm = new MemoryStream(Encoding.UTF8.GetBytes(message.Body));
						stm.Seek(0, SeekOrigin.Begin);
						return stm;
					}
					else
					{
						foreach (Attachment file in message.Attachments)
						{
							string nomfile = GetNameFile(file.Name);
							if (nomfile == FileName.ToLower())
							{
								return file.ContentStream;
							}
						}
					}
				}
				catch
				{
					throw;
				}
			}

			return null;
		}

		private long GetNonReadMessageSize(string FileName)
		{
			if (_ClientIMAP == null)
			{
				return 0;
			}

			DonneesFile info = GetFileMessage(FileName, false);

			if (info != null)
			{
				return info.Size;
			}

			return 0;
		}

		private string[] GetListMailboxes()
		{
			if (_ClientIMAP == null)
			{
				return new string[0];
			}
			List<string> boxes = new List<string>();

			foreach (string box in _ClientIMAP.ListMailboxes())
			{
				boxes.Add(box);
			}

			return boxes.ToArray();
		}

		private string[] GetFileNonRead()
		{
			if (_ClientIMAP == null)
			{
				return new string[0];
			}

			List<string> listfiles = new List<string>();
			GetFileMessage("*");

			foreach(DonneesFile file in _DicCache.Values)
			{
				if( !file.Reading)
				{
					listfiles.Add(file.Name);
				}
			}
			return listfiles.ToArray();
		}

		private Dictionary<string, long> GetFileNonReadSize()
		{
			if (_ClientIMAP == null)
			{
				return new Dictionary<string, long>();
			}

			Dictionary<string, long> listSizefiles = new Dictionary<string, long>();

			GetFileMessage("*");

			foreach (DonneesFile file in _DicCache.Values)
			{
				if (!file.Reading )
				{
					if( !listSizefiles.ContainsKey(file.Name))
					{
						listSizefiles.Add(file.Name, file.Size);
					}
				}
			}
			return listSizefiles;
		}

		private InfoFileFTP[] GetFileNonReadInfoFileFTP()
		{
			if (_ClientIMAP == null)
			{
				return new InfoFileFTP[0];
			}

			List<InfoFileFTP> listInfoFileFTP = new List<InfoFileFTP>();

			GetFileMessage("*");

			foreach (DonneesFile file in _DicCache.Values)
			{
				if (!file.Reading)
				{
					listInfoFileFTP.Add(new InfoFileFTP(file.Name, file.Size, (file.Date==null)?DateTime.Now: file.Date.Value));
				}
			}
			return listInfoFileFTP.ToArray();
		}

		private void CreateFileNonReadMessage(string Email, string FileName, Attachment Attachment)
		{
			if (_ClientIMAP == null)
			{
				return;
			}

			MailMessage mes = new MailMessage(Email, Email);
			mes.Attachments.Add(Attachment);
			mes.Subject = FileName;

			_ClientIMAP.StoreMessage(mes, false, MailingBox);
		}

		private Attachment CreateAttachment(Stream Stream, string FileName)
		{
			return new Attachment(Stream, FileName);
		}

		private void ConnectSSH()
		{
			lock (this)
			{
				if (_SftpClient == null)
				{
					Renci.SshNet.ConnectionInfo connect = null;

					if (_ConnectURL.Password != null
						&& _ConnectURL.Password.StartsWith("privkey://"))
					{
						string rs = _ConnectURL.Password.Substring("privkey://".Length);
						string private_key_filename = null;
						string passphrase = null;
						int i1 = rs.IndexOf(':');
						int i2 = rs.LastIndexOf(':');
						if (i1 == i2)
						{
							private_key_filename = rs;
						}
						else
						{
							private_key_filename = rs.Substring(0, i2);
							passphrase = rs.Substring(i2 + 1);
						}

						if (!File.Exists(private_key_filename))
						{
							throw new FileNotFoundException(LoadResources.LoadPack.StringFormat("La clé privée spécifiée {0} n'existe pas", private_key_filename));
						}

						connect = new Renci.SshNet.ConnectionInfo(_ConnectURL.Host, _ConnectURL.Port, _ConnectURL.User, new Renci.SshNet.AuthenticationMethod[]
						{
							new Renci.SshNet.PrivateKeyAuthenticationMethod(_ConnectURL.User, new Renci.SshNet.IPrivateKeySource[]
							{
								new Renci.SshNet.PrivateKeyFile(private_key_filename, passphrase)
							})
						});
					}

					if (connect == null)
					{
						if (_ConnectURL.Port == 0)
						{
							_SftpClient = new Renci.SshNet.SftpClient(_ConnectURL.Host, _ConnectURL.User, _ConnectURL.Password);
						}
						else
						{
							_SftpClient = new Renci.SshNet.SftpClient(_ConnectURL.Host, _ConnectURL.Port, _ConnectURL.User, _ConnectURL.Password);
						}
					}
					else
					{
						_SftpClient = new Renci.SshNet.SftpClient(connect);
					}
				}

				if (!_SftpClient.IsConnected)
				{
					_SftpClient.Connect();
					_SftpClient.BufferSize = 32 * 1024;
				}
			}
		}

		private void PutSSHFile(string LocalFile, string remotePath)
		{
			if (_SftpClient == null)
			{
				return;
			}
			using (Stream input = new FileStream(LocalFile, FileMode.Open))
			{
				_SftpClient.UploadFile(input, remotePath);
			}
		}

		private void GetSSHFile(string remotePath, string LocalFile)
		{
			if (_SftpClient == null)
			{
				return;
			}
			using (Stream output = new FileStream(LocalFile, FileMode.CreateNew))
			{
				_SftpClient.DownloadFile(remotePath, output);
			}
		}

		private void DeleteFileSSH(string remotePath)
		{
			if (_SftpClient == null)
			{
				return;
			}
			_SftpClient.DeleteFile(remotePath);
		}

		private void MakeDirectorySSH(string DirectoryName)
		{
			if (_SftpClient == null)
			{
				return;
			}
			_SftpClient.CreateDirectory(DirectoryName);
		}

		private void MoveFileSSH(string tempFile, string remotePath)
		{
			if (_SftpClient == null)
			{
				return;
			}
			_SftpClient.RenameFile(tempFile, remotePath);
		}

		private long GetFileSizeSSH(string File)
		{
			if (_SftpClient == null)
			{
				return 0;
			}
			return _SftpClient.Get(File).Length;
		}

		private DateTime GetFileLastModifSSH(string File)
		{
			if (_SftpClient == null)
			{
				return DateTime.MinValue;
			}
			return _SftpClient.GetLastWriteTimeUtc(File);
		}

		private string[] GetListFilesSSH(string Path, string Filtre)
		{
			List<string> resultat = new List<string>();

			if (_SftpClient != null)
			{
				foreach (InfoFileFTP f in GetFileListAllSSH(Path, Filtre))
				{
					resultat.Add(f.Name);
				}
			}

			return resultat.ToArray();
		}

		private Dictionary<string, long> GetListFilesSizeSSH(string Path, string Filtre)
		{
			Dictionary<string, long> resultat = new Dictionary<string, long>();

			if (_SftpClient != null)
			{
				foreach (InfoFileFTP f in GetFileListAllSSH(Path, Filtre))
				{
					resultat.Add(f.Name, f.Size);
				}
			}

			return resultat;
		}

		/// <summary>
		///  retourne la liste des fichiers d'un répertoire distant
		/// </summary>
		/// <param name="Path">répertoire à lister. Si vide nom.</param>
		/// <param name="Filtre">filtre sur les noms de fichier. ? ou * utilisable.</param>
		/// <returns>Tableau de InfoFileFTP</returns>
		public InfoFileFTP[] GetFileListAllSSH(string Path, string Filtre = "*")
		{
			List<InfoFileFTP> resultat = new List<InfoFileFTP>();

			if (_SftpClient != null)
			{
				try
				{
					System.Text.RegularExpressions.Regex filtre = new Regex("^" + Filtre.Replace("?", "(.)").Replace("*", "(.*)") + "$");

					foreach (Renci.SshNet.Sftp.ISftpFile detail in _SftpClient.ListDirectory("./" + Path.TrimStart(new char[] { '.', '/' }).TrimEnd(new char[] { '*', '/' })))
					{
						if (!detail.IsDirectory)
						{
							if (filtre.IsMatch(detail.Name))
							{
								InfoFileFTP info = new InfoFileFTP(detail.Name, detail.Length, detail.LastWriteTimeUtc);

								resultat.Add(info);
							}
						}
					}
				}
				catch
				{
				}
			}
			return resultat.ToArray();
		}

		/// <summary>
		///  retourne la liste des répertoires d'un répertoire distant
		/// </summary>
		public string[] ListDirectoriesSSH(string Path)
		{
			List<string> resultat = new List<string>();
			if (_SftpClient != null)
			{
				foreach (Renci.SshNet.Sftp.ISftpFile file in _SftpClient.ListDirectory("./" + Path.TrimStart(new char[] { '.', '/' }).TrimEnd(new char[] { '*', '/' })))
				{
					if (file.IsDirectory && file.Name != "." && file.Name != "..")
					{
						resultat.Add(file.Name);
					}
				}
			}
			return resultat.ToArray();
		}
		#region Propriétés

		private bool _TmpCSV;
		/// <summary>
		/// Tmp des CSV
		/// </summary>
		public bool TmpCSV
		{
			get { return _TmpCSV; }
			set { _TmpCSV = value; }
		}

		/// <summary>
		/// Temporise le fichier côté serveur et le renome pour le mettre à disposition une fois le transfert effectué.
		/// </summary>
		public bool SansBuffer {get; set;} = false;

		public object Tag;
		/// <summary>
		/// Proxy utilisé pour les Webrequest, (Null par défaut)
		/// </summary>
		public WebProxy WebProxy;
		/// <summary>
		/// Nom du groupe pour les FTPWebConnection
		/// </summary>
		private string _ConnectionGroupName;

		/// <summary>
		/// Reprise de transfert ?
		/// </summary>
		public ResumeTransfertCapability ResumePoint;

		private FtpWebRequest _Request;
		private double _DownloadSpeed = 0;
		private TimeSpan _DownloadTime = new TimeSpan();
		/// <summary>
		/// Retourne la vitesse de téléchargement en octets/seconde lors d'une précédente opertion de download.
		/// </summary>
		public double DownloadSpeed
		{
			get { return _DownloadSpeed; }
		}
		/// <summary>
		/// Retourne la durée du précédent téléchargement.
		/// </summary>
		public TimeSpan DownloadTime
		{
			get { return _DownloadTime; }
		}
		private int _Timeout = 60;
		/// <summary>
		/// Timeout des requêtes en secondes
		/// </summary>
		public int TimeOut
		{
			get { return _Timeout; }
			set { _Timeout = value; }
		}

		private VNWURL _ConnectURL = new VNWURL();
		/// <summary>
		/// Retourne ou défini l'URL Host + port du serveur par défaut.
		/// </summary>
		public VNWURL URL
		{
			get
			{
				VNWURL rs = _ConnectURL.Clone();
				rs.Protocol = ProtocoleToLibelle(TypeServer, SSL);
				return rs;
			}
			set
			{
				_ConnectURL = value.Clone();
				bool S = false;
				this.TypeServer = LibelleToProtocole(_ConnectURL.Protocol, ref S);
				SSL = S;

				if (_ConnectURL.Port == 0)
				{
					_ConnectURL.Port = PortDefaut(TypeServer, SSL);
				}
			}
		}

		/// <summary>
		/// Défini le chemin relatif du serveur.
		/// </summary>
		public string RemotePath
		{
			get
			{
				return _ConnectURL.Path;
			}
			set
			{
				string p = value.Replace("\\", "/");
				if (p.Length > 0)
				{
					if (p.EndsWith("/"))
					{
						p = p.Substring(0, p.Length - 1);
					}
				}
				_ConnectURL.Path = p;
			}
		}

		/// <summary>
		/// Retourne ou défini le nom du groupe pour les FTPWebConnection, Null par défaut.
		/// </summary>
		public string ConnectionGroupName
		{
			get
			{
				return _ConnectionGroupName;
			}
			set { _ConnectionGroupName = value; }
		}

		/// <summary>
		/// Retourne ou défini le mode passif du FTP.
		/// </summary>
		public bool Passive
		{
			get { return TypeServer == TypeServeur.FTPPassif; }
		}

		/// <summary>
		/// Retourne ou défini si le protocole utilisé pour communiquer avec le serveur et FTPS (SSl3.5, non supporté par .Net3.5=.)
		/// </summary>
		public bool SSL
		{
			get;set;
		}

		/// <summary>
		/// Retourne ou défini le type de serveur.
		/// </summary>
		public TypeServeur TypeServer
		{
			get;set;
		}

		/// <summary>
		/// Retourne ou défini si l'on doit utiliser le mode binaire.
		/// </summary>
		public bool BinaryMode
		{
			get; set;
		}

		#endregion

		#region Evènemments
		/// <summary>
		/// Evènement se déclenchant lors d'un téléchargement si on passe un PEerOfProcessEvents en parametre du téléchargement.
		/// </summary>
		public event DownloadProgressEventHandler DownloadProgress;
		/// <summary>
		/// Evènement se déclenchant lors d'un téléversement si on passe un PEerOfProcessEvents en parametre du téléversement.
		/// </summary>
		public event UploadProgressEventHandler UploadProgress;
		/// <summary>
		/// Evènement se déclenchant lors d'un téléversement si on passe un PEerOfProcessEvents en parametre du téléversement.
		/// Cette évènement intervient après chaque bloc écrit (environ 4KO)
		/// </summary>
		public event UploadProgressEventHandler UploadPreciseProgress;
		/// <summary>
		/// Evènement se déclenchant pour obtenir le fichier TMP à utiliser lors d'un téléchargement.
		/// </summary>
		public event GetTmpFileEventHandler GetTmpFileEvent;

		private string CreateTmpFile()
		{
			string name = "";
			if (GetTmpFileEvent != null)
			{
				GetTmpFileEventArgs e = new GetTmpFileEventArgs();
				GetTmpFileEvent(this, e);
				name = e.TmpFilename;
			}

			if (name == "")
			{
				name = Path.GetTempFileName();
			}

			return name;
		}


		#region Classes de déclenchement d'évènement

		/// <summary>
		/// Evènement déclenché à chaque bloc téléchargé.
		/// </summary>
		/// <param name="Client">Objet qui lance l'évènement</param>
		/// <param name="Args">Propriétés de l'évènement de téléchargement</param>
		public delegate void DownloadProgressEventHandler(FtpClient Client, DownloadProgressEventArgs Args);

		/// <summary>
		/// Evènement déclenché à chaque bloc téléchargé.
		/// </summary>
		public class DownloadProgressEventArgs
		{
			/// <summary>
			/// Variable publique représentant la progression en pourcentage sur un entier de l'opération de téléchargement
			/// </summary>
			public int PercentProgress;
			/// <summary>
			/// Création d'un message de progression pour le téléchargement.
			/// </summary>
			/// <param name="RemoteFile">Chemin complet du fichier distant</param>
			/// <param name="Progress">Progression en pourcent</param>
			public DownloadProgressEventArgs(string RemoteFile, int Progress)
			{
				this.PercentProgress = Progress;
				RemoteFileName = RemoteFile;
			}
			/// <summary>
			/// Nom du fichier distant traité
			/// </summary>
			public string RemoteFileName = "";
		}

		/// <summary>
		/// Evènement déclenché à chaque bloc téléversé.
		/// </summary>
		/// <param name="Client">Objet qui lance l'évènement</param>
		/// <param name="Args">Propriétés de l'évènement de téléversement</param>
		public delegate void UploadProgressEventHandler(FtpClient Client, UploadProgressEventArgs Args);

		/// <summary>
		/// Evènement déclenché à chaque bloc téléchargé.
		/// </summary>
		public class UploadProgressEventArgs
		{
			/// <summary>
			/// Variable publique représentant la progression en pourcentage sur un entier de l'opération de téléchargement
			/// </summary>
			public int PercentProgress;
			/// <summary>
			/// Création d'un message de progression pour le téléchargement.
			/// </summary>
			public UploadProgressEventArgs(string RemoteFile, int Percent, long TotalFilesSize, long TotalFilesDone, long LastBlockSize)
			{
				if (Percent < 0)
				{
					if (TotalFilesSize == 0)
					{
						this.PercentProgress = 100;
					}
					else
					{
						this.PercentProgress = (int)((TotalFilesDone * 100) / TotalFilesSize);
					}
				}
				else
				{
					this.PercentProgress = Percent;
				}
				this.TotalFilesSize = TotalFilesSize;
				this.TotalFilesDone = TotalFilesDone;
				this.LastBlockSize = LastBlockSize;
				RemoteFileName = RemoteFile;
			}
			/// <summary>
			/// Taille totale à téléverser
			/// </summary>
			public long TotalFilesSize;
			/// <summary>
			/// Taille déjà téléversée
			/// </summary>
			public long TotalFilesDone;
			/// <summary>
			/// Taille du dernier block téléversé
			/// </summary>
			public long LastBlockSize;
			/// <summary>
			/// Nom du fichier distant traité
			/// </summary>
			public string RemoteFileName = "";
		}

		/// <summary>
		/// Evènement déclenché après une commande du client pour obtenir le TMP à utiliser pour un upload.
		/// </summary>
		/// <param name="Source">Objet qui lance l'évènement</param>
		/// <param name="Args">Propriétés de l'évènement de paramétrage du TMP</param>
		public delegate void GetTmpFileEventHandler(object Source, GetTmpFileEventArgs Args);

		/// <summary>
		/// Evènement déclenché après une commande du client pour obtenir le TMP à utiliser pour un upload.
		/// </summary>
		public class GetTmpFileEventArgs
		{
			/// <summary>
			/// Seul parametre de l'évènement, le fichier TMP à utiliser pour l'upload.
			/// </summary>
			public string TmpFilename = "";
		}

		#endregion

		#endregion

		#region Constructeurs
		private FtpClient()
		{
			this.BinaryMode = true;
		}

		/// <summary>
		/// Crée une connection FTP à un serveur (par défaut WUF-FTPD)
		/// </summary>
		/// <param name="WebProxyURL">URL du proxy utilisé pour la connection.</param>
		public FtpClient(VNWURL WebProxyURL) : this()
		{
			if (WebProxyURL != null)
			{
				WebProxy = WebProxyURL.CreateProxyFromURL();
			}
		}

		#endregion

		#region Méthodes ftp

		/// <summary>
		/// Connecte au url de FTP et vérifie qu'un login ftp est bien connecté par la suite.
		/// </summary>
		/// <param name="Source"></param>
		public void Login(ProgressTraitment Source)
		{
			switch (TypeServer)
			{
				case TypeServeur.SFTP:
					ConnectSSH();
					break;
				case TypeServeur.IMAP:
					ConnectIMAP();
					break;
				case TypeServeur.GoogleSheets:
					break;
				default:
					GetResponse(Source, GetUri(), WebRequestMethods.Ftp.PrintWorkingDirectory).Close();
					break;
			}
			Source.CancelCheck();
		}

		/// <summary>
		/// Se déconnecte du serveur FTP. Plus aucune opération ne sera possible sauf si Login() est recalé.
		/// </summary>
		public void Close()
		{
			lock (this)
			{
				if (_SftpClient != null)
				{
					if (_SftpClient.IsConnected)
					{
						_SftpClient.Disconnect();
					}
					_SftpClient.Dispose();
					_SftpClient = null;
				}

				if (_ClientIMAP != null)
				{
					try { _ClientIMAP.Logout(); } catch { }
					_ClientIMAP.Dispose();
					_ClientIMAP = null;
				}
			}
		}

		/// <summary>
		/// Supprime un fichier sur le serveur distant.
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="FTPFileName">Fichier dont on doit supprime le nom.</param>
		public void DeleteRemoteFile(ProgressTraitment Source, string FTPFileName)
		{
			switch (TypeServer)
			{
				case TypeServeur.SFTP:
					ConnectSSH();
					DeleteFileSSH(GetUri() + FTPFileName);
					break;
				case TypeServeur.GoogleSheets:
					break;
				case TypeServeur.IMAP:
					ConnectIMAP();
					RemoveMessage(FTPFileName);
					break;
				default:
					GetResponse(Source, GetUri() + FTPFileName, WebRequestMethods.Ftp.DeleteFile).Close();
					break;
			}
		}

		/// <summary>
		/// Supprime un répertoire sur le serveur distant.
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="FTPFDir">Fichier dont on doit supprime le nom.</param>
		public void DeleteRemoteDir(ProgressTraitment Source, string FTPFDir)
		{
			switch (TypeServer)
			{
				case TypeServeur.SFTP:
					lock (this) {
						ConnectSSH();
						_SftpClient.DeleteDirectory(GetUri() + FTPFDir);
					}
					break;
				case TypeServeur.IMAP:
					lock (this)
					{
						ConnectIMAP();
						DeleteMailbox(FTPFDir);
					}
					break;
				case TypeServeur.GoogleSheets:
					break;
				default:
					GetResponse(Source, GetUri() + FTPFDir, WebRequestMethods.Ftp.RemoveDirectory).Close();
					break;
			}
		}

		/// <summary>
		/// Crée un répertoire sur le serveur distant.
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="DirectoryName">Répertoire dont on doit crée le nom.</param>
		public void MakeDirectory(ProgressTraitment Source, string DirectoryName)
		{
			switch (TypeServer)
			{
				case TypeServeur.SFTP:
					lock (this)
					{
						ConnectSSH();
						MakeDirectorySSH(GetUri() + DirectoryName);
					}
					break;
				case TypeServeur.IMAP:
					lock (this)
					{
						ConnectIMAP();
						CreateMailbox(DirectoryName);
					}
					break;
				case TypeServeur.GoogleSheets:
					break;
				default:
					GetResponse(Source, GetUri() + DirectoryName, WebRequestMethods.Ftp.MakeDirectory).Close();
					break;
			}
		}
		/// <summary>
		/// Upload un fichier local vers le serveur distant.
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="LocalFileName">Fichier local.</param>
		public void Upload(ProgressTraitment Source, string LocalFileName)
		{
			Upload(Source, LocalFileName, Path.GetFileName(LocalFileName));
		}

		/// <summary>
		/// Retourne l'extension temporaire utilisée lors d'un téléversement.
		/// </summary>
		public string GetExtentionTmp()
		{
			string extension = "uploading";
			if (_TmpCSV)
			{
				extension = "tmp";
			}
			if (SansBuffer)
			{
				extension = "";
			}
			return extension;
		}

		public void Upload(ProgressTraitment Source, string LocalFileName, string FTPFileName)
		{
			if (!File.Exists(LocalFileName))
			{
				throw new Exception(LoadResources.LoadPack.StringFormat("Erreur lors de l'envoi du fichier «{0}» : Fichier inexistant.", LocalFileName));
			}
			string tempFTPFileName = FTPFileName + ".uploading";
			if (SansBuffer)
			{
				tempFTPFileName = tempFTPFileName.Replace(".uploading", "");
			}
			else if (_TmpCSV)
			{
				tempFTPFileName = tempFTPFileName.ToLower().Replace("csv.uploading", "tmp").ToUpper();
			}

			long ResumePoint = 0;
			try
			{
				ResumePoint = GetFileSize(Source, tempFTPFileName);
			}
			catch { }

			using (FileStream file = File.OpenRead(LocalFileName))
			{
				long fileSize = file.Length;
				int percent = 0;
				int lastpercent = 0;
				try
				{
					Stream stream = null;
					switch (TypeServer)
					{
						case TypeServeur.SFTP:
							ConnectSSH();
							stream = _SftpClient.OpenWrite(GetUri() + tempFTPFileName);
							stream.Seek(ResumePoint, SeekOrigin.Begin);
							break;
						case TypeServeur.IMAP:
							ConnectIMAP();
							{
								Attachment attach = CreateAttachment(file, FTPFileName);
								CreateFileNonReadMessage("FileBot@" + _ConnectURL.Host, FTPFileName, attach);
							}
							return;
						case TypeServeur.GoogleSheets:
							break;
						default:
							CreateRequest(GetUri() + tempFTPFileName, WebRequestMethods.Ftp.UploadFile, ResumePoint);
							stream = _Request.GetRequestStream();
							break;
					}
					try
					{
						byte[] Buffer = new byte[8192];
						long TotalDone = 0;
						int Taille = 0;

						file.Seek(ResumePoint, SeekOrigin.Begin);
						TotalDone = ResumePoint;
						do
						{
							Source.CancelCheck();
							Taille = file.Read(Buffer, 0, Buffer.Length);
							if (Taille > 0)
							{ // TCP pas supporté par FTP
								stream.Write(Buffer, 0, Taille);
								stream.Flush();
								TotalDone += Taille;
								percent = Convert.ToInt32((TotalDone * 100) / fileSize);
								if (percent != lastpercent)
								{
									lastpercent = percent;
									if (UploadProgress != null)
										UploadProgress.Invoke(this, new UploadProgressEventArgs(FTPFileName, percent, fileSize, TotalDone, Taille));
								}
								if (UploadPreciseProgress != null)
									UploadPreciseProgress.Invoke(this, new UploadProgressEventArgs(FTPFileName, -1, fileSize, TotalDone, Taille));
							}
						} while (Taille > 0);

					}
					finally
					{
						if (stream != null)
						{
							stream.Close();
						}
					}

					if (!SansBuffer)
					{
						switch (TypeServer)
						{
							case TypeServeur.IMAP:
								break;
							case TypeServeur.GoogleSheets:
								break;
							case TypeServeur.SFTP:
								try
								{
									MoveFileSSH(GetUri() + tempFTPFileName, GetUri() + FTPFileName);
								}
								catch (Exception e)
								{
									throw e;
								}
								break;
							default:
								_Request.GetResponse().Close();

								try
								{
									CreateRequest(GetUri() + tempFTPFileName, WebRequestMethods.Ftp.Rename, 0);
									_Request.RenameTo = FTPFileName;
									_Request.GetResponse().Close();
								}
								catch (Exception e)
								{
									throw e;
								}
								break;
						}
					}
				}
				finally
				{
					UploadProgress?.Invoke(this, new UploadProgressEventArgs(FTPFileName, 100, fileSize, fileSize, 0));
					UploadPreciseProgress?.Invoke(this, new UploadProgressEventArgs(FTPFileName, 100, fileSize, fileSize, 0));
				}
			}
		}

		public void UploadFolder(ProgressTraitment Source, string LocalFolderPath)
		{
			if (!Directory.Exists(LocalFolderPath))
			{
				throw new Exception(LoadResources.LoadPack.StringFormat("Erreur lors de l'envoi du répertoire «{0}» : Répertoire inexistant.", LocalFolderPath));
			}
			string[] Files = Directory.GetFiles(LocalFolderPath);
			if (Files.Length == 0)
			{
				throw new Exception(LoadResources.LoadPack.StringFormat("Erreur lors de l'envoi du répertoire «{0}» : Le répertoire est vide.", LocalFolderPath));
			}


			long totalsize = 0;

			foreach (string fichier in Files)
			{
				FileInfo info = new FileInfo(fichier);
				totalsize += info.Length;
			}
			long totalDone = 0;
			int percent = 0;
			int lastpercent = 0;

			string FTPFileName = Path.GetFileName(LocalFolderPath);

			MakeDirectory(Source, FTPFileName);
			RemotePath = (RemotePath.Trim('/') == "" ? "" : RemotePath.Trim('/') + "/") + FTPFileName;
			Dictionary<string, long> ResumePoint = GetFilesWithSize(Source);

			foreach (string fichier in Files)
			{
				string tempFTPFileName = Path.GetFileName(fichier) + ".uploading";
				if (SansBuffer)
				{
					tempFTPFileName = tempFTPFileName.ToLower().Replace(".uploading", "").ToUpper();
				}
				else if (_TmpCSV)
				{
					tempFTPFileName = tempFTPFileName.ToLower().Replace("csv.uploading", "tmp").ToUpper();
				}

				long Res = 0;

				if (ResumePoint.ContainsKey(Path.GetFileName(fichier)))
				{
					continue;
				}

				if (ResumePoint.ContainsKey(tempFTPFileName))
				{
					Res = ResumePoint[tempFTPFileName];
				}

				using (FileStream file = File.OpenRead(fichier))
				{
					try
					{
						Stream stream = null;
						switch (TypeServer)
						{
							case TypeServeur.SFTP:
								ConnectSSH();
								stream = _SftpClient.OpenWrite(GetUri() + tempFTPFileName);
								stream.Seek(Res, SeekOrigin.Begin);
								break;
							case TypeServeur.IMAP:
								ConnectIMAP();
								{
									Attachment attach = CreateAttachment(file, Path.GetFileName(fichier));
									CreateFileNonReadMessage("FileBot@" + _ConnectURL.Host, Path.GetFileName(fichier), attach);
								}
								continue;
							case TypeServeur.GoogleSheets:
								break;
							default:
								CreateRequest(GetUri() + tempFTPFileName, WebRequestMethods.Ftp.UploadFile, Res);
								stream = _Request.GetRequestStream();
								break;
						}
						try
						{
							byte[] Buffer = new byte[8192];
							int Taille = 0;

							file.Seek(Res, SeekOrigin.Begin);

							totalDone += Res;

							do
							{
								Source.CancelCheck();
								Taille = file.Read(Buffer, 0, Buffer.Length);
								if (Taille > 0)
								{ // TCP pas supporté par FTP
									stream.Write(Buffer, 0, Taille);
									stream.Flush();

									totalDone += Taille;
									percent = Convert.ToInt32((totalDone * 100) / totalsize);
									if (percent != lastpercent)
									{
										lastpercent = percent;
										if (UploadProgress != null)
											UploadProgress.Invoke(this, new UploadProgressEventArgs(tempFTPFileName, percent, totalsize, totalDone, Taille));
									}
									if (UploadPreciseProgress != null)
										UploadPreciseProgress.Invoke(this, new UploadProgressEventArgs(tempFTPFileName, -1, totalsize, totalDone, Taille));
								}

							} while (Taille > 0);

						}
						finally
						{
							if (stream != null)
							{
								stream.Close();
							}
						}

						if (!SansBuffer)
						{
							switch (TypeServer)
							{
								case TypeServeur.IMAP:
									break;
								case TypeServeur.GoogleSheets:
									break;
								case TypeServeur.SFTP:
									try
									{
										MoveFileSSH(GetUri() + tempFTPFileName, GetUri() + Path.GetFileName(fichier));
									}
									catch (Exception e)
									{
										throw e;
									}
									break;
								default:
									_Request.GetResponse().Close();

									try
									{
										CreateRequest(GetUri() + tempFTPFileName, WebRequestMethods.Ftp.Rename, 0);
										_Request.RenameTo = Path.GetFileName(fichier);
										_Request.GetResponse().Close();
									}
									catch (Exception e)
									{
										throw e;
									}
									break;
							}
						}
					}
					finally
					{
						UploadProgress?.Invoke(this, new UploadProgressEventArgs(tempFTPFileName, 100, totalsize, totalsize, 0));
						UploadPreciseProgress?.Invoke(this, new UploadProgressEventArgs(tempFTPFileName, 100, totalsize, totalsize, 0));
					}
				}
			}
		}
		/// <summary>
		/// Upload un stream de données vers le serveur distant.
		/// NOTE : la reprise de transfert ici à l'envers de l'upload normal (donc FTPFileName devient l'EE du fichier donnée.
		/// </summary>
		/// <param name="Source">PEerOfProcessEvents de sources des évènements</param>
		/// <param name="Data">Stream source à téléverser</param>
		/// <param name="FTPFileName">Nom du fichier à designer</param>
		public void Upload(ProgressTraitment Source, Stream Data, string FTPFileName)
		{
			int percent = 0;
			int lastpercent = -1;

			long Taille = Data.Length;

			try
			{
				Stream stream = null;
				// ouvrir le nouveau fichier et finir l'ancien, lever les exceptions.
				switch (TypeServer)
				{
					case TypeServeur.SFTP:
						ConnectSSH();
						stream = _SftpClient.Create(GetUri() + FTPFileName);
						break;
					case TypeServeur.IMAP:
						ConnectIMAP();
						{
							Attachment attach = CreateAttachment(Data, FTPFileName);
							CreateFileNonReadMessage("FileBot@" + _ConnectURL.Host, FTPFileName, attach);
						}
						return;
					case TypeServeur.GoogleSheets:
						break;
					default:
						CreateRequest(GetUri() + FTPFileName, WebRequestMethods.Ftp.UploadFile, 0);    // TCP pas supporté par FTP
						    stream = _Request.GetRequestStream();
						break;
				}
				try
				{
					byte[] Buffer = new byte[8192];

					long DataDone = 0;
					int Size = 0;
					do
					{
						Source.CancelCheck();
						Size = Data.Read(Buffer, 0, Buffer.Length);
						if (Size > 0)
						{
							stream.Write(Buffer, 0, Size);
							stream.Flush();
							DataDone += Size;
							percent = Convert.ToInt32((DataDone * 100) / Taille);
							if (percent != lastpercent)
							{
								lastpercent = percent;
								if (UploadProgress != null)
									UploadProgress.Invoke(this, new UploadProgressEventArgs(FTPFileName, percent, (long)Taille, (long)DataDone, Size));
							}
							if (UploadPreciseProgress != null)
								UploadPreciseProgress.Invoke(this, new UploadProgressEventArgs(FTPFileName, -1, (long)Taille, (long)DataDone, Size));
						}
					} while (Size > 0);
				}
				finally
				{
					if (stream != null)
					{
						stream.Close();
					}
				}

				switch (TypeServer)
				{
					case TypeServeur.SFTP:
						break;
					case TypeServeur.IMAP:
						break;
					case TypeServeur.GoogleSheets:
						break;
					default:
						_Request.GetResponse().Close();
						break;
				}
			}
			finally
			{
				UploadProgress?.Invoke(this, new UploadProgressEventArgs(FTPFileName, 100, (long)Taille, (long)Taille, 0));
				UploadPreciseProgress?.Invoke(this, new UploadProgressEventArgs(FTPFileName, 100, (long)Taille, (long)Taille, 0));
			}
		}

		/// <summary>
		/// Retourne la taille d'un fichier distant en octets.
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="RemoteFilename">Fichier.</param>
		/// <returns>Taille en octets.</returns>
		public long GetFileSize(ProgressTraitment Source, string RemoteFilename)
		{
			switch (TypeServer)
			{
				case TypeServeur.GoogleSheets:
					{
						GoogleDrive drive = new GoogleDrive(GetUri());
						var dic = drive.GetSizeFiles(URL.Path, "sheet").GetAwaiter().GetResult();
						if (dic.ContainsKey(RemoteFilename))
						{
							return dic[RemoteFilename];
						}
						throw new Exception(LoadResources.LoadPack.StringFormat("Le fichier «{0}» est introuvable sur le serveur Google Drive.", RemoteFilename));
					}
				case TypeServeur.SFTP:
					ConnectSSH();
					return GetFileSizeSSH(GetUri() + RemoteFilename);
				case TypeServeur.IMAP:
					ConnectIMAP();
					return GetNonReadMessageSize(RemoteFilename);
				default:
					FtpWebResponse resp = GetResponse(Source, GetUri() + RemoteFilename, WebRequestMethods.Ftp.GetFileSize);
					long size = resp.ContentLength;
					try { resp.Close(); } catch { }
					return size;
			}
		}

		/// <summary>
		/// Download un fichier distant (avec possibilité de Resume sur PEerOfProcessEvents et Fichier TMP.
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="FTPFileName">Fichier distant.</param>
		/// <param name="LocalFileName">Fichier de destination.</param>
		public void Download(ProgressTraitment Source, string FTPFileName, string LocalFileName)
		{
			TALDABEXChrono chrSpeed = new TALDABEXChrono();
			long fileSize = GetFileSize(Source, FTPFileName);
			int i = 0;
			int last = -1;
			chrSpeed.Start();
			string temp = "";
			FileStream dest = null;
			long ResumeOffset = 0;
			if (ResumePoint != null)
			{
				temp = ResumePoint.GetCurrentJob(FTPFileName);
				if (temp != "")
				{ // nous avons repris un précédent transfert
					dest = File.Open(temp, FileMode.Append);
					ResumeOffset = dest.Length;
					Source.Logs.Debug("Reprise du téléchargement, {0:p0} déjà fait !", (double)ResumeOffset / (double)fileSize);
				}
			}
			else
			{
				temp = CreateTmpFile();
				dest = new FileStream(temp, FileMode.Create);
			}
			if (dest == null)
			{ // nouveau fichier téléchargé et nouveau fichier de Resume.
				temp = CreateTmpFile();
				dest = File.Open(temp, FileMode.Create);
				ResumeOffset = 0;
				if (ResumePoint != null)
				{
					ResumePoint.RegisterJob(FTPFileName, temp);
				}

			}
			try
			{
				if (TypeServer == TypeServeur.GoogleSheets)
				{
					if(dest != null)
					{
						dest.Close();
                    }
					GoogleDrive drive = new GoogleDrive(GetUri());
					drive.Download(URL.Path, "sheet", FTPFileName, "", temp).GetAwaiter().GetResult();
				}
				else
				{
					long totalDone = ResumeOffset;
					int essais = 0;
					int maxessais = 5;
					while (essais < maxessais)
					{
						try
						{
							FtpWebResponse resp = null;
							try
							{
								Stream rs = null;

								switch (TypeServer)
								{
									case TypeServeur.SFTP:
										ConnectSSH();
										rs = _SftpClient.OpenRead(GetUri() + FTPFileName);
										rs.Seek(totalDone, SeekOrigin.Begin);
										break;
									case TypeServeur.IMAP:
										ConnectIMAP();
										rs = OpenFileNonReadMessage(FTPFileName);
										if (rs == null)
										{
											return;
										}
										break;
									case TypeServeur.GoogleSheets:
										break;
									default:
										resp = GetResponse(Source, GetUri() + FTPFileName, WebRequestMethods.Ftp.DownloadFile, totalDone);
										rs = resp.GetResponseStream();
										break;
								}
								try
								{
									rs.ReadTimeout = _Timeout * 1000;
								}
								catch { }
								try
								{
									try
									{
										byte[] buffer = new byte[16384];
										int size = 0;

										do
										{
											size = rs.Read(buffer, 0, buffer.Length);
											if (size > 0)
											{
												dest.Write(buffer, 0, size);
												essais = 0;
												totalDone += size;
												i = Convert.ToInt32((totalDone * 100) / fileSize);
												if (i != last)
												{
													last = i;
													if (DownloadProgress != null)
													{
														DownloadProgress.Invoke(this, new DownloadProgressEventArgs(FTPFileName, i));
													}
												}
											}
										} while (size > 0);
										dest.Close();
										dest = null;
										break;
									}
									finally
									{
										if (DownloadProgress != null)
										{
											DownloadProgress.Invoke(this, new DownloadProgressEventArgs(FTPFileName, 100));//Pour remettre à 0
										}
									}
								}
								finally
								{
									try
									{
										rs.Close();
									}
									catch
									{ }
								}
							}
							finally
							{
								try
								{
									resp?.Close();
								}
								catch
								{ }
							}
						}
						catch (Exception ex)
						{
							essais++;
							// ReSSayer
							if (essais < maxessais)
							{
								Source.Logs.Warning(ex, "Erreur durant le transfert FTP, tentative de reprise dans quelques secondes...");
								Source.CancelableSleep(1000);
							}
							else
							{
								throw ex;
							}
						}
					}
				}
				if (File.Exists(LocalFileName))
				{
					File.Delete(LocalFileName);
				}
				File.Move(temp, LocalFileName);
				temp = "";
				if (ResumePoint != null)
				{
					ResumePoint.UnregisterJob(FTPFileName);
				}
			}
			finally
			{
				if (dest != null)
				{
					dest.Close();
				}

				if (ResumePoint == null && temp != "")
				{
					try { File.Delete(temp); } catch { }
				}

				chrSpeed.Stop();

				_DownloadTime = chrSpeed.ElapsedTime;
				_DownloadSpeed = fileSize / chrSpeed.ElapsedTime.TotalSeconds;
			}
		}

		/// <summary>
		/// Retourne la liste des fichiers répondant à un filtre (ex : *.csv, p???.dat) 
		/// </summary>
		/// <param name="Source"></param>
		/// <param name="filter">Filtre</param>
		/// <returns>Tableau de String</returns>
		public string[] GetFileList(ProgressTraitment Source, string filter)
		{
			string[] values = null;
			switch (TypeServer)
			{
				case TypeServeur.GoogleSheets:
					{
						GoogleDrive drive = new GoogleDrive(GetUri());
						return drive.GetFiles(URL.Path, "sheet", filter).GetAwaiter().GetResult();
					}
				case TypeServeur.SFTP:
					ConnectSSH();
					return GetListFilesSSH(GetUri(), filter);
				case TypeServeur.IMAP:
					ConnectIMAP();
					values = GetFileNonRead();
					break;
				default:
					values = GetFileList(Source);
					break;
			}
			List<string> resultat = new List<string>();

			if (values != null)
			{
				Regex reg = GetRegex(filter);
				foreach (string file in values)
				{
					if (reg.IsMatch(file.ToLower()))
					{
						resultat.Add(file);
					}
				}
			}
			return resultat.ToArray();
		}
		/// <summary>
		/// Retourne la liste des fichiers avec taille.
		/// </summary>
		/// <param name="Source"></param>
		/// <returns>Tableau de String</returns>
		public Dictionary<string, long> GetFilesWithSize(ProgressTraitment Source)
		{
			Dictionary<string, long> resultat = null;
			switch (TypeServer)
			{
				case TypeServeur.GoogleSheets:
					{
						GoogleDrive drive = new GoogleDrive(GetUri());
						var resboucle = drive.GetSizeFiles(URL.Path, "sheet").GetAwaiter().GetResult(); ;
						return resboucle;
					}
				case TypeServeur.SFTP:
					ConnectSSH();
					return GetListFilesSizeSSH(GetUri(), "*");
				case TypeServeur.IMAP:
					ConnectIMAP();
					return GetFileNonReadSize();
				default:
					resultat = new Dictionary<string, long>();
					FtpWebResponse response = GetResponse(Source, GetUri(), WebRequestMethods.Ftp.ListDirectoryDetails);
					StreamReader reader = new StreamReader(response.GetResponseStream());
					try
					{
						string line;
						do
						{
							line = reader.ReadLine();
							if (line != null)
							{
								string[] tmp = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
								if (!line.StartsWith("d"))
								{
									resultat.Add(tmp[tmp.Length - 1], long.Parse(tmp[4]));
								}
							}
						}
						while (line != null);
					}
					finally
					{
						response.Close();
						reader.Close();
					}
					break;
			}
			return resultat;
		}

		Regex GetRegex(string filter)
		{
			return new Regex("^" + filter.ToLower().Replace("?", "(.)").Replace("*", "(.*)") + "$");
		}
		/// <summary>
		/// Retourne la liste des fichiers d'une répertoire avec informations annexes.
		/// </summary>
		/// <param name="Source"></param>
		/// <returns>Tableau d'InfoFileFTP</returns>
		public InfoFileFTP[] GetFileListAll(ProgressTraitment Source)
		{
			switch (TypeServer)
			{
				case TypeServeur.GoogleSheets:
					{
						GoogleDrive drive = new GoogleDrive(GetUri());
						return drive.GetFilesFtp(URL.Path, "sheet").GetAwaiter().GetResult();
					}
				case TypeServeur.SFTP:
					ConnectSSH();
					return GetFileListAllSSH(GetUri());
				case TypeServeur.IMAP:
					ConnectIMAP();
					return GetFileNonReadInfoFileFTP();
				default:
					List<InfoFileFTP> AllFiles = new List<InfoFileFTP>();

					FtpWebResponse response = GetResponse(Source, GetUri(), WebRequestMethods.Ftp.ListDirectoryDetails);

					StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default);

					string[] Liste = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

					AllFiles = new List<InfoFileFTP>();

					/* exemple de résultat donné par certains serveur (rex 1&2) à ceux standard (rex 3)
					 * -r--r--r--   1 root     other          62 Oct 29 16:45 tralala.txt
					 * -rw-r--r--   1 FTP      FTP-GROUP        14937 Dec 06 13:37 test.csv
					 * -rw-r--r--   1 FTP      FTP-GROUP        18340 Dec 06 13:38 test.js
					 */
					string space = @"([ ]+)";
					string otherrights = @"([^ ]+)";
					string nummeri = @"([^ ]+)";
					string cat1 = @"([^ ]+)";
					string cat2 = @"([^ ]+)";
					string nombrekoblock = @"(?<size>[0-9]+)";
					string datta = @"(?<date>" + cat1 + space + cat1 + space + cat1 + ")";

					Regex regFileDetail = new Regex("^" + otherrights + space + nummeri + space + cat1 + space + cat2 + space + nombrekoblock + space + datta + space + "(?<filename>.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

					foreach (string line in Liste)
					{
						Source.CancelCheck();
						if (!line.StartsWith("d"))
						{
							bool trouve = false;
							foreach (Match mFileDetail in regFileDetail.Matches(line))
							{
								trouve = true;
								InfoFileFTP Info = new InfoFileFTP(mFileDetail.Groups["filename"].Value, mFileDetail.Groups["size"].Value, mFileDetail.Groups["date"].Value);
								AllFiles.Add(Info);
							}
							if (!trouve)
							{
								throw new Exception(LoadResources.LoadPack.StringFormat("Le serveur a répondu de manière inattendue: {0}", line));
							}
						}
					}
					response.Close();
					return AllFiles.ToArray();
			}
		}

		/// <summary>
		/// Retourne la liste des fichiers d'une répertoire.
		/// </summary>
		/// <param name="Source"></param>
		/// <returns>Tableau de String</returns>
		public string[] GetFileList(ProgressTraitment Source)
		{
			switch (TypeServer)
			{
				case TypeServeur.GoogleSheets:
					{
						GoogleDrive drive = new GoogleDrive(GetUri());
						return drive.GetFiles(URL.Path, "sheet", "*").GetAwaiter().GetResult();
					}
				case TypeServeur.SFTP:
					ConnectSSH();
					return GetListFilesSSH(GetUri(), "*");
				case TypeServeur.IMAP:
					ConnectIMAP();
					return GetFileNonRead();
				default:
                    FtpWebResponse response = GetResponse(Source, GetUri(), WebRequestMethods.Ftp.ListDirectoryDetails);

                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default);

                    string[] Liste = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    List<string> AllFiles = new List<string>();

                    /* exemple de résultat donné par certains serveur (rex 1&2) à ceux standard (rex 3)
                     * -r--r--r--   1 root     other          62 Oct 29 16:45 tralala.txt
                     * -rw-r--r--   1 FTP      FTP-GROUP        14937 Dec 06 13:37 test.csv
                     * -rw-r--r--   1 FTP      FTP-GROUP        18340 Dec 06 13:38 test.js
                     */
                    string space = @"([ ]+)";
                    string otherrights = @"([^ ]+)";
                    string nummeri = @"([^ ]+)";
                    string cat1 = @"([^ ]+)";
                    string cat2 = @"([^ ]+)";
                    string nombrekoblock = @"(?<size>[0-9]+)";
                    string datta = @"(?<date>" + cat1 + space + cat1 + space + cat1 + ")";

                    Regex regFileDetail = new Regex("^" + otherrights + space + nummeri + space + cat1 + space + cat2 + space + nombrekoblock + space + datta + space + "(?<filename>.*)$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

                    foreach (string line in Liste)
                    {
                        Source.CancelCheck();
                        if (!line.StartsWith("d"))
                        {
                            bool trouve = false;
                            foreach (Match mFileDetail in regFileDetail.Matches(line))
                            {
                                trouve = true;
                                AllFiles.Add(mFileDetail.Groups["filename"].Value);
                            }
                            if (!trouve)
                            {
                                throw new Exception( LoadResources.LoadPack.StringFormat("Le serveur a répondu de manière inattendue: {0}", line) );
                            }
                        }
                    }
                    response.Close();
                    return AllFiles.ToArray();
			}
		}

		/// <summary>
		/// Retourne la liste des répertoire d'un répertoire courant.
		/// </summary>
		/// <param name="Source"></param>
		/// <returns>Tableau de String</returns>
		public string[] ListDirectories(ProgressTraitment Source)
		{
			switch (TypeServer)
			{
				case TypeServeur.GoogleSheets:
					{
						GoogleDrive drive = new GoogleDrive(GetUri());
						return drive.GetFiles(URL.Path, "folder", "*").GetAwaiter().GetResult();
					}
				case TypeServeur.SFTP:
					ConnectSSH();
					return ListDirectoriesSSH(GetUri() + "*");
				case TypeServeur.IMAP:
					ConnectIMAP();
					return GetListMailboxes();
				default:
                    FtpWebResponse response = GetResponse(Source, GetUri(), WebRequestMethods.Ftp.ListDirectoryDetails);

                    StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default);

                    string[] Liste = reader.ReadToEnd().Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

                    List<string> DIRList = new List<string>();

                    foreach (string detail in Liste)
                    {
                        Source.CancelCheck();
                        if (detail.StartsWith("d"))
                        {
                            DIRList.Add(detail.Substring(detail.LastIndexOf(" ") + 1));
                        }
                    }
                    response.Close();
                    return DIRList.ToArray();
			}
		}

		/// <summary>
		/// Renomme un fichier du serveur distant.
		/// </summary>
		/// <param name="SourceFile">Fichier source dans le répertoire courant du serveur distant.</param>
		/// <param name="DestinationFile">Fichier de destination dans le répertoire courant du serveur distant.</param>
		public void MoveFile(string SourceFile, string DestinationFile)
		{
			switch (TypeServer)
			{
				case TypeServeur.SFTP:
					MoveFileSSH(SourceFile, DestinationFile);
					break;
				case TypeServeur.IMAP:
					break;
				case TypeServeur.GoogleSheets:
					break;
				default:
					string temp = _ConnectURL.Protocol.TrimStart(new char[] { 'p' }).TrimEnd(new char[] { 's' }) + "://" + _ConnectURL.Host + ":" + _ConnectURL.Port.ToString() + "/" + SourceFile;
					CreateRequest(temp, WebRequestMethods.Ftp.Rename, 0);
					_Request.RenameTo = DestinationFile;
					_Request.GetResponse().Close();
					break;
			}
		}

		FtpWebResponse GetResponse(ProgressTraitment Source, string Uri, string method)
		{
			return GetResponse(Source, Uri, method, 0);
		}
		FtpWebResponse GetResponse(ProgressTraitment Source, string Uri, string method, long Resume)
		{
			CreateRequest(Uri, method, Resume);
			ProgressTraitment.CancellingHandler abort = (args) => _Request.Abort();
			Source.Canceling += abort;

			try
			{
				FtpWebResponse resp = (FtpWebResponse)_Request.GetResponse();
				Source.Canceling -= abort;
				try
				{
					Source.CancelCheck();
				}
				catch (Exception e)
				{
					resp.Close();
					throw e;
				}

				return resp;
			}
			catch (WebException we)
			{
				if (we.Response is FtpWebResponse)
				{
					FtpWebResponse resp = (FtpWebResponse)we.Response;

					if (resp.StatusCode == FtpStatusCode.NotLoggedIn)
					{
						if (resp.StatusDescription.ToLower().Contains("maximum") || resp.StatusDescription.ToLower().Contains("full"))
						{
							throw new ServiceFullException();
						}
					}
				}
				throw we;
			}
		}

		/// <summary>
		/// Une exception qui est levé si le serveur FTP est complet.
		/// </summary>
		public class ServiceFullException : Exception
		{
			/// <summary>
			/// Constructeur d'exception FTPServiceFull.
			/// </summary>
			public ServiceFullException() : base(LoadResources.LoadPack.Translate("Service FTP distant complet, connexion refusée !"))
			{ }
		}

		private void CreateRequest(string Uri, string method, long Resume)
		{
			_Request = (FtpWebRequest)WebRequest.Create(Uri);
			try
			{
				_Request.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);// no cache pour les fichiers de temp.
			}
			catch
			{
				// .Net 3.5 sous linux plante sur tous les ftp car pas implémenté.
			}
			if (Resume > 0)
			{
				_Request.ContentOffset = Resume;
			}
			if (WebProxy != null)
			{
				_Request.Proxy = WebProxy;
			}

			_Request.Timeout = _Timeout * 1000;
			_Request.ReadWriteTimeout = _Timeout * 1000;
			_Request.UsePassive = Passive;
			_Request.EnableSsl = SSL;
			_Request.UseBinary = BinaryMode;
			_Request.KeepAlive = false;
			_Request.Credentials = new NetworkCredential(_ConnectURL.User, _ConnectURL.Password);
			_Request.Method = method;
		}

		private string GetUri()
		{
			switch (TypeServer)
			{
				case TypeServeur.GoogleSheets:
					return _ConnectURL.User;
				case TypeServeur.SFTP:
					if (_ConnectURL.Path.Trim(new char[] { '/' }).Length > 0)
					{
						return _ConnectURL.Path.Trim(new char[] { '/' }) + "/";
					}
					else
					{
						return "";
					}
				case TypeServeur.IMAP:
					return "";
				default:
					if ((_ConnectURL.Path == "") ||
						(_ConnectURL.Path == System.IO.Path.AltDirectorySeparatorChar.ToString()) ||
						(_ConnectURL.Path == System.IO.Path.DirectorySeparatorChar.ToString()))
					{
						return _ConnectURL.Protocol.TrimStart(new char[] { 'p' }).TrimEnd(new char[] { 's' }) + "://" + _ConnectURL.Host + ":" + _ConnectURL.Port.ToString() + "/";
					}
					else
					{
						if (_ConnectURL.Path.EndsWith("/"))
						{
							return _ConnectURL.Protocol.TrimStart(new char[] { 'p' }).TrimEnd(new char[] { 's' }) + "://" + _ConnectURL.Host + ":" + _ConnectURL.Port.ToString() + "/" + _ConnectURL.Path;
						}
						else
						{
							return _ConnectURL.Protocol.TrimStart(new char[] { 'p' }).TrimEnd(new char[] { 's' }) + "://" + _ConnectURL.Host + ":" + _ConnectURL.Port.ToString() + "/" + _ConnectURL.Path + "/";
						}
					}
			}
		}

		private byte[] ReadFully(ProgressTraitment Source, Stream stream, int initialLength)
		{
			// If we've been passed an unhelpful initial length, just
			// use 32K.
			if (initialLength < 1)
			{
				initialLength = 32768;
			}

			byte[] buffer = new byte[initialLength];
			int read = 0;

			int chunk;
			while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
			{
				Source.CancelCheck();
				read += chunk;

				// If we've reached the end of our buffer, check to see if there's
				// any more information
				if (read == buffer.Length)
				{
					int nextByte = stream.ReadByte();

					// End of stream? If so, we're done
					if (nextByte == -1)
					{
						return buffer;
					}

					// Nope. Resize the buffer, put in the byte we've just
					// read, and continue
					byte[] newBuffer = new byte[buffer.Length * 2];
					Array.Copy(buffer, newBuffer, buffer.Length);
					newBuffer[read] = (byte)nextByte;
					buffer = newBuffer;
					read++;
				}
			}
			// Buffer is now too big. Shrink it.
			byte[] ret = new byte[read];
			Array.Copy(buffer, ret, read);
			return ret;
		}
		#endregion
		/// <summary>
		/// Type de FTP
		/// </summary>
		public enum TypeServeur : int
		{
			/// <summary>
			/// Mode Standard Windows NT, port FTP par defaut
			/// </summary>
			[Description("FTP Passif")]
			FTPPassif,
			/// <summary>
			/// Mode Standard d'autres systèmes comme linux.
			/// </summary>
			[Description("FTP Actif")]
			FTPActif,
			/// <summary>
			/// SSH
			/// </summary>
			[Description("SFTP")]
			SFTP,
			/// <summary>
			/// IMAP
			/// </summary>
			[Description("IMAP")]
			IMAP,
			/// <summary>
			/// Google sheets
			/// </summary>
			[Description("Google sheets")]
			GoogleSheets,
		}

		/// <summary>
		/// Informations sur les fichiers distant (pas de mode MLSD pour lister)
		/// </summary>
		public class InfoFileFTP
		{
			/// <summary>
			/// Nom du fichier
			/// </summary>
			public readonly string Name;

			/// <summary>
			/// Taille du fichier
			/// </summary>
			public readonly long Size;

			/// <summary>
			/// Date au format UTC
			/// </summary>
			public readonly DateTime Date;

			/// <summary>
			/// Constructeur d'info file
			/// </summary>
			public InfoFileFTP(string Name, long Size, DateTime Date)
			{
				this.Name = Name;
				this.Size = Size;
				this.Date = Date;
			}

			/// <summary>
			/// Constructeur d'info file
			/// </summary>
			public InfoFileFTP(string Name, string Size, string Date)
			{
				this.Name = Name;
				this.Size = Convert.ToInt64(Size);
				try
				{
					if (Date.Contains(":"))
					{
						this.Date = DateTime.Parse(Date.Substring(0, Date.Length - 5) + DateTime.Now.Year.ToString() + " " + Date.Substring(Date.Length - 5, 5), CultureInfo.InvariantCulture);

						if (this.Date > DateTime.Now)
						{
							this.Date = this.Date.AddYears(-1);
						}
					}
					else
					{
						this.Date = DateTime.Parse(Date, CultureInfo.InvariantCulture);
					}
				}
				catch { }
			}
		}
	}
}
