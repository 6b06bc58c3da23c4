/*
 * Espaces de noms que les écrans des applications externes importent sans en rien utiliser
 * (TemplateRecord peut aussi venir d'IHM).
 */
namespace RepCommon.Actions
{
}

namespace Listes.Vue
{
}

namespace TemplateRecord
{
}
