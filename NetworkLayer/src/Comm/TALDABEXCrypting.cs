using System.ComponentModel;
using System.Security.Cryptography;

namespace NetworkLayer.Comm
{
	/// <summary>
    /// Cryptage des paquets réseaux
    /// </summary>
    public enum TALDABEXCrypting { 
        /// <summary>Pas de cryptage</summary>
        Never,
        /// <summary>Cryptage uniquement si le réseau n'est pas sûr</summary>
        IfNetworkUnsure,
        /// <summary>Cryptage obligatoire</summary>
        Always,
        /// <summary>Aucune sécurité demandée (autre nom de Never)</summary>
        None = Never,
        /// <summary>Sécurité maximale (autre nom de Always)</summary>
        Secret3Des = Always,
    }
    /// <summary>
    /// Compression des paquets réseaux
    /// </summary>
    public enum TALDABEXZipping { 
        Never,
        Always,
        Auto,
    }
    public enum TALDABEXCryptingMethod {
        [Description("Aucun")]
        None,
        [Description("DES")]
        DES,
        [Description("3DES")]
        DES3,
        [Description("AES")]
        AES,
    }
}
