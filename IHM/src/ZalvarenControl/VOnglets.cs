/*
 * Onglets de la boîte à outils : VTabControl et ses pages VTabPage.
 */
using System.Windows.Forms;

namespace ZalvarenControl
{
    public class VTabControl : TabControl
    {
    }

    public class VTabPage : TabPage
    {
    }
}
