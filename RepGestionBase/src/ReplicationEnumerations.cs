/*
 * InternalDataTypes names the internal values read through the daemon, for example CLEANED_REPMAP;
 * TagOperation lists operation tags.
 */
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase {
	public enum InternalDataTypes {
		BDDTAG,
		SGBDM_NO_UPDATE,
		BDDNUR,
		LAST_BACKUP,
		LAST_RESTORE,
		LAST_SYNC,
		LAST_SYNC_REPMAP,
		CLEANED_REPMAP,
		UPGRADEDB,
		RENSAREN_BINARY_DATE,
		PARAM_REVISION,
		FILE_REVISION,
		RENSAREN_UPDATE,
		ManagerParamsTag,
		MaintenanceTag
	}
}

namespace RepGestionBase.Replication {
	public enum TagOperation {
		PlanAchat,
		UpDate,
		DuplicationArticle,
		ArticleInv,
		Solde,
		SoldeGenerationArticle,
		Rayon,
		Famille,
		Sous_famille,
		Marque,
		Modele,
		Categorie1,
		Categorie2,
		Categorie3,
		Categorie4,
		Theme
	}
}
