/*
 * Les paramètres de l'utilisateur connecté (CurrentUser.Params, ceux que la liaison
 * SGBDM tient), le jeu des paramètres que déclarent les plugins (Params.Set), leur
 * application aux fenêtres ouvertes, et l'état du programme (Params.DesignMode : ouvert
 * dans le concepteur de fenêtres).
 */
using System.ComponentModel;
using System.Windows.Forms;
using TemplateObjet.ParamsControl;

namespace Parametre
{
    public static class CurrentUser
    {
        /// <summary>
        /// Les paramètres de l'utilisateur connecté.
        /// </summary>
        public static IParamsValues Params => LienSGBDM.SGBDM.Parametres;

        /// <summary>
        /// Les fenêtres ouvertes se redessinent avec les paramètres de l'utilisateur.
        /// </summary>
        public static void AppliquerParams()
        {
            foreach (Form fenetre in Application.OpenForms)
            {
                fenetre.Refresh();
            }
        }
    }

    public static class Params
    {
        /// <summary>
        /// Le code tourne dans le concepteur de fenêtres, pas dans le programme.
        /// </summary>
        public static bool DesignMode => LicenseManager.UsageMode == LicenseUsageMode.Designtime;

        private static ParamsSet _Set;

        /// <summary>
        /// Les paramètres que déclarent les plugins chargés (le jeu est fait au premier appel).
        /// </summary>
        public static ParamsSet Set
        {
            get
            {
                if (_Set == null)
                {
                    ParamsSet set = new ParamsSet();
                    foreach (PlugIns.Plugin plugin in PlugIns.PluginManager.DefaultManager)
                    {
                        plugin.SetParamsList(set);
                    }
                    _Set = set;
                }
                return _Set;
            }
        }

        /// <summary>
        /// Les fenêtres ouvertes se redessinent avec le thème de l'utilisateur.
        /// </summary>
        public static void AppliquerTheme()
        {
            CurrentUser.AppliquerParams();
        }
    }
}
