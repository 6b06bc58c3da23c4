/*
 * État en direct d'un service de réplication, poussé aux postes par la notification GREPSTAT :
 * son adresse (hôte et port) et l'action spéciale en cours.
 */
using TemplateObjet;

namespace RepClient.RepMessaging
{
    public class RepState : SerializableXml<RepState>
    {
        public enum SpecialAction
        {
            Aucune,
            DownLoadDB,
            BinaryUpdate
        }

        public class Identifiant
        {
            public string Host = "";

            public int Port;
        }

        public Identifiant ServiceID = new Identifiant();

        public SpecialAction ActionInProgress = SpecialAction.Aucune;
    }
}
