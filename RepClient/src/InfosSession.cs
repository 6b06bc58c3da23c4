/*
 * Ce que le service rend à la connexion d'un utilisateur : l'utilisateur (profil, nom), le service
 * (numéro, magasin, service maître, NUR) et les droits accordés.
 */
using TemplateObjet;

namespace RepClient
{
    public class InfosSession : SerializableXml<InfosSession>
    {
        public class Utilisateur
        {
            public string No_Profil = "";

            public string Name = "";
        }

        public class Service
        {
            public string NoReplicateur = "";

            public string NoMagasin = "0";

            /// <summary>Service maître (tête de réseau).</summary>
            public bool IsMasterRep;

            public int NUR;
        }

        public Utilisateur User = new Utilisateur();

        public Service Serv = new Service();

        /// <summary>Droits accordés (valeurs de CSTRights).</summary>
        public int[] Droits = new int[0];
    }
}
