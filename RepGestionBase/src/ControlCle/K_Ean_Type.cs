/*
 * Verifie returns false when the type field equals "10"; any other value, a null one included,
 * returns true.
 */
using System;

using RepGestionBase.Replication;

namespace RepGestionBase.ControlCle
{
	public class K_Ean_Type : ControleurCle
	{
		public K_Ean_Type(Fields Fields) : base(Fields) { }

		public override Boolean Verifie()
		{
			if (RetourneValeur("type") == "10")
				return false;
			else
				return true;
		}
	}
}
