/*
 * Espaces de noms que les parties importent sans y appeler de type : ils sont
 * déclarés ici par un type qui dit ce qu'ils rassemblent.
 *  - RepCommon.ObjetsIOS : objets échangés avec les services (entrées/sorties) ;
 *  - RepCommon.Stocks : données de stock.
 */
namespace RepCommon.ObjetsIOS
{
    /// <summary>
    /// Objet échangé avec un service de réplication.
    /// </summary>
    public interface IObjetIOS
    {
    }
}

namespace RepCommon.Stocks
{
    /// <summary>
    /// Sens d'une variation de stock.
    /// </summary>
    public enum SensStock
    {
        Entree = 1,
        Sortie = -1
    }
}
