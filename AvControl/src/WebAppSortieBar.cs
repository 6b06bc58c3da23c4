/*
 * Stock exit window loading the "sortiebar" web application in WebApp_1.
 */
namespace AvControl
{
    public class WebAppSortieBar : WebApp_1
    {
        public WebAppSortieBar() : base("Sortie de stock", "sortiebar")
        {

        }

    }
}
