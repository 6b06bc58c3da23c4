/*
 * Computes sequential codes whose low 14 bits carry the insert's NUR and whose upper part grows by
 * 16384 per code, with one sequence per reference value, plus the optional second reference, in
 * the target table. The first code for a key comes from the database; later ones in the same
 * EspaceOperation are derived from a cached maximum.
 */
using TemplateObjet;
using RepClient;
using RepGestionSQL;
using RepGestionBase.Replication;
using System.Xml.Serialization;
using System;

namespace RepGestionBase.Replication
{
	[Serializable]
	public class AutoCode : AutoCalCul
	{
		protected string _No_Ref2 = "";
		protected string _No_Ref = "";

		[XmlAttribute("Ref")]
		public string No_Ref
		{
			get { return _No_Ref; }
			set { _No_Ref = value; }
		}

		[XmlAttribute("Ref2")]
		public string No_Ref2
		{
			get { return _No_Ref2; }
			set { _No_Ref2 = value; }
		}

		public AutoCode() : base(true)
		{ }
		public AutoCode(string ChampAutoCalcul, string No_Ref, string No_Ref2 = "", string ForceValeur = "")
			: this()
		{
			_ChampAutoCalcul = ChampAutoCalcul;
			_No_Ref = No_Ref;
			_No_Ref2 = No_Ref2;
			_ForceValeur = ForceValeur;
		}

		protected internal override void CalCul(InstructionInsert InstructionInsert, NoReturns NoReturns, EspaceOperation espaceOperation)
		{
			// Example with NUR 5: no matching row gives 16389, and a current max of 32773 gives
			// 32768 + 16389 = 49157. The '{0}' and '{1}' left in the template are filled later
			// with the reference values.
			SetSQLAutoCalcul
			(
string.Format(
@"SELECT CASE WHEN max({2} & ~{0}) + {3} is null THEN {1} ELSE max({2} & ~{0})+ {1} END FROM {4} WHERE ({2} & {0} = {3}) AND {5} = {6}{7}",
16383L, 16384L + InstructionInsert.NUR, _ChampAutoCalcul, InstructionInsert.NUR, InstructionInsert.Table, _No_Ref, "'{0}'", (_No_Ref2 == "") ? "" : string.Format(" AND {0} = {1}", _No_Ref2, "'{1}'")
), InstructionInsert.Table
			);
			
			if (_No_Ref2 != "")
				_SQLReference = new string[2] { _No_Ref, _No_Ref2 };
			else
				_SQLReference = new string[1] { _No_Ref };
			base.CalCul(InstructionInsert, NoReturns, espaceOperation);
		}

		protected override string CalculChampAuto(InstructionInsert InstructionInsert)
		{

			// The key combines table, NUR, reference value and licence id, plus the second
			// reference value or ForceValeur when a second reference is configured.
			string strKey = string.Format("{0}-{1}-{2}-{3}-{4}", InstructionInsert.Table, InstructionInsert.NUR, InstructionInsert.Fields.ReturnObject(_No_Ref).Value, InstructionInsert._Operation._Environment.Daemon.Licence.LicenceID, (_No_Ref2 == "") ? "" : ((_ForceValeur == "") ? InstructionInsert.Fields.ReturnObject(_No_Ref2).Value : _ForceValeur));

			if (!InstructionInsert._Operation._EspaceOperation._MaxCode.ContainsKey(strKey))
			{
				string strResult = base.CalculChampAuto(InstructionInsert);
				InstructionInsert._Operation._EspaceOperation._MaxCode.Add(strKey, Convert.ToInt64(strResult));
				return strResult;
			}
			else
			{
				// Later calls add 16384 to the cached value without querying, keeping the NUR
				// bits.
				Int64 r = InstructionInsert._Operation._EspaceOperation._MaxCode[strKey] + 16384L;
				InstructionInsert._Operation._EspaceOperation._MaxCode[strKey] = r;
				return r.ToString();
			}
		}
	}
}
