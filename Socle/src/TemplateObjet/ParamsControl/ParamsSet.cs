/*
 * Jeu de paramètres du programme : les catégories (chacune rangée sous sa catégorie
 * parente) et les paramètres que les plugins y déclarent, retrouvés par leur nom.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TemplateObjet.ParamsControl
{
    public class ParamsSet : IEnumerable<Param>
    {
        private readonly List<ParamCategory> _Categories = new List<ParamCategory>();

        private readonly List<Param> _Params = new List<Param>();

        public IEnumerable<ParamCategory> Categories => _Categories;

        /// <summary>
        /// Ajoute une catégorie (une catégorie du même nom est remplacée).
        /// </summary>
        public void AddCategory(ParamCategory Categorie)
        {
            _Categories.RemoveAll(c => string.Equals(c.Name, Categorie.Name, StringComparison.OrdinalIgnoreCase));
            _Categories.Add(Categorie);
        }

        /// <summary>
        /// Ajoute un paramètre (un paramètre du même nom est remplacé).
        /// </summary>
        public void AddParam(Param Parametre)
        {
            _Params.RemoveAll(p => string.Equals(p.Name, Parametre.Name, StringComparison.OrdinalIgnoreCase));
            _Params.Add(Parametre);
        }

        /// <summary>
        /// Paramètre de ce nom (sans égard à la casse), ou null.
        /// </summary>
        public Param this[string Nom]
        {
            get { return _Params.FirstOrDefault(p => string.Equals(p.Name, Nom, StringComparison.OrdinalIgnoreCase)); }
        }

        /// <summary>
        /// Catégorie de ce nom, ou null.
        /// </summary>
        public ParamCategory GetCategory(string Nom)
        {
            return _Categories.FirstOrDefault(c => string.Equals(c.Name, Nom, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Catégorie racine du paramètre : on remonte les parents de sa catégorie tant qu'ils
        /// sont connus. Null si sa catégorie n'est pas déclarée.
        /// </summary>
        public ParamCategory GetTopRootCategory(Param Parametre)
        {
            ParamCategory categorie = GetCategory(Parametre.Category);
            for (int niveau = 0; categorie != null && niveau < _Categories.Count; niveau++)
            {
                ParamCategory parent = GetCategory(categorie.Parent);
                if (parent == null || parent == categorie)
                {
                    break;
                }
                categorie = parent;
            }
            return categorie;
        }

        /// <summary>
        /// Jeu réduit aux paramètres gardés en base (tous sauf ceux du poste), avec toutes
        /// les catégories.
        /// </summary>
        public ParamsSet FiltreSet()
        {
            ParamsSet result = new ParamsSet();
            result._Categories.AddRange(_Categories);
            result._Params.AddRange(_Params.Where(p => p.SaveMethod != ParamLocation.Local));
            return result;
        }

        public IEnumerator<Param> GetEnumerator()
        {
            return _Params.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
