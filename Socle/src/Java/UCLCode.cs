/*
 * Erreurs nommées des instructions de carte et de RefXMLField (UEG_Exception) ;
 * le message montre le nom de l'erreur et ses arguments.
 */
namespace Java
{
    public enum UCLCode
    {
        UCLN_InstMajCarte_0 = 1,
        UCLN_RefXMLField_0
    }
}
