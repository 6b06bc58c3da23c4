/*
 * Contract for plugins that produce Instructions from an operation and an instruction, exposing a
 * name and log info.
 */
using RepGestionBase.Replication;
using TemplateObjet;
using TemplateObjet.API;

namespace RepGestionBase {
	public interface IInstructionPlugin {
		Instructions Run(Operation Operation, Instruction Instruction, params object[] Arg);
		string GetTraitmentName();
		ULogInfo ULogInfo { get; }
	}
}
