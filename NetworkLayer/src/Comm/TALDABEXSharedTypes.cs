/*
 * Packet kinds, in the order of the wire type letters, and the callback type for client notices.
 */
using logger;

namespace NetworkLayer.Comm {
    /// <summary>
    /// Détail d'un paquet réseau
    /// </summary>
    public enum TALDABEXTypePacket {
        Query,
        Notice,
        Response,
        Invalid,
        ProtocolOptionsChanged }

    public delegate bool NetworkNoticeHandler(TALDABEXClient Source, string Notice, string NoticeMsg);
}
