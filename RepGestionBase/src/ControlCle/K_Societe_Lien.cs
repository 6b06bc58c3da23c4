using System;

using RepGestionBase.Replication;

namespace RepGestionBase.ControlCle
{
	public class K_Societe_Lien : K_Magasin_Lien
	{
		public K_Societe_Lien(Fields Fields) : base(Fields) { }

		public override Boolean Verifie()
		{
			String NoMagasin = RetourneValeur("no_societe");
			String NoFamilleClient = RetourneValeur("no_familleclient");
			String NoMembre = RetourneValeur("no_membre");
			String NoReglement = RetourneValeur("no_reglement");
			String NoGroupeTaxe = RetourneValeur("no_groupe_taxe");
			String Lien = RetourneValeur("lien");

			if (NoMagasin != NIL)
				return false;

			if (NoFamilleClient != NIL)
				return false;

			if (NoMembre != NIL)
				return false;

			if (NoReglement != NIL)
				return false;

			if (NoGroupeTaxe != NIL)
				return false;

			// il n'est pas nécessaire de taper sur les liens 6 qui sont des liens de fonctions.
			// jusqu'a maintenant on ne se préocuppe pas des tarifs mais ça serra nécessaire à un moment donné
			if (Lien == "6")
				return false;

			return true;
		}
	}
}
