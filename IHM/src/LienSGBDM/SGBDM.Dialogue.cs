/*
 * L'état de la liaison du poste avec le service (Dialogue.State) : connectée ou non, et à un
 * service qui tient un magasin. La liaison du poste (LiaisonReplicateur) est celle de RepClient,
 * qui donne en plus cet état.
 */
using System;
using RepClient;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        public static class Dialogue
        {
            [Flags]
            public enum State
            {
                Deconnecte = 0,
                Connecte = 1,
                /// <summary>Le service tient un magasin.</summary>
                Store = 2
            }
        }
    }

    public class LiaisonReplicateur : RepStream
    {
        public SGBDM.Dialogue.State LinkState
        {
            get
            {
                if (!Connected)
                {
                    return SGBDM.Dialogue.State.Deconnecte;
                }
                bool magasin = long.TryParse(CurrentService.NoMagasin, out long no) && no > 0;
                return SGBDM.Dialogue.State.Connecte | (magasin ? SGBDM.Dialogue.State.Store : 0);
            }
        }
    }
}
