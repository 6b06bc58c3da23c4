using System.Net.Sockets;
using System.ComponentModel;

namespace NetworkLayer.Comm
{
    /// <summary>
    /// Liste les types d'intérêt réseau possibles
    /// </summary>
    public enum TALDABEXTypeNetPath {
        [Description("Boucle locale")]
        LoopBack,
        [Description("Réseau local")]
        LAN,
        [Description("Réseaux distants")]
        WAN }
}
