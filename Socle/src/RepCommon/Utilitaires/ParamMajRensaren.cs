/*
 * Demande de mise à jour planifiée du programme : la version voulue et la date
 * à partir de laquelle l'installer.
 */
using System;

namespace RepCommon.Utilitaires
{
    public class ParamMajRensaren
    {
        public string Version = "";

        public DateTime DatePrevue;
    }
}
