/*
 * Mail priorities with French labels, where a lower number means a higher priority.
 */
using System.ComponentModel;

namespace RepGestionBase.Utilitaire.IMessage {
	public enum IMailPriorities : int {
		[Description("Haute")]
		High = 10,
		[Description("Moyenne")]
		Medium = 50,
		[Description("Basse")]
		Low = 90
	}
}
