/*
 * Window titled Showroom loading the "showroom" web application page.
 */
namespace AvControl
{
    public class WebAppShowroom : WebApp_1
    {
        public WebAppShowroom() : base("Showroom", "showroom")
        {

        }

    }
}
