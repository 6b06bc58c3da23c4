/*
 * Le lien du poste avec le service et la base : la liaison avec le service de réplication
 * (Replicateur), le pool de connexions directes à la base (ListeConnexions) et les paramètres
 * de l'utilisateur connecté.
 */
using RepClient;
using RepGestionSQL;
using TemplateObjet;
using TemplateObjet.ParamsControl;

namespace LienSGBDM
{
    public static partial class SGBDM
    {
        /// <summary>La liaison avec le service de réplication.</summary>
        public static LiaisonReplicateur Replicateur { get; private set; } = new LiaisonReplicateur();

        /// <summary>Les connexions directes à la base, pour les lectures.</summary>
        public static SqlConnectionsPool ListeConnexions { get; private set; } = new SqlConnectionsPool();

        /// <summary>Les paramètres de l'utilisateur connecté.</summary>
        public static IParamsValues Parametres { get; set; } = new ParametresParDefaut();

        /// <summary>
        /// Ouvre la liaison avec le service (l'utilisateur y est vérifié) et le pool de la base ; un refus lève une exception.
        /// </summary>
        public static void Connecter(ProgressTraitment tt, string Hote, int Port, string Utilisateur, string MotDePasse, string Base)
        {
            LiaisonReplicateur liaison = new LiaisonReplicateur();
            liaison.Open(tt, Hote, Utilisateur, MotDePasse, new OpenConfig(), Port);
            SqlConnectionsPool pool = new SqlConnectionsPool();
            pool.Configure(Base);
            Replicateur = liaison;
            ListeConnexions = pool;
            AvTextBox.AvRechFile.ListeConnexions = pool;
            Parametres = new ParametresParDefaut { No_Profil = liaison.CurrentUser.No_Profil, Username = liaison.CurrentUser.Name };
        }

        public static void Deconnecter()
        {
            Replicateur.Close();
            ListeConnexions.CloseConnections(new ProgressTraitment(LoadResources.LString.From("Déconnexion"), null, null));
        }
    }
}
