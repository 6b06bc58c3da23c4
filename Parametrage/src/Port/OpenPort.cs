/*
 * Accès aux périphériques : l'état d'un port (libre, occupé, absent) essayé en l'ouvrant, et
 * les imprimantes USB déclarées par Windows sous la classe d'interface des imprimantes USB
 * (aucune hors de Windows).
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Port.OpenPort
{
    public static class xPort
    {
        public enum PortStatus
        {
            xAvailable,
            xNotAvailable,
            xBusy
        }

        /// <summary>
        /// Le port s'ouvre en écriture exclusive (libre), refuse (occupé) ou n'existe pas.
        /// </summary>
        public static PortStatus IsPortAvailable(string Port)
        {
            try
            {
                using (new FileStream(Port, FileMode.Open, FileAccess.Write, FileShare.None))
                {
                }
                return PortStatus.xAvailable;
            }
            catch (IOException e) when (!(e is FileNotFoundException || e is DirectoryNotFoundException))
            {
                return PortStatus.xBusy;
            }
            catch (Exception)
            {
                return PortStatus.xNotAvailable;
            }
        }
    }

    public static class USBUtilits
    {
        /// <summary>
        /// Classe d'interface des imprimantes USB (GUID_DEVINTERFACE_USBPRINT).
        /// </summary>
        private const string ClasseUSBPrint = "{28d78fad-5a12-11d1-ae5b-0000f803a8c2}";

        public class USBPrinNextGen
        {
            /// <summary>
            /// Chemin du périphérique (\\?\USB#...).
            /// </summary>
            public string USBPRINT;
        }

        public static List<USBPrinNextGen> GetEnumNextGen()
        {
            List<USBPrinNextGen> liste = new List<USBPrinNextGen>();
            using (RegistryKey classe = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\DeviceClasses\" + ClasseUSBPrint))
            {
                if (classe != null)
                {
                    foreach (string nom in classe.GetSubKeyNames())
                    {
                        // Les noms de clé s'écrivent « ##?#USB#VID_...#{classe} ».
                        if (nom.StartsWith("##?#"))
                        {
                            liste.Add(new USBPrinNextGen { USBPRINT = @"\\?\" + nom.Substring(4) });
                        }
                    }
                }
            }
            return liste;
        }
    }
}
