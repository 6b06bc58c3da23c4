/*
 * Contract for command plugins: Run executes with progress, environment, connection, culture and
 * string arguments, and NeedRights reports the rights required.
 */
using System.Data.Common;
using System.Globalization;
using IOLicence;
using RepGestionBase.Replication;
using TemplateObjet;

namespace RepGestionBase {
	public interface ICmdPlugin {
		NoReturns Run(ProgressTraitment OperationTraitment, RepEnvironment Environment, DbConnection SqlConnection, CultureInfo SlotCulture, params string[] Arg);
		CSTRights NeedRights();
		string GetTraitmentName();
	}
}
