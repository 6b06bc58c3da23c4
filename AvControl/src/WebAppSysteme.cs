/*
 * System information window loading the "system" web application page.
 */
namespace AvControl
{
    public class WebAppSysteme : WebApp_1
    {
        public WebAppSysteme() : base("Infos système", "system")
        {

        }

    }
}
