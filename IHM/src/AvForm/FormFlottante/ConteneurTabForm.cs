/*
 * Conteneur d'onglets des fenêtres flottantes : un VTabControl qui remplit sa
 * fenêtre.
 */
using ZalvarenControl;

namespace AvForm.FormFlottante
{
    public class ConteneurTabForm : VTabControl
    {
    }
}
