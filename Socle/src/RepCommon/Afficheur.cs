/*
 * Commandes d'un afficheur client : les séquences d'octets (écrites en hexadécimal, par
 * exemple « 1B 40 ») qui l'initialisent, l'effacent et placent le curseur au début de
 * chacune de ses deux lignes.
 */
namespace RepCommon.Constantes.Afficheur
{
    public class Commandes
    {
        public string Initialisation = "";

        public string Effacement = "";

        public string PositionLigne1 = "";

        public string PositionLigne2 = "";
    }
}
