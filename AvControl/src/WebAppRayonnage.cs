/*
 * Window titled Rayonnage loading the "rayonnage" web application page.
 */
namespace AvControl
{
    public class WebAppRayonnage : WebApp_1
    {
        public WebAppRayonnage() : base("Rayonnage", "rayonnage")
        {

        }

    }
}
