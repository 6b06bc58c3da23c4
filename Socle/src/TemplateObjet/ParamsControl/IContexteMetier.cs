/*
 * Contexte métier vu du socle : ce qu'un écran ou un paramètre reçoit pour
 * travailler sur la base (l'implémentation est le ContexteMetier de RepGestionBase) :
 * sa connexion et les paramètres de l'utilisateur.
 */
namespace TemplateObjet.ParamsControl
{
    public interface IContexteMetier
    {
        ISqlConnectionsPoolPrimaire PoolPrimaire { get; }

        IParamsValues UserParams { get; }
    }
}
