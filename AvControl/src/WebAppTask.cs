/*
 * Compagnon window that also passes the "tacheta" path to the page.
 */
namespace AvControl
{
    public class WebAppTask : WebApp_1
    {
        public WebAppTask() : base("Compagnon", "compagnon", "tacheta")
        {

        }

    }
}
