/*
 * Fills an auto-computed column of an insert instruction with a value produced by a SQL query, and
 * shares that value with related rows. CalCul looks at the target field. When the field is absent
 * or still a reference, it reuses a value already recorded for the field's magic id in the
 * EspaceOperation, or else calls CalculChampAuto, which locks the main table and runs a SQL
 * template filled with the insert's reference values. The result stays in _DonneeCalcul, is copied
 * to linked AutoCalCul objects found by walking the instruction tree, and is registered back as a
 * magic id. AutoCode sets the template and references before calling base.CalCul, since
 * CalculChampAuto reads both.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using TemplateObjet;
using NetworkLayer;
using LoadResources;
using logger;
using RepGestionSQL;
using System.Collections.Generic;
using RepClient;
using System.Data.Common;

[assembly: AssemblyVersion("14.2.0.46146")]

namespace RepGestionBase.Replication
{
	[Serializable]
	[XmlInclude(typeof(AutoCode))]
	[XmlInclude(typeof(AutoCalCul))]
	[XmlInclude(typeof(AutoMulti))]
	[XmlInclude(typeof(AutoCodeBarres))]
	[XmlInclude(typeof(AutoNumFacture))]
	public class AutoCalCuls : List<AutoCalCul>
	{
		public AutoCalCuls()
		{ }
	}

	[Serializable]
	public abstract class AutoCalCul
	{
		[NonSerialized, XmlIgnore]
		public bool IsInt64 = false;

		protected MagicNumber _IdAuto;
		/// <summary>
		/// Holds the last computed value. Once it is non-empty, CalCul reuses it instead of
		/// querying again, and _IdAffect writes it directly on linked instances.
		/// </summary>
		protected internal string _DonneeCalcul = "";
		protected string _ChampAutoCalcul = "";
		private string _SQLAutoCalcul = "";
		private string _SQLAutoCalculMainTable = "";
		protected string[] _SQLReference = new string[0];
		protected string _ForceValeur = "";

		[XmlAttribute("FVal")]
		public string ForceValeur
		{
			get { return _ForceValeur; }
			set { _ForceValeur = value; }
		}

		[XmlAttribute("ChAuto")]
		public string ChampAutoCalcul
		{
			get { return _ChampAutoCalcul; }
			set { _ChampAutoCalcul = value; }
		}

		public string[] SQLReference
		{
			get { return _SQLReference; }
			set { _SQLReference = value; }
		}

		[XmlAttribute("Id")]
		public uint IdAuto
		{
			get { return _IdAuto.Magic; }
			set { _IdAuto = new MagicNumber(value); }
		}

		protected void SetSQLAutoCalcul(string SQLAutoCalcul, string SqlMainTable)
		{
			_SQLAutoCalcul = SQLAutoCalcul;
			_SQLAutoCalculMainTable = SqlMainTable;
		}

		private TLiens _Liens = new TLiens();
		[Obsolete]
		public TLiens Liens { get { return _Liens; } }

		public AutoCalCul()
		{
			// _IdAuto has no initializer, so each new instance draws an even id from CreateMagic;
			// the IdAuto setter replaces it during XML deserialization.
			if (_IdAuto == null)
				_IdAuto = MagicNumber.CreateMagic();
		}

		public AutoCalCul(string ChampAutoCalcul, int SQLAutoCalcul, params string[] SQLReference)
			: this()
		{
			_ChampAutoCalcul = ChampAutoCalcul;
			_SQLReference = SQLReference;
		}

		protected AutoCalCul(bool IsInt64)
			: this()
		{
			this.IsInt64 = IsInt64;
		}

		#region CALCUL
		protected internal virtual void CalCul(InstructionInsert InstructionInsert, NoReturns NoReturns, EspaceOperation espaceOperation)
		{
			Field fld = InstructionInsert.Fields.ReturnObject(_ChampAutoCalcul);
			if ((fld == null) || fld.IsRef())
			{
				// On n'a pas encore calculé le nommé !
				uint MagicID = 0;
				// Gestion du MagicField !
				if ((fld != null) && (fld is MagicField))
				{
					MagicID = (fld as MagicField).MagicID;
					// A value already registered for this magic id wins over any new computation,
					// keeping every field that shares the id identical.
					if (espaceOperation._DicMagic.ContainsKey(MagicID))
					{
						_DonneeCalcul = espaceOperation._DicMagic[MagicID].Valeur;
						InstructionInsert.Fields.Add(new Field(fld.Champ, espaceOperation._DicMagic[MagicID].Valeur));
						return;
					}
				}

				if (_DonneeCalcul == "")
				{
					_DonneeCalcul = CalculChampAuto(InstructionInsert);
					if (_Liens.Count > 0)
						// Présence de liens, suppossition elle seront calculés avant tout insert
						// donc on doit affecter les valeurs au AutoCalcul lié
						_IdAffect(InstructionInsert, _DonneeCalcul);
				}

				InstructionInsert.Fields.Add((Field)new MagicField(_ChampAutoCalcul, _DonneeCalcul, MagicID));
				if ((fld != null) && (fld is MagicField))
				{
					// Rebouclage des magics?
					espaceOperation.AddMagic(new NoReturns.IDRetour(MagicID, _DonneeCalcul, IsInt64));
				}

			}
			else
			{
				// Rebouclage des magics?
				if ((fld != null) && (fld is MagicField))
				{
					uint MagicID = (fld as MagicField).MagicID;
					if (!espaceOperation._DicMagic.ContainsKey(MagicID))
						espaceOperation.AddMagic(new NoReturns.IDRetour(MagicID, fld.Value, IsInt64));
					// The dictionary value is read back even when fld.Value differs, so the first
					// value registered for a magic id takes precedence.
					_DonneeCalcul = espaceOperation._DicMagic[MagicID].Valeur;
				}
			}

		}

		protected virtual string CalculChampAuto(InstructionInsert InstructionInsert)
		{
			string strSQL = "";
			try
			{
				// Lock sur la table pour obtenir un numéro exclusif ! Logique n'est-ce pas ?
				var lockCmde = InstructionInsert._Operation._SqlConnection.CreateCommand();
				lockCmde.CommandText = string.Format("LOCK TABLE {0} IN EXCLUSIVE MODE", _SQLAutoCalculMainTable);
				lockCmde.ExecuteNonQuery();

				// Vol du numéro
				var cmd = InstructionInsert._Operation._SqlConnection.CreateCommand();
				if (_SQLReference.Length > 0)
				{
					string[] strReference = new string[_SQLReference.Length];
					for (int i = 0; i < _SQLReference.Length; i++)
					{
						string value = InstructionInsert.Fields.ReturnObject(_SQLReference[i]).Value;
						// Single quotes are doubled so each value stays inside the '...'
						// placeholders of the template; a null value stays null and string.Format
						// renders it as empty.
						strReference[i] = (value == null) ? null : value.Replace("'", "''");
					}
					strSQL = string.Format(_SQLAutoCalcul, strReference);
				}
				else
					strSQL = _SQLAutoCalcul;
				cmd.CommandText = strSQL;
				// Convert.ToString turns a null or DBNull scalar into an empty string.
				string r1 = Convert.ToString(cmd.ExecuteScalar());
				return r1;
			}
			catch (Exception _e)
			{
				// Any failure, including a missing reference field, is rethrown with the SQL text,
				// which is still empty if the failure came before the text was built.
				throw new UEG_Exception(_e, 0, strSQL);
			}
		}

		private void _IdAffect(Instruction Instruction, string Donnee)
		{
			// The id map is built once per EspaceOperation, on first use, from the instruction
			// list returned by _DernierList.
			if (Instruction._Operation._EspaceOperation._DicAutoID == null)
			{
				Instruction._Operation._EspaceOperation._DicAutoID = new Dictionary<uint, AutoCalCul>();
				_IdRef(Instruction._Operation._EspaceOperation._DicAutoID, Instruction._DernierList());
			}

			foreach (uint id in _Liens)
				try
				{
					// Ids not present in the map throw on lookup and are skipped by the empty
					// catch.
					Instruction._Operation._EspaceOperation._DicAutoID[id]._DonneeCalcul = Donnee;
				}
				catch
				{
				}
		}

		private void _IdRef(Dictionary<uint, AutoCalCul> DicAutoID, Instructions Instructions)
		{
			if (_IdAuto == null)
				_IdAuto = MagicNumber.CreateRepMagic();

			foreach (Instruction Instruction in Instructions)
			{
				if (Instruction is InstructionInsert)
					foreach (AutoCalCul AC in (Instruction as InstructionInsert).AutoCalCuls)
						if (!DicAutoID.ContainsKey(AC._IdAuto.Magic))
							DicAutoID.Add(AC._IdAuto.Magic, AC);

				_IdRef(DicAutoID, Instruction.Instructions);
			}
		}
		#endregion
	}
}
