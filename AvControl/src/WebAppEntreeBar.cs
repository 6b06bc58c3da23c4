/*
 * Stock entry window loading the "entreebar" web application in WebApp_1.
 */
namespace AvControl
{
    public class WebAppEntreeBar : WebApp_1
    {
        public WebAppEntreeBar() : base("Entrée de stock", "entreebar")
        {

        }

    }
}
