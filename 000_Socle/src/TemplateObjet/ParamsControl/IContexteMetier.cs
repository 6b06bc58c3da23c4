/*
 * Contexte métier vu du socle : ce qu'un écran ou un paramètre reçoit pour
 * travailler sur la base (l'implémentation est le ContexteMetier de RepGestionBase).
 */
namespace TemplateObjet.ParamsControl
{
    public interface IContexteMetier
    {
    }
}
