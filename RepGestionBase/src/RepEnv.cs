/*
 * Plain mutable settings holder whose string properties start as empty strings rather than null,
 * with the port defaulting to zero.
 */
namespace RepGestionBase
{
    public class RepEnv
    {
        public int SecuredPort { get; set; }
        public string NoReplicateur { get; set; } = "";
        public string Domain { get; set; } = "";
        public string NoReplicateurTLR { get; set; } = "";
        public string TLRUrl { get; set; } = "";
    }
}
