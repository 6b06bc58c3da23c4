/*
 * Models one replication operation: its ids, flags, priority, target stores and its instruction
 * list, which is kept as XML text in RInsts and parsed lazily into a cached Instructions object. A
 * job either comes from a row of the operations table, loaded by LoadFromBase through the
 * IDataReader constructor, or is built from instructions in memory. The three Store methods share
 * one static lock and obtain an OA and, when needed, an operation id from the daemon. They write
 * the row through _InsertBase, or _UpdateBase for an existing errored job, confirm the OA in a
 * finally block, then publish statistics and signal new operations.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Threading;
using Diagnostics = System.Diagnostics;
using TemplateObjet;
using RepGestionSQL;
using RepCommon;
using RepClient;
using LoadResources;
using logger;
using IOLicence;
using Newtonsoft.Json;
using System.Data.Common;
using RepGestionBase.Replication.Utilities;
using NetworkLayer.Comm;

namespace RepGestionBase.Replication
{
	public class RepJob : SerializableXml<RepJob>
	{
		/// <summary>
		/// The IDataReader constructor reads each of these columns by name, so they must stay in
		/// this list.
		/// </summary>
		public const string JobSelectFields = "op_id, flag, version, typeoperation, instruction, oa, maj, no_magasins, rs, priority, typeop";

		[XmlIgnore, JsonIgnore]
		private Instructions _CacheInstrs;

		public ulong Id;
		public OperationFlag F;
		public uint TO;
		public ulong OA;
		/// <summary>
		/// Defaults to the running API version; the reader constructor overwrites it with the
		/// stored one.
		/// </summary>
		public double V = BaseApi.Version();

		public DateTime UT;

		[NonSerialized, XmlIgnore, JsonIgnore]
		private int _InstructionSize;

		public string[] No_Magasins;

		public string RInsts
		{
			get
			{
				// When a parsed list exists, the text is rebuilt from it on every read, so changes
				// to Instructions are reflected; _InstructionSize is set only on the first such
				// read, while it is still 0.
				if (_CacheInstrs != null)
				{
					var s = _CacheInstrs.ToXml().EncodeSlash();
					if (_InstructionSize == 0)
						_InstructionSize = s.Length;
					return s;
				}

				if (_RInsts!=null)
					_InstructionSize = _RInsts.Length;
				else
					_InstructionSize = 0;
				return _RInsts;
			}
			set
			{
				// A null value is not accepted, since its Length is read.
				_InstructionSize = value.Length;
				_RInsts = value;
			}
		}

		[XmlIgnore, JsonIgnore]
		public int InstructionSize { get { return _InstructionSize; } }

		public string NomDeTransation = "";

		[XmlIgnore, JsonIgnore]
		public string LastError = "";

		[XmlIgnore, JsonIgnore]
		private string _RInsts = "";

        public TALDABEXCrypting RS;
		public Constantes.RepPriorities Priority = Constantes.RepPriorities.Normal;

		public Constantes.JobTypes JobType = Constantes.JobTypes.Default;

		public void SetDifferee()
		{
			// Adds the deferred bit while keeping the other flag bits.
			F |= OperationFlag.Differered;
		}

		[XmlIgnore, JsonIgnore]
		public Instructions Instructions
		{
			get
			{
				if (_CacheInstrs == null)
				{
					if (_RInsts == "")
						_CacheInstrs = new Instructions();
					else
					{
						try
						{
							// The stored text goes through DecoSlash before parsing, whereas
							// RInsts applies EncodeSlash when serializing.
							_CacheInstrs = Instructions.LoadFromXMLWithError(_RInsts.DecoSlash());
						}
						catch (Exception ex)
						{
							
						throw new Exception(LoadPack.StringFormat("Impossible de désérialiser les instructions du travail n°{0}", ToString()), ex);
						}
					}
				}
				return _CacheInstrs;
			}
		}

		public RepJob() { }
		public RepJob(Instructions Instructions)
			: this()
		{
			_CacheInstrs = Instructions;
		}

		public RepJob(Instruction Instruction)
			: this()
		{
			_CacheInstrs = new Instructions();
			_CacheInstrs.Add(Instruction);
		}

		/// <summary>
		/// Unlike the other constructors, this one does not call this(), and any read or cast
		/// failure is rethrown with a translated message.
		/// </summary>
		public RepJob(IDataReader sqlReader)
		{
			try
			{
				#region LoadSqlReader
				Id = Convert.ToUInt64(sqlReader.GetValue(sqlReader.GetOrdinal("op_id")));
				F = (OperationFlag)sqlReader.GetInt32(sqlReader.GetOrdinal("flag"));
				TO = Convert.ToUInt32(sqlReader.GetInt32(sqlReader.GetOrdinal("typeoperation")));
				V = sqlReader.GetDouble(sqlReader.GetOrdinal("version"));
				_RInsts = sqlReader.GetString(sqlReader.GetOrdinal("instruction"));
				OA = Convert.ToUInt64(sqlReader.GetValue(sqlReader.GetOrdinal("oa")));
				UT = sqlReader.GetString(sqlReader.GetOrdinal("maj")).FromSQLDateTime();
				RS = (TALDABEXCrypting)Convert.ToUInt32(sqlReader.GetInt32(sqlReader.GetOrdinal("rs")));
				Priority = (Constantes.RepPriorities)sqlReader.GetInt32(sqlReader.GetOrdinal("priority"));
				JobType = (Constantes.JobTypes)sqlReader.GetInt32(sqlReader.GetOrdinal("typeop"));

				var iNo_Magasins = sqlReader.GetOrdinal("no_magasins");
				// A null column and an empty array both give No_Magasins = null. For example {12,
				// 7} becomes ["12", "7"], which _InsertBase turns back into '{12,7}'.
				if (sqlReader.IsDBNull(iNo_Magasins))
					No_Magasins = null;
				else
				{
					var x = ((long[])sqlReader.GetValue(iNo_Magasins));
					if (x.Length > 0)
					{
						var no_Magasins = new string[x.Length];
						int i = 0;
						foreach (var y in x)
							no_Magasins[i++] = y.ToString();
						No_Magasins = no_Magasins;
					}
					else
						No_Magasins = null;
				}
				#endregion
			}
			catch (Exception ex)
			{
				throw new Exception(LoadPack.Translate("Erreur au décodage du travail de réplication !"), ex);
			}
		}

		public override string ToString()
		{
			if (Id == 0)
				return LoadPack.Translate("n/a");
			// The first two characters of the priority description, upper-cased, prefix the
			// formatted id; a description shorter than two characters makes Substring throw.
			return Priority.ReturnDescription().Substring(0, 2).ToUpper() + ":" + OpIdUtils.Format(Id);
		}

		

		public bool Exists(ProgressTraitment CheckTraitment, ReplicationDaemon parentDaemon, DbConnection SqlConnection)
		{
			OperationFlag flag;
			return Exists(CheckTraitment, parentDaemon, SqlConnection, out flag);
		}

		public bool Exists(ProgressTraitment CheckTraitment, ReplicationDaemon parentDaemon, DbConnection SqlConnection, out OperationFlag FlagOp)
		{
			// A job with Id 0 has no row to look for, so the database is not queried and FlagOp is
			// 0.
			if (Id == 0)
			{
				FlagOp = 0;
				return false;
			}

			return OpIdUtils.InBaseExists
				(
					CheckTraitment, parentDaemon, SqlConnection, Priority, Id, out FlagOp
				);
		}

		public static RepJob LoadFromBase(ProgressTraitment Traitment, DbConnection SqlConnection, ulong Id)
		{
			RepJob Job = null;

			var reader = new SQLDirectReader(SqlConnection, "SELECT " + JobSelectFields + " FROM operations WHERE op_id = " + Id);

			reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				// Returns null when no row matches; CancelCheck lets the running treatment abort
				// between rows.
				while (SqlDataResult.DataReader.Read())
				{
					((ProgressTraitment)Reader).CancelCheck();
					Job = new RepJob(SqlDataResult.DataReader);
				}
			};

			reader.Execute(Traitment);

			return Job;
		}

		/// <summary>
		/// Static, so all Store calls in the process, on any job, run one at a time.
		/// </summary>
		private static readonly object ObjSyncMaj = new object();

		public void StoreFromParent(ContexteReplicateur ctx)
		{
			using (ProgressTraitment.DoLogToken LT = ctx.Doing("Sauvegarde opération n°{0}", Id))
			{
				LT.SetProgress("attente verrou");
				// The lock is entered before the try, so Monitor.Exit in the finally runs only
				// once the lock is held.
				ctx.ProgressTraitment.CancelableEnterMonitor(ObjSyncMaj);
				try
				{
					LT.SetProgress("lecture OA");
					var Stats = new CacheOperationStats();
					// The OA is taken before the inner try, so ConfimOA in its finally runs only
					// for an OA actually obtained, even when the insert fails.
					OA = ctx.Daemon.GetNewOA(ctx, Priority);
					try
					{
                        LT.SetProgress("écriture base");

						// Id is unsigned, so this only catches 0: a job without an id gets a new
						// one.
						if (Id <= 0)
							Id = ctx.Daemon.GetNewOPID(ctx.ProgressTraitment, ctx.SqlConnection);

						// Stored with the Error flag, which also makes the insert count it in
						// NbErr.
						F = OperationFlag.Error;
						_InsertBase
						(
							ctx.ProgressTraitment, ctx.RepEnvironment, ctx.SqlConnection, OperationWay.OuterFromParent, Stats, false
						);
					}
					finally { ctx.Daemon.ConfimOA(Priority, OA); }
					// Reached only when the insert succeeded; an exception skips stats and
					// signalling.
					ctx.Daemon._PublishStats(Stats);
					ctx.Daemon.SignalNewOperations(Priority, OperationWay.OuterFromParent);
				}
				finally { Monitor.Exit(ObjSyncMaj); }
			}
		}

		public void StoreForLater(ProgressTraitment SaveTraitment, RepEnvironment Environment, DbConnection SqlConnection)
		{
			using (ProgressTraitment.DoLogToken LT = SaveTraitment.Doing("Enregistrement opération différée"))
			{
				LT.SetProgress("attente verrou");
				SaveTraitment.CancelableEnterMonitor(ObjSyncMaj);
				try
				{
					LT.SetProgress("lecture OA");
					var Stats = new CacheOperationStats();
					OA = Environment.Daemon.GetNewOA(SaveTraitment, SqlConnection, Priority);
					try
					{
                        LT.SetProgress("écriture base");

						if (Id <= 0)
							Id = Environment.Daemon.GetNewOPID(SaveTraitment, SqlConnection);

						// Assigns the deferred flag alone, replacing any bits set earlier, unlike
						// SetDifferee.
						F = OperationFlag.Differered;
						_InsertBase
						(
							SaveTraitment, Environment, SqlConnection, OperationWay.Inner, Stats, false
						);
					}
					finally { Environment.Daemon.ConfimOA(Priority, OA); }
					Environment.Daemon._PublishStats(Stats);
					Environment.Daemon.SignalNewOperations(Priority, OperationWay.Inner);
				}
				finally { Monitor.Exit(ObjSyncMaj); }
			}
		}

		// Insertion d'une opération & Gestion des erreurs

		public void StoreWithError(ProgressTraitment SaveTraitment, RepEnvironment Environment, DbConnection SqlConnection, Exception Error)
		{
			using (ProgressTraitment.DoLogToken LT = SaveTraitment.Doing("Enregistrement opération en erreur"))
			{
				LT.SetProgress("attente verrou");
				SaveTraitment.CancelableEnterMonitor(ObjSyncMaj);
				try
				{
					LT.SetProgress("vérification");
					F = OperationFlag.Error;

					// Each exception in the inner chain adds message@@stack||, so an error A
					// wrapping B gives A@@stackA||B@@stackB||. Newline characters are then
					// removed, while carriage returns are kept.
					var msgs = new System.Text.StringBuilder();
					Exception x = Error;
					while(x!=null)
					{
						msgs.Append(x.Message);
						msgs.Append("@@");
						msgs.Append(x.StackTrace);
						msgs.Append("||");
						x = x.InnerException;
					}
					LastError = msgs.Replace("\n", "").ToString();

					// An existing row is updated in place, and the method returns without drawing
					// an OA or touching stats and signals.
					if (Exists(SaveTraitment, Environment.Daemon, SqlConnection))
					{
						_UpdateBase
						(
							SaveTraitment, Environment, SqlConnection, OperationWay.Inner, false
						);
						return;
					}

					var Stats = new CacheOperationStats();
					OA = Environment.Daemon.GetNewOA(SaveTraitment, SqlConnection, Priority);
					try
					{
                        LT.SetProgress("écriture base");

						if (Id <= 0)
							Id = Environment.Daemon.GetNewOPID(SaveTraitment, SqlConnection);

						_InsertBase
						(
							SaveTraitment, Environment, SqlConnection, OperationWay.Inner, Stats, false
						);
					}
					finally { Environment.Daemon.ConfimOA(Priority, OA); }
					Environment.Daemon._PublishStats(Stats);
					Environment.Daemon.SignalNewOperations(Priority, OperationWay.Inner);
				}
				finally { Monitor.Exit(ObjSyncMaj); }
			}
		}

		/// <summary>
		/// Where the job comes from; _InsertBase and _UpdateBase use OuterFromParent to decide
		/// whether the instruction text is kept.
		/// </summary>
		public enum OperationWay
		{
			Inner,
			OuterFromChild,
			OuterFromParent
		}

		internal ulong _InsertBase
		(
			ProgressTraitment SaveTraitment, RepEnvironment Environment, DbConnection SqlConnection,
			OperationWay Origin,
			CacheOperationStats StatsToUpdate,
			bool Updated
		)
		{
			// The instruction text is left out for stock jobs on a childless daemon that is TLR or
			// receives from its parent, and, below, for stock jobs of CA type on a TLR or of
			// Magasin type. F must equal Stock exactly, so Stock combined with other bits keeps
			// the text.
			bool ContentInstruction = true;
			ulong PK_Id = Environment.Daemon.GetNewPKID(SaveTraitment, SqlConnection);
			if (F == OperationFlag.Stock)
			{
				// Stock des données seul....
				if (!Environment.Daemon.HaveChild)
				{
					if (Environment.Daemon.IsTLR || (Origin == OperationWay.OuterFromParent))
						ContentInstruction = false;
				}
			}

			if (ContentInstruction)
			{
				if (F == OperationFlag.Stock)
				{
					// Les stocks des CA & VTL ne reçoivent jamais les cmds supports
					// Les VTL sont des commerces donc les cmds supports ne doivent pas leurs être transmises
					if ((JobType.HasFlag(Constantes.JobTypes.JobTypeCA) && Environment.Daemon.IsTLR) || JobType.HasFlag(Constantes.JobTypes.JobTypeMagasin))
						ContentInstruction = false;
				}
			}

            var cmd = new System.Text.StringBuilder();
            cmd.Append("INSERT INTO operations (pk_id, ");
            // op_id and oa are listed only when non-zero, and the values below follow the same
            // conditions and order, so both lists must be changed together.
            if (Id > 0)
                cmd.Append("op_id, ");
            if (OA > 0)
				cmd.Append("oa, ");
            cmd.Append("priority, typeop, flag, version, typeoperation, opsize, maj, date_insert, rs, no_magasins");
			if (ContentInstruction)
				cmd.Append(", instruction");
			if (LastError != null && LastError != "")
				cmd.Append(", erreur");

			cmd.Append(") VALUES (");

            cmd.Append("'");
            cmd.Append(PK_Id);
            cmd.Append("', ");
            if (Id > 0)
            {
                cmd.Append("'");
                cmd.Append(Id);
                cmd.Append("', ");
            }
			if (OA > 0)
			{
				cmd.Append("'");
				cmd.Append(OA);
				cmd.Append("', ");
			}
			cmd.Append("'");
			cmd.Append((int)Priority);
			cmd.Append("', ");
			cmd.Append("'");
			cmd.Append((int)JobType);
			cmd.Append("', ");
			cmd.Append("'");
			cmd.Append(Convert.ToUInt32(F));
			cmd.Append("', ");
			cmd.Append("'");
			// Invariant culture keeps a dot as the decimal separator whatever the machine's
			// locale.
			cmd.Append(V.ToString(System.Globalization.CultureInfo.InvariantCulture));
			cmd.Append("', ");
			cmd.Append("'");
			cmd.Append(TO);
			cmd.Append("', ");
			if (ContentInstruction)
			{
				cmd.Append("'");
				// opsize is the length of the instruction text, or 0 when the text is left out.
				cmd.Append(RInsts.Length);
				cmd.Append("', ");
			}
			else
				cmd.Append("'0', ");
			cmd.Append("'");
			cmd.Append(UT.FormatSQLDateTime());
			cmd.Append("', ");
			cmd.Append("'");
			cmd.Append(DateTime.UtcNow.FormatSQLDateTime());
			cmd.Append("', ");
			
			cmd.Append("'");
			cmd.Append(Convert.ToInt32(RS));
			cmd.Append("', ");
			// Stores are written as an array literal, so ["12", "7"] gives '{12,7}'. Each entry
			// must parse as a long, or the insert fails before running.
			if (No_Magasins == null || No_Magasins.Length == 0)
				cmd.Append("null");
			else
			{
				cmd.Append("'{");
				int i = 0;
				foreach (string s in No_Magasins)
				{
					cmd.Append(long.Parse(s));
					i++;
					if (i != No_Magasins.Length)
						cmd.Append(",");
				}
				cmd.Append("}'");
			}
			
			
			if (ContentInstruction)
			{
				cmd.Append(", '");
				cmd.Append(RInsts);
				cmd.Append("'");
			}

			if (LastError != null && LastError != "")
			{
				cmd.Append(", '");
				cmd.Append(LastError.AddSlash());
				cmd.Append("'");
			}

			cmd.Append(")");

			var reader = new SQLDirectReader
			(
				SqlConnection, "",
				new SQLQuery(0, TypeQuery.DataAltering, cmd.ToString())
			);

			// The command text is already built, so the row keeps the previous UT while only the
			// object gets the new time.
			if (Updated)
				UT = DateTime.UtcNow;
			
			reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				// An insert that alters no row is turned into a UEG_Exception.
				if (SqlDataResult.SqlNbRowAltered == 0)
					throw new UEG_Exception(16777222);
			};
            reader.Execute(SaveTraitment);

			// For this priority and the NUR part of the op id, records the ID part in the local
			// replication map.
			if (Id > 0)
				Environment.Daemon.LocalReplicationMap[Priority, OpIdUtils.NUR(Id)] = OpIdUtils.ID(Id);

			if (StatsToUpdate != null)
			{
				StatsToUpdate.Nb++;
				if (F == OperationFlag.Error)
					StatsToUpdate.NbErr++;
				// InstructionSize reflects the last RInsts read, which happens earlier in this
				// method only when the instruction text is included.
				StatsToUpdate.Size += InstructionSize;
			}

            return PK_Id;
		}

		internal void _UpdateBase
		(
			ProgressTraitment SaveTraitment, RepEnvironment Environment, DbConnection SqlLink,
			OperationWay Origin,
			bool Updated
		)
		{
			// An update needs the op id, since it is the WHERE key.
			if (Id == 0)
				throw new Exception(LoadPack.Translate("L'opération n'a pas un ID valide : impossible de la mettre à jour dans la base !"));
			var cmd = new System.Text.StringBuilder();
			bool ContentInstruction = true;
			
			// Same rule as _InsertBase for leaving out the instruction text; when it is left out,
			// the stored text and opsize are cleared.
			if (F == OperationFlag.Stock)
			{
				// Stock des données seul....
				if (!Environment.Daemon.HaveChild)
				{
					if (Environment.Daemon.IsTLR || (Origin == OperationWay.OuterFromParent))
						ContentInstruction = false;
				}
			}

			if (ContentInstruction)
				cmd.AppendFormat("UPDATE operations SET flag = '{0}', version = '{1}', maj = '{2}', rs = '{3}', instruction = '{4}'", Convert.ToUInt32(F), V.ToString(System.Globalization.CultureInfo.InvariantCulture), UT.FormatSQLDateTime(), Convert.ToInt32(RS), RInsts);
			else
				cmd.AppendFormat("UPDATE operations SET instruction = '', opsize = 0, flag = '{0}', version = '{1}', maj = '{2}', rs = '{3}'", Convert.ToUInt32(F), V.ToString(System.Globalization.CultureInfo.InvariantCulture), UT.FormatSQLDateTime(), Convert.ToInt32(RS));

			// The error text is written only for a flag carrying the Error bit and a non-empty
			// LastError; otherwise the column is reset to null.
			if (F.HasFlag(OperationFlag.Error) && LastError != null && LastError != "")
			{
				cmd.Append(", erreur = '");
				cmd.Append(LastError.AddSlash());
				cmd.Append("'");
			}
			else
				cmd.Append(", erreur = null");

			cmd.AppendFormat(" WHERE op_id = {0}", Id);

			SQLDirectReader reader;
			if (SqlLink == null)
				reader = new SQLDirectReader
				(Environment.Daemon.SqlPool, "",
					new SQLQuery(0, TypeQuery.DataAltering, cmd.ToString()));
			else
				reader = new SQLDirectReader
					(SqlLink, "",
						new SQLQuery(0, TypeQuery.DataAltering, cmd.ToString()));

			if (Updated)
				UT = DateTime.UtcNow;
			
			reader.DatasTraitment += delegate(SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				if (SqlDataResult.SqlNbRowAltered == 0)
					throw new UEG_Exception(16777222);
			};

			reader.Execute(SaveTraitment);
		}

		public void ComputeSecurity()
		{
			RS = ComputeSecurity(Instructions);
		}

		/// <summary>
		/// Returns the highest security level over all instructions by enum order, stopping early
		/// at Secret3Des; a null or empty list gives None.
		/// </summary>
		public static TALDABEXCrypting ComputeSecurity(Instructions Instrs)
		{
			var s = TALDABEXCrypting.None;
			if (Instrs != null)
				foreach (Instruction I in Instrs)
				{
					var bRS = I.GetSecurity();
					if (bRS > s)
					{
						s = bRS;
						if (s == TALDABEXCrypting.Secret3Des) // Max Atteint, inutile de rechercher le Max
							return s;
					}
				}
			else
				return TALDABEXCrypting.None;
			return s;
		}
	}
}
