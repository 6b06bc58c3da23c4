/*
 * Traitement annulable : l'état d'annulation et sa vérification.
 */
namespace TemplateObjet
{
    public interface ICancelable
    {
        bool IsCanceled { get; }

        /// <summary>
        /// Lève OperationCanceledException si le traitement est annulé.
        /// </summary>
        void CancelCheck();
    }
}
