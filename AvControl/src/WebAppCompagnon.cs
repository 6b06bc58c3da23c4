/*
 * Window titled Compagnon loading the "compagnon" web application page.
 */
namespace AvControl
{
    public class WebAppCompagnon : WebApp_1
    {
        public WebAppCompagnon() : base("Compagnon", "compagnon")
        {

        }

    }
}
