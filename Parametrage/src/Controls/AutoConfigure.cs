/*
 * Liste des valeurs d'une énumération qui configure d'autres paramètres : le choix fait par
 * l'utilisateur (pas celui posé par le programme) lève EvAppliquer, pour que les paramètres
 * liés reçoivent les valeurs qui vont avec. Title nomme la liste (infobulle, accessibilité).
 */
using System;
using ZalvarenControl;

namespace Parametrage.Controls
{
    public class AutoConfigure : AvComboBoxEnum
    {
        public event EventHandler EvAppliquer;

        public string Title
        {
            get { return AccessibleName; }
            set { AccessibleName = value; }
        }

        protected override void OnSelectionChangeCommitted(EventArgs e)
        {
            base.OnSelectionChangeCommitted(e);
            EvAppliquer?.Invoke(this, EventArgs.Empty);
        }
    }
}
