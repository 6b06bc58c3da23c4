/*
 * Assemblage IHM : la boîte à outils Windows Forms des écrans des parties.
 */
namespace IHM
{
    internal static class Espace
    {
    }
}
