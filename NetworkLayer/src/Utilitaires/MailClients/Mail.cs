/*
 * Un courrier tel que le listent et le récupèrent les clients de messagerie (IMailClient).
 */
namespace NetworkLayer.Utilitaires.MailClients
{
    public class Mail
    {
    }
}
