/*
 * Command handler contract: a slot finds the handler by GetQueryCmd, calls ValidateQuery, and
 * calls ExecuteQuery with the arguments only when validation returns null.
 */
using TemplateObjet;

namespace NetworkLayer.Comm {
    public interface IVNWQuery {
        string GetQueryCmd();
        TALDABEXPacket ExecuteQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, object[] args);
        TALDABEXPacket ValidateQuery(TALDABEXSlot slot, ProgressTraitment tt, TALDABEXPacket ReceivedPacket, out object[] args);
    }
}
