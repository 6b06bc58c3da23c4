/*
 * Barcode inventory window loading the "invbar" web application in WebApp_1.
 */
namespace AvControl
{
    public class WebAppInvBar: WebApp_1
    {
        public WebAppInvBar() : base("Inventaire par code-barres", "invbar")
        {

        }

    }
}
