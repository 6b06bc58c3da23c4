using TemplateObjet;

namespace NetworkLayer.Comm {
    public delegate void AskPacketEventHandler(TALDABEXDaemon Daemon, TALDABEXSlot Slot, TALDABEXPacket SourcePacket, TALDABEXDaemonAction Action, out TALDABEXPacket PacketToReturn);
    public delegate void CreateContextEventHandler(TALDABEXDaemon Daemon, out object Context);
    public delegate void DaemonStdEventHandler(TALDABEXDaemon Daemon);
    public delegate void AttachmentSlotEventHandler(ProgressTraitment tt, TALDABEXDaemon Daemon, TALDABEXSlot Slot);

    public enum TALDABEXDaemonAction {
        NoError = 0,
        UnknowedCmd,
        UnknowedErr,
        BadFormattedCmd,
        BadArgs,
        TooBadMsgNumber,
        PacketLoose }
}
