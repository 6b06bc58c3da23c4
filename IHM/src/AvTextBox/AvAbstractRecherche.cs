/*
 * Zone de saisie d'une référence : l'utilisateur tape un code, la zone retrouve
 * la ligne qu'il désigne et garde son numéro interne (Choix). La recherche
 * elle-même est celle de la classe dérivée (AvRechFile : une table de la base).
 */
using System;
using System.ComponentModel;
using AvForm;
using LoadResources;
using ZalvarenControl;

namespace AvTextBox
{
    public abstract class AvAbstractRecherche : VTextBox
    {
        private string _Choix = "";

        /// <summary>
        /// Après la validation de la saisie, une fois la référence retrouvée (ou vidée).
        /// </summary>
        public event EventHandler DataValidated;

        /// <summary>
        /// Numéro interne (en texte) à ne jamais retenir ("" : aucun).
        /// </summary>
        [DefaultValue("")]
        public string IgnoreRef { get; set; } = "";

        /// <summary>
        /// Numéro interne (en texte) de la référence choisie ("" : aucune). Le poser affiche son code.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string Choix
        {
            get { return _Choix; }
            set
            {
                _Choix = value ?? "";
                Text = _Choix == "" ? "" : (RechercheCode(_Choix) ?? _Choix);
            }
        }

        /// <summary>
        /// Code de la ligne de numéro interne donné, ou null si elle n'existe pas.
        /// </summary>
        protected abstract string RechercheCode(string No);

        /// <summary>
        /// Numéro interne de la ligne de code donné, ou null si elle n'existe pas.
        /// </summary>
        protected abstract string RechercheNo(string Code);

        /// <summary>
        /// Retrouve la référence saisie ; si elle n'existe pas (ou que rien n'est saisi), le
        /// signale sur la zone quand Message est vrai et rend faux.
        /// </summary>
        public bool CheckMustExist(bool Message)
        {
            string code = Text.Trim();
            string no = code == "" ? null : RechercheNo(code);
            if (no == null)
            {
                _Choix = "";
                if (Message)
                {
                    new VCtrlHotSpot(this, LoadPack.Translate("Référence inconnue"),
                        code == "" ? LoadPack.Translate("Vous devez saisir une référence.") : LoadPack.StringFormat("«{0}» n'existe pas.", code),
                        AvForm.HotSpot.VCtrlHotSpotMode.PUISE);
                }
                return false;
            }
            _Choix = no;
            return true;
        }

        /// <summary>
        /// Pose le texte saisi et retrouve la référence qu'il désigne.
        /// </summary>
        public void InitText(string Texte)
        {
            Text = Texte ?? "";
            CheckMustExist(false);
        }

        protected override void OnValidated(EventArgs e)
        {
            if (Text.Trim() == "")
            {
                _Choix = "";
            }
            else
            {
                CheckMustExist(false);
            }
            base.OnValidated(e);
            DataValidated?.Invoke(this, EventArgs.Empty);
        }
    }
}
