/*
 * Archive zip écrite dans un flux, chiffrée (AES 256) quand un mot de passe est donné :
 * les fichiers y sont ajoutés sous le nom voulu. Le flux reste ouvert à la fermeture.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace NetworkLayer.Utilitaires
{
    public class ZipSecurizedArchive : IDisposable
    {
        private readonly ZipOutputStream _Zip;

        public ZipSecurizedArchive(Stream Destination)
        {
            _Zip = new ZipOutputStream(Destination) { IsStreamOwner = false };
        }

        /// <summary>Mot de passe des fichiers ajoutés ensuite (null : pas de chiffrement).</summary>
        public string Password
        {
            get { return _Zip.Password; }
            set { _Zip.Password = value; }
        }

        public void AddFile(string Fichier, string Nom)
        {
            ZipEntry entree = new ZipEntry(ZipEntry.CleanName(Nom)) { DateTime = File.GetLastWriteTime(Fichier) };
            if (!string.IsNullOrEmpty(Password))
                entree.AESKeySize = 256;
            _Zip.PutNextEntry(entree);
            using (FileStream source = File.OpenRead(Fichier))
                source.CopyTo(_Zip);
            _Zip.CloseEntry();
        }

        public void Close()
        {
            _Zip.Finish();
            _Zip.Close();
        }

        public void Dispose()
        {
            if (!_Zip.IsFinished)
                Close();
        }
    }
}
