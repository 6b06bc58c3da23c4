/*
 * Lecteur des fichiers EANCOM D96A (catalogues, commandes, avis d'expédition...) dont les
 * segments se suivent, séparés par leur caractère de fin de segment. Chaque article (groupe
 * LIN) devient une ligne aux colonnes fixes, séparées par le séparateur de l'importation,
 * dont les champs sont extraits comme ceux d'un fichier séparé :
 *   1 gencod (LIN), 2 code modèle (PIA), 3 libellé (IMD), 4 taille (IMD 98), 5 couleur (IMD 35),
 *   6 marque (IMD BRN), 7 quantité (QTY), 8 fournisseur (NAD+SU du message).
 */
using mellaNia.Common;
using mellaNia.EDI.Block;
using mellaNia.Utilitaire;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TemplateObjet;

namespace mellaNia.EDI
{
    public class EanComD96A : LecteurFile
    {
        private const int NbColonnes = 8;

        public EanComD96A(string NameFile, InfoImportation InfoImportation, TraitmentEntete TraitmentEntete, IExtracteur IExtracteur, TImp TypeImport)
            : base(NameFile, InfoImportation, TraitmentEntete, IExtracteur, TypeImport)
        {
        }

        /// <summary>
        /// Les segments du fichier.
        /// </summary>
        protected virtual List<string> Segments(string Texte, UNA UNA)
        {
            return UNA.Segments(Texte);
        }

        protected override void Traitement(ProgressTraitment Source, Extracteur Extracteur)
        {
            string texte = File.ReadAllText(_NameFile, _Encoding());
            UNA una = UNA.Lire(texte);
            string fournisseur = "";
            string[] article = null;
            foreach (string segment in Segments(texte, una))
            {
                List<List<string>> elements = una.Elements(segment);
                string etiquette = elements[0][0].Trim();
                if (etiquette == "LIN" || etiquette == "UNS" || etiquette == "UNT")
                {
                    _Article(Source, Extracteur, article, fournisseur);
                    article = null;
                }
                if (etiquette == "LIN")
                {
                    article = Enumerable.Repeat("", NbColonnes).ToArray();
                    article[0] = _Composant(elements, 3, 0);
                }
                else if (etiquette == "NAD" && _Composant(elements, 1, 0) == "SU")
                {
                    fournisseur = _Composant(elements, 2, 0);
                }
                else if (article != null && etiquette == "PIA" && article[1] == "")
                {
                    article[1] = _Composant(elements, 2, 0);
                }
                else if (article != null && etiquette == "IMD")
                {
                    string description = _Composant(elements, 3, 3) != "" ? _Composant(elements, 3, 3) : _Composant(elements, 3, 0);
                    switch (_Composant(elements, 2, 0))
                    {
                        case "98": article[3] = description; break;
                        case "35": article[4] = description; break;
                        case "BRN": article[5] = description; break;
                        default: article[2] = description; break;
                    }
                }
                else if (article != null && etiquette == "QTY")
                {
                    article[6] = _Composant(elements, 1, 1);
                }
            }
            _Article(Source, Extracteur, article, fournisseur);
        }

        private static string _Composant(List<List<string>> Elements, int Element, int Composant)
        {
            return Elements.Count > Element && Elements[Element].Count > Composant ? Elements[Element][Composant] : "";
        }

        private void _Article(ProgressTraitment Source, Extracteur Extracteur, string[] Article, string Fournisseur)
        {
            if (Article == null)
                return;
            Article[7] = Fournisseur;
            try
            {
                char separateur = " ;\t|,"[(int)(TSeparateur)_InfoImportation[OptionImportion.Separateur].Donnee - 1];
                string ligne = string.Join(separateur.ToString(), Article.Select(v => "\"" + v + "\""));
                _ExtactionChamps(ligne, Extracteur);
                _TraitmentEntete(Source, ligne);
            }
            catch (System.Exception e)
            {
                MessageErr(e.Message);
            }
        }
    }
}
