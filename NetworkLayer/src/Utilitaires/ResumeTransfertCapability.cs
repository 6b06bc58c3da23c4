/*
 * Reprise des téléchargements : associe un fichier distant au fichier temporaire
 * partiel qui le reçoit, pour qu'un téléchargement interrompu reprenne où il s'était arrêté.
 */
using System.Collections.Generic;
using System.IO;

namespace NetworkLayer.Utilitaires
{
    public class ResumeTransfertCapability
    {
        private readonly Dictionary<string, string> _Jobs = new Dictionary<string, string>();

        /// <summary>
        /// Le fichier temporaire d'un téléchargement en cours du fichier distant, ou "".
        /// </summary>
        public string GetCurrentJob(string RemoteFile)
        {
            lock (_Jobs)
            {
                string temp;
                if (_Jobs.TryGetValue(RemoteFile, out temp) && File.Exists(temp))
                {
                    return temp;
                }
                return "";
            }
        }

        public void RegisterJob(string RemoteFile, string TempFile)
        {
            lock (_Jobs)
            {
                _Jobs[RemoteFile] = TempFile;
            }
        }

        public void UnregisterJob(string RemoteFile)
        {
            lock (_Jobs)
            {
                _Jobs.Remove(RemoteFile);
            }
        }
    }
}
