/*
 * Categories of application log entries. Each has a French description used as its label and an
 * explicit number, so values stay the same if members are reordered.
 */
using LoadResources;
using System;
using System.ComponentModel;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase.Utilitaire {
	public enum TypeLogApplicatif : int {
		[Description("Inconnue")]
		Inconnue = 0,
		[Description("Mise à jour des ventes")]
		MajVente = 1,
		[Description("Ventes")]
		Vente = 2,
		[Description("Action protégée")]
		Login = 3,
		[Description("Mise à jour fichier inventaire")]
		InvBar = 4,
		[Description("Mise à jour fichier transfert")]
		InvTra = 5,
		[Description("Mise à jour fichier réception")]
		InvRec = 6,
		[Description("Mise à jour fichier retour fournisseur")]
		InvRet = 7,
		[Description("Mise à jour fichier changement de prix")]
		InvChg = 8,
		[Description("Maintenance Système")]
		SystemMaintenance = 9,
		[Description("Importation")]
		Importation = 10,
		[Description("Mise à jour des transferts")]
		MajTransfert = 11,
		[Description("Recherche des prix pour un article récepteur")]
		ArticleRGuessPrice = 12,
		[Description("Conversion de CI en commande")]
		ConvertCItoCommande = 13,
		[Description("Remises arrières")]
		RemiseArriere = 14,
		[Description("Préparations d'impressions")]
		PrepasImpressions = 15,
		[Description("Travaux de fin de saisons")]
		TravauxFinSaisons = 16,
		[Description("Importation du schéma de réplication")]
		ImportSchemaRep = 17,
		[Description("Modification massive de clients")]
		ModifMassClient = 18,
		[Description("Localisation de villes")]
		LocalisationVilles = 19,
		[Description("Transferts automatiques")]
		TransfertsAuto = 20,
		/// <summary>
		/// The values run without gaps from 0 up to FacturesAuto at 21.
		/// </summary>
		[Description("Facturation automatique")]
		FacturesAuto = 21
	}
}
