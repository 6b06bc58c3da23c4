using System;
using logger;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;

namespace NetworkLayer.Comm {
    [Flags]
    public enum TALDABEXPacketProperties {
        Regular = 0,
        Crypted = 1,
        GZipped = 2,
        Raw = 4, }
}
