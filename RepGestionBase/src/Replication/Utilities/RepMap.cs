/*
 * Keeps, for each of four priority slots, the highest operation ID seen per NUR. The indexer
 * setter only raises stored IDs, so loading from text or from the operations table merges by
 * maximum. Maps round-trip through SaveToString and CreateFromString. They can be combined by
 * minimum or maximum, turned into SQL conditions, and compared across replicators to rank how far
 * behind each one is.
 */
using RepCommon;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using LoadResources;
using RepGestionSQL;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase.Replication.Utilities {
	/// <summary>
	/// Défini des identifiants d'opérations par magasin
	/// </summary>
	public class RepMap {
		/// <summary>
		/// One non-quarantined replicator as read by CheckCleanBarrier; OpEnRetards holds one lag
		/// total per priority slot and is filled in afterwards.
		/// </summary>
		public class CleanBarrierResult {
			public readonly string NoRepReplicateur;
			public readonly string URL;
			public readonly RepMap Map;
			public readonly DateTime MapDate; //Dernière carte de PropagMap
			public readonly int Port;
			public readonly bool Active;
			public readonly ulong[] OpEnRetards;

			internal CleanBarrierResult(string no_rep, string url, int port, int propagate, RepMap repMap, DateTime repMapPoint) {
				this.NoRepReplicateur = no_rep;
				this.URL = url;
				this.Port = port;
				this.MapDate = repMapPoint;
				// CheckCleanBarrier selects a constant 0 for this column, so every result it
				// builds is Active.
				this.Active = propagate == 0;

				this.Map = repMap;
				this.MapDate = repMapPoint;
				OpEnRetards = new ulong[repMap._P_NUR_IDs.Length];
			}
		}

		/// <summary>
		/// Magasi : Priorité : OpId (Op Automatiques : Op Prioritaires : Op Normales)
		/// </summary>
		private Dictionary<int, ulong>[] _P_NUR_IDs;

		/// <summary>
		/// A read returns 0 for an unknown NUR. A write adds a missing NUR with any value but
		/// otherwise keeps the larger of the old and new ID, so an entry never moves backwards.
		/// </summary>
		public ulong this[RepPriorities P, int NUR] {
			get {
				lock (_P_NUR_IDs) {
					Dictionary<int, ulong> d = _P_NUR_IDs[(int)P];
					if (!d.ContainsKey(NUR))
						return 0;
					else
						return d[NUR];
				}
			}
			set {
				lock (_P_NUR_IDs) {
					Dictionary<int, ulong> d = _P_NUR_IDs[(int)P];
					if (d.ContainsKey(NUR)) {
						if (d[NUR] < value) {
							d[NUR] = value;
						}
					} else {
						d.Add(NUR, value);
					}
				}
			}
		}

		public RepMap() {
			_P_NUR_IDs = new Dictionary<int, ulong>[4];
			for (int i = 0; i < _P_NUR_IDs.Length; i++) {
				_P_NUR_IDs[i] = new Dictionary<int, ulong>();
			}
		}

		/// <summary>
		/// Each slot starts with the first two letters of its priority description in upper case,
		/// followed by NUR/ID pairs; slots are separated by "| ".
		/// </summary>
		public override string ToString() {
			lock (_P_NUR_IDs) {
				StringBuilder sb = new StringBuilder();
				for (int p = 0; p < _P_NUR_IDs.Length; ++p) {
					if (sb.Length > 0)
						sb.Append("| ");

					sb.Append(EnumDescription.ReturnDescription((RepCommon.Constantes.RepPriorities)p).Substring(0, 2).ToUpper());
					sb.Append(" : ");

					foreach (KeyValuePair<int, ulong> entry in _P_NUR_IDs[p]) {
						sb.Append(entry.Key);
						sb.Append('/');
						sb.Append(entry.Value);
						sb.Append(' ');
					}
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Each slot is written as its index followed by its entries repacked as full op ids, so
		/// slot 1 holding NUR 3 at ID 5 gives "1 81923 ".
		/// </summary>
		public string SaveToString() {
			lock (_P_NUR_IDs) {
				StringBuilder sb = new StringBuilder();
				for (int p = 0; p < _P_NUR_IDs.Length; ++p) {
					if (sb.Length > 0)
						sb.Append('|');

					sb.Append(p);
					sb.Append(' ');

					foreach (KeyValuePair<int, ulong> entry in _P_NUR_IDs[p]) {
						ulong val = (entry.Value << 14) + (ulong)entry.Key;
						sb.Append(val);
						sb.Append(' ');
					}
				}
				return sb.ToString();
			}
		}

		public static RepMap MinimumOf(params RepMap[] Maps) {
			return MinimumOf((IEnumerable<RepMap>)Maps);
		}

		/// <summary>
		/// Collects every NUR found in any non-null map, then takes the smallest value per NUR and
		/// priority. A map lacking an entry contributes 0 and pulls the result down to 0. Every
		/// visited pair gets an explicit entry.
		/// </summary>
		public static RepMap MinimumOf(IEnumerable<RepMap> Maps) {
			RepMap res = new RepMap();
			Dictionary<int, int> NURs = new Dictionary<int, int>();
			foreach (RepMap m in Maps) {
				if (m == null) continue;
				foreach (Dictionary<int, ulong> d in m._P_NUR_IDs) {
					foreach (int i in d.Keys) {
						if (!NURs.ContainsKey(i))
							NURs.Add(i, 0);
					}
				}
			}
			foreach (int n in NURs.Keys) {
				foreach (RepPriorities p in Enum.GetValues(typeof(RepPriorities))) {
					ulong val = UInt64.MaxValue;
					foreach (RepMap m in Maps) {
						if (m == null) continue;
						ulong val2 = m[p, n];
						if (val2 < val)
							val = val2;
					}
					res[p, n] = val;
				}
			}
			return res;
		}

		/// <summary>
		/// Same walk as MinimumOf, but keeps the largest value starting from 0, so missing entries
		/// never lower the result.
		/// </summary>
		public static RepMap MaximumOf(IEnumerable<RepMap> Maps) {
			RepMap res = new RepMap();
			Dictionary<int, int> NURs = new Dictionary<int, int>();
			foreach (RepMap m in Maps) {
				if (m == null) continue;
				foreach (Dictionary<int, ulong> d in m._P_NUR_IDs) {
					foreach (int i in d.Keys) {
						if (!NURs.ContainsKey(i))
							NURs.Add(i, 0);
					}
				}
			}
			foreach (int n in NURs.Keys) {
				foreach (RepPriorities p in Enum.GetValues(typeof(RepPriorities))) {
					ulong val = 0;
					foreach (RepMap m in Maps) {
						if (m == null) continue;
						ulong val2 = m[p, n];
						if (val2 > val)
							val = val2;
					}
					res[p, n] = val;
				}
			}
			return res;
		}

		/// <summary>
		/// Matches rows with flag = 0 whose ID is at or below this map for their priority and NUR.
		/// For example, NUR 3 at ID 5 in priority 0 gives "(priority = 0 AND (((op_id &amp; 16383)
		/// = 3 AND (op_id &gt;&gt; 14) &lt;= 5)))".
		/// </summary>
		public string GetCleanQuery() {
			StringBuilder sb = new StringBuilder();

			bool first = true;

			sb.Append("flag = 0 AND ( ");
			foreach (RepPriorities p in Enum.GetValues(typeof(RepPriorities))) {
				if (first)
					first = false;
				else
					sb.Append(" OR ");

				sb.Append("(priority = ");
				sb.Append((int)p);
				sb.Append(" AND (");

				bool first2 = true;
				foreach (KeyValuePair<int, ulong> kv in _P_NUR_IDs[(int)p]) {
					if (first2)
						first2 = false;
					else
						sb.Append(" OR ");

					sb.AppendFormat("((op_id & {0}) = {2} AND (op_id >> {1}) <= {3})", 16383, 14, kv.Key, kv.Value);
				}

				// A priority with no entries gets an always-false term, so the parentheses stay
				// valid.
				if (first2)
					sb.Append("1 = 0");

				sb.Append("))");
			}
			sb.Append(" )");

			return sb.ToString();
		}

		/// <summary>
		/// In each '|' section, the first non-empty token is the slot index and every later token
		/// is a packed op id. A repeated NUR keeps its highest ID, and an empty string yields an
		/// empty map.
		/// </summary>
		public static RepMap CreateFromString(string Txt) {
			RepMap res = new RepMap();

			foreach (string x in Txt.Split(new char[] { '|' })) {
				if (x == "")
					continue;
				int curr = -1;
				foreach (string m in x.Split(new char[] { ' ' })) {
					if (m == "")
						continue;

					if (curr < 0) {
						curr = Convert.ToInt32(m);
						continue;
					}

					ulong val = Convert.ToUInt64(m);
					res[(RepPriorities)curr, (int)val.NUR()] = val.ID();
				}
			}

			return res;
		}

		/// <summary>
		/// Returns 0 when no slot has the NUR.
		/// </summary>
		public ulong GetMaxIDForNUR(int NUR) {
			ulong max = 0;
			lock (_P_NUR_IDs) {
				foreach (Dictionary<int, ulong> dic in _P_NUR_IDs) {
					if (dic.ContainsKey(NUR)) {
						ulong val = dic[NUR];

						if (val > max)
							max = val;
					}
				}
				return max;
			}
		}

		/// <summary>
		/// A NUR of zero or more restricts the search to that NUR; PriorityOPID.Empty is returned
		/// when no row matches.
		/// </summary>
		public static PriorityOPID GetOldestOperation(ContexteMetier ctx, int NUR = -1) {
			PriorityOPID op = PriorityOPID.Empty;
			string sql = "SELECT op_id, priority FROM operations";

			if (NUR >= 0)
				sql += $" WHERE op_id&16383 = {NUR}";

			sql += " ORDER BY date_insert ASC LIMIT 1";
			new SQLDirectReader(ctx.Pool, sql).OnData((r, res) => {
				while (res.DataReader.Read()) {
					op.OpId = (ulong)res.DataReader.GetInt64(0);
					op.Priority = (RepCommon.Constantes.RepPriorities)res.DataReader.GetInt16(1);
				}
			}).Execute(ctx.ProgressTraitment);
			return op;
		}

		public static PriorityOPID GetLatestOperation(ContexteMetier ctx, int NUR = -1) {
			PriorityOPID op = PriorityOPID.Empty;
			string sql = "SELECT op_id, priority FROM operations";

			if (NUR >= 0)
				sql += $" WHERE op_id&16383 = {NUR}";

			sql += " ORDER BY date_insert DESC LIMIT 1";
			new SQLDirectReader(ctx.Pool, sql).OnData((r, res) => {
				while (res.DataReader.Read()) {
					op.OpId = (ulong)res.DataReader.GetInt64(0);
					op.Priority = (RepCommon.Constantes.RepPriorities)res.DataReader.GetInt16(1);
				}
			}).Execute(ctx.ProgressTraitment);
			return op;
		}

		/// <summary>
		/// Vérifie le clean barrier pour tous les répérateurs
		/// </summary>
		/// <param name="checkTraitment">Pour l'annulation</param>
		/// <param name="sqlConnection">Optionnel, peut être null, sert à garantir la bonne transaction / session sql</param>
		/// <returns>Retourne un tableau qui défini le clean-barrier entre tous les répérateurs</returns>
		public static CleanBarrierResult[] CheckCleanBarrier(ProgressTraitment checkTraitment, DbConnection sqlConnection) {
			List<CleanBarrierResult> preLoading = new List<CleanBarrierResult>();
			List<RepMap> maps = new List<RepMap>();

			new SQLDirectReader(sqlConnection, "SELECT no_rep_replicateur, url, port, 0, map_point, map_point_date FROM rep_replicateur WHERE quarantaine = 0").OnData((r, res) => {
				while (res.DataReader.Read()) {
					CleanBarrierResult x = new CleanBarrierResult(res.DataReader.GetString(0), res.DataReader.GetString(1), res.DataReader.GetInt32(2), res.DataReader.GetInt32(3), CreateFromString(res.DataReader.GetString(4)), res.DataReader.GetDateTime(5));
					preLoading.Add(x);
					maps.Add(x.Map);
				}
			}).Execute(checkTraitment);

			RepMap maximumMap = MaximumOf(maps);

			// A replicator's lag sums, over the NURs in its own map only, the gap to the common
			// maximum. For example, a maximum of 10 against its own 7 adds 3.
			foreach (CleanBarrierResult clean in preLoading) {
				for (int pi = 0; pi < maximumMap._P_NUR_IDs.Length; pi++) {
					foreach (int nur in clean.Map._P_NUR_IDs[pi].Keys) {
						clean.OpEnRetards[pi] += maximumMap[(RepPriorities)pi, nur] - clean.Map[(RepPriorities)pi, nur];
					}
				}
			}

			// The comparer returns 1 when a lags less than b, so the replicator furthest behind
			// comes first.
			preLoading.Sort((CleanBarrierResult a, CleanBarrierResult b) => {
				ulong adiff = 0;
				ulong bdiff = 0;

				for (int i = 0; i < a.OpEnRetards.Length; i++) {
					adiff += a.OpEnRetards[i];
				}
				for (int i = 0; i < b.OpEnRetards.Length; i++) {
					bdiff += b.OpEnRetards[i];
				}

				if (adiff == bdiff)
					return 0;
				else if (adiff < bdiff)
					return 1;
				return -1;
			});
			return preLoading.ToArray();
		}

		/// <summary>
		/// Keeps the replicators whose map point does not yet reach the op's ID for its priority
		/// and NUR.
		/// </summary>
		public static CleanBarrierResult[] CheckCleanBarrierForAnOp(IEnumerable<CleanBarrierResult> preLoading, PriorityOPID op) {
			List<CleanBarrierResult> res = new List<CleanBarrierResult>();
			foreach (CleanBarrierResult result in preLoading) {
				if (!result.Map.Exists(op.Priority, op.OpId))
					res.Add(result);
			}
			return res.ToArray();
		}

		/// <summary>
		/// Starts from the saved CLEANED_REPMAP text and raises each entry with the table's highest
		/// ID; because the setter only raises, a saved value above the table's is kept.
		/// </summary>
		public static RepMap BuildFromBase(ContexteReplicateur ctx) {
			RepMap newMap = RepMap.CreateFromString(ctx.Daemon.GetInternalValue(InternalDataTypes.CLEANED_REPMAP, ""));
			// Within one NUR group the low 14 bits are equal, so MAX(op_id) >> 14 is that group's
			// largest ID.
			ctx.SqlForEach("SELECT priority, (op_id & {0}), MAX(op_id) >> {1} FROM operations GROUP BY priority, (op_id & {0})",
				(RepCommon.DataZalvaren r) => {
					RepCommon.Constantes.RepPriorities p = (RepCommon.Constantes.RepPriorities)r.GetInt32(0);
					int n = r.GetInt32(1);
					ulong i = Convert.ToUInt64(r.GetValue(2));

					newMap[p, n] = i;
				}, 16383, 14);

			return newMap;
		}

		/// <summary>
		/// Each priority/NUR group yields a single row, so the raise-only setter stores its minimum
		/// ID unchanged.
		/// </summary>
		public static RepMap kkBuildMinMapFromBase(ProgressTraitment LoadTraitment, ReplicationDaemon Daemon, DbConnection SqlConnection) {
			RepMap newMap = new RepMap();

			SQLDirectReader reader;
			StringBuilder sql = new StringBuilder();

			sql.AppendFormat("SELECT priority, (op_id & {0}), MIN(op_id >> {1}) FROM operations GROUP BY priority, (op_id & {0})", 16383, 14);

			if (SqlConnection == null) {
				reader = new SQLDirectReader(Daemon.SqlPool, sql.ToString());
			} else {
				reader = new SQLDirectReader(SqlConnection, sql.ToString());
			}

			reader.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) => {
				while (SqlDataResult.DataReader.Read()) {
					RepCommon.Constantes.RepPriorities cp = (RepCommon.Constantes.RepPriorities)SqlDataResult.DataReader.GetInt32(0);
					int n = SqlDataResult.DataReader.GetInt32(1);
					ulong i = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(2));

					newMap[cp, n] = i;
				}
			};

			reader.Execute(LoadTraitment);
			return newMap;
		}

		/// <summary>
		/// Vérifie si l'opération spécifié existe dans la map
		/// </summary>
		/// <param name="Priority"></param>
		/// <param name="OpId"></param>
		/// <returns></returns>
		public bool Exists(RepCommon.Constantes.RepPriorities Priority, ulong OpId) {
			// An unknown NUR reads as 0, so only ID 0 is covered in that case.
			if (OpId.ID() <= this[Priority, OpId.NUR()])
				return true;
			return false;
		}

		/// <summary>
		/// Génère une condition SQL utilisable pour savoir si les opérations de la map à jour sont bien toutes incluses dans Distant
		/// </summary>
		/// <param name="DistantMap"></param>
		/// <param name="ConditionOut"></param>
		/// <param name="Priority"></param>
		/// <returns>Retourne true si la condition a été remplie, de manière ce n'est pas vrai si la map à jour est inférieure ou égale à l'état du répérateur distant</returns>
		public bool GenerateWhereConditionForPriority(RepMap DistantMap, StringBuilder ConditionOut, RepPriorities Priority) {
			// For each NUR where this map is ahead of DistantMap, adds a term matching the newer
			// ops. Local 10 against distant 7 for NUR 3 gives "(((op_id & 16383) = 3 AND op_id >=
			// 131072) )", since (7 + 1) << 14 = 131072. When no NUR is ahead, nothing is appended
			// and the method returns false.
			bool b = false;
			lock (_P_NUR_IDs) {
				bool firstNur = true;
				foreach (KeyValuePair<int, ulong> nurOpId in _P_NUR_IDs[(int)Priority]) {
					ulong op = DistantMap[Priority, nurOpId.Key];
					if (nurOpId.Value > op) {
						if (firstNur) {
							firstNur = false;
							ConditionOut.Append("((");
						} else {
							ConditionOut.Append("OR (");
						}

						ConditionOut.Append("(op_id & ");
						ConditionOut.Append(16383);
						ConditionOut.Append(") = ");
						ConditionOut.Append(nurOpId.Key);
						ConditionOut.Append(" AND op_id >= ");
						ConditionOut.Append((op + 1) << 14);
						ConditionOut.Append(") ");

						b = true;
					}
				}
			}

			if (b)
				ConditionOut.Append(")");
			return b;
		}
	}
}
