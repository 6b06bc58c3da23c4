using System;

using RepGestionBase.Replication;

namespace RepGestionBase.ControlCle
{
	/// <summary>
	/// Support pour la validation des clés primaires composites.
	/// </summary>
	/// <remarks>
	/// Controle les champs nulls dans les clés primaires composites des tables
	/// pour empêcher CRS d'importer les champs en null et d'invalider la sélection au
	/// prochain chargement. Un exemple dans le cas où le vendeur est le champ en trop au
	/// lieu d'être renseigner il est laissé à null et tout devient null on le recharge tous
	/// les types de lignes qu'importe le prof du vendeur.
	/// 
	/// Initialisation par la fonction statique ControleurCle.New avec en paramètre le nom de
	/// la table et un dictionnaire de paires clé, valeur des champs de la ligne sous
	/// vérification.
	/// </remarks>
	public abstract class ControleurCle
	{
		protected const String NIL = "%nil%";

		Fields _Fields;

		public ControleurCle(Fields Fields)
		{
			this._Fields = Fields;
		}

		public abstract Boolean Verifie();

		protected String RetourneValeur(String NomChamp)
		{
			String Valeur = _Fields.ValeurChampNull(NomChamp);

			if (Valeur == null)
				Valeur = NIL;

			return Valeur;
		}

		public static ControleurCle New(String Contrainte, Fields Fields)
		{
			Type T = Type.GetType(Contrainte);
			return Activator.CreateInstance(T, Fields) as ControleurCle;
		}
	}
}
