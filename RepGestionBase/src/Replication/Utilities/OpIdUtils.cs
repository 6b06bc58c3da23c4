/*
 * Helpers for 64-bit op ids that pack a NUR in the low 14 bits (mask 16383 = 2^14 - 1) and an ID
 * in the high bits. For example, 81923 = (5 << 14) | 3 splits into NUR 3 and ID 5 and is formatted
 * as "3/5".
 */
using LoadResources;
using RepCommon;
using RepCommon.Constantes;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using TemplateObjet;

namespace RepGestionBase.Replication.Utilities {
	public static class OpIdUtils {
		public static int NUR(this ulong OpId) {
			return (int)(OpId & 16383);
		}

		public static ulong ID(this ulong OpId) {
			return OpId >> 14;
		}

		/// <summary>
		/// Orders by the ID part only, so op ids with different NURs but equal IDs compare as 0.
		/// </summary>
		public static int Compare(ulong OpId1, ulong OpId2) {
			ulong id1 = OpId1 >> 14;
			ulong id2 = OpId2 >> 14;

			if (id1 > id2)
				return 1;
			else if (id1 < id2)
				return -1;
			return 0;
		}

		public static string Format(ulong OpId) {
			// Zero means no operation and is shown as the translated "n/a".
			if (OpId != 0)
				return $"{OpId & 16383}/{OpId >> 14}";
			else
				return LoadPack.Translate("n/a");
		}

		public static bool InBaseExists(ProgressTraitment CheckTraitment, ReplicationDaemon parentDaemon, DbConnection SqlConnection, RepPriorities Priority, ulong OpId) {
			OperationFlag f;
			return InBaseExists(CheckTraitment, parentDaemon, SqlConnection, Priority, OpId, out f);
		}

		/// <summary>
		/// The op counts as present when a row with that exact op_id exists, and FlagOp then gets
		/// the summed flag. Otherwise FlagOp is NonDefini and the daemon's map of old operations
		/// decides.
		/// </summary>
		public static bool InBaseExists(ProgressTraitment CheckTraitment, ReplicationDaemon parentDaemon, DbConnection SqlConnection, RepPriorities Priority, ulong OpId, out OperationFlag FlagOp) {
			int nbOp = 0;
			OperationFlag flag = OperationFlag.NonDefini;

			SQLDirectReader sqlDr = new SQLDirectReader(SqlConnection, "SELECT COUNT(*), SUM(flag) FROM operations WHERE op_id = " + Convert.ToString(OpId, CultureInfo.InvariantCulture));
			sqlDr.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
				while (SqlDataResult.DataReader.Read()) {
					nbOp = SqlDataResult.DataReader.GetInt32(0);
					flag = (OperationFlag)SqlDataResult.DataReader.GetInt32(1);
				}
			};
			sqlDr.Execute(CheckTraitment);

			if (nbOp > 0) {
				FlagOp = flag;
				return true;
			}
			FlagOp = OperationFlag.NonDefini;

			RepMap m = parentDaemon.LocalOldOpsReplicationMap;
			// With no row, the op is still reported present when its ID is strictly below the
			// map's ID for its priority and NUR; an equal ID returns false.
			if (OpId >> 14 < m[Priority, (int)(OpId & 16383)])
				return true;

			return false;
		}

		/// <summary>
		/// Reads through SqlLink when it is given and through the pool otherwise; an empty
		/// Condition reads every op_id in the table.
		/// </summary>
		public static ulong[] GetFromBase(ProgressTraitment Traitment, ISqlConnectionsPool SqlPool, DbConnection SqlLink, string Condition) {
			List<ulong> operations = new List<ulong>();
			StringBuilder sql = new StringBuilder();
			sql.Append("SELECT op_id FROM operations");
			if (Condition != "") {
				sql.Append(" WHERE ");
				sql.Append(Condition);
			}

			SQLDirectReader sqlDr;
			if (SqlLink == null) {
				sqlDr = new SQLDirectReader(SqlPool, sql.ToString());
			} else {
				sqlDr = new SQLDirectReader(SqlLink, sql.ToString());
			}

			sqlDr.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult) {
				while (SqlDataResult.DataReader.Read()) {
					Reader.CancelCheck();
					ulong i = Convert.ToUInt64(SqlDataResult.DataReader.GetValue(0));
					operations.Add(i);
				}
			};
			sqlDr.Execute(Traitment);

			return operations.ToArray();
		}
	}
}
