/*
 * XML-serializable settings of a scheduled database backup: a file-name pattern, what to save and
 * an FTP target.
 */
using System;

using NetworkLayer;
using NetworkLayer.Utilitaires;
using LoadResources;

using TemplateObjet;

using RepClient.Constantes;

namespace RepGestionBase.Utilitaire.TacheCron
{
    public class CronArgsSaveBDD : TemplateObjet.SerializableXml<CronArgsSaveBDD>
    {
        public string Name = LoadPack.ProductName + "-{j}";
        public SauvegardeConfig SaveCfg = SauvegardeConfig.All;
        public VNWURL FTP_URL = new VNWURL();

        /// <summary>
        /// Each read recomputes the name from the current time, so two reads can differ. {m}, {d},
        /// {h}, {i} and {s} become two digits, {ja} the three-digit day of the year, {y2} the last
        /// two digits of the year and {j} the English day name. The default pattern therefore gives
        /// the product name, a dash and a day name such as Monday, followed by .rensaren.sav.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string FileName
        {  get {
                DateTime now = DateTime.Now;
                return
                Name
                .Replace("{y}", now.Year.ToString())
                .Replace("{y2}", now.Year.ToString().Substring(2))
                .Replace("{m}", string.Format("{0:00}", now.Month))
                .Replace("{d}", string.Format("{0:00}", now.Day))
                .Replace("{j}", string.Format("{0}", now.DayOfWeek.ToString()))
                .Replace("{ja}", string.Format("{0:000}", now.DayOfYear))
                .Replace("{h}", string.Format("{0:00}", now.Hour))
                .Replace("{i}", string.Format("{0:00}", now.Minute))
                .Replace("{s}", string.Format("{0:00}", now.Second)) + ".rensaren.sav"
                ;
            }
        }
    }
}
