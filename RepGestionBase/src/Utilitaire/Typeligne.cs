/*
 * Line severity levels 0 to 3 with French labels; Max, set to 63 with an empty label, lies beyond
 * them.
 */
using LoadResources;
using System.ComponentModel;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase.Utilitaire {
	public enum Typeligne : int {
		[Description("Information")]
		Information = 0,
		[Description("Alerte")]
		Warning = 1,
		[Description("Erreur")]
		Erreur = 2,
		[Description("Erreur critique")]
		Critique = 3,
		[Description("")]
		Max = 63
	}
}
