/*
 * Base of the editor of one parameter: its definition, the parameter values it reads from and the
 * editors of the same window by lower-cased parameter name (so an auto-configuration can set the
 * others). ParamValue starts at the parameter's value; each later assignment marks the editor as
 * changed. ConstructControl builds the control in its parent at the given height and returns the
 * height it used; SetParametre puts a value in the control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TemplateObjet.ParamsControl;
using ZalvarenControl;

namespace Parametrage.Controls
{
    public abstract class CParam
    {
        public readonly Param Definition;

        public readonly norroZo.Parametre.MetierParametre MetierParametre;

        protected readonly Dictionary<string, CParam> ListDesControlParametre;

        /// <summary>
        /// The user may edit the value.
        /// </summary>
        protected bool _OriginalEnabledFlag;

        public Control GeneratedControl;

        private object _ParamValue;

        /// <summary>
        /// The value was changed since the editor was built.
        /// </summary>
        public bool Modifie { get; private set; }

        protected CParam(Param definition, norroZo.Parametre.MetierParametre MetierParametre, Dictionary<string, CParam> ListDesControlParametre)
        {
            this.Definition = definition;
            this.MetierParametre = MetierParametre;
            this.ListDesControlParametre = ListDesControlParametre;
            _ParamValue = MetierParametre.GetValue(definition.Name);
            ListDesControlParametre[definition.Name.ToLower()] = this;
        }

        public object ParamValue
        {
            get { return _ParamValue; }
            set
            {
                _ParamValue = value;
                Modifie = true;
            }
        }

        public abstract object SetParametre { set; }

        public virtual bool NeedSQLConnection
        {
            get { return false; }
        }

        public abstract int ConstructControl(Control pParent, VTooltip toolTip, ref int TabIndex, int WhereIAm, EventHandler myEventHandler, bool Right);
    }
}
