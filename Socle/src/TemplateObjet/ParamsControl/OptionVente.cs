/*
 * Options de la vente en caisse : plafonds des remises et des soldes accordés sans
 * droit, détaxe, devise, ouverture du tiroir, seuil des bons de retour, affichage des
 * lignes, erreurs admises à la remise en banque aveugle, promotions, arrondis.
 */
using TemplateObjet.ParamsControl.TypeParametre;

namespace TemplateObjet.ParamsControl
{
    public class OptionVente
    {
        /// <summary>Plafonner la remise (P100Remise, en %).</summary>
        public bool BP100Remise;
        public decimal P100Remise;
        /// <summary>Plafonner le solde d'une ligne (P100Solde, en %).</summary>
        public bool BP100Solde;
        public decimal P100Solde;
        /// <summary>La détaxe saisie n'est pas recalculée.</summary>
        public bool DetaxeFlottant;
        /// <summary>La détaxe est arrondie à l'unité de la seconde devise.</summary>
        public bool DetaxeSup;
        /// <summary>Les montants en devise sont arrondis à l'unité supérieure.</summary>
        public bool DeviseSup;
        public bool OpenTiroir;
        /// <summary>Ouvrir le tiroir sur les espèces.</summary>
        public bool OpenTiroirES;
        /// <summary>Types de règlement (séparés par des espaces) qui ouvrent le tiroir.</summary>
        public string OpenTiroirListeReglement = "";
        /// <summary>Seuil d'un bon de retour sans seuil propre.</summary>
        public decimal SeuilRb;
        /// <summary>Descriptif des lignes (bits ou valeur composée).</summary>
        public int TypeAffichageVte;
        /// <summary>Erreurs admises à la remise en banque aveugle.</summary>
        public int ErreurAveugle = 3;
        /// <summary>Les promotions se calculent au règlement.</summary>
        public bool Promotion;
        public Arrondi ArrondiRemise = Arrondi.Empty();
        public Arrondi ArrondiSolde = Arrondi.Empty();
    }
}
