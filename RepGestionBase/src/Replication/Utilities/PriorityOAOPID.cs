using System;
using System.Text;
using RepCommon;
using TemplateObjet;

namespace RepGestionBase.Replication.Utilities
{
    /// <summary>
    /// Assosie un pair (Priority, OA) + le OPID associé quand il sera connu.
    /// </summary>
    public struct PriorityOAOPID
    {
        /// <summary>
        /// La priorité de l'opération.
        /// </summary>
        public Constantes.RepPriorities Priority;

        /// <summary>
        /// Id d'origine de l'opération.
        /// </summary>
        public ulong OA;

        /// <summary>
        /// Id opération.
        /// </summary>
        public ulong OpId;

        public PriorityOAOPID(Constantes.RepPriorities Priority, ulong OPID, ulong OA)
        {
            this.Priority = Priority;
            OpId = OPID;
            this.OA = OA;
        }
    }

    /// <summary>
    /// Associe le pair (Priority, Opid).
    /// </summary>
    public struct PriorityOPID
    {
        /// <summary>
        /// La priorité.
        /// </summary>
        public Constantes.RepPriorities Priority;

        /// <summary>
        /// L'id opération.
        /// </summary>
        public ulong OpId;

        /// <summary>
        /// Un PriorityOPID vide.
        /// </summary>
        public static PriorityOPID Empty
        {
            get
            {
                PriorityOPID PriorityOpid = new PriorityOPID();

                PriorityOpid.OpId = 0;

                return PriorityOpid;
            }
        }

        /// <summary>
        /// Affiche la priorité avec son OPID.
        /// </summary>
        /// <returns>La priorité et l'OPID.</returns>
        public override string ToString()
        {
            StringBuilder SB = new StringBuilder();

            SB.Append((int)Priority);
            SB.Append('-');
            SB.Append(OpId);

            return SB.ToString();
        }

        /// <summary>
        /// Affichage en mode «humain», la priorité en chaine d'identification + xxx + yyy ou xxx est le num source et yyy l'OPID.
        /// </summary>
        /// <returns>La version «humaine».</returns>
        public string HumanFormat()
        {
            StringBuilder SB = new StringBuilder();

            SB.Append(EnumDescription.ReturnDescription(Priority).Substring(0, 2).ToUpper());
            SB.Append(":");
            SB.Append(OpIdUtils.NUR(OpId));
            SB.Append("/");
            SB.Append(OpIdUtils.ID(OpId));

            return SB.ToString();
        }

        /// <summary>
        /// Crée un PriorityOPID à partir de la chaine spécifiée.
        /// </summary>
        /// <param name="Txt">La chaine décrivant la priorité et l'opid associées.</param>
        public PriorityOPID(string Txt)
        {
            string[] Retour = Txt.Split('-');

            if (Retour.Length < 2) throw new ArgumentException(LoadResources.LoadPack.Translate("Paramètre inattendu !"), "PriorityOPID");

            this.Priority = (Constantes.RepPriorities)Convert.ToInt32(Retour[0]);
            this.OpId = Convert.ToUInt64(Retour[1]);
        }

        /// <summary>
        /// Crée un PriorityOPID initialisé avec les données spécifiées.
        /// </summary>
        /// <param name="Priority">La Priorité.</param>
        /// <param name="OpId">L'Id opération.</param>
        public PriorityOPID(Constantes.RepPriorities Priority, ulong OpId)
        {
            this.Priority = Priority;
            this.OpId = OpId;
        }
    }
}
