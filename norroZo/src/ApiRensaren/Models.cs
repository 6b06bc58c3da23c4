/*
 * Réglages que l'API du service central donne aux applications : le catalogue web (nom,
 * couleurs du thème, grandes photos, rapport des images, mode gestion) et Rensaren+ (couleur
 * de la barre, magasins exposés).
 */
using System.Collections.Generic;
using RepCommon;

namespace ApiRensaren.WebConnect.Models
{
    public class WebCatalogConfig : IAppConfig
    {
        public string Nom { get; set; } = "webcatalog";

        public string NomCatalogue = "";
        public string ThemePrimaryColor = "#FFFFFF";
        public string ThemeSecondaryColor = "#FFFFFF";
        public string ThemeAccentColor = "#FFFFFF";
        public bool BigShow;
        public float ImgRatio = 1;
        public bool ModeGestion;
    }
}

namespace ApiRensaren.RensarenPlus.Models
{
    public class RensarenPlusCfg : IAppConfig
    {
        public string Nom { get; set; } = "rensarenplus";

        public string ThemePrimaryColor = "#FFFFFF";
        public List<long> NoMagasins;
    }
}
