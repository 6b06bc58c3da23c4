/*
 * Builds a zipped, signed fiscal archive of ticket, invoice, duplicate and grand-total rows for
 * one register number (ContexteMetier.NUR) over a day, a calendar month or a twelve-month window,
 * and checks such archives afterwards. _WriteSql is the entry point: it calls GenerationDeArchive,
 * copies the resulting temporary zip under the zone's Archives folder and writes an audit line.
 * GenerationDeArchive runs a list of AR_ generator methods in turn. Each one queries the window
 * computed by CalculDate, writes one CSV entry named by NameFile through a CryptoStream that feeds
 * a SHA-256 hash, and appends signature-check failures to a shared error list. The documentation
 * page, the error log and matching audit logs are then added, the hash is finalized and its
 * signature is stored in Signature.txt outside the hashed data. The static Verification methods
 * recompute that hash from every other entry and compare it with the stored signature.
 */
using ICSharpCode.SharpZipLib.Zip;
using logger;
using LoadResources;
using NetworkLayer.Utilitaires;
using RepCommon;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace RepGestionBase.Replication
{
	/// <summary>
	/// Replication instruction whose write step produces the archive instead of SQL. The zip, hash
	/// stream and error list are passed from method to method as arguments, so the only fields of
	/// its own that generation reads are TGen and DateRef.
	/// </summary>
	public class InsArchive : Instruction
	{
		/// <summary>
		/// Boolean view of TGen, marked obsolete. Reading gives true only for JourDate, so AnneDate
		/// reads as false; assigning false always selects MoisDate, so this property can never set
		/// the yearly mode.
		/// </summary>
		[Obsolete]
		public bool Jour
		{
			get
			{
				return TGen == TypeGeneneration.JourDate;
			}
			set
			{
				if (value)
				{
					TGen = TypeGeneneration.JourDate;
				}
				else
				{
					TGen = TypeGeneneration.MoisDate;
				}
			}
		}

		/// <summary>
		/// Archive period, monthly by default. _WriteSql uses it to pick the output folder and file
		/// name, and GenerationDeArchive hands this field, not its own typeGeneneration argument,
		/// to every generator, so it decides the date window of each CSV.
		/// </summary>
		public TypeGeneneration TGen = TypeGeneneration.MoisDate;

		/// <summary>
		/// Processing date. It stays null after the parameterless constructor, and _WriteSql reads
		/// DateRef.Value in the UPDATEINSERT branch, which throws InvalidOperationException when no
		/// date was set.
		/// </summary>
		public DateTime? DateRef;

		public string Code;

		private const string NomSignature = "Signature.txt";

		/// <summary>
		/// Period covered by an archive: one day, the calendar month containing the date, or the
		/// twelve months ending with that month (see CalculDate). Each longer period also includes
		/// the grand-total files of the shorter ones, as the generator list in GenerationDeArchive
		/// shows.
		/// </summary>
		public enum TypeGeneneration
		{
			JourDate = 1,
			MoisDate = 3,
			AnneDate = 5
		}

		/// <summary>
		/// Common signature of every AR_ generator so GenerationDeArchive can queue them in one
		/// list. Signes collects error messages, zip is only used to open entries, and every CSV
		/// line goes through sha256stream, so it is hashed as it reaches the current zip entry.
		/// </summary>
		private delegate void delegateAR(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration);

		public InsArchive()
		{
		}

		/// <summary>
		/// Main constructor: sets the processing date, the code and the period directly.
		/// </summary>
		public InsArchive(DateTime DateRef, string Code, TypeGeneneration typeGeneneration)
		{
			this.DateRef = DateRef;
			this.Code = Code;
			TGen = typeGeneneration;
		}

		/// <summary>
		/// Same as the main constructor but chooses the period through the obsolete Jour property,
		/// so only daily or monthly archives can be requested this way.
		/// </summary>
		[Obsolete]
		public InsArchive(DateTime DateRef, string Code, bool Jour)
		{
			this.DateRef = DateRef;
			this.Code = Code;
			this.Jour = Jour;
		}

		protected internal override string _SqlQuery()
		{
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Write step of the instruction: generates and files the archive when the instruction is
		/// UPDATEINSERT, then registers a NoReturn for the table in every case.
		/// </summary>
		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			// Runs before Table and TypeInstruction are read below.
			_InitEnvironement(Operation);
			NoReturn item = new NoReturn(this, Table);
			// Only an UPDATEINSERT instruction produces an archive; any other type goes straight
			// to the NoReturn registration.
			if (TypeInstruction == TypeInstruction.UPDATEINSERT)
			{
				// Throws InvalidOperationException when DateRef is null, before any file is
				// created.
				DateTime dateTime = DateRef.Value;
				ContexteReplicateur contexteMetier = GetContexteMetier(Operation);
				// The archive is first built in a temporary file; the copies below overwrite any
				// archive already filed for the same period and NUR, so a rerun replaces the
				// earlier copy.
				string archive = GenerationDeArchive(contexteMetier, dateTime, TGen);
				switch (TGen)
				{
				// Daily: for NUR 3 the copy is named Archive followed by the yyyyMMdd date and
				// -NUR3.zip, in Archives/Journee. CreateDirectory does nothing when the folder
				// already exists.
				case TypeGeneneration.JourDate:
					Directory.CreateDirectory(Path.Combine(contexteMetier.Daemon.Config.ZonePath, "Archives/Journee"));
					File.Copy(archive, Path.Combine(contexteMetier.Daemon.Config.ZonePath, "Archives/Journee", $"Archive{dateTime:yyyyMMdd}-NUR{contexteMetier.NUR}.zip"), true);
					contexteMetier.Logs.NF525.Audit20_ArchivageFiscalPeriode(LoadPack.StringFormat("Période journalière {0:yyyyMMdd} pour le NUR {1}", dateTime, contexteMetier.NUR));
					break;
				// Monthly: same scheme with only yyyyMM in the name, in Archives/Mois, and the
				// same audit event as the daily case.
				case TypeGeneneration.MoisDate:
					Directory.CreateDirectory(Path.Combine(contexteMetier.Daemon.Config.ZonePath, "Archives/Mois"));
					File.Copy(archive, Path.Combine(contexteMetier.Daemon.Config.ZonePath, "Archives/Mois", $"Archive{dateTime:yyyyMM}-NUR{contexteMetier.NUR}.zip"), true);
					contexteMetier.Logs.NF525.Audit20_ArchivageFiscalPeriode(LoadPack.StringFormat("Période mensuel {0:yyyyMM} pour le NUR {1}", dateTime, contexteMetier.NUR));
					break;
				case TypeGeneneration.AnneDate:
				{
					// Yearly: CalculDate returns the first and last month of the twelve-month
					// window; for a date in March the name carries April of the previous year and
					// March of this year.
					CalculDate(TGen, dateTime, out var typedate, out var dateb, out var datef);
					Directory.CreateDirectory(Path.Combine(contexteMetier.Daemon.Config.ZonePath, "Archives/Annee"));
					File.Copy(archive, Path.Combine(contexteMetier.Daemon.Config.ZonePath, "Archives/Annee", $"Archive{dateb:yyyyMM}-{datef:yyyyMM}-NUR{contexteMetier.NUR}.zip"), true);
					// The placeholders are used in the order {0}, {2}, {1}: start month, end
					// month, then NUR, matching the argument order dateb, NUR, datef.
					contexteMetier.Logs.NF525.Audit30_ArchivageFiscalExercice(LoadPack.StringFormat("Période annuelle {0:yyyyMM} au {2:yyyyMM} pour le NUR {1}", dateb, contexteMetier.NUR, datef));
					break;
				}
				}
			}
			// Reached whichever period ran; if generation or copying throws, the type change and
			// the NoReturn below are both skipped because the exception propagates.
			TypeInstruction = TypeInstruction.UPDATE;
			NoReturns.Add(item);
		}

		/// <summary>
		/// Writes the signature of the finished SHA-256 hash as the single line of Signature.txt.
		/// </summary>
		private void SigneArchive(ZipOutputStream zip, HashAlgorithm HashAlgorithm)
		{
			// The entry is opened on zip directly, not through the CryptoStream, so the signature
			// text is not part of the hash it signs; the verification methods skip this entry when
			// they rebuild the hash.
			zip.PutNextEntry(new ZipEntry("Signature.txt"));
			using (StreamWriter streamWriter = new StreamWriter(new NonClosingStream(zip), Encoding.UTF8, 512))
			{
				// HashAlgorithm.Hash is only available once the hashing CryptoStream has been
				// disposed and the final block flushed, which is why GenerationDeArchive calls
				// this after its using block.
				streamWriter.WriteLine(Crypte.SignerHash(HashAlgorithm.Hash));
			}
		}

		/// <summary>
		/// Adds Erreur.log listing every signature or read error collected by the generators, and
		/// reports each one to the NF525 audit log as an integrity fault.
		/// </summary>
		private void SauvegardeErreur(ZipOutputStream zip, CryptoStream sha256stream, List<string> ListErreur)
		{
			// With no errors no Erreur.log entry is created at all, so its absence in an archive
			// means the list was empty.
			if (ListErreur.Count <= 0)
			{
				return;
			}
			// The text goes through sha256stream, so the error list is covered by the archive
			// signature.
			zip.PutNextEntry(new ZipEntry("Erreur.log"));
			using StreamWriter streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
			foreach (string listErreur in ListErreur)
			{
				streamWriter.WriteLine(listErreur);
				ULog.AppLog.NF525.Audit90_DefautIntegrite(listErreur);
			}
		}

		/// <summary>
		/// Copies the embedded HTML documentation from the piu-Ventes assembly into the archive.
		/// Assembly.Load throws if that assembly cannot be found, and a missing resource gives a
		/// null stream that makes the StreamReader constructor throw ArgumentNullException.
		/// </summary>
		private void SauvegardeDoc(ZipOutputStream zip, CryptoStream sha256stream)
		{
			using StreamReader streamReader = new StreamReader(Assembly.Load("piu-Ventes").GetManifestResourceStream("evroBex.Documentation de l'archive.html"));
			zip.PutNextEntry(new ZipEntry("Documentation de l'archive.html"));
			using StreamWriter streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
			// Copied line by line, so line endings are rewritten by WriteLine and the text is
			// re-encoded as UTF-8; the hash covers this rewritten text, not the raw resource
			// bytes.
			while (!streamReader.EndOfStream)
			{
				streamWriter.WriteLine(streamReader.ReadLine());
			}
		}

		/// <summary>
		/// Adds one audit log file under the folder cheminzip inside the zip, hashed like the CSV
		/// entries.
		/// </summary>
		private void AddFile(string Fichier, string cheminzip, ZipOutputStream zip, CryptoStream sha256stream)
		{
			using StreamReader streamReader = new StreamReader(File.Open(Fichier, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			// The file is opened with FileShare.ReadWrite so a log still held open for writing
			// elsewhere can be read. TrimEnd avoids a double slash: cheminzip audit-nf525/A/ and
			// file x.log give audit-nf525/A/x.log.
			zip.PutNextEntry(new ZipEntry(cheminzip.TrimEnd('/', '\\') + "/" + new FileInfo(Fichier).Name));
			using StreamWriter streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
			// Like SauvegardeDoc, the copy is line by line, so line endings and encoding follow
			// the StreamWriter, not the source file.
			while (!streamReader.EndOfStream)
			{
				streamWriter.WriteLine(streamReader.ReadLine());
			}
		}

		/// <summary>
		/// Maps a payment amount, its lowercased type code and the debit type to the label written
		/// in R13-614. A negative amount of type es gives Rendu monnaies for DEBIT and Sortie de
		/// caisse otherwise; a negative unknown code gives Remboursement.
		/// </summary>
		private string GetTypeReglement(decimal rg, string type_reg, TypeDebit typedebit)
		{
			// Zero is not negative, so a zero amount takes the positive branch below and is
			// labelled like a receipt.
			if (rg < decimal.Zero)
			{
				switch (type_reg)
				{
				// es is the only code whose label depends on typedebit.
				case "es":
					if (typedebit == TypeDebit.DEBIT)
					{
						return "Rendu monnaies";
					}
					return "Sortie de caisse";
				case "ep":
				case "rp":
				case "ea":
				case "ra":
				case "ec":
				case "rc":
				case "eh":
				case "rh":
				case "epa":
				case "rpp":
				case "cpp":
					return "Comptes clients";
				default:
					return "Remboursement";
				}
			}
			// Positive or zero amounts: fc gives Frais de caisse; the same customer-account codes
			// as the negative branch give Comptes clients; any other code gives Encaissement. fc
			// with a negative amount falls to Remboursement above.
			switch (type_reg)
			{
			case "fc":
				return "Frais de caisse";
			case "ep":
			case "ea":
			case "ec":
			case "eh":
			case "rp":
			case "ra":
			case "rc":
			case "rh":
			case "epa":
			case "rpp":
			case "cpp":
				return "Comptes clients";
			default:
				return "Encaissement";
			}
		}

		/// <summary>
		/// Builds the complete archive in a new temporary file and returns its path; the caller is
		/// responsible for copying or removing it.
		/// </summary>
		public string GenerationDeArchive(ContexteReplicateur ContexteMetier, DateTime DateTraitement, TypeGeneneration typeGeneneration)
		{
			// Logging within the block goes to the Archivages context; the scope is closed on both
			// normal and exceptional exit.
			using (ContexteMetier.UseLog("Archivages", sendLog: true, changeCtx: true))
			{
				// The temporary file is created before anything else, so a failure later leaves a
				// partial file behind whose path is not returned because the exception propagates.
				string newTmpFilename = ContexteMetier.Daemon.GetNewTmpFilename();
				FileStream fileStream = new FileStream(newTmpFilename, FileMode.Create);
				// The using-declared ZipOutputStream below is disposed at the end of this try
				// block, after Signature.txt is written, and before the finally closes fileStream.
				try
				{
					using ZipOutputStream zipOutputStream = new ZipOutputStream(fileStream);
					// One hash object accumulates every byte written through cryptoStream across
					// all entries, in entry order.
					HashAlgorithm hashAlgorithm = new SHA256Managed();
					hashAlgorithm.Initialize();
					List<string> erreurs = new List<string>();
					// The CryptoStream writes through a NonClosingStream wrapper, and
					// zipOutputStream is still written after this block ends (Signature.txt), so
					// the wrapper must leave it open when the CryptoStream is disposed; that
					// disposal is what finalizes the hash.
					using (CryptoStream cryptoStream = new CryptoStream(new NonClosingStream(zipOutputStream), hashAlgorithm, CryptoStreamMode.Write))
					{
						// List order is zip entry order and therefore hash order; the verification
						// methods replay entries in their stored order, so reordering here needs
						// no change there.
						List<delegateAR> generateurs = new List<delegateAR>();
						generateurs.Add(AR_R13_611);
						generateurs.Add(AR_R13_612);
						generateurs.Add(AR_R13_613T);
						generateurs.Add(AR_R13_613G);
						generateurs.Add(AR_R13_613F);
						generateurs.Add(AR_R13_614);
						generateurs.Add(AR_R13_63T);
						generateurs.Add(AR_R12_61);
						generateurs.Add(AR_R12_615);
						generateurs.Add(AR_R12_616_TVA);
						generateurs.Add(AR_R12_616_ACQ);
						generateurs.Add(AR_R1213_62);
						// Daily archives add the daily grand totals, monthly ones add daily and
						// monthly, yearly ones add all three levels, each once for tickets (R13)
						// and once for invoices (R12).
						switch (typeGeneneration)
						{
						case TypeGeneneration.JourDate:
							generateurs.Add(AR_R13_63J);
							generateurs.Add(AR_R12_63J);
							break;
						case TypeGeneneration.MoisDate:
							generateurs.Add(AR_R13_63J);
							generateurs.Add(AR_R12_63J);
							generateurs.Add(AR_R13_63M);
							generateurs.Add(AR_R12_63M);
							break;
						case TypeGeneneration.AnneDate:
							generateurs.Add(AR_R13_63J);
							generateurs.Add(AR_R12_63J);
							generateurs.Add(AR_R13_63M);
							generateurs.Add(AR_R12_63M);
							generateurs.Add(AR_R13_63E);
							generateurs.Add(AR_R12_63E);
							break;
						}
						// Generators run one after another; an exception from one ends the whole
						// generation, except in AR_R13_63T, which catches its own errors and
						// records them in erreurs.
						foreach (delegateAR generateur in generateurs)
						{
							// Every generator receives the TGen field rather than
							// typeGeneneration; _WriteSql passes TGen as the argument, which keeps
							// the generator list and the date windows on the same period.
							generateur(ContexteMetier, DateTraitement, erreurs, zipOutputStream, cryptoStream, TGen);
						}
						// The documentation and error log are written after all generators so that
						// Erreur.log contains the errors of every CSV.
						SauvegardeDoc(zipOutputStream, cryptoStream);
						SauvegardeErreur(zipOutputStream, cryptoStream, erreurs);
						// Creating the folder first keeps GetDirectories from throwing when no
						// audit log has ever been written.
						Directory.CreateDirectory(Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "audit-nf525"));
						string[] directories = Directory.GetDirectories(Path.Combine(ContexteMetier.Daemon.Config.ZonePath, "audit-nf525"));
						// Walks two levels below audit-nf525 and looks for log files in each
						// second-level folder.
						foreach (string dossier in directories)
						{
							string[] sousDossiers = Directory.GetDirectories(dossier);
							foreach (string sousDossier in sousDossiers)
							{
								string searchPattern = "";
								switch (typeGeneneration)
								{
								// Daily pattern matches exactly one name: audit-nf525-, the
								// yyyyMMdd date, then -NUR and the register number, ending in
								// .log.
								case TypeGeneneration.JourDate:
									searchPattern = $"audit-nf525-{DateTraitement:yyyyMMdd}-NUR{ContexteMetier.NUR}.log";
									break;
								case TypeGeneneration.MoisDate:
									// Monthly: the * after yyyyMM matches any day digits, so every
									// daily log of that month for this NUR is included.
									searchPattern = $"audit-nf525-{DateTraitement:yyyyMM}*-NUR{ContexteMetier.NUR}.log";
									break;
								case TypeGeneneration.AnneDate:
									// Yearly: the pattern uses the calendar year of
									// DateTraitement, whereas the CSV window from CalculDate is
									// the twelve months ending with its month.
									searchPattern = $"audit-nf525-{DateTraitement:yyyy}*-NUR{ContexteMetier.NUR}.log";
									break;
								}
								string[] files = Directory.GetFiles(sousDossier, searchPattern);
								foreach (string fichier in files)
								{
									// The entry path keeps only the first-level folder name; the
									// second-level folder name does not appear inside the zip.
									AddFile(fichier, "audit-nf525/" + new DirectoryInfo(dossier).Name, zipOutputStream, cryptoStream);
								}
							}
						}
					}
					// Called after the using block, once the CryptoStream has finalized the hash;
					// calling it inside the block would read an unfinished hash.
					SigneArchive(zipOutputStream, hashAlgorithm);
				}
				finally
				{
					// Runs on success and on failure, so the temporary file handle is released
					// either way.
					fileStream.Close();
				}
				return newTmpFilename;
			}
		}

		/// <summary>
		/// Writes R13-611, one row per ticket (ligvte) of this NUR whose sale header falls in the
		/// window, and checks each ticket's stored signature.
		/// </summary>
		private void AR_R13_611(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			// Shared with the row delegate and the finally block, so the last open writer is
			// closed even when the query throws.
			StreamWriter streamWriter = null;
			try
			{
				// Register of the currently open entry. The first row opens an entry through the
				// null test whatever this holds.
				long nur = 0L;
				string nom = "";
				// typedate is always datecreate, whichever period is chosen, and names the entvte
				// column the window applies to.
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				// A dedicated connection, disposed when the method returns.
				using var connexion = ContexteMetier.GetNewConnexion();
				// Ticket ids carry the NUR in their low 14 bits and a sequence number above them:
				// id 49155 is 3 * 16384 + 3, so NUR 3, sequence 3. Rows are ordered by NUR, then
				// sequence, and both window bounds are inclusive. Each column read below must stay
				// in the same order as this SELECT list.
				connexion.SQLReader($"SELECT l.no_ligvte, l.version, l.ticket,\r\nre.raisonsociale, re.nom, re.adresse1, re.adresse2, re.adresse3, re.code_postal, re.ville, re.pays, re.siret, re.code_naf, re.tva_intra, ru.code_user, ru.nom || ' ' || ru.prenom, rp.code_user, rp.nom, e.caisse, l.heure, l.typevente, l.annulation, l.n_ligne, l.modeecole, COALESCE(l.tiketmail, false), COALESCE(l.tiketclient, false), COALESCE(l.nomlogiciel, ''), l.no_ligvteann,  l.signature\r\n                        FROM ligvte AS l\r\n                        LEFT JOIN rev_entite AS re USING(no_rev_entite)\r\n                        LEFT JOIN rev_user AS ru USING(no_rev_user)\r\n                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = l.no_rev_profil)\r\n                        LEFT JOIN entvte AS e USING(no_entvte)\r\n                        WHERE e.{typedate} >= '{StringSQL.FormatSQLDate(dateb)}' and e.{typedate} <= '{StringSQL.FormatSQLDate(datef)}' and l.no_ligvte & 16383 = {ContexteMetier.NUR} and e.ouverture is not null\r\n                         ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noLigne = data.DataReader.GetInt64(col++);
					// Every row passes the WHERE test on the low bits of l.no_ligvte, so after the
					// first row this test stays false and one entry is written per call. With no
					// rows no entry exists, and the archive simply lacks this CSV.
					if (streamWriter == null || nur != (noLigne & 0x3FFF))
					{
						nur = noLigne & 0x3FFF;
						// Closing before PutNextEntry flushes the writer's buffered text into the
						// previous entry; in the other order the leftover bytes would land in the
						// new entry.
						streamWriter?.Close();
						nom = NameFile("R13-611", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						// Headers and rows are assembled with tabs, then tabs become commas.
						streamWriter.WriteLine("ENC-NID\tENC-TIK-NUM\tENC-TIK-TAG-VER\tENC-TIK-PRN-NBR\tENC-TIK-SOC-ETS\tENC-TIK-SOC-ID\tENC-TIK-SOC-ADR-1\tENC-TIK-SOC-ADR-2\tENC-TIK-SOC-ADR-3\tENC-TIK-SOC-CCP\tENC-TIK-SOC-VIL\tENC-TIK-SOC-PAY\tENC-TIK-SOC-SIR\tENC-TIK-SOC-NAF\tENC-TIK-SOC-TVA\tENC-TIK-VEN-NID\tENC-TIK-VEN-NOM\tENC-TIK-OPS-NID\tENC-TIK-OPS-NOM\tENC-TIK-CAI-NID\tENC-TIK-CLI-NBR\tENC-TIK-HOR-GDH\tENC-OPE-TYP\tENC-TIK-DOC-TYP\tENC-TIK-LIG-NBR\tENC-TIK-STA\tENC-TIK-NET\tENC-TIK-DEM\tENC-TIK-LOG\tENC-TIK-ORI-NUM\tReport de la signature électronique\tsignature de la ligne précédente\tENC-TIK-TAG-SIG".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noLigne));
					stringBuilder.Append("\t");
					string ticket = Signature.FormatNF525DocumentTicket(noLigne);
					stringBuilder.Append(ticket);
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525Version(data.DataReader.GetInt64(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					// Constant value 1 written for every ticket.
					stringBuilder.Append("1");
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					TypeDebit pt = (TypeDebit)data.DataReader.GetInt64(col++);
					bool mode_ecole = data.DataReader.GetBoolean(col++);
					stringBuilder.Append(Signature.GetTypeOperation(pt, mode_ecole, IsRechargePartielle: false));
					stringBuilder.Append("\t");
					stringBuilder.Append("Ticket");
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetBoolean(col++) ? "MODE ECOLE" : "Normal");
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetBoolean(col++) ? "vrai" : "faux");
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetBoolean(col++) ? "vrai" : "faux");
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					// IsDBNull advances col, so the value is read back at col - 1; a null
					// cancelled-ticket id leaves the column empty.
					if (!data.DataReader.IsDBNull(col++))
					{
						stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col - 1)));
					}
					stringBuilder.Append("\t");
					// Commas inside data become semicolons before the signature is appended, so
					// they cannot add CSV columns, while the signature's own tabs become commas
					// and fill the last three header columns.
					stringBuilder.Replace(',', ';');
					// The signature column holds three tab-separated parts, matching the three
					// last header columns; only part [2] is checked below.
					string signature = data.DataReader.GetString(col++);
					stringBuilder.Append(signature);
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
					// The string to sign is rebuilt from the database by
					// Signature.GetChaineVenteASigner and checked against part [2]. A mismatch is
					// recorded in Signes but does not stop the export, and the row is already
					// written.
					if (!Crypte.Verifier(Signature.GetChaineVenteASigner(ContexteMetier, noLigne), signature.Split('\t')[2]))
					{
						Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, ticket));
					}
				});
			}
			finally
			{
				// Closes the last writer so its text is flushed before the next generator opens a
				// new entry.
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-612, one row per sold item (detvte) of the tickets in the window, ordered by
		/// ticket then line code. No signature is checked, so Signes is never written here.
		/// </summary>
		private void AR_R13_612(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				// Runs on ContexteMetier itself rather than a dedicated connection. The entry test
				// inside the delegate uses the low bits of d.no_detvte, while the WHERE clause
				// filters on l.no_ligvte.
				ContexteMetier.SQLReader($"SELECT d.no_detvte, d.no_ligvte, d.code_ligne, d.code, d.no_classification, l.exterieur, lp.libelle, d.qt_vte, d.code_tva, d.taxe1, 'A', d.pv, d.pvuht, d.pv, d.remise + d.remiseartttc, d.pvtht, d.pvtttc, lp.tailleenvente, lp.unite, l.typevente, l.annulation, rp.code_user, d.heure, re.code_entite, e.caisse, ru.code_user, COALESCE(d.garantielegale, ''), COALESCE(d.garantiedure, '')\r\n                        FROM detvte as d\r\n                        LEFT JOIN rev_user AS ru USING(no_rev_user)\r\n                        LEFT JOIN libelleproduit as lp USING(no_libelleproduit)\r\n                        LEFT JOIN ligvte AS l USING(no_ligvte)\r\n                        LEFT JOIN rev_entite AS re USING(no_rev_entite)                       \r\n                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = l.no_rev_profil)\r\n                        LEFT JOIN entvte AS e USING(no_entvte)\r\n                        WHERE e.{typedate} >= '{StringSQL.FormatSQLDate(dateb)}' and e.{typedate} <= '{StringSQL.FormatSQLDate(datef)}' and l.no_ligvte & 16383 = {ContexteMetier.NUR} and e.ouverture is not null\r\n                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14, d.code_ligne ", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noDetail = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noDetail & 0x3FFF))
					{
						nur = noDetail & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R13-612", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-NID\tENC-TIK-ORI-NUM\tENC-TIK-LIG-NUM\tENC-TIK-LIG-PRO-NID\tENC-TIK-LIG-ORI\tENC-TIK-LIG-PRO-LIB\tENC-TIK-LIG-PRO-QTE\tENC-TIK-LIG-TAX-NID\tENC-TIK-LIG-TAX-TXX\tENC-TIK-TAR-NID\tENC-TIK-TAR-PRX\tENC-TIK-LIG-PRO-MHT\tENC-TIK-LIG-PRO-TTC\tENC-TIK-LIG-REM-TOT\tENC-TIK-LIG-TOT-MHT\tENC-TIK-LIG-TOT-TTC\tENC-TIK-LIG-QTE\tENC-TIK-LIG-UDM\tENC-TIK-LIG-OPE-TYP\tENC-TIK-LIG-USR-NID\tENC-TIK-LIG-HOR-GDH\tENC-TIK-LIG-PEP-CTE-NUM\tENC-TIK-LIG-CAI-NID\tENC-TIK-LIG-VEN-NID\tENC-TIK-LIG-LEG\tENC-TIK-LIG-DUR".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noDetail));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTicket(data.DataReader.GetInt64(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					bool passage = false;
					// A non-null product code is written trimmed and the following classification
					// column is skipped with col++; otherwise the classification id is written
					// with the RFS prefix.
					if (!data.DataReader.IsDBNull(col++))
					{
						stringBuilder.Append(data.DataReader.GetString(col - 1).Trim());
						col++;
					}
					else
					{
						long classification = data.DataReader.GetInt64(col++);
						// A classification of 16384 sets passage, which becomes the third argument
						// of GetTypeOperation below.
						passage = classification == 16384;
						stringBuilder.Append("RFS" + Signature.FormatNF525DocumentNoInterne(classification));
					}
					stringBuilder.Append("\t");
					if (data.DataReader.GetBoolean(col++))
					{
						stringBuilder.Append("Ex");
					}
					else
					{
						stringBuilder.Append("In");
					}
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					// Quantity is kept as an int because it is reused for the metric conversion
					// further down.
					int quantite = data.DataReader.GetInt32(col++);
					stringBuilder.Append(quantite.ToString());
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					// tailleenvente and the unit code select the metric columns: with AUCUN both
					// columns stay empty, otherwise ConvertionMetrique converts the quantity with
					// the size and writes the unit symbol.
					int taille = data.DataReader.GetInt32(col++);
					SystemeMetrique su = (SystemeMetrique)data.DataReader.GetInt32(col++);
					if (su == SystemeMetrique.AUCUN)
					{
						stringBuilder.Append("\t");
						stringBuilder.Append("\t");
					}
					else
					{
						stringBuilder.Append(ConvertionMetrique.Qte(su, Convert.ToDecimal(quantite), taille));
						stringBuilder.Append("\t");
						stringBuilder.Append(ConvertionMetrique.SymboleMetrique(su));
						stringBuilder.Append("\t");
					}
					TypeDebit pt = (TypeDebit)data.DataReader.GetInt64(col++);
					bool mode_ecole = data.DataReader.GetBoolean(col++);
					stringBuilder.Append(Signature.GetTypeOperation(pt, mode_ecole, passage));
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					// Same comma-to-semicolon then tab-to-comma conversion as the other CSVs; with
					// no signature here, both can run in one chain.
					stringBuilder.Replace(',', ';').Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-613T, the VAT breakdown of each ticket (tvavte), ordered by ticket and VAT
		/// line.
		/// </summary>
		private void AR_R13_613T(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				// The discount column is the sum of the ticket discount and the item discounts,
				// computed in SQL.
				ContexteMetier.SQLReader($"SELECT ta.no_tvavte, ta.no_ligvte, ta.pvtht, ta.code_tva, ta.taxe1, ta.tva, ta.remisettc + ta.remiseartttc, ta.pvtttc  \r\n                        FROM tvavte as ta\r\n                        LEFT JOIN ligvte AS l USING(no_ligvte)  \r\n                        LEFT JOIN rev_entite AS re USING(no_rev_entite)                        \r\n                        LEFT JOIN entvte AS e USING(no_entvte)\r\n                        WHERE e.{typedate} >= '{StringSQL.FormatSQLDate(dateb)}' and e.{typedate} <= '{StringSQL.FormatSQLDate(datef)}' and l.no_ligvte & 16383 = {ContexteMetier.NUR} and e.ouverture is not null\r\n                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14, ta.code_ligne ", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noTva = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noTva & 0x3FFF))
					{
						nur = noTva & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R13-613T", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-NID\tENC-TIK-ORI-NUM\tENC-TIK-TOT-MHT\tENC-TIK-TVA-NID\tENC-TIK-TVA-TXX\tENC-TIK-TVA-MTN\tENC-TIK-REM-MTN\tENC-TIK-TOT-TTC".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noTva));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTicket(data.DataReader.GetInt64(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';').Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-613G, the totals of each ticket: net, gross and ticket discount, with a NULL
		/// discount read as 0.
		/// </summary>
		private void AR_R13_613G(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				// l.no_ligvte is selected twice; the second copy is skipped below because the
				// ticket number is derived from the first.
				ContexteMetier.SQLReader($"SELECT l.no_ligvte, l.no_ligvte, l.pvtht, l.pvtttc, COALESCE(l.remisettc, 0)\r\n                        FROM ligvte AS l\r\n                        LEFT JOIN rev_entite AS re USING(no_rev_entite)\r\n                        LEFT JOIN entvte AS e USING(no_entvte)\r\n                        WHERE e.{typedate} >= '{StringSQL.FormatSQLDate(dateb)}' and e.{typedate} <= '{StringSQL.FormatSQLDate(datef)}' and l.no_ligvte & 16383 = {ContexteMetier.NUR} and e.ouverture is not null\r\n                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noLigne = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noLigne & 0x3FFF))
					{
						nur = noLigne & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R13-613G", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-NID\tENC-TIK-ORI-NUM\tENC-TIK-TOT-MHT\tENC-TIK-TOT-TTC\tENC-TIK-REM-MTN".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noLigne));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTicket(noLigne));
					stringBuilder.Append("\t");
					// Skips the duplicated id column so the next read lands on pvtht.
					col++;
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';').Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-613F, loyalty data for each ticket: customer account number, points of the
		/// ticket and point balance.
		/// </summary>
		private void AR_R13_613F(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				ContexteMetier.SQLReader($"SELECT l.no_ligvte,  l.no_carte_compte, l.n_point, l.soldepoint\r\n                        FROM ligvte AS l\r\n                        LEFT JOIN rev_entite AS re USING(no_rev_entite)\r\n                        LEFT JOIN entvte AS e USING(no_entvte)\r\n                        WHERE e.{typedate} >= '{StringSQL.FormatSQLDate(dateb)}' and e.{typedate} <= '{StringSQL.FormatSQLDate(datef)}' and l.no_ligvte & 16383 = {ContexteMetier.NUR} and e.ouverture is not null\r\n                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noLigne = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noLigne & 0x3FFF))
					{
						nur = noLigne & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R13-613F", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-NID\tENC-TIK-ORI-NUM\tENC-TIK-CLI-CTE-NUM\tENC-TIK-FID-PTS\tENC-TIK-FID-PTS-SOL".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noLigne));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTicket(noLigne));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)));
					stringBuilder.Append("\t");
					// Points are appended as plain integers, without the NF525 number formatting
					// used for ids.
					stringBuilder.Append(data.DataReader.GetInt32(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetInt32(col++));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';').Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-614, one row per payment (modreg) of the tickets in the window, ordered by
		/// ticket then by payment NUR and sequence.
		/// </summary>
		private void AR_R13_614(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				// Payment types whose flag has bit 4096 set are left out of the export.
				ContexteMetier.SQLReader($"SELECT mr.no_modreg, mr.no_ligvte, mr.rg, rr.type_reg, rr.libelle, l.typevente, mo.code_int_a, mr.taux, rr.libelledevise, mr.valeurdevise, l.annulation, rp.code_user, l.heure, l.no_carte_compte \r\n                        FROM modreg as mr\r\n                        LEFT JOIN rev_reglement as rr USING(no_rev_reglement)\r\n\t\t\t\t\t\tLEFT JOIN monnaies as mo on(mo.no_monnaies = rr.no_monnaies) \r\n                        LEFT JOIN ligvte AS l USING(no_ligvte)\r\n                        LEFT JOIN rev_entite AS re USING(no_rev_entite)\r\n                        LEFT JOIN rev_user AS ru USING(no_rev_user)\r\n                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = l.no_rev_profil)\r\n                        LEFT JOIN entvte AS e USING(no_entvte)\r\n                        WHERE e.{typedate} >= '{StringSQL.FormatSQLDate(dateb)}' and e.{typedate} <= '{StringSQL.FormatSQLDate(datef)}' AND rr.flag & {4096} <> {4096} and l.no_ligvte & 16383 = {ContexteMetier.NUR} and e.ouverture is not null\r\n                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14, mr.no_modreg & 16383, mr.no_modreg >> 14", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noReglement = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noReglement & 0x3FFF))
					{
						nur = noReglement & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R13-614", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-NID\tENC-TIK-ORI-NUM\tENC-TIK-REG-TYP\tENC-TIK-REG-NUM\tENC-TIK-REG-MOD-LIB\tENC-TIK-REG-MTN\tENC-TIK-REG-QTE\tENC-TIK-REG-DEV-NUM\tENC-TIK-REG-DEV-TDC\tENC-TIK-REG-DEV-LIB\tENC-TIK-REG-DEV-MTN\tENC-TIK-REG-OPE-TYP\tENC-TIK-REG-USR-NID\tENC-TIK-REG-HOR-GDH\tENC-TIK-REG-CTE-NUM".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noReglement));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTicket(data.DataReader.GetInt64(col++)));
					stringBuilder.Append("\t");
					decimal rg = data.DataReader.GetDecimal(col++);
					// Lowercased so the lowercase codes in GetTypeReglement match whatever case is
					// stored; the lowercase code is also what the CSV shows.
					string typeReglement = data.DataReader.GetString(col++).ToLower();
					string libelle = data.DataReader.GetString(col++);
					TypeDebit typedebit = (TypeDebit)data.DataReader.GetInt64(col++);
					stringBuilder.Append(GetTypeReglement(rg, typeReglement, typedebit));
					stringBuilder.Append("\t");
					stringBuilder.Append(typeReglement);
					stringBuilder.Append("\t");
					// Negative es rows get a fixed label instead of the payment type's own label,
					// matching the change-given case of GetTypeReglement.
					if (rg < decimal.Zero && typeReglement == "es")
					{
						stringBuilder.Append("rendu monnaies");
					}
					else
					{
						stringBuilder.Append(libelle);
					}
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(rg));
					stringBuilder.Append("\t");
					stringBuilder.Append("1");
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTaux(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					// The annulation column is what goes into GetTypeOperation's second argument
					// for payments.
					bool annulation = data.DataReader.GetBoolean(col++);
					stringBuilder.Append(Signature.GetTypeOperation(typedebit, annulation, IsRechargePartielle: false));
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';').Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R1213-62, one row per duplicate print (duplicata) made in the window, for tickets
		/// and invoices alike, and checks each duplicate's signature.
		/// </summary>
		private void AR_R1213_62(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				// Unlike the ticket queries, the window is on du.heure with an exclusive upper
				// bound of the day after datef, so the whole last day is included even when heure
				// has a time part: a monthly window ends just before the first of the next month.
				connexion.SQLReader($"SELECT du.no_duplicata, du.no_ligvte, f.codefsoc, f.annee, f.codefacture, du.ticket, du.type_impression, ru.code_user, du.heure, COALESCE(du.version, 0), COALESCE(du.motif, ''), du.signature\r\n                        FROM duplicata as du\r\n                        LEFT JOIN rev_user AS ru USING(no_rev_user)\r\n                        LEFT JOIN facture AS f USING(no_facture)                    \r\n                        WHERE du.heure >= '{StringSQL.FormatSQLDate(dateb)}' and du.heure < '{StringSQL.FormatSQLDate(datef.AddDays(1.0))}' and du.no_duplicata & 16383 = {ContexteMetier.NUR}\r\n                        ORDER BY du.no_duplicata & 16383, du.no_duplicata >> 14 ", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noDuplicata = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noDuplicata & 0x3FFF))
					{
						nur = noDuplicata & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R1213-62", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENCFAC-DUP-NID\tENCFAC-DUP-ORI-NUM ou FAC-NUM\tENCFAC-DUP-PRN-NUM\tENCFAC-DUP-TYP\tENCFAC-DUP-OPS-NID\tENCFAC-DUP-HOR-GDH\tENCFAC-DUP-VER\tENCFAC-SIG-MOTIF\tReport de la signature électronique\tsignature de la ligne précédente\tENCFAC-DUP-TAG-SIG".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noDuplicata));
					stringBuilder.Append("\t");
					string document = "";
					// A duplicate refers either to a ticket or to an invoice. With a ticket, its
					// formatted number is used and col += 3 skips the three invoice-number
					// columns; otherwise the invoice number is company code + year + formatted
					// number.
					if (!data.DataReader.IsDBNull(col++))
					{
						document = Signature.FormatNF525DocumentTicket(data.DataReader.GetInt64(col - 1));
						col += 3;
					}
					else
					{
						string codeSociete = data.DataReader.GetString(col++);
						string annee = data.DataReader.GetString(col++);
						long numero = data.DataReader.GetInt64(col++);
						document = codeSociete + annee + Signature.FormatNF525DocumentNoInterne2(numero);
					}
					stringBuilder.Append(document);
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetInt64(col++));
					stringBuilder.Append("\t");
					// type_impression is written as the name of the TypeDocumment enum value.
					stringBuilder.Append(((TypeDocumment)data.DataReader.GetInt32(col++)).ToString());
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525Version(data.DataReader.GetInt64(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					string signature = data.DataReader.GetString(col++);
					stringBuilder.Append(signature);
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
					// Verified like a ticket through GetChaineDuplicataASigner; the error message
					// names the ticket or invoice number built above.
					if (!Crypte.Verifier(Signature.GetChaineDuplicataASigner(ContexteMetier, noDuplicata), signature.Split('\t')[2]))
					{
						Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, document));
					}
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R12-61, one row per invoice (facture) created in the window, with company,
		/// customer, totals and linked documents, and checks each invoice signature.
		/// </summary>
		private void AR_R12_61(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				// Two subqueries gather, per invoice, the linked ticket and stock-movement ids and
				// the distinct dates of those documents as arrays. The self-join brings in the
				// invoice whose no_last_facture points at this one. The status column is true when
				// the invoice is cancelled or has itself been replaced.
				connexion.SQLReader($"SELECT f.no_facture, f.codefsoc, f.annee, f.codefacture, COALESCE(f.sens, 0), f.type, f.t_annulation or f.no_last_facture is not null, f.datecreation, f.heure,     \r\n                        (SELECT ARRAY_ACCUM(no_doc) FROM ((SELECT no_ligvte as no_doc FROM ligvtefacture as lf WHERE lf.no_facture = f.no_facture\r\n                                UNION\r\n                         SELECT no_mvtmagasin as no_doc FROM mvtmagasinfacture as lf WHERE lf.no_facture = f.no_facture) ORDER BY no_doc) as doc),\r\n                        (SELECT ARRAY_ACCUM(distinct date_doc) FROM ((SELECT date_vte as date_doc, lf.no_ligvte as no_doc  FROM ligvtefacture as lf LEFT JOIN ligvte USING(no_ligvte) LEFT JOIN entvte USING(no_entvte) WHERE lf.no_facture = f.no_facture\r\n                        UNION\r\n                         SELECT datevaleur as date_doc, lf.no_mvtmagasin as no_doc FROM mvtmagasinfacture as lf LEFT JOIN mvtmagasin USING(no_mvtmagasin) WHERE lf.no_facture = f.no_facture) ORDER BY no_doc) as doc),\r\n                         of.codefsoc, of.annee, of.codefacture, rp.code_user, \r\n                        re.no_rev_entite, re.nom, re.raisonsociale, re.adresse1, re.adresse2, re.adresse3, re.code_postal, re.ville, re.pays,\r\n                        COALESCE(re.formejuridique, ''), COALESCE(re.capitalsocial, ''), COALESCE(re.tva_intra,''), COALESCE(re.siret,''), COALESCE(re.rcs,''), COALESCE(re.villedugreffe,''), COALESCE(re.rm,''), COALESCE(re.code_naf,''),\r\n                         f.ac_raisonsociale != '', f.no_rev_client, f.no_membre,  f.ac_nom,  f.ac_raisonsociale, f.ac_adresse1, f.ac_adresse2,  f.ac_adresse3,  f.ac_code_poste,  f.ac_ville, COALESCE(f.ac_pays, ''), COALESCE(f.ac_tva_intra, ''), COALESCE(f.ac_siret, ''), COALESCE(f.ac_rcs, ''), \r\n                           f.ecotaxeht, f.pvtht, COALESCE(f.remisettc, 0), COALESCE(f.frais, 0), COALESCE(f.tva, 0), f.pvtttc, COALESCE(f.acompte, 0), COALESCE(f.montantnet ,0), f.version, f.nomlogiciel, COALESCE(f.typeversion, 0), f.dateexigibilite, f.typeservice, f.signature\r\n                        FROM facture as f\r\n                        LEFT JOIN rev_entite AS re USING(no_rev_entite) \r\n                        LEFT JOIN rev_entite AS rc ON(rc.no_rev_entite = f.no_rev_client) \r\n                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = f.no_rev_profil)\r\n                        LEFT JOIN facture AS of ON(of.no_last_facture = f.no_facture)\r\n                       \r\n                        WHERE f.datecreation >= '{StringSQL.FormatSQLDate(dateb)}' and f.datecreation <= '{StringSQL.FormatSQLDate(datef)}' and f.no_facture & 16383 = {ContexteMetier.NUR}\r\n                        ORDER BY f.codefsoc, f.annee, f.codefacture ", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noFacture = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noFacture & 0x3FFF))
					{
						nur = noFacture & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R12-61", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("FAC-NID\tFAC-NUM\tFAC-TYP\tCatégorie de la facture\tStatut de la facture\tFAC-DAT\tFAC-GD\tFAC-ID-TICKET FAC-ID-DES ou FAC-ID-INT\tFAC-LIV-DAT\tFAC-NUM\tFAC-OPS-NID\tSOC-NID\tSOC-RSO\tSOC-RSO\tSOC-ADR\tSOC-ADR\tSOC-ADR\tSOC-CCP\tSOC-VIL\tSOC-PAYS\tSOC-TYPE\tSOC-CAPITAL\tSOC-TVA-NUM\tSOC-SIRET\tSOC-RCS\tSOC-GREFFE\tSOC-METIER\tSOC-NAF\tCLI-TYPE\tCLI-NUM ou TIE-NUM\tCLI-RSO ou TIE-RSO\tCLI-RSO ou TIE-RSO\tCLI-ADR ou TIE-ADR\tCLI-ADR ou TIE-ADR\tCLI-ADR ou TIE-ADR\tCLI-CCP ou TIE-CCP\tCLI-VIL ou TIE-VIL\tCLI-PAYS ou TIE-PAYS\tCLI-TVA-NUM\tCLI-SIR\tCLI-RCS\tFAC-ECT-MTN\tFAC-TOT-MHT\tFAC-RIS-MTT\tFAC-FRA-MTT\tFAC-TOT-TVA\tFAC-TOT-TTC-MTN\tFAC-REG-ACPT\tFAC-MTN-NET\tFAC-VER\tFAC-VER-NOM\tFacture créée sur une version antérieure à la version 10\tFAC-REG-DAT\tFAC-TYP-BSM\tReport de la signature électronique\tsignature de la ligne précédente\tFAC-SIG".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					string noInterne = Signature.FormatNF525DocumentNoInterne(noFacture);
					stringBuilder.Append(noInterne);
					stringBuilder.Append("\t");
					string codeSociete = data.DataReader.GetString(col++);
					string annee = data.DataReader.GetString(col++);
					long numero = data.DataReader.GetInt64(col++);
					// Invoice number: company code, then year, then the number formatted by
					// FormatNF525DocumentNoInterne2.
					string numeroFacture = codeSociete + annee + Signature.FormatNF525DocumentNoInterne2(numero);
					stringBuilder.Append(numeroFacture);
					stringBuilder.Append("\t");
					int sens = data.DataReader.GetInt32(col++);
					string typeFacture = "Autre";
					// sens 1 is Facture, -1 is Avoir; anything else, including the 0 that COALESCE
					// gives for NULL, is Autre.
					switch (sens)
					{
					case 1:
						typeFacture = "Facture";
						break;
					case -1:
						typeFacture = "Avoir";
						break;
					}
					stringBuilder.Append(typeFacture);
					stringBuilder.Append("\t");
					string categorie = "";
					string prefixe = "";
					// The invoice type picks a category label and a one-letter prefix for the
					// linked document ids; an unknown type leaves both empty.
					switch (data.DataReader.GetInt32(col++))
					{
					case 0:
						categorie = "Ticket";
						prefixe = "T";
						break;
					case 1:
						categorie = "Destockage";
						prefixe = "D";
						break;
					case 2:
						categorie = "Interne";
						prefixe = "I";
						break;
					}
					stringBuilder.Append(categorie);
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetBoolean(col++) ? "Annuler" : "Normal");
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDate(data.DataReader.GetDateTime(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(col++)));
					stringBuilder.Append("\t");
					// Linked ids are joined with |, each with the prefix: type 0 with ids a and b
					// gives Ta|Tb once formatted. The trailing | is cut; an empty array gives an
					// empty column.
					long[] documents = (long[])data.DataReader.GetValue(col++);
					string liste = "";
					foreach (long document in documents)
					{
						liste = liste + prefixe + Signature.FormatNF525DocumentNoInterne(Convert.ToInt64(document)) + "|";
					}
					if (liste != "")
					{
						liste = liste.Substring(0, liste.Length - 1);
					}
					stringBuilder.Append(liste);
					stringBuilder.Append("\t");
					// Document dates are joined the same way, without a prefix.
					DateTime[] dates = (DateTime[])data.DataReader.GetValue(col++);
					liste = "";
					foreach (DateTime date in dates)
					{
						liste = liste + Signature.FormatNF525DocumentDate(Convert.ToDateTime(date)) + "|";
					}
					if (liste != "")
					{
						liste = liste.Substring(0, liste.Length - 1);
					}
					stringBuilder.Append(liste);
					stringBuilder.Append("\t");
					string numeroFactureOrigine;
					// When the related invoice exists its three number parts are read; otherwise
					// the column stays empty and col += 2 skips year and number so later reads
					// stay aligned.
					if (!data.DataReader.IsDBNull(col++))
					{
						string codeSocieteOrigine = data.DataReader.GetString(col - 1);
						string anneeOrigine = data.DataReader.GetString(col++);
						long numeroOrigine = data.DataReader.GetInt64(col++);
						numeroFactureOrigine = codeSocieteOrigine + anneeOrigine + Signature.FormatNF525DocumentNoInterne2(numeroOrigine);
					}
					else
					{
						numeroFactureOrigine = "";
						col += 2;
					}
					stringBuilder.Append(numeroFactureOrigine);
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					// Customer type is PROFESSIONNEL for every non-ticket invoice and for ticket
					// invoices whose ac_raisonsociale is not empty (the boolean computed in SQL);
					// only ticket invoices without a company name are PARTICULIER.
					string typeClient = "PARTICULIER";
					bool professionnel = data.DataReader.GetBoolean(col++);
					if (prefixe != "T" || professionnel)
					{
						typeClient = "PROFESSIONNEL";
					}
					stringBuilder.AppendFormat(typeClient, Array.Empty<object>());
					stringBuilder.Append("\t");
					if (!data.DataReader.IsDBNull(col++))
					{
						stringBuilder.AppendFormat("I" + Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col - 1)), Array.Empty<object>());
						col++;
					}
					else
					{
						stringBuilder.AppendFormat("C" + Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					}
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525Version(data.DataReader.GetInt64(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					// Any typeversion other than 1, including the 0 from COALESCE, writes Oui.
					stringBuilder.Append((data.DataReader.GetInt32(col++) != 1) ? "Oui" : "Non");
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDate(data.DataReader.GetDateTime(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetInt32(col++));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					string signature = data.DataReader.GetString(col++);
					stringBuilder.Append(signature);
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
					// Checked through GetChaineFactureASigner; the error names both the internal
					// id and the invoice number.
					if (!Crypte.Verifier(Signature.GetChaineFactureASigner(ContexteMetier, noFacture), signature.Split('\t')[2]))
					{
						Signes.Add(string.Format("Fichier {0} Facture {1} : erreur de signature", nom, noInterne + " - " + numeroFacture));
					}
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R12-615, one row per invoice line, ordered by invoice number and line number.
		/// </summary>
		private void AR_R12_615(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				connexion.SQLReader($"SELECT f.no_facture, f.codefsoc, f.annee, f.codefacture, fl.no_facturelig, fl.nligne, COALESCE(fl.code_modele, ''), COALESCE(fl.niveau1, ''), COALESCE(fl.niveau2, ''), COALESCE(fl.niveau3, ''), COALESCE(fl.niveau4, ''), COALESCE(fl.taille, '') ,COALESCE(fl.libelleproduit, ''), fl.qt_vte, COALESCE(fl.unite, ''), fl.pvuht, fl.pvtht, fl.code_tva, fl.taxe1, fl.pvuttc, fl.tva, fl.pvtttc, fl.dateliv, COALESCE(fl.code, ''),fl.ecotaxe, fl.ecotaxeht, fl.remiseht, fl.remisettc, COALESCE(fl.garantielegale, ''), COALESCE(fl.garantiedure, '')\r\n                        FROM facture as f\r\n                        LEFT JOIN rev_entite AS re USING(no_rev_entite) \r\n                        LEFT JOIN rev_entite AS rc ON(rc.no_rev_entite = f.no_rev_client) \r\n                        LEFT JOIN rev_user AS rp ON(rp.no_rev_user = f.no_rev_profil)\r\n                        LEFT JOIN facturelien as flien USING(no_facture)                        \r\n                        LEFT JOIN facturelig as fl USING(no_facturelien)\r\n                        WHERE f.datecreation >= '{StringSQL.FormatSQLDate(dateb)}' and f.datecreation <= '{StringSQL.FormatSQLDate(datef)}' and f.no_facture & 16383 = {ContexteMetier.NUR}\r\n                        ORDER BY f.codefsoc, f.annee, f.codefacture, fl.nligne ", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noFacture = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noFacture & 0x3FFF))
					{
						nur = noFacture & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R12-615", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("FAC-NID\tFAC-NUM\tFAC-LIG-NID\tFAC-LIG-NUM\tFAC-LIG-PRO-NID\tFAC-LIG-PRO-LIB\tFAC-LIG-PRO-QTE\tFAC-LIG-UDM\tFAC-LIG-PRO-MHT\tFAC-LIG-TOT-MHT\tFAC-LIG-TVA-NID\tFAC-LIG-TVA-TXX\tFAC-LIG-PRO-TTC\tFAC-LIG-TVA-TOT\tFAC-LIG-TOT-TTC\tFAC-LIV-DAT\tFAC-LIG-EAN\tFAC-LIG-ECT-ID\tFAC-LIG-ECT-MTN\tFAC-LIG-MIN-MNT\tFAC-LIG-MIN-MNT\tFAC-LIG-LEG\tFAC-LIG-DURENC".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noFacture));
					stringBuilder.Append("\t");
					string codeSociete = data.DataReader.GetString(col++);
					string annee = data.DataReader.GetString(col++);
					long numero = data.DataReader.GetInt64(col++);
					string numeroFacture = codeSociete + annee + Signature.FormatNF525DocumentNoInterne2(numero);
					stringBuilder.Append(numeroFacture);
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(data.DataReader.GetInt32(col++).ToString(), Array.Empty<object>());
					stringBuilder.Append("\t");
					string produit = "";
					// Builds the product label from six columns; the Trim at each step removes the
					// leading space and absorbs empty parts: M1, four empty levels, then L give M1
					// L.
					for (int i = 0; i < 6; i++)
					{
						produit = produit.Trim() + " " + data.DataReader.GetString(col++);
					}
					stringBuilder.Append(produit);
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(data.DataReader.GetInt32(col++).ToString(), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentDate(data.DataReader.GetDateTime(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					// The ecotaxe flag is written as oui or non.
					stringBuilder.AppendFormat(data.DataReader.GetBoolean(col++) ? "oui" : "non", Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R12-616-TVA, the VAT breakdown of each invoice from tvafacture, ordered by
		/// invoice number and VAT line.
		/// </summary>
		private void AR_R12_616_TVA(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				connexion.SQLReader($"SELECT f.no_facture, f.codefsoc, f.annee, f.codefacture, tf.pvtht,tf.tva,tf.code_tva,tf.taxe1,tf.ecotaxeht,tf.remisettc + tf.remiseartttc \r\n                        FROM facture as f\r\n                        LEFT JOIN tvafacture AS tf USING(no_facture)\r\n                       \r\n                        WHERE f.datecreation >= '{StringSQL.FormatSQLDate(dateb)}' and f.datecreation <= '{StringSQL.FormatSQLDate(datef)}' and f.no_facture & 16383 = {ContexteMetier.NUR}\r\n                        ORDER BY f.codefsoc, f.annee, f.codefacture,tf.code_ligne  ", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noFacture = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noFacture & 0x3FFF))
					{
						nur = noFacture & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R12-616-TVA", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("FAC-NID\tFAC-NUM\tFAC-TAX-BAS-TOT-MHT\tFAC-TAX-TOT-MHT\tFAC-TAX-TVA-NID\tFAC-TAX-TVA-TXX\tFAC-ECT-MTN\tFAC-RIS-MTT".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noFacture));
					stringBuilder.Append("\t");
					string codeSociete = data.DataReader.GetString(col++);
					string annee = data.DataReader.GetString(col++);
					long numero = data.DataReader.GetInt64(col++);
					string numeroFacture = codeSociete + annee + Signature.FormatNF525DocumentNoInterne2(numero);
					stringBuilder.Append(numeroFacture);
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentTaxe(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R12-616-ACQ, the payments recorded on each invoice; invoices without any payment
		/// produce no row because of the not-null filter.
		/// </summary>
		private void AR_R12_616_ACQ(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				connexion.SQLReader($"SELECT f.no_facture, f.codefsoc, f.annee, f.codefacture, \r\n                        fmr.no_modreg, fmr.type_reg, fmr.libelle, fmr.rg FROM facture as f\r\n                        LEFT JOIN facturelien AS fl USING(no_facture)\r\n                        LEFT JOIN facturemodreg AS fmr USING(no_facturelien)\r\n                       \r\n                        WHERE f.datecreation >= '{StringSQL.FormatSQLDate(dateb)}' and f.datecreation <= '{StringSQL.FormatSQLDate(datef)}' and f.no_facture & 16383 = {ContexteMetier.NUR} and no_facturemodreg is not null\r\n                        ORDER BY f.codefsoc, f.annee, f.codefacture,fl.no_facturelien, fmr.no_modreg  ", delegate(SQLReaderResult data)
				{
					int col = 0;
					long noFacture = data.DataReader.GetInt64(col++);
					if (streamWriter == null || nur != (noFacture & 0x3FFF))
					{
						nur = noFacture & 0x3FFF;
						streamWriter?.Close();
						nom = NameFile("R12-616-ACQ", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("FAC-NID\tFAC-NUM\tFAC-REG-ID\tFAC-REG-MODE\tFAC-REG-MODELIB\tFAC-REG-MODEMTN".Replace('\t', ','));
					}
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(Signature.FormatNF525DocumentNoInterne(noFacture));
					stringBuilder.Append("\t");
					string codeSociete = data.DataReader.GetString(col++);
					string annee = data.DataReader.GetString(col++);
					long numero = data.DataReader.GetInt64(col++);
					string numeroFacture = codeSociete + annee + Signature.FormatNF525DocumentNoInterne2(numero);
					stringBuilder.Append(numeroFacture);
					stringBuilder.Append("\t");
					stringBuilder.AppendFormat(Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(col++)), Array.Empty<object>());
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetString(col++));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(col++)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-63T, the grand total stored per ticket (grandticket), and checks each
		/// signature. Unlike the other generators, read errors are caught and recorded instead of
		/// ending the archive.
		/// </summary>
		private void AR_R13_63T(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out var typedate, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				connexion.SQLReader($"SELECT e.no_ligvte, e.montantpartaux, e.heurecloture, e.gt, e.gtr, e.gtp, l.modeecole, e.signature, e.no_ligvte\r\n                        FROM grandticket AS e\r\n                        LEFT JOIN ligvte as l USING(no_ligvte)\r\n                        LEFT JOIN entvte AS ee USING(no_entvte)\r\n                         WHERE ee.{typedate} >= '{StringSQL.FormatSQLDate(dateb)}' and ee.{typedate} <= '{StringSQL.FormatSQLDate(datef)}' and l.no_ligvte & 16383 = {ContexteMetier.NUR}\r\n                        ORDER BY l.no_ligvte & 16383, l.no_ligvte >> 14 ", delegate(SQLReaderResult data)
				{
					// The entry is opened on the first row without any NUR comparison.
					if (streamWriter == null)
					{
						nur = ContexteMetier.NUR;
						streamWriter?.Close();
						nom = NameFile("R13-63T", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-GTT-ORI-NUM\tENC-GTT-MTN-TVA-TTC\tENC-GTT-HOR-GDH\tENC-GTT-TTC\tENC-GTT-PER-TTC\tENC-GTT-PER-TTC-ABS\tENC-TIK-STA\tReport de la signature électronique\tsignature de la ligne précédente\tENC-GTT-TAG-SIG".Replace('\t', ','));
					}
					// Starts at -1 because every read below uses ++col.
					int col = -1;
					StringBuilder stringBuilder = new StringBuilder();
					string ticket = Signature.FormatNF525DocumentNoInterne(data.DataReader.GetInt64(++col));
					// A row whose closing time (column 2) is NULL is reported as a signature error
					// and not written; return leaves only this row's callback, and the query
					// continues with the next row.
					if (data.DataReader.IsDBNull(2))
					{
						Signes.Add(string.Format("Fichier {0} grandticket ticket : {1} : erreur de signature", nom, ticket));
						return;
					}
					stringBuilder.Append(ticket);
					stringBuilder.Append("\t");
					// NULL in the per-rate amounts is written as the text null.
					if (!data.DataReader.IsDBNull(++col))
					{
						stringBuilder.Append(data.DataReader.GetString(col));
					}
					else
					{
						stringBuilder.Append("null");
					}
					stringBuilder.Append("\t");
					if (!data.DataReader.IsDBNull(++col))
					{
						stringBuilder.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(col)));
					}
					else
					{
						stringBuilder.Append("null");
					}
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(data.DataReader.GetBoolean(++col) ? "MODE ECOLE" : "Normal");
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					string signature = data.DataReader.GetString(++col);
					stringBuilder.Append(signature);
					// Unlike most generators, this second replacement runs after the signature is
					// appended, so commas inside the signature text also become semicolons before
					// the tabs are turned into commas.
					stringBuilder.Replace(',', ';');
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
					// The last column repeats e.no_ligvte so the ticket id can be passed to
					// GetChaineGrandTicketASigner.
					if (!Crypte.Verifier(Signature.GetChaineGrandTicketASigner(ContexteMetier, data.DataReader.GetInt64(++col)), signature.Split('\t')[2]))
					{
						Signes.Add(string.Format("Fichier {0} grandticket {1} : erreur de signature", nom, ticket));
					}
				});
			}
			catch (Exception ex)
			{
				// Any exception, including one thrown by the query itself, is logged as a warning
				// and listed in Erreur.log; generation then carries on with the next generator,
				// and the rows already written stay in the entry.
				ContexteMetier.Logs.Warning(ex);
				Signes.Add(string.Format("Fichier {0} grandticket : erreur de lecture {1}", "R13-63T", ex.Message));
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-63J, the daily grand totals of tickets for the window, and checks each
		/// signature against the day decoded from the grand-total code.
		/// </summary>
		private void AR_R13_63J(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out _, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				// Codes are compared as text: from the yyyyMMdd of dateb up to the yyyyMMdd of
				// datef followed by 9999, so any code starting with a day of the window and
				// followed by up to four digits passes.
				connexion.SQLReader($"SELECT e.code_grandtotal, e.montantpartaux, e.heurecloture, e.gt, e.gtr, e.gtp, e.signature\r\n                        FROM grandtotal AS e\r\n                        WHERE upper(e.code_grandtotal) >= '{dateb:yyyyMMdd}' and upper(e.code_grandtotal) <= '{datef:yyyyMMdd}9999' and e.no_grandtotal & 16383 = {ContexteMetier.NUR}\r\n                        ORDER BY e.no_grandtotal & 16383, e.no_grandtotal >> 14 ", delegate(SQLReaderResult data)
				{
					long codeGrandTotal = data.DataReader.GetInt64(0);
					if (streamWriter == null)
					{
						nur = ContexteMetier.NUR;
						streamWriter?.Close();
						nom = NameFile("R13-63J", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-GTJ-ORI-NUM\tENC-GTJ-MTN-TVA-TTC\tENC-GTJ-HOR-GDH\tENC-GTJ-TTC\tENC-GTJ-PER-TTC\tENC-GTJ-PER-TTC-ABS\tReport de la signature électronique\tsignature de la ligne précédente\tENC-GTJ-TAG-SIG".Replace('\t', ','));
					}
					int col = 0;
					StringBuilder stringBuilder = new StringBuilder();
					string numero = Signature.FormatNF525DocumentGrandTotalTicket(data.DataReader.GetInt64(col));
					// A NULL closing time is reported as a signature error and the row is not
					// written.
					if (data.DataReader.IsDBNull(2))
					{
						Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, numero));
					}
					else
					{
						stringBuilder.Append(numero);
						stringBuilder.Append("\t");
						if (!data.DataReader.IsDBNull(++col))
						{
							stringBuilder.Append(data.DataReader.GetString(col));
						}
						else
						{
							stringBuilder.Append("null");
						}
						stringBuilder.Append("\t");
						stringBuilder.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++col)));
						stringBuilder.Append("\t");
						stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
						stringBuilder.Append("\t");
						stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
						stringBuilder.Append("\t");
						stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
						stringBuilder.Append("\t");
						stringBuilder.Replace(',', ';');
						string signature = data.DataReader.GetString(++col);
						stringBuilder.Append(signature);
						stringBuilder.Replace(',', ';');
						stringBuilder.Replace('\t', ',');
						streamWriter.WriteLine(stringBuilder.ToString());
						string code = codeGrandTotal.ToString();
						// The first eight digits of the code are read as year, month and day; a
						// code that does not start with a valid yyyyMMdd makes the DateTime
						// constructor throw.
						if (!Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(ContexteMetier, new DateTime(Convert.ToInt32(code.Substring(0, 4)), Convert.ToInt32(code.Substring(4, 2)), Convert.ToInt32(code.Substring(6, 2))), ContexteMetier.NUR), signature.Split('\t')[2]))
						{
							Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, numero));
						}
					}
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-63M, the monthly grand totals of tickets; the same method serves invoices
		/// through R12-63M, which selects the _fac columns.
		/// </summary>
		private void AR_R13_63M(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out _, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				// The empty interpolations keep the column names identical to the invoice version,
				// where _fac is inserted at the same places. Codes between yyyyMM of dateb and
				// yyyyMM of datef followed by 9999 are kept.
				connexion.SQLReader($"SELECT e.code_grandtotalperiode, e.montantpartaux{""}, e.heurecloture, e.gt{""}, e.gtr{""}, e.gtp{""}, e.signature{""}\r\n                        FROM  grandtotalperiode AS e\r\n                        WHERE upper(e.code_grandtotalperiode) >= '{dateb:yyyyMM}' and upper(e.code_grandtotalperiode) <= '{datef:yyyyMM}9999'  and e.no_grandtotalperiode & 16383 = {ContexteMetier.NUR} ORDER BY e.code_grandtotalperiode & 16383, e.code_grandtotalperiode >> 14", delegate(SQLReaderResult data)
				{
					data.DataReader.GetInt64(0);
					if (streamWriter == null)
					{
						streamWriter?.Close();
						nom = NameFile("R13-63M", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-GTM-ORI-NUM\tENC-GTM-MTN-TVA-TTC\tENC-GTM-HOR-GDH\tENC-GTM-TTC\tENC-GTM-PER-TTC\tENC-GTM-PER-TTC-ABS\tReport de la signature électronique\tsignature de la ligne précédente\tENC-GTM-TAG-SIG".Replace('\t', ','));
					}
					int col = 0;
					StringBuilder stringBuilder = new StringBuilder();
					// The code must be an int whose first six digits are year and month; the
					// signature is checked for day 1 of that month.
					string code = data.DataReader.GetInt32(col).ToString();
					stringBuilder.Append(code);
					stringBuilder.Append("\t");
					if (!data.DataReader.IsDBNull(++col))
					{
						stringBuilder.Append(data.DataReader.GetString(col));
					}
					else
					{
						stringBuilder.Append("null");
					}
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					string signature = data.DataReader.GetString(++col);
					stringBuilder.Append(signature);
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
					if (!Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeASigner(ContexteMetier, new DateTime(Convert.ToInt32(code.Substring(0, 4)), Convert.ToInt32(code.Substring(4, 2)), 1), ContexteMetier.NUR, ""), signature.Split('\t')[2]))
					{
						Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, code));
					}
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R13-63E, the grand total of the fiscal year; it produces nothing for daily and
		/// monthly archives even if called.
		/// </summary>
		private void AR_R13_63E(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			switch (typeGeneneration)
			{
			case TypeGeneneration.JourDate:
			case TypeGeneneration.MoisDate:
				return;
			}
			StreamWriter streamWriter = null;
			try
			{
				string nom = "";
				using var connexion = ContexteMetier.GetNewConnexion();
				// Only one code is read: the yyyyMM of DateTraitement followed by the NUR digits
				// and converted to int, so NUR 3 appends one digit to the six-digit year-month.
				connexion.SQLReader($"SELECT e.code_grandtotalperiodeExercice, e.montantpartaux{""}, e.heurecloture, e.gt{""}, e.gtr{""}, e.gtp{""}, e.signature{""}\r\n                        FROM  grandtotalperiodeExercice AS e\r\n                        WHERE e.code_grandtotalperiodeExercice = {Convert.ToInt32($"{DateTraitement:yyyyMM}{ContexteMetier.NUR}")} ", delegate(SQLReaderResult data)
				{
					data.DataReader.GetInt64(0);
					if (streamWriter == null)
					{
						streamWriter?.Close();
						nom = NameFile("R13-63E", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("ENC-GTE-ORI-NUM\tENC-GTE-MTN-TVA-TTC\tENC-GTE-HOR-GDH\tENC-GTE-TTC\tENC-GTE-PER-TTC\tENC-GTE-PER-TTC-ABS\tReport de la signature électronique\tsignature de la ligne précédente\tENC-GTE-TAG-SIG".Replace('\t', ','));
					}
					int col = 0;
					StringBuilder stringBuilder = new StringBuilder();
					string code = data.DataReader.GetInt32(col).ToString();
					stringBuilder.Append(code);
					stringBuilder.Append("\t");
					if (!data.DataReader.IsDBNull(++col))
					{
						stringBuilder.Append(data.DataReader.GetString(col));
					}
					else
					{
						stringBuilder.Append("null");
					}
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					string signature = data.DataReader.GetString(++col);
					stringBuilder.Append(signature);
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
					// The string to sign is rebuilt from DateTraitement itself, not from the code
					// read back.
					if (!Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeExerciceASigner(ContexteMetier, DateTraitement, ContexteMetier.NUR, ""), signature.Split('\t')[2]))
					{
						Signes.Add(string.Format("Fichier {0} Vente {1} : erreur de signature", nom, code));
					}
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R12-63J, the daily grand totals of invoices, reading the _fac columns of
		/// grandtotal and only rows with version 10 or above.
		/// </summary>
		private void AR_R12_63J(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				long nur = 0L;
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out _, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				connexion.SQLReader($"SELECT e.code_grandtotal, e.montantpartaux_fac, e.heurecloture, e.gt_fac, e.gtr_fac, e.gtp_fac, e.signature_fac\r\n                        FROM grandtotal AS e\r\n                        WHERE upper(e.code_grandtotal) >= '{dateb:yyyyMMdd}' and upper(e.code_grandtotal) <= '{datef:yyyyMMdd}9999' and e.no_grandtotal & 16383 = {ContexteMetier.NUR} and version >= 10 \r\n                        ORDER BY e.no_grandtotal & 16383, e.no_grandtotal >> 14 ", delegate(SQLReaderResult data)
				{
					long codeGrandTotal = data.DataReader.GetInt64(0);
					if (streamWriter == null)
					{
						nur = ContexteMetier.NUR;
						streamWriter?.Close();
						nom = NameFile("R12-63J", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("FAC-GTJ-ORI-ID\tFAC-GTJ-MTN-TVA-TTC\tFAC-GTJ-HOR-GDH\tFAC-GTJ-TTC\tFAC-GTJ-PER-TTC\tFAC-GTJ-PER-TTC-ABS\tReport de la signature électronique\tsignature de la ligne précédente\tFAC-GTJ-TAG-SIG".Replace('\t', ','));
					}
					int col = 0;
					StringBuilder stringBuilder = new StringBuilder();
					string numero = Signature.FormatNF525DocumentGrandTotalTicket(data.DataReader.GetInt64(col));
					if (data.DataReader.IsDBNull(2))
					{
						Signes.Add(string.Format("Fichier {0} facture {1} : erreur de signature", nom, numero));
					}
					else
					{
						stringBuilder.Append(numero);
						stringBuilder.Append("\t");
						if (!data.DataReader.IsDBNull(++col))
						{
							stringBuilder.Append(data.DataReader.GetString(col));
						}
						else
						{
							stringBuilder.Append("null");
						}
						stringBuilder.Append("\t");
						stringBuilder.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++col)));
						stringBuilder.Append("\t");
						stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
						stringBuilder.Append("\t");
						stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
						stringBuilder.Append("\t");
						stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
						stringBuilder.Append("\t");
						stringBuilder.Replace(',', ';');
						string signature = data.DataReader.GetString(++col);
						// An empty signature is replaced by two tabs so the row still has three
						// signature columns and Split yields an empty part [2], which is then
						// checked and reported instead of throwing an index error.
						if (signature == null || signature == "")
						{
							signature = "\t\t";
						}
						stringBuilder.Append(signature);
						stringBuilder.Replace('\t', ',');
						streamWriter.WriteLine(stringBuilder.ToString());
						string code = codeGrandTotal.ToString();
						// Same date decoding as R13-63J, with the _fac suffix telling
						// GetChaineGrandTotalJournalierASigner to use the invoice totals.
						if (!Crypte.Verifier(Signature.GetChaineGrandTotalJournalierASigner(ContexteMetier, new DateTime(Convert.ToInt32(code.Substring(0, 4)), Convert.ToInt32(code.Substring(4, 2)), Convert.ToInt32(code.Substring(6, 2))), ContexteMetier.NUR, "_fac"), signature.Split('\t')[2]))
						{
							Signes.Add(string.Format("Fichier {0} facture {1} : erreur de signature", nom, numero));
						}
					}
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R12-63M, the monthly grand totals of invoices from the _fac columns of
		/// grandtotalperiode, for version 10 or above.
		/// </summary>
		private void AR_R12_63M(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			StreamWriter streamWriter = null;
			try
			{
				string nom = "";
				CalculDate(typeGeneneration, DateTraitement, out _, out var dateb, out var datef);
				using var connexion = ContexteMetier.GetNewConnexion();
				connexion.SQLReader($"SELECT e.code_grandtotalperiode, e.montantpartaux{"_fac"}, e.heurecloture, e.gt{"_fac"}, e.gtr{"_fac"}, e.gtp{"_fac"}, e.signature{"_fac"}\r\n                        FROM  grandtotalperiode AS e\r\n                        WHERE upper(e.code_grandtotalperiode) >= '{dateb:yyyyMM}' and upper(e.code_grandtotalperiode) <= '{datef:yyyyMM}9999'  and e.no_grandtotalperiode & 16383 = {ContexteMetier.NUR} and version >= 10  ORDER BY e.code_grandtotalperiode & 16383, e.code_grandtotalperiode >> 14", delegate(SQLReaderResult data)
				{
					data.DataReader.GetInt64(0);
					if (streamWriter == null)
					{
						streamWriter?.Close();
						nom = NameFile("R12-63M", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("FAC-GTM-ORI-ID\tFAC-GTM-MTN-TVA-TTC\tFAC-GTM-HOR-GDH\tFAC-GTM-TTC\tFAC-GTM-PER-TTC\tFAC-GTM-PER-TTC-ABS\tReport de la signature électronique\tsignature de la ligne précédente\tFAC-GTM-TAG-SIG".Replace('\t', ','));
					}
					int col = 0;
					StringBuilder stringBuilder = new StringBuilder();
					string code = data.DataReader.GetInt32(col).ToString();
					stringBuilder.Append(code);
					stringBuilder.Append("\t");
					if (!data.DataReader.IsDBNull(++col))
					{
						stringBuilder.Append(data.DataReader.GetString(col));
					}
					else
					{
						stringBuilder.Append("null");
					}
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					string signature = data.DataReader.GetString(++col);
					// Empty signatures are padded to three empty parts, as in R12-63J, so part [2]
					// exists.
					if (signature == null || signature == "")
					{
						signature = "\t\t";
					}
					stringBuilder.Append(signature);
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
					if (!Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeASigner(ContexteMetier, new DateTime(Convert.ToInt32(code.Substring(0, 4)), Convert.ToInt32(code.Substring(4, 2)), 1), ContexteMetier.NUR, "_fac"), signature.Split('\t')[2]))
					{
						Signes.Add(string.Format("Fichier {0} facture {1} : erreur de signature", nom, code));
					}
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Writes R12-63E, the yearly grand total of invoices; like R13-63E it returns at once for
		/// daily and monthly periods.
		/// </summary>
		private void AR_R12_63E(ContexteReplicateur ContexteMetier, DateTime DateTraitement, List<string> Signes, ZipOutputStream zip, CryptoStream sha256stream, TypeGeneneration typeGeneneration)
		{
			switch (typeGeneneration)
			{
			case TypeGeneneration.JourDate:
			case TypeGeneneration.MoisDate:
				return;
			}
			StreamWriter streamWriter = null;
			try
			{
				string nom = "";
				using var connexion = ContexteMetier.GetNewConnexion();
				connexion.SQLReader($"SELECT e.code_grandtotalperiodeExercice, e.montantpartaux{"_fac"}, e.heurecloture, e.gt{"_fac"}, e.gtr{"_fac"}, e.gtp{"_fac"}, e.signature{"_fac"}\r\n                        FROM  grandtotalperiodeExercice AS e\r\n                        WHERE e.code_grandtotalperiodeExercice = {Convert.ToInt32($"{DateTraitement:yyyyMM}{ContexteMetier.NUR}")} and version >= 10 ", delegate(SQLReaderResult data)
				{
					data.DataReader.GetInt64(0);
					if (streamWriter == null)
					{
						streamWriter?.Close();
						nom = NameFile("R12-63E", typeGeneneration, DateTraitement, ContexteMetier.NUR);
						zip.PutNextEntry(new ZipEntry(nom));
						streamWriter = new StreamWriter(new NonClosingStream(sha256stream), Encoding.UTF8, 512);
						streamWriter.WriteLine("FAC-GTE-ORI-ID\tFAC-GTE-MTN-TVA-TTC\tFAC-GTE-HOR-GDH\tFAC-GTE-TTC\tFAC-GTE-PER-TTC\tFAC-GTE-PER-TTC-ABS\tReport de la signature électronique\tsignature de la ligne précédente\tFAC-GTE-TAG-SIG".Replace('\t', ','));
					}
					int col = 0;
					StringBuilder stringBuilder = new StringBuilder();
					string code = data.DataReader.GetInt32(col).ToString();
					stringBuilder.Append(code);
					stringBuilder.Append("\t");
					if (!data.DataReader.IsDBNull(++col))
					{
						stringBuilder.Append(data.DataReader.GetString(col));
					}
					else
					{
						stringBuilder.Append("null");
					}
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentGDH(data.DataReader.GetDateTime(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Append(Signature.FormatNF525DocumentDecimal(data.DataReader.GetDecimal(++col)));
					stringBuilder.Append("\t");
					stringBuilder.Replace(',', ';');
					string signature = data.DataReader.GetString(++col);
					// Same padding of an empty signature as the other invoice grand-total files.
					if (signature == null || signature == "")
					{
						signature = "\t\t";
					}
					stringBuilder.Append(signature);
					stringBuilder.Replace('\t', ',');
					streamWriter.WriteLine(stringBuilder.ToString());
					if (!Crypte.Verifier(Signature.GetChaineGrandTotalPeriodeExerciceASigner(ContexteMetier, DateTraitement, ContexteMetier.NUR, "_fac"), signature.Split('\t')[2]))
					{
						Signes.Add(string.Format("Fichier {0} facture {1} : erreur de signature", nom, code));
					}
				});
			}
			finally
			{
				streamWriter?.Close();
			}
		}

		/// <summary>
		/// Builds a CSV entry name from the generator name, the period and the NUR. For R13-611 and
		/// NUR 3: AR-R13-611-J-DS-yyyyMMdd-NUR3.csv daily, AR-R13-611-M-DS-yyyyMM-NUR3.csv monthly,
		/// and AR-R13-611-E-DS- followed by the start and end months for yearly. An unlisted enum
		/// value gives an empty name.
		/// </summary>
		private string NameFile(string nom, TypeGeneneration typeGeneneration, DateTime DateTraitement, int nur)
		{
			string result = "";
			switch (typeGeneneration)
			{
			case TypeGeneneration.JourDate:
				result = string.Format("AR-{2}-J-DS-{0:yyyyMMdd}-NUR{1}.csv", DateTraitement, nur, nom);
				break;
			case TypeGeneneration.MoisDate:
				result = $"AR-{nom}-M{"-DS"}-{DateTraitement:yyyyMM}-NUR{nur}.csv";
				break;
			case TypeGeneneration.AnneDate:
			{
				CalculDate(typeGeneneration, DateTraitement, out _, out var dateb, out var datef);
				result = $"AR-{nom}-E{"-DS"}-{dateb:yyyyMM}-{datef:yyyyMM}-NUR{nur}.csv";
				break;
			}
			}
			return result;
		}

		/// <summary>
		/// Computes the inclusive date window of a period; typedate is always datecreate. For a day
		/// in a 31-day month, monthly gives the 1st to the 31st; yearly keeps that end and moves
		/// the start back eleven months, so a day in March spans the previous April 1 to March 31.
		/// Daily returns DateTraitement for both ends.
		/// </summary>
		private void CalculDate(TypeGeneneration typeGeneneration, DateTime DateTraitement, out string typedate, out DateTime dateb, out DateTime datef)
		{
			switch (typeGeneneration)
			{
			case TypeGeneneration.MoisDate:
				typedate = "datecreate";
				// Subtracting Day - 1 days lands on the first of the month; any time part of
				// DateTraitement is kept.
				dateb = DateTraitement.AddDays(1 - DateTraitement.Day);
				// First of next month minus one day gives the last day, whatever the month length.
				datef = dateb.AddMonths(1).AddDays(-1.0);
				break;
			case TypeGeneneration.AnneDate:
				typedate = "datecreate";
				dateb = DateTraitement.AddDays(1 - DateTraitement.Day);
				datef = dateb.AddMonths(1).AddDays(-1.0);
				dateb = dateb.AddMonths(-11);
				break;
			default:
				typedate = "datecreate";
				dateb = DateTraitement;
				datef = DateTraitement;
				break;
			}
		}

		/// <summary>
		/// Checks a generated archive: hashes the uncompressed content of every entry except
		/// Signature.txt, in stored order, and verifies the last line of Signature.txt against that
		/// hash. Throws when no signature line is found.
		/// </summary>
		public static bool VerificationGrandTotalPeriode(string nameFile)
		{
			string text = null;
			HashAlgorithm hashAlgorithm = new SHA256Managed();
			// The hash stream writes to Stream.Null; only the digest is needed, and it is final
			// once this block ends, before Hash is read below.
			using (CryptoStream destination = new CryptoStream(Stream.Null, hashAlgorithm, CryptoStreamMode.Write))
			{
				using FileStream stream = new FileStream(nameFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				using ZipInputStream zipInputStream = new ZipInputStream(stream);
				ZipEntry nextEntry;
				// The file is opened with read-write access, so a read-only archive cannot be
				// checked.
				while ((nextEntry = zipInputStream.GetNextEntry()) != null)
				{
					if (nextEntry.Name == "Signature.txt")
					{
						using StreamReader streamReader = new StreamReader(new NonClosingStream(zipInputStream), Encoding.UTF8);
						while (!streamReader.EndOfStream)
						{
							// Only the last line read is kept; SigneArchive writes a single line,
							// so that line is the signature.
							text = streamReader.ReadLine();
						}
					}
					else
					{
						// Every other entry, including Erreur.log and the audit logs, goes into
						// the hash, mirroring what was written through the CryptoStream during
						// generation.
						zipInputStream.CopyTo(destination);
					}
				}
			}
			if (text == null)
			{
				throw new Exception("Aucune signature détectée dans l'archive");
			}
			return Crypte.VerifierHash(hashAlgorithm.Hash, text);
		}

		/// <summary>
		/// Same check as VerificationGrandTotalPeriode, line for line; either can verify any
		/// archive this class produces.
		/// </summary>
		public static bool VerificationGrandTotalPeriodeExercice(string nameFile)
		{
			string text = null;
			HashAlgorithm hashAlgorithm = new SHA256Managed();
			using (CryptoStream destination = new CryptoStream(Stream.Null, hashAlgorithm, CryptoStreamMode.Write))
			{
				using FileStream stream = new FileStream(nameFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite);
				using ZipInputStream zipInputStream = new ZipInputStream(stream);
				ZipEntry nextEntry;
				while ((nextEntry = zipInputStream.GetNextEntry()) != null)
				{
					if (nextEntry.Name == "Signature.txt")
					{
						using StreamReader streamReader = new StreamReader(new NonClosingStream(zipInputStream), Encoding.UTF8);
						while (!streamReader.EndOfStream)
						{
							text = streamReader.ReadLine();
						}
					}
					else
					{
						zipInputStream.CopyTo(destination);
					}
				}
			}
			if (text == null)
			{
				throw new Exception("Aucune signature détectée dans l'archive");
			}
			return Crypte.VerifierHash(hashAlgorithm.Hash, text);
		}

		/// <summary>
		/// Keeps gtp at or below 999999999999.9999 by repeatedly subtracting that value:
		/// 1000000000000.0000 becomes 0.0001. Values already at or below the limit, negative ones
		/// included, are returned unchanged.
		/// </summary>
		public static decimal MaxGTP(decimal gtp)
		{
			while (gtp > 999999999999.9999m)
			{
				gtp -= 999999999999.9999m;
			}
			return gtp;
		}
	}
}
