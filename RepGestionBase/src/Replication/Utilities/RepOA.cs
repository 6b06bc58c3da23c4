/*
 * Holds one OA value per priority slot, four in all, each starting at 0, and stores them as
 * semicolon-terminated text. Enumeration walks a fresh PriorityOA array, so later changes do not
 * show in an enumeration already under way.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LoadResources;
using RepCommon.Constantes;
using TemplateObjet;
using RepGestionBase.Replication;

namespace RepGestionBase.Replication.Utilities {
	/// <summary>
	/// Défini par priorité ( NURBasse / RepPriorities, NURPrioritaire / RepPriorities, NURNormale / RepPriorities ), le dernier ID / NUR d'une OA envoyé à cette priorité
	/// </summary>
	public class RepOA : IEnumerable<PriorityOA> {
		private ulong[] _OAs;
		/// <summary>
		/// Indexed by the priority's number; values outside 0 to 3 throw IndexOutOfRangeException.
		/// </summary>
		public ulong this[RepPriorities Priority] {
			get {
				return _OAs[(int)Priority];
			}
			set {
				_OAs[(int)Priority] = value;
			}
		}
		
		
		public RepOA(ReplicationDaemon Daemon) {
			_OAs = new ulong[4];
			for (int i = 0; i < _OAs.Length; i++) {
				_OAs[i] = 0;
			}
		}

		public PriorityOA[] ConvertToPriorityOAs() {
			PriorityOA[] res = new PriorityOA[_OAs.Length];
			for (int i = 0; i < _OAs.Length; ++i) {
				var xx = new PriorityOA() { Priority = (RepPriorities)i, OA = _OAs[i] };
				res[i] = xx;
			}
			return res;
		}

		/// <summary>
		/// Produces four values, each followed by ';', for example "5;0;7;0;".
		/// </summary>
		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			for (int c = 0; c < _OAs.Length; c++) {
				sb.Append(_OAs[c]);
				sb.Append(';');
			}
			return sb.ToString();
		}

		/// <summary>
		/// Fills slots in order from the non-empty fields and ignores any past the fourth, so
		/// "5;0;7;" gives 5, 0, 7 and 0.
		/// </summary>
		public static RepOA FromString(ReplicationDaemon Daemon, string Text) {
			RepOA res = new RepOA(Daemon);
			int c = 0;
			string[] cols = Text.Split(new char[] { ';' });
			foreach (string cs in cols) {
				if (cs == "")
					continue;
				if (c >= res._OAs.Length)
					break;
				res._OAs[c++] = Convert.ToUInt64(cs);
			}
			return res;
		}

		public IEnumerator<PriorityOA> GetEnumerator() {
			return ((IEnumerable<PriorityOA>)ConvertToPriorityOAs()).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return ConvertToPriorityOAs().GetEnumerator();
		}
	}
}
