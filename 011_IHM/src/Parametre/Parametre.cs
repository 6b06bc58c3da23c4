/*
 * Les paramètres de l'utilisateur connecté (CurrentUser.Params, ceux que la liaison
 * SGBDM tient) et l'état du programme (Params.DesignMode : ouvert dans le concepteur
 * de fenêtres).
 */
using System.ComponentModel;
using TemplateObjet.ParamsControl;

namespace Parametre
{
    public static class CurrentUser
    {
        /// <summary>
        /// Les paramètres de l'utilisateur connecté.
        /// </summary>
        public static IParamsValues Params => LienSGBDM.SGBDM.Parametres;
    }

    public static class Params
    {
        /// <summary>
        /// Le code tourne dans le concepteur de fenêtres, pas dans le programme.
        /// </summary>
        public static bool DesignMode => LicenseManager.UsageMode == LicenseUsageMode.Designtime;
    }
}
