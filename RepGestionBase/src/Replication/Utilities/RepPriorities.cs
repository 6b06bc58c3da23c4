/*
 * Small replication data holders: a priority/OA pair, a generated operation record whose OA starts
 * at 0, and the store filter of a replicator loaded from its rep_replicateur row.
 */
using RepCommon;
using static RepGestionBase.Replication.RepJob;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase.Replication.Utilities {
	public struct PriorityOA {
		public RepPriorities Priority;
		public ulong OA;
	}

	public class GenedOps {
		public ulong PKID;
		public ulong OPID;
		public ulong OA;
		public RepPriorities Priority;
		public OperationWay OpWay;

		public GenedOps(RepPriorities Priority, ulong PKID, ulong OPID, RepJob.OperationWay OpWay) {
			this.Priority = Priority;
			this.PKID = PKID;
			this.OPID = OPID;
			this.OA = 0;
			this.OpWay = OpWay;
		}
	}

	/// <summary>
	/// Défini tous les filtres de réplications
	/// </summary>
	public class ReplicationFiltersConfig {
		/// <summary>
		/// Null means no store filtering; when set, Load leaves it sorted and free of duplicates.
		/// </summary>
		public string[] Magasins = null;
		public JobTypes JobType;

		/// <summary>
		/// CODE SQL : Magasins CONTENUS dans la table
		/// </summary>
		public string SqlArrayMagasins = "";

		public ReplicationFiltersConfig() {
		}

		/// <summary>
		/// Compares job type first, then stores element by element in order, so it relies on both
		/// arrays being sorted. Two null arrays match, while a single null does not.
		/// </summary>
		public bool IsSameAs(ReplicationFiltersConfig OtherGroup) {
			if (JobType != OtherGroup.JobType)
				return false;

			if (Magasins == null && OtherGroup.Magasins == null)
				return true;

			if (Magasins != null && OtherGroup.Magasins != null && Magasins.Length == OtherGroup.Magasins.Length) {
				for (int i = 0; i < Magasins.Length; ++i) {
					if (Magasins[i] != OtherGroup.Magasins[i])
						return false;
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// Quotes each store as given, so "1" and "2" become [ "1", "2"]; null gives null and an
		/// empty array gives [ ].
		/// </summary>
		public string MagasinsToJson() {
			StringBuilder sb = new StringBuilder();
			if (Magasins != null) {
				foreach (string x in Magasins) {
					if (sb.Length > 0)
						sb.Append(", ");
					sb.AppendFormat("\"{0}\"", x);
				}
				sb.Insert(0, "[ ");
				sb.Append("]");
			} else {
				sb.Append("null");
			}
			return sb.ToString();
		}

		/// <summary>
		/// Charge les filtres à partir d'un réplicateur sur la base de deux possibilités 1) le magasin est donné 2) le groupe de magasin est donné
		/// </summary>
		/// <param name="ctx"></param>
		/// <param name="noReplicateur"></param>
		public void Load(ContexteMetier ctx, string noReplicateur) {
			string no_groupe_magasins = "";
			string no_magasin = "";
			RepClient.Utilitaires.RepRemoteConfig rr = null;

			// An unknown replicator leaves rr null and raises ArgumentException; a non-numeric
			// noReplicateur makes Convert.ToInt64 throw first.
			ctx.SqlForEach("SELECT no_magasin::VARCHAR, no_groupe_magasins::VARCHAR, repconf FROM rep_replicateur WHERE no_rep_replicateur = {0}", delegate(RepCommon.DataZalvaren r) {
				rr = TemplateObjet.SerializableXml<RepClient.Utilitaires.RepRemoteConfig>.LoadFromXML(r.GetString(2));
				no_magasin = r.GetString(0);
				no_groupe_magasins = r.GetString(1);
			}, Convert.ToInt64(noReplicateur));

			if (rr == null)
				throw new ArgumentException("Réplicateur inconnu !");

			JobType = rr.JobType;
			// When filtering is off, Magasins is null and SqlArrayMagasins keeps its previous
			// value.
			if (!rr.RepFiltreMagasin) {
				Magasins = null;
				return;
			}

			List<string> magasinsGroupes = new List<string>();

			if (no_groupe_magasins != null && no_groupe_magasins != "") {
				ctx.SqlForEach("SELECT mg.no_magasin::VARCHAR FROM magasin_groupe mg LEFT JOIN groupe_magasins gm ON (mg.no_groupe_magasins=gm.no_groupe_magasins) WHERE gm.no_groupe_magasins={0} ORDER BY mg.no_magasin", delegate(RepCommon.DataZalvaren r) {
					string n = r.GetString(0);
					if (!magasinsGroupes.Contains(n))
						magasinsGroupes.Add(r.GetString(0));
				}, Convert.ToInt64(no_groupe_magasins));
			}

			// The replicator's own store is merged with its group's stores without duplicates; if
			// both are empty, Magasins is null.
			if (no_magasin != null && no_magasin != "" && !magasinsGroupes.Contains(no_magasin))
				magasinsGroupes.Add(no_magasin);

			if (magasinsGroupes.Count < 1) {
				Magasins = null;
				return;
			}

			// Sorted as strings, so "10" comes before "9".
			magasinsGroupes.Sort();

			Magasins = magasinsGroupes.ToArray();
			SqlArrayMagasins = "ARRAY[" + StringSQL.GenerationIN(Magasins) + "] :: bigint[]";
		}
	}
}
