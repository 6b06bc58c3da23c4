/*
 * Kinds of message with explicit codes 0 to 3.
 */
using IOLicence.BinSerializers;
using LoadResources;
using System;
using RepCommon.Constantes;
using TemplateObjet;

namespace RepGestionBase.Utilitaire {
	public enum TypeMessage : int {
		String = 0,
		Debit = 1,
		Login = 2,
		Maintenance = 3
	}
}
