/*
 * Contenu d'une sauvegarde de la base : le schéma, les données, ou les deux.
 */
using System;

namespace RepClient.Constantes
{
    [Flags]
    public enum SauvegardeConfig
    {
        Schema = 1,
        Donnees = 2,
        All = Schema | Donnees
    }
}
