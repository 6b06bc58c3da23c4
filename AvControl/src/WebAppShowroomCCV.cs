/*
 * Window titled Showroom CCV loading the "showroomccv" web application.
 */
namespace AvControl
{
    public class WebAppShowroomCCV : WebApp_1
    {
        public WebAppShowroomCCV() : base("Showroom CCV", "showroomccv")
        {

        }

    }
}
