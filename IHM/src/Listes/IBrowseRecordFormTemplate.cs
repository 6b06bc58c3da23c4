/*
 * Modèle de fiche d'une liste : il crée la fenêtre de la fiche, reçoit le contexte de la liste
 * qui l'ouvre et charge la fiche demandée dans cette fenêtre.
 */
using System.Windows.Forms;
using AvForm;

namespace Listes
{
    public interface IBrowseRecordFormTemplate
    {
        /// <summary>
        /// Crée la fenêtre de la fiche, possédée par Proprietaire.
        /// </summary>
        VForm CreateRecordWindow(Form Proprietaire);

        /// <summary>
        /// Contexte de la liste (filtre, parent...) appliqué aux fiches chargées ensuite.
        /// </summary>
        void SetBrowseContext(object Contexte);

        /// <summary>
        /// Charge la fiche Reference ("" : la fiche seule ou une nouvelle) et montre sa fenêtre ;
        /// LectureSeule l'ouvre sans modification possible ; Valeurs : valeurs initiales.
        /// </summary>
        void LoadData(string Reference, bool LectureSeule, string Valeurs);
    }
}
