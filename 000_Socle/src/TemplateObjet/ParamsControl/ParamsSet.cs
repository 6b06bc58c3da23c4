/*
 * Jeu de paramètres d'un service : les valeurs de paramètres de chaque profil,
 * par numéro de profil.
 */
using System.Collections.Generic;

namespace TemplateObjet.ParamsControl
{
    public class ParamsSet : Dictionary<string, IParamsValues>
    {
    }
}
