/*
 * Réglages de l'API RFID : les magasins dont elle lit et écrit les étiquettes.
 */
using System.Collections.Generic;

namespace RepCommon
{
    public class ApiRFIDConfig : IAppConfig
    {
        public string Nom { get; set; } = "apirfid";

        public List<long> NoMagasins;
    }
}
