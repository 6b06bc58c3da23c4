using System;

using RepGestionBase.Replication;

namespace RepGestionBase.ControlCle
{
	public class K_Magasin_Lien_Rfs : ControleurCle
	{
		public K_Magasin_Lien_Rfs(Fields Fields) : base(Fields) { }

		public override Boolean Verifie()
		{
			// Pas de lien avec les RFS dont le champ no_sous_famille est egal à NIL
			if (RetourneValeur("no_sous_famille") != NIL)
				return false;

			return true;
		}
	}

	// Ici la surcharge de K_Magasin_Lien_Rfs suffit, car K_Societe_Lien_Rfs est identique
	// à K_Magasin_Lien_Rfs
	public class K_Societe_Lien_Rfs : K_Magasin_Lien_Rfs
	{
		public K_Societe_Lien_Rfs(Fields Fields)
			: base(Fields)
		{}
	}
}
