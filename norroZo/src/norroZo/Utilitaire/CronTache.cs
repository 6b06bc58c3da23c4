/*
 * Defines a scheduled task whose timing comes from a six-column plan (minutes, hours, day of
 * month, month, year, day of week) and whose work is done by a plugin subclass created from a
 * stored crontab definition. The nested Plan parses the text form, tests a moment against it and
 * searches forward for the next matching minute, and the task keeps NextExecution current through
 * it. Run executes the subclass in a child context with progress, log and error capture, then
 * writes last and next execution times back through replication instructions and mails an optional
 * report. Helpers ship result files by file move, FTP-family transfer, e-mail or internal message,
 * build save and delete instructions, and read or write reference dates in internaldatas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using logger;

using norroZo.IMail;
using PlugIns;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionBase.Utilitaire.IMessage;
using RepGestionSQL.AutoSql;
using RepGestionSQL.BDDDefinition.Tables;

using LoadResources;

using TemplateObjet;
using TemplateObjet.API;

using RepClient;

using RepCommon;

using RepMetier;

using NetworkLayer.Utilitaires;

namespace norroZo.Utilitaire
{
	public class CronTache
	{
		/// <summary>
		/// Kept as text; CreateFromDefinition fills it from the definition and InstructionSave
		/// writes it to no_rep_replicateur.
		/// </summary>
		public string NoReplicateur;
		
		public string Libelle { get; set; } = "";
		
		/// <summary>
		/// Stamped with the start time of each Run when the task has a number; CreateFromDefinition
		/// uses it as the origin for the first NextExecution.
		/// </summary>
		public DateTime LastExecution;
		/// <summary>
		/// Raw value behind LastExecutionWithoutError; set directly by CreateFromDefinition so that
		/// loading does not raise _MoveDate.
		/// </summary>
		internal DateTime _LastExecutionWithoutError = DateTime.MinValue;
		/// <summary>
		/// Raw value behind LastExecutionWithoutErrorBase; loaded from the same column as
		/// _LastExecutionWithoutError.
		/// </summary>
		internal DateTime _LastExecutionWithoutErrorBase = DateTime.MinValue;

		/// <summary>
		/// Subclasses may override; the base value is 1.
		/// </summary>
		public virtual int RunLimit { get { return 1; } }

		/// <summary>
		/// Copied onto the FtpClient in _SendFTP.
		/// </summary>
		private bool _TmpCSV = false;
		
		private string _PluginEntryName;
		/// <summary>
		/// Cache filled lazily by PluginInfos; reset to null whenever PluginEntryName is assigned
		/// so the next read looks the plugin up again.
		/// </summary>
		private PluginCronTache _PluginInfos = null;

		/// <summary>
		/// Set by the LastExecutionWithoutError setter; Run then writes lastexecution_we even when
		/// the run failed, so a date moved by the subclass is persisted.
		/// </summary>
		private bool _MoveDate = false;

		private string _Config = "";
		
		/// <summary>
		/// Default flags; the factory methods below add to them with |= rather than replacing them.
		/// </summary>
		public CronTabOptions Flags = CronTabOptions.SendOnlyWhenError | CronTabOptions.OSDInform;

		/// <summary>
		/// Holds one int array per column, or null for "*", and answers whether a moment matches
		/// and when the next match falls.
		/// </summary>
		public class Plan
		{
			public Plan(string fromString = null)
			{
				// Columns left unset stay null, so a string with fewer than six fields treats the
				// missing trailing columns as "*".
				int[][] planData = new int[6][];
				if (fromString != null && fromString.Trim() != "")
				{
					int i = 0;
					// Consecutive spaces produce empty pieces that are skipped without consuming a
					// column; Convert.ToInt32 throws on a non-numeric value.
					foreach (string pl in fromString.Trim().Split(' '))
					{
						if (pl.Trim() != "")
						{
							// A comma list becomes the allowed values, e.g. "15,16" in the hours
							// column gives {15, 16}.
							planData[i++] = (pl == "*") ? null : Array.ConvertAll(pl.Split(','), a => Convert.ToInt32(a));
						}
						// Fields beyond the sixth are ignored.
						if (i >= planData.Length)
							break;
					}
				}

				// correctif version 9995 - les planifs n'attendaient pas pour minutes toutes les 5 minutes => trop fréquent
				if (planData[0] == null || planData[0].Length == 0)
					planData[0] = new int[] { 0, 5, 10, 15, 20, 25, 30, 35, 40, 45, 50, 55 };

				// A "*" or empty minutes column is replaced by every fifth minute, so "* 6 * * *
				// *" matches 06:00, 06:05 … 06:55 rather than every minute.
				_PlanData = planData;
			}

			/// <summary>
			/// Produces six space-separated columns, each followed by a space, so the result ends
			/// with a trailing space; InstructionSave relies on that layout when splitting.
			/// </summary>
			public override string ToString()
			{
				StringBuilder ret = new StringBuilder();

				int nb_plan = 0;
				foreach(int[] pl in _PlanData)
				{
					// A null or empty column prints as "*", a list prints comma-separated.
					string plstr = (pl == null || pl.Length == 0) ? "*" : String.Join(",", pl);

					// correctif version 9995 - les planifs n'attendaient pas pour minutes toutes les 5 minutes => trop fréquent
					if (nb_plan++ == 0 && plstr == "0,5,10,15,20,25,30,35,40,45,50,55")
						plstr = "*";

					// Only the minutes column is checked for the five-minute list, which is
					// printed back as "*" so parsing the output rebuilds the same plan.
					ret.Append(plstr);
					ret.Append(" ");
				}
				return ret.ToString();
			}

			/// <summary>
			/// A moment matches when every non-null column contains the corresponding component;
			/// seconds are ignored.
			/// </summary>
			public bool NeedExecute(DateTime? time = null)
			{
				// extraction des informations de temps afin de savoir si cette date doit être planifiée
				DateTime t = time ?? DateTime.Now;
				int[][] _pl = this._PlanData;
				// Order mirrors _PlanData: minute, hour, day, month, year, day of week (0 = Sunday
				// … 6 = Saturday).
				int[] _t = new int[] { t.Minute, t.Hour, t.Day, t.Month, t.Year, (int)t.DayOfWeek };

				// vérification de chacunes des colonnes de la date pour savoir si oui ou non à été planifiée
				// pour 5, DayOfWeek (la dernière colonne) : 0 -> dimanche à 6 -> samedi
				for (int i = 0; i < _pl.Length; i++)
				{
					// Guards against a plan with more columns than time components.
					if (_t.Length > i)
					{
						int[] _pli = _pl[i];
						if (_pli != null && _pli.Length > 0)
						{
							// Example with "0 6 * * * 1": a Monday at 06:00 has minute 0, hour 6
							// and DayOfWeek 1, all listed, so true; a Tuesday at 06:00 fails on
							// DayOfWeek 2.
							if (Array.IndexOf(_pli, _t[i]) < 0)
								return false;
						}
					}
				}
				// Also reached when every column is null, meaning any minute matches.
				return true;
			}

			/// <summary>
			/// Minutes and hours are first aligned inside the current hour and day, then whole days
			/// are stepped until NeedExecute accepts the candidate. When nothing can be found a
			/// DateTime at year 2000 is returned, and callers test Year &gt; 2000 to detect it.
			/// Trace with "0 6 * * * 1" from a Monday 06:00: start 06:01, no minute ≥ 1 so 07:00;
			/// no hour ≥ 7 so Tuesday 06:00; then six day steps reach the next Monday 06:00.
			/// </summary>
			public DateTime GetNextExecution(DateTime lastExecution)
			{
				/*
				 * Recherche la prochaine plage qui correspond au planning depuis la lastExecution.
				 * Les dates sont vérifiées à chaque niveau de profondeur de temps, et si le niveau
				 * supérieur est modifié, le niveau à tester repasse à sa valeur minimum.
				 * La recherche est limitée à 1461 jours.
				 */

				// moins d'un année 
				if (lastExecution.Year < DateTime.UtcNow.Year - 1)
					lastExecution = DateTime.UtcNow.AddYears(-1);

				// debute à prendre une date une minute après la dernière éxécution
				DateTime planificationTest = new DateTime(lastExecution.Year, lastExecution.Month, lastExecution.Day, lastExecution.Hour, lastExecution.Minute, 0).AddMinutes(1);

				// Lists are scanned in order, so the first match assumes values were written in
				// ascending order.
				int[][] _pl = this._PlanData;

				// Defaults are the first listed minute and hour, or 0 when the column is "*";
				// every day step later uses them.
				int minutes_default = 0, heures_default = 0;

				bool found = false;

				// méthode employée : décrementer petit à petit le niveau de valeur de test en fonction
				// des planifications trouvées dans le planning pour optimiser l'incrémentation des dates testées

				// MINUTES
				int[] _pli = _pl[0];
				if (_pli != null && _pli.Length > 0)
				{
					found = false;
					minutes_default = _pli[0];
					for (int i = 0; i < _pli.Length; i++)
					{
						// Uses <= because the candidate has already moved one minute past the last
						// execution.
						if (planificationTest.Minute <= _pli[i])
						{
							found = true;
							planificationTest =new DateTime(planificationTest.Year, planificationTest.Month, planificationTest.Day, planificationTest.Hour, _pli[i], 0);
							break;
						}
					}
					// No later minute in this hour: wrap to the first listed minute of the next
					// hour.
					if (!found)
						planificationTest = new DateTime(planificationTest.Year, planificationTest.Month, planificationTest.Day, planificationTest.Hour, minutes_default, 0).AddHours(1);
				}

				// HEURES
				_pli = _pl[1];
				if (_pli != null && _pli.Length > 0)
				{
					found = false;
					heures_default = _pli[0];
					for (int i = 0; i < _pli.Length; i++)
					{
						// A later listed hour resets the minute to the first listed minute, since
						// the minute found above belonged to an earlier hour.
						if (planificationTest.Hour < _pli[i])
						{
							found = true;
							planificationTest = new DateTime(planificationTest.Year, planificationTest.Month, planificationTest.Day, _pli[i], minutes_default, 0);
							break;
						}
						else if (planificationTest.Hour == _pli[i])
						{
							found = true;
							break;
						}
					}
					// No listed hour left today: move to the first listed hour and minute of the
					// next day.
					if (!found)
						planificationTest = new DateTime(planificationTest.Year, planificationTest.Month, planificationTest.Day, heures_default, minutes_default, 0).AddDays(1);
				}


				// Repeats only when the year column forced a jump forward, so the day search runs
				// again from January 1st of that year.
				bool continueBoucle;
				do
				{
					continueBoucle = false;

					// year

					_pli = _pl[4];
					if (_pli != null && _pli.Length > 0)
					{
						bool internalFound = false;
						for (int i = 0; i < _pli.Length; i++)
						{
							// A later listed year restarts the search at January 1st of that year
							// at the default hour and minute.
							if (planificationTest.Year < _pli[i])
							{
								continueBoucle = true;
								internalFound = true;
								planificationTest = new DateTime(_pli[i], 1, 1, heures_default, minutes_default, 0);
								break;
							}
							else if (planificationTest.Year == _pli[i])
							{
								internalFound = true;
								break;
							}
						}
						// Every listed year is in the past: the plan can never match again.
						if (internalFound == false) 
						{ 
							return new DateTime(2000, 1, 1);
						}
						else if (planificationTest.Year > DateTime.Now.Year + 20) 
						{
							return new DateTime(2000, 1, 1);
						}
						
					}

					int count = 0;

					// Fin de la logique de l'année

					while (NeedExecute(planificationTest) == false)
					{
						// Bounds the day stepping to about four years (1462 steps) so an
						// impossible plan, such as day 31 in a 30-day month, ends with the
						// sentinel instead of looping forever.
						if (count++ > 1461)
						{
							return new DateTime(2000, 1, 1);
						}
						
						// Each step goes to the next day at the default hour and minute, so later
						// days only get the first listed time.
						planificationTest = new DateTime(planificationTest.Year, planificationTest.Month, planificationTest.Day, heures_default, minutes_default, 0).AddDays(1);
					}

				} while (continueBoucle);

				return planificationTest;
			}

			/// <summary>
			/// Returns the single moment a plan describes when minutes, hours, day, month and year
			/// each hold exactly one value; the day-of-week column is not consulted. Any "*" or
			/// list in those five columns gives null.
			/// </summary>
			public DateTime? GetFixedDate()
			{
				for (int i = 0; i < 5; i++)
				{
					if (this._PlanData[i] == null || this._PlanData[i].Length != 1)
						return null;
				}
				// DateTime's constructor throws if the stored values form no valid date, such as
				// day 31 in a 30-day month.
				return new DateTime(this._PlanData[4][0], this._PlanData[3][0], this._PlanData[2][0], this._PlanData[1][0], this._PlanData[0][0], 0);
			}

			/* Les données suivantes sont dans l'ordre
			 * 
			 * minutes heures jour mois annees jour_de_la_semaine
			 * null = *
			 * 
			 * hours 15 - Exécuté à 15h
			 * hours 15,16 - Exécuté à 15h et 16h
			 * hours * - Exécuté à chaque heures
			 * 
			 * jour_de_la_semaine :
			 * 0 - Dimanche
			 * ...
			 * 6 - Samedi
			 */
			private int[][] _PlanData;
		}

		public Plan GetExecutionPlan()
		{
			return this._Plan;
		}
		/// <summary>
		/// Default plan is the parse of null: every fifth minute, every hour, every day.
		/// </summary>
		private Plan _Plan = new Plan();

		/// <summary>
		/// Reads back the normalized text of the plan; assigning parses a new plan and immediately
		/// recomputes NextExecution from the current time.
		/// </summary>
		public string ExecutionPlan
		{
			get
			{
				return _Plan.ToString();
			}
			set
			{
				_Plan = new Plan(value);
				this.NextExecution = this.GetNextExecution(DateTime.Now);
			}
		}

		/// <summary>
		/// Copied onto the FtpClient in _SendFTP.
		/// </summary>
		public bool TmpCSV { get { return _TmpCSV; } set { _TmpCSV = value; } }

		/// <summary>
		/// Copied onto the FtpClient in _SendFTP.
		/// </summary>
		public bool SansBuffer{ get; set; }
        
		public virtual string Config{ get { return _Config; } set { _Config = value; } }

        /// <summary>
        /// Empty until the task has a database row; InstructionSave inserts when empty and updates
        /// otherwise, and Run only persists execution dates when it is set.
        /// </summary>
        public string NoTache="";
        public string NoProfil="";

		/// <summary>
		/// Recomputed by the ExecutionPlan setter, by CreateFromDefinition and at the end of every
		/// Run; InLate compares the clock to it.
		/// </summary>
		public DateTime NextExecution;

		/// <summary>
		/// Recipients for the run report; when empty, Run sends no report.
		/// </summary>
		public string SendReportTo = "";

        /// <summary>
        /// Name of the log opened by Run; by default the plugin entry name.
        /// </summary>
        public virtual string LogName
        {
            get
            {
                return this.PluginEntryName;
            }
        }

		/// <summary>
		/// When true, Run counts log errors or warnings as a failure and may link the log in the
		/// report.
		/// </summary>
		public virtual bool ModernLog { get { return false; } }

		/// <summary>
		/// Number of log entries above which the report links the log; with the base value 0 any
		/// non-empty log is linked.
		/// </summary>
		public virtual int LogSendTrigger { get { return 0; } }

        /// <summary>
        /// Reads never return earlier than 1900-01-01, so a MinValue default comes out as that
        /// floor.
        /// </summary>
        public DateTime LastExecutionWithoutError
        {
            get 
            { 
                if (this._LastExecutionWithoutError < new DateTime(1900, 01, 01))
                    return new DateTime(1900, 01, 01);
                else
                    return this._LastExecutionWithoutError;
            }

            set
            {
                this._LastExecutionWithoutError = value;
                // Marks the date as moved so Run persists it even after a failed run.
                this._MoveDate = true;
            }
        }

        public DateTime LastExecutionWithoutErrorBase
        {
            get
            {
                if (this._LastExecutionWithoutErrorBase < new DateTime(1900, 01, 01))
                    return new DateTime(1900, 01, 01);
                else
                    return this._LastExecutionWithoutErrorBase;
            }

            set
            {
                this._LastExecutionWithoutErrorBase = value;
            }
        }

		/// <summary>
		/// Resolves the plugin descriptor on first read and caches it; throws ArgumentException
		/// when no entry name is set or the plugin manager does not know it.
		/// </summary>
		public PluginCronTache PluginInfos
		{
			get
			{
				if (this._PluginInfos == null)
				{
					if (this._PluginEntryName == null || this._PluginEntryName == "")
						throw new ArgumentException(LoadPack.StringFormat("Aucun plugin indiqué pour la tâche «{0}» !", this.Libelle));

					this._PluginInfos = PluginManager.DefaultManager.SearchCronTaskByEntryName(this._PluginEntryName);

					if (this._PluginInfos == null)
						throw new ArgumentException(LoadPack.StringFormat("Le plugin «{0}» pour la tâche CRON souhaitée est introuvable !", this._PluginEntryName));
				}

				return this._PluginInfos;
			}
		}

		/// <summary>
		/// True when the clock is more than one hour away from NextExecution, before or after; with
		/// DoNotIfInLate, Run refuses to execute in that case.
		/// </summary>
		public bool InLate
		{
			get
			{
				if (Math.Abs((DateTime.Now - NextExecution).TotalHours) > 1.0)
					return true;
				else
					return false;
			}
		}

		public String PluginEntryName
		{
			get
			{
				return (this._PluginEntryName);
			}

			// Clearing the cache forces PluginInfos to look up the new plugin.
			set
			{
				this._PluginEntryName = value;
				this._PluginInfos = null;
			}
		}

		/// <summary>
		/// Raised during FTP-family uploads from SendFiles with the remote name and a percentage
		/// scaled by the number of files.
		/// </summary>
		public delegate void UploadProgressEventHandler(CronTache Tache, UploadProgressEventArgs Args);
		public event UploadProgressEventHandler UploadProgress;
		
		public class UploadProgressEventArgs
		{
			public int PercentProgress;

			public string RemoteFileName = "";

			public UploadProgressEventArgs(string RemoteFile, int Progress)
			{
				this.PercentProgress = Progress;
				this.RemoteFileName = RemoteFile;
			}
		}

		/// <summary>
		/// Optionally zips each result, copies the files into a per-task temporary folder, then
		/// delivers the folder's contents according to the URL protocol. The two arrays are paired
		/// by index, empty entries are skipped, and with Compression both arrays are rewritten in
		/// place to the zip paths and names. Any failure is rethrown wrapped with the protocol
		/// name; with DeleteFiles the files still listed in ResultsFiles are removed in every case.
		/// </summary>
		public void SendFiles(ContexteReplicateur ctx, VNWURL UploadURL, String EmailAddress, String NoDestinataire, String Destinataires, string Subject, string Body
			, string[] ResultsFiles, string[] ResultsFinalNames, bool DeleteFiles, bool Compression)
		{
			string PathTmpFolder;

			try
			{
				// Names are paired with files by index, so unequal lengths are rejected before
				// anything is touched.
				if (ResultsFiles.Length != ResultsFinalNames.Length)
					throw new UEG_Exception(UEG_Exception.ERR16777344, new object[0]);

				if (Compression)
				{
					//Compression des fichiers sélectionnés.
					for (int i = 0; i < ResultsFiles.Length; i++)
					{
						if (ResultsFiles[i] != "")
						{
							System.IO.FileInfo fifr = new System.IO.FileInfo(ResultsFiles[i]);
							// The file is first renamed to its final name in its own folder so the
							// zip entry and the zip name derive from it.
							string RenamerFile = fifr.DirectoryName + Path.DirectorySeparatorChar + ResultsFinalNames[i];

							try
							{
								// Removes a leftover with the same name; a failure here is ignored
								// and File.Move then fails if the target still exists.
								System.IO.File.Delete(RenamerFile);
							}
							catch
							{
							}

							System.IO.File.Move(ResultsFiles[i], RenamerFile);


							System.IO.FileInfo fifq = new System.IO.FileInfo(RenamerFile);

							// The zip name keeps the text before the first dot: "ventes.v2.csv"
							// becomes "ventes.zip", "rapport" becomes "rapport.zip".
							int pointExtension = fifq.Name.IndexOf('.');
							string ZipFileName = "";

							if (pointExtension >= 0)
								ZipFileName = fifq.Name.Substring(0, fifq.Name.IndexOf('.')) + ".zip";
							else
								ZipFileName = fifq.Name + ".zip";

							string ZipFile = fifr.DirectoryName + Path.DirectorySeparatorChar + ZipFileName;
							System.IO.FileStream fs = new System.IO.FileStream(ZipFile, System.IO.FileMode.Create);

							try
							{
								NetworkLayer.Utilitaires.ZipSecurizedArchive z = new NetworkLayer.Utilitaires.ZipSecurizedArchive(fs);
								// Archive is written without a password.
								z.Password = null;
								try
								{
									z.AddFile(RenamerFile, ResultsFinalNames[i]);
								}
								finally
								{
									// Archive is closed before its stream, in nested finally
									// blocks, so both are released even when AddFile throws.
									z.Close();
								}
							}
							finally
							{
								fs.Close();
							}

							//suppression du fichier initial
							try
							{
								System.IO.File.Delete(RenamerFile);
							}
							catch
							{
							}

							// Later steps, and the DeleteFiles cleanup, now work on the zip
							// instead of the source file.
							ResultsFiles[i] = ZipFile;
							ResultsFinalNames[i] = ZipFileName;
						}
					}
				}

				//Copie dans un répertoire temporaire

				PathTmpFolder = ctx.TmpExePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + "update-" + this.NoTache; ;

				// Folder is "update-" plus the task number under TmpExePath; every file in it, not
				// only those copied here, is sent below.
				System.IO.Directory.CreateDirectory(PathTmpFolder);
				for (int i = 0; i < ResultsFiles.Length; i++)
				{
					if (ResultsFiles[i] != "")
					{
						try
						{
							System.IO.File.Delete(PathTmpFolder + Path.DirectorySeparatorChar + ResultsFinalNames[i]);
						}
						catch { }

						System.IO.File.Copy(ResultsFiles[i], PathTmpFolder + Path.DirectorySeparatorChar + ResultsFinalNames[i]);
						// Lets a cancellation requested through the progress tracker interrupt the
						// copy between files.
						ctx.ProgressTraitment.CancelCheck();
					}
				}

				ctx.ProgressTraitment.CancelCheck();
				String[] allfiles = System.IO.Directory.GetFiles(PathTmpFolder);

				String path;

				//Sauvegarde du résultat sur le support choisi.
				switch (UploadURL.Protocol.ToLower())
				{
					case "file":
						// Forward slashes become the platform separator and a trailing separator
						// is added, so file names can be appended directly.
						path = UploadURL.Path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

						if (path.Length > 0)
						{
							char delim = path[path.Length - 1];

							if (delim != Path.AltDirectorySeparatorChar && delim != Path.DirectorySeparatorChar)
								path += Path.DirectorySeparatorChar;
						}

						foreach (string fichier in allfiles)
						{
							// An existing file of the same name at the destination is removed
							// first because File.Move does not overwrite.
							System.IO.File.Delete(path + new System.IO.FileInfo(fichier).Name);
							System.IO.File.Move(fichier, path + new System.IO.FileInfo(fichier).Name);
						}
						break;

					case "ftp":
					case "ftps":
					case "pftp":
					case "pftps":
					case "sftp":
					case "imap":
					case "imaps":

						// All FTP-like and IMAP protocols go through the same FtpClient path.
						this._SendFTP(ctx, UploadURL, allfiles);
						break;

					case "email":
					case "emails":
						// One e-mail per file, each sent to every ';'-separated address with the
						// same subject and body.
						foreach (String fichier in allfiles)
						{
							IMail.UMessage myMail = new IMail.UMessage();

							foreach (String adresse in EmailAddress.Split(';'))
								myMail.AddRecipient(adresse.Trim());

							myMail.Subject = Subject;
							myMail.BigBody = Body;
							myMail.FTP_URL = UploadURL;
							myMail.AddAttachment(RepGestionBase.Utilitaire.IMessage.UMessageAttachment.CreateFromFile(fichier, new System.IO.FileInfo(fichier).Name));
							myMail.SendNow(ctx);
						}
						break;
					case "imsg":
						// A single internal message carries all files as attachments to the
						// ';'-separated Destinataires.
						UMessageAttachment[] attachments = new UMessageAttachment[allfiles.Length];

						for (int i = 0; i < allfiles.Length; i++)
							attachments[i] = UMessageAttachment.CreateFromFile(allfiles[i], new System.IO.FileInfo(allfiles[i]).Name);

						ctx.Daemon.SendUMessage(ctx, Subject, Body, Destinataires.Split(';'), LoadPack.Translate("Rapports de tâches"), attachments, LoadPack.Translate("Robot de tâche automatisées"));

						break;

				}

				// Reached only on success; an unknown protocol sends nothing but still removes the
				// folder.
				System.IO.Directory.Delete(PathTmpFolder, true);
			}
			catch (Exception E)
			{
				throw new Exception(LoadPack.StringFormat("Erreur lors de la sauvegarde du résultat sur le support choisi ({0})", UploadURL.Protocol.ToLower()), E);
			}
			finally
			{
				if (DeleteFiles)
				{
					// After compression these are the zip paths; files already moved or deleted
					// are skipped by the Exists check.
					for (int i = 0; i < ResultsFiles.Length; i++)
					{
						if (ResultsFiles[i] != "")
							if (File.Exists(ResultsFiles[i]))
								File.Delete(ResultsFiles[i]);
					}
				}
			}
		}

		/// <summary>
		/// Logs in, purges remote temporary files, then replaces and uploads each local file,
		/// deleting it locally after upload; the connection is closed in every case.
		/// </summary>
		private void _SendFTP(ContexteReplicateur ctx, VNWURL UploadURL, string[] allfiles)
		{
			FtpClient ftp = new FtpClient(ctx.Daemon.Config.Proxy);
			ftp.TmpCSV = this.TmpCSV;
			ftp.SansBuffer = this.SansBuffer;
			ftp.URL = UploadURL;
            if (this.UploadProgress != null)
            {
                // Upload percentage is divided by the file count: with 3 files a reported 90
                // becomes 30.
                ftp.UploadProgress += new FtpClient.UploadProgressEventHandler(delegate(FtpClient Client, FtpClient.UploadProgressEventArgs Args)
                {
                    if (allfiles.Length > 0)
                        this.UploadProgress(this, new UploadProgressEventArgs(Args.RemoteFileName, (int)(Args.PercentProgress / allfiles.Length)));
                });
            }
            try
            {
                ftp.Login(ctx.ProgressTraitment);
                // Remote files carrying the client's temporary extension, in lower and upper case,
                // are deleted before uploading.
                if (ftp.GetExtentionTmp() != "")
                {
                    List<string> l=new List<string>();
                    l.AddRange(ftp.GetFileList(ctx.ProgressTraitment, "*." + ftp.GetExtentionTmp()));
                    l.AddRange(ftp.GetFileList(ctx.ProgressTraitment, "*." + ftp.GetExtentionTmp().ToUpper()));
                    foreach (string f in l)
                    {
                        ftp.DeleteRemoteFile(ctx.ProgressTraitment, f);
                    }
                }

                foreach (string file in allfiles)
                {
                    if (file != "")
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(file);

                        try
                        {
                            // The remote copy is removed first so the upload replaces it; errors,
                            // such as the file not existing, are ignored.
                            ftp.DeleteRemoteFile(ctx.ProgressTraitment, fi.Name);
                            ctx.ProgressTraitment.CancelCheck();
                        }
                        catch { }
                        ftp.Upload(ctx.ProgressTraitment, fi.FullName, fi.Name);
                        // The local copy in the temporary folder is deleted right after its
                        // upload.
                        fi.Delete();
                        ctx.ProgressTraitment.CancelCheck();
                    }
                }
            }
            finally
            {
                ftp.Close();
            }
        }

		/// <summary>
		/// Reads the crontab row whose no_crontab equals no; returns null when none matches, and if
		/// several matched the last fetched row would win.
		/// </summary>
		public static async Task<CronTaskDefinition> LoadDefinitionAsync(ContexteMetier ctx, Int64 no)
		{
			CronTaskDefinition crontask = null;

			AutoSqlQuery<CronTaskDefinition> query = new AutoSqlQuery<CronTaskDefinition>("crontab AS c", "c.no_crontab = {0}");
			await ctx.SqlForEachAsync(query.BuildQuery(null, null, null), (DataZalvaren r) =>
			{
				crontask = query.Fetch(r);
				return Task.CompletedTask;
			}, no);

			return crontask;
		}

		/// <summary>
		/// Builds the plugin subclass from the stored operation, then copies the stored columns
		/// onto it.
		/// </summary>
		public static CronTache CreateFromDefinition(CronTaskDefinition definition)
		{
			CronTache cronTache;

			cronTache = CreateFromOperation(definition.Operation);

			// A definition number of 0 leaves NoTache empty, so a later InstructionSave inserts a
			// new row.
			cronTache.NoTache = definition.No == 0 ? "" : definition.No.ToString();
			cronTache.NoReplicateur = definition.NoReplicateur.ToString();
			cronTache.NoProfil = definition.NoProfil.ToString();
			cronTache.Libelle = definition.Libelle;
			cronTache.Config = definition.Configuration;
			cronTache.Flags = (CronTabOptions)definition.Options;
			// Stored times are converted to local time, matching the local clock used by the
			// scheduler.
			cronTache.LastExecution = definition.LastExecution.ToLocalTime();
			cronTache._LastExecutionWithoutError = definition.LastExecutionWithoutError.ToLocalTime();
			cronTache._LastExecutionWithoutErrorBase = definition.LastExecutionWithoutError.ToLocalTime();
			cronTache.SendReportTo = definition.ControlUser;
			// The setter computes NextExecution from now; the next line replaces it with the value
			// computed from the last execution, so a missed slot stays due.
			cronTache.ExecutionPlan = definition.ExecutionPlan;
			cronTache.NextExecution = cronTache.GetNextExecution(cronTache.LastExecution);

			return cronTache;
		}

		/// <summary>
		/// Returns insert instructions for the standard system tasks of a new profile; the update
		/// search is added only on a master. Plans used: daily at 00:00, Mondays at 06:00, daily at
		/// 22:00 and Mondays at 07:00.
		/// </summary>
		public static Instructions CreateCronTaskForNewRep(string No_Profil, string User, bool IsMaster)
		{
			Instructions instructions = new Instructions();
			CronTache t;

			t = new CronTache();
			t.PluginEntryName = "RepDaemon|RepDaemon.TachesCron.PurgeTempFiles";
			t.Flags |= CronTabOptions.SystemTask;
			t.ExecutionPlan = "0 0 * * * *";
			t.NoProfil = No_Profil;
			t.Libelle = LoadResources.LoadPack.Translate("Purge du répertoire temporaire");
			// NoTache is empty on these new tasks, so each instruction is an insert.
			instructions.Add(t.InstructionSave());

			if (IsMaster)
			{
				t = new CronTache();
				t.PluginEntryName = "RepDaemon|RepDaemon.TachesCron.SearchUpdate";
				t.Flags |= CronTabOptions.SystemTask | CronTabOptions.SendOnlyWhenError;
				t.SendReportTo = User;
				t.ExecutionPlan = "0 6 * * * 1";
				t.NoProfil = No_Profil;
				t.Libelle = LoadResources.LoadPack.Translate("Recherche de mises à jour");
				instructions.Add(t.InstructionSave());
			}

			t = new CronTache();
			t.PluginEntryName = "RepDaemon|RepDaemon.TachesCron.RepostOperations";
			t.Flags |= CronTabOptions.SystemTask | CronTabOptions.SendOnlyWhenError;
			t.ExecutionPlan = "0 22 * * * *";
			t.NoProfil = No_Profil;
			t.Libelle = LoadResources.LoadPack.Translate("Remise en exploitation des opérations râtées");
			instructions.Add(t.InstructionSave());

			t = new CronTache();
			t.PluginEntryName = "RepDaemon|RepDaemon.TachesCron.BDDMaintenance";
			t.Flags |= CronTabOptions.SystemTask | CronTabOptions.SendOnlyWhenError;
			t.ExecutionPlan = "0 7 * * * 1";
			t.NoProfil = No_Profil;
			t.Libelle = LoadResources.LoadPack.Translate("Maintenance hebdomadaire de la base");
			instructions.Add(t.InstructionSave());

			return instructions;
		}

		public DateTime GetNextExecution(DateTime lastExecution)
		{
			return _Plan.GetNextExecution(lastExecution);
		}

		public bool NeedExecute(DateTime now)
		{
			if (_Plan.NeedExecute(now) == true)
				return true;
			else
				return false;
		}

		/// <summary>
		/// True when the next match after Start falls in the range (Start, End]; a sentinel result
		/// is before Start and gives false.
		/// </summary>
		public bool NeedExecute(DateTime Start, DateTime End)
		{
			DateTime toTestDate = _Plan.GetNextExecution(Start);
			if (toTestDate > Start && toTestDate <= End)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Clamps the percentage to 0–100, adds the current step title when several steps exist,
		/// and pushes it to the daemon's tray display; with neither tray flag set nothing is
		/// pushed.
		/// </summary>
		private void SetProgression(ContexteReplicateur ctx, int progression)
		{
			if (progression > 100)
				progression = 100;
			if (progression < 0)
				progression = 0;

			string progressmsg = FormatString.Style(this.Libelle);
			if (ctx.ProgressTraitment.Stats.CurrentStepIndex < ctx.ProgressTraitment.Stats.NbSteps && ctx.ProgressTraitment.Stats.NbSteps>1)
			{
				string stepmsg = ctx.ProgressTraitment.Stats[ctx.ProgressTraitment.Stats.CurrentStepIndex].Title;
				if (stepmsg != "")
					progressmsg += "\n(" + stepmsg + ")";
			}

			if ((this.Flags & CronTabOptions.DaemonTrayBarProgression) > 0)
			{
				ctx.Daemon.PushProgression(ctx.ProgressTraitment, progressmsg, progression);
			}
			else if ((this.Flags & CronTabOptions.DaemonRetracTrayBarProgression) > 0)
			{
				ctx.Daemon.PushProgression(ctx.ProgressTraitment, progressmsg, this.NoProfil, progression);
			}
		}

		/// <summary>
		/// Looks up the plugin, instantiates its CallEntry type through the parameterless
		/// constructor and requires it to derive from CronTache, throwing ArgumentException
		/// otherwise.
		/// </summary>
		public static CronTache CreateFromOperation(string PluginEntryName)
		{
			PlugIns.PluginCronTache pi = PlugIns.PluginManager.DefaultManager.SearchCronTaskByEntryName(PluginEntryName);
			if (pi == null)
				throw new ArgumentException(LoadResources.LoadPack.StringFormat("Le plugin «{0}» pour la tâche CRON souhaitée est introuvable !", PluginEntryName));

			CronTache obj = System.Activator.CreateInstance(pi.CallEntry) as CronTache;

			if (obj == null)
				throw new ArgumentException(LoadResources.LoadPack.StringFormat("Le plugin de la tâche cron «{0}» n'est pas correct ou n'a pas été trouvé !", pi.Name));

			// Assigns the field directly, leaving _PluginInfos null so PluginInfos will look it up
			// lazily.
			obj._PluginEntryName = PluginEntryName;

			return obj;
		}

		/// <summary>
		/// Filled by the subclass's Run: IsError and Message drive the report, Attachments are
		/// added to the mailed report.
		/// </summary>
		public class CronTacheRunOutArgs
		{
			public bool IsError = false;
			public string Message = "";
			public readonly List<UMessageAttachment> Attachments = new List<UMessageAttachment>();
		}

		/// <summary>
		/// Runs the subclass's work in a child context, persists the execution dates when the task
		/// has a number, sends the report when asked, and always refreshes NextExecution.
		/// Exceptions from the work are captured into the returned message rather than propagated;
		/// exceptions from sending the report are not caught.
		/// </summary>
		public string Run(ContexteReplicateur originalCtx, String ServiceName)
		{
			CronTacheRunOutArgs outArgs = new CronTacheRunOutArgs();
			DateTime start = DateTime.Now;
			DateTime end;
			ULog log= null;

			try
			{
				// obligatoire de saisir un nouveau contexte au Running car thread pour l'envoi des messages et nécessaire d'excéuter dans un thread différent
				// pour sous la separation logique de la tache complète par rapport à la synchronisation globale qui s'ensuit
				// on envoi le stream en progression aussi ainsi la tache CRON on change la progression ça ne dérange pas la GLB
				// mais seule chose, utiliser le contexte global (replicateur) entraine la réplication
				using (originalCtx.Doing("Exécution tâche CRON {0}", this.GetType().Name))
				using (ContexteReplicateur ctx = new ContexteReplicateur(originalCtx.ProgressTraitment, originalCtx))
				{
					// Forwards general progress changes from the tracker to SetProgression; it is
					// detached in the finally block so later runs sharing the tracker do not call
					// into this task.
					ProgressStats.ChangeGeneralProgressionEventHandler h = new ProgressStats.ChangeGeneralProgressionEventHandler(delegate(ProgressStats stat, int perc)
					{
						this.SetProgression(ctx, perc);
					});
					ctx.ProgressTraitment.Stats.ClearSteps();
					ctx.ProgressTraitment.Stats.ChangeGeneralProgression += h;
					try
					{
						SetProgression(ctx, 0);
						// A refused licence or right check surfaces as a captured error, not an
						// exception to the caller.
						if (CanExecute(ctx) == false)
							throw new UEG_Exception(UEG_Exception.ERR33554581, new object[0]);
						else
						{
							// Without DoNotIfInLate the task runs however late it is.
							if ((Flags & CronTabOptions.DoNotIfInLate) == 0 || InLate == false)
							{
								log = ctx.Logs.OpenLog(this.LogName);
								using (ctx.UseLog(log, false))
								{
									if ((Flags & CronTabOptions.DebugMode) != 0)
										log.DebugMode = true;

									// Calls the protected overload, which subclasses override to
									// do the work.
									Run(ctx, outArgs);
								}
							}
							else
								throw new Exception(LoadPack.Translate("Exécution de la tâche annulée car elle a plus d'une heure de retard sur l'horaire prévu"));
						}
					}
					catch (Exception err)
					{
						// The full exception text, stack trace included, becomes the report
						// message.
						outArgs.IsError = true;
						outArgs.Message = err.ToString();
					}
					finally
					{
						SetProgression(ctx, 100);
						ctx.ProgressTraitment.Stats.ChangeGeneralProgression -= h;
					}
					end = DateTime.Now;
				}
				// Dates are saved only for tasks with a database row; unsaved tasks skip straight
				// to the report.
				if (this.NoTache != "")
				{
					//mémorisation de la date de dernière éxecution
					try
					{
						RepGestionBase.Replication.Fields flds = new Fields();
						this.LastExecution = start;
						// LastExecution records the start time, not the end time.
						flds.Add(new Field("lastexecution", StringSQL.FormatSQLUDateTime(LastExecution)));
						if (outArgs.IsError == false)
						{
							// Going through the setter also raises _MoveDate.
							this.LastExecutionWithoutError = start;
							flds.Add(new Field("lastexecution_we", StringSQL.FormatSQLUDateTime(this.LastExecutionWithoutError)));
						}
						else if (_MoveDate == true)
						{
							flds.Add(new Field("lastexecution_we", StringSQL.FormatSQLUDateTime(this.LastExecutionWithoutError)));
						}

						// mémorisation de la date de prochaine exécution
						DateTime nextexecution = this.GetNextExecution(DateTime.Now);
						RepGestionBase.Replication.Operation op = new RepGestionBase.Replication.Operation();
						// A one-shot task removes its own row instead of storing a next execution.
						if ((Flags & CronTabOptions.DeleteAfterExecution) != 0)
						{
							op.Instructions.Add(new InstructionDelete("crontab", this.NoTache));
						}
						else
						{
							flds.Add(new Field("nextexecution", StringSQL.FormatSQLUDateTime(nextexecution)));
							InstructionUpdate isup = new InstructionUpdate("crontab", flds, this.NoTache);
							isup.Erreur = false;
							isup.DNRAM = true;
							op.Instructions.Add(isup);
						}

						// Applied through the original context, not the child context disposed
						// above.
						op.TraitementOperation(originalCtx);
					}
					catch (Exception E)
					{
						outArgs.IsError = true;
						outArgs.Message = LoadPack.Translate("Erreur à la sauvegarde de la prochaine éxécution de la tâche !") + "\n\n" + E.ToString();
						originalCtx.Logs.Error(E, "Erreur à la sauvegarde de la prochaine éxécution de la tâche !");
					}
				}

				// A modern log with warnings is reported as an error, which also makes
				// SendOnlyWhenError send it.
				if (this.ModernLog == true && log != null)
					outArgs.IsError = outArgs.IsError || log.HasErrors || log.HasWarning;
				
				// Envoi du rapport par courriel, si demandé
				if (this.SendReportTo != null && this.SendReportTo != "")
				{
					// Report is sent when SendOnlyWhenError is off, or when the run counts as an
					// error.
					if ((this.Flags & CronTabOptions.SendOnlyWhenError) == 0 || outArgs.IsError == true)
					{
						StringBuilder mailBuilderBigbody = new StringBuilder();

						mailBuilderBigbody.AppendLine("<p class=\"salutations\">");
						mailBuilderBigbody.AppendLine(LoadPack.Translate("Bonjour,"));
						mailBuilderBigbody.AppendLine("</p>");

						mailBuilderBigbody.AppendLine("<p>");
						mailBuilderBigbody.AppendLine(LoadPack.Translate("Vous recevez ce message pour vous prévenir que conformément à votre demande,"));
						mailBuilderBigbody.AppendLine(LoadPack.StringFormat("la tâche «{0}» a été exécutée sur {1}. ", this.Libelle, ServiceName));
						mailBuilderBigbody.AppendLine("</p>");

						if (outArgs.Message != "")
						{
							mailBuilderBigbody.AppendLine("<p>");
							if (outArgs.IsError == true)
								mailBuilderBigbody.AppendLine(LoadPack.Translate("La tâche a renvoyé les erreurs suivantes :"));
							else
								mailBuilderBigbody.AppendLine(LoadPack.Translate("La tâche a renvoyé les informations suivantes :"));
							mailBuilderBigbody.AppendLine("</p>");


							mailBuilderBigbody.AppendLine("<code>");
							// Line breaks are turned into HTML breaks; the rest of the message is
							// inserted unchanged.
							mailBuilderBigbody.AppendLine(outArgs.Message.Replace("\n", "<br/>"));
							mailBuilderBigbody.AppendLine("</code>");
						}
						else
						{
							mailBuilderBigbody.AppendLine("<p>");
							mailBuilderBigbody.AppendLine(LoadPack.Translate("La tâche n'a pas renvoyé d'information, ce qui signifie le plus souvent qu'elle s'est terminée sans erreur."));
							mailBuilderBigbody.AppendLine("</p>");
						}

						if (this.ModernLog == true && log != null)
						{
							// version 2385 -- n'affiche plus par défaut le journal d'activitée lorsqu'il contient plus de 5 entrée, pour ne mettre le journal qu'en cas d'erreur ou warning
							if (log.NbEntries > this.LogSendTrigger || log.HasErrors)
							{
								mailBuilderBigbody.AppendLine("<p>");
								mailBuilderBigbody.Append(LoadPack.Translate("Un journal d'activité est disponible pour cette tâche, "));
								mailBuilderBigbody.AppendLine(SUlogInfo.GetLien(log));
								mailBuilderBigbody.AppendLine("</p>");
							}
						}
						mailBuilderBigbody.AppendLine();

						DateTime next = this.GetNextExecution(DateTime.Now);
						// Filters out the year-2000 value returned when no next execution exists;
						// the duration is only shown alongside a valid next date.
						if (next.Year > 2000)
						{
							mailBuilderBigbody.AppendLine("<p class=\"notes\">");
							mailBuilderBigbody.AppendLine(LoadPack.StringFormat("Pour information, cette tâche a été planifiée pour s'exécuter de nouveau le {0} à {1}, heure locale du service.", next.ToLongDateString(), next.ToShortTimeString()));
							mailBuilderBigbody.AppendLine("</p>");

							mailBuilderBigbody.AppendLine("<p class=\"notes\">");
							mailBuilderBigbody.AppendLine(LoadPack.StringFormat("La tâche a été effectuée en {0}.", LoadPack.FormatDuration(end - start)));
							mailBuilderBigbody.AppendLine("</p>");
						}
						mailBuilderBigbody.AppendLine();

						mailBuilderBigbody.AppendLine("<div class=\"sign\"><p class=\"name\">");
						mailBuilderBigbody.AppendLine(LoadPack.Translate("Le planificateur de tâches."));
						mailBuilderBigbody.AppendLine("</p>");

						IMail.UMessage sendReportMailMessage = new IMail.UMessage();
						sendReportMailMessage.AddRecipients(SendReportTo);
						sendReportMailMessage.BigBody = mailBuilderBigbody.ToString();
						sendReportMailMessage.Subject = LoadPack.StringFormat("Tâche «{0}» finie !", this.Libelle);
						if (outArgs.IsError == true)
							sendReportMailMessage.SmallBody = string.Format("Bjr, la tâche automatisée '{0}' ne s'est pas exécutée correctement et a renvoyé des erreurs !", this.Libelle);
						else
							sendReportMailMessage.SmallBody = string.Format("Bjr, la tâche automatisée '{0}' s'est correctemente exécutée, sans erreur.", this.Libelle);
						if (next.Year > 2000)
							sendReportMailMessage.SmallBody += " " + string.Format("La prochaine éxécution sera le {0} à {1}.", next.ToShortDateString(), next.ToShortTimeString());

						if (outArgs.Attachments != null)
						{
							foreach (UMessageAttachment attach in outArgs.Attachments)
							{
								sendReportMailMessage.AddAttachment(attach);
							}
						}

						sendReportMailMessage.SendNow(originalCtx, "Tâches automatisées", true, true);
					}
				}
			}
			finally
			{
				// Runs even if saving or mailing throws, so the in-memory schedule always moves
				// forward from now.
				this.NextExecution = this.GetNextExecution(DateTime.Now);
			}

			return outArgs.Message;
		}

		/// <summary>
		/// Override point for the task's work; the base implementation does nothing.
		/// </summary>
		protected virtual void Run(ContexteReplicateur ctx, CronTacheRunOutArgs OutArgs)
		{
		}

		/// <summary>
		/// Delegates to the plugin's Control check with the daemon licence and the context's
		/// rights.
		/// </summary>
		protected virtual bool CanExecute(ContexteReplicateur ctx)
		{
			if (PluginInfos == null)
				return true;

			if (!PluginInfos.Control(ctx.Daemon.Licence, ctx.Rights))
				return false;
			else
				return true;
		}

		public Instruction InstructionSave()
		{
			// ToString ends with a space, so the split yields seven pieces; only the first six,
			// one per column, are used.
			string[] plans = this._Plan.ToString().Split(' ');
			
			// The label is stored lowercased, nextexecution is computed from now and lastexecution
			// is stamped with the current time.
			Field[] flds = new Field[] 
			{
				new Field("no_profil", this.NoProfil),
				new Field("no_rep_replicateur", this.NoReplicateur),
				new Field("libelle", Libelle.ToLower()),
				new Field("minutes", plans[0]),
				new Field("heures", plans[1]),
				new Field("jom", plans[2]),
				new Field("mois", plans[3]),
				new Field("annee", plans[4]),
				new Field("jos", plans[5]),
				new Field("operation", this._PluginEntryName),
				new RefXMLField("args", this.Config),
				new Field("options", Convert.ToString((int)this.Flags)),
				new Field("send_report_to", this.SendReportTo),
				new Field("nextexecution", StringSQL.FormatSQLUDateTime(this.GetNextExecution(DateTime.Now))),
				new Field("lastexecution", StringSQL.FormatSQLUDateTime(DateTime.Now))
				};

			if (this.NoTache == "")
				return new InstructionInsert("crontab", flds);
			else
				return new InstructionUpdate("crontab", flds, this.NoTache);
		}

		/// <summary>
		/// Quarantaine "0" deletes the row, any other value quarantines it.
		/// </summary>
		public Instruction InstructionDelete(String Quarantaine)
		{
			return InstructionDelete(this.NoTache, Quarantaine);
		}

        /// <summary>
        /// Always asks for deletion, never quarantine.
        /// </summary>
        public Instruction InstructionDelete()
        {
            TypeQuarantaine quarantaine = TypeQuarantaine.Supprimer;

            return new InstructionQuarantaine("crontab", this.NoTache, quarantaine);
        }

        public static Instruction InstructionDelete(string numero, String Quarantaine)
        {
            TypeQuarantaine quarantaine = TypeQuarantaine.Supprimer;

            if (Quarantaine != "0")
                quarantaine = TypeQuarantaine.Quarantaine;

            return new InstructionQuarantaine("crontab", numero, quarantaine);
        }

		/// <summary>
		/// Doubles single quotes so the value can sit inside a quoted SQL literal; null passes
		/// through.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		/// <summary>
		/// Reads a date stored under Cle in internaldatas. A missing key queues an insert of
		/// 1900-01-01 and returns that date; with SyncroAll, or when the stored text does not
		/// parse, 1900-01-01 is returned as well.
		/// </summary>
		public static DateTime GetDateRef(ContexteMetier ContexteMetier, String Cle, Boolean SyncroAll)
		{
			string sql = (string)ContexteMetier.SQLReader(string.Format("SELECT data_value FROM internaldatas WHERE data_name = '{0}'", EscapeSqlValue(Cle)));
			if (sql == null)
			{
				ContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InstSQL(string.Format("INSERT INTO internaldatas (data_name, data_value) VALUES('{0}', '{1}')", EscapeSqlValue(Cle), "1900-01-01")));
				return new DateTime(1900, 01, 01);
			}
			else
			{
				if (SyncroAll)
					return new DateTime(1900, 01, 01);
				else
				{
					try
					{
						return Convert.ToDateTime(sql);
					}
					catch
					{
						return new DateTime(1900, 01, 01);
					}
				}
			}
		}

        /// <summary>
        /// Queues an update of the stored date through the replicator; a null date stores
        /// 1900-01-01. Only an existing key is updated, so GetDateRef must have created it first.
        /// </summary>
        public static void InserDateRef(ContexteMetier ContexteMetier, String Cle, DateTime? date)
        {
            ContexteMetier.SendToReplicateur(new InstSQL(string.Format("UPDATE internaldatas SET data_value = '{1}' WHERE data_name = '{0}'", EscapeSqlValue(Cle), date == null ? "1900-01-01": StringSQL.FormatSQLDateTime(date.Value))));
        }
	}
}
