using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

using TemplateObjet;
using TemplateObjet.API;

using LoadResources;

using logger;

namespace RepGestionBase.Utilitaire.IMessage
{
    /// <summary>
    /// Represente un contenu binaire envoyé à travers le courier électronique
    /// </summary>
    /// <remarks>
    /// Afin de définir un nouveau metier avec un système de contenu binaire, il faut créer une nouvelle
    /// classe générant des instances de MetierMsgAttachement
    /// </remarks>
    public class MetierMsgAttachement
    {
        /// <summary>
        /// Tailles maximales des images de prévisualisation envoyées à CRS
        /// </summary>
        public const int ImgRecommendedSize = 1024; //en px

        public const int MaxPJsSize = 16;
        public const int MaxImageSize = 200 * 1024; //en ko

        /// <summary>
        /// Source des données binaires en un Stream
        /// </summary>
        public Stream AttachmentDataSource;

        /// <summary>
        /// Nom de cette pièce-jointe
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = FormatString.Replace(value, Path.GetInvalidFileNameChars(), '_'); }
        }

        /// <summary>
        /// Nom du fichier renseignant les données
        /// </summary>
        public string AttachmentDataSourceFilename = "";

        /// <summary>
        /// Supprimer le fichier des données une fois la pièce-jointe envoyée
        /// </summary>
        bool DeleteAfterSend;


        /// <summary>
        /// Nom du fichier tempoarire qui a été produit par CreateFromXXX
        /// </summary>
        public string AttachmentDataTmpFilename = "";

        /// <summary>
        /// Taille de la pièce jointe
        /// </summary>
        public int Size;

        /// <summary>
        /// Id interne enregistré dans la messagerie
        /// </summary>
        public string NoAttachment = "";

        #region Infrastructure
        string _Name = "";
        #endregion Infrastructure

        private MetierMsgAttachement()
        { }

        ~MetierMsgAttachement()
        {
            Finished();
        }

        public void Finished()
        {
            if (AttachmentDataSource != null)
            {
                try
                {
                    try
                    {
                        AttachmentDataSource.Close();
                    }
                    finally
                    {
                        if(DeleteAfterSend)
                            if(File.Exists(AttachmentDataSourceFilename))
                                File.Delete(AttachmentDataSourceFilename);
                    }
                }
                finally
                {
                    AttachmentDataSource = null;
                }
            }

            if (AttachmentDataSourceFilename != null && AttachmentDataSourceFilename != "" && DeleteAfterSend)
                if (File.Exists(AttachmentDataSourceFilename))
                    File.Delete(AttachmentDataSourceFilename);

            if (AttachmentDataTmpFilename != "" && File.Exists(AttachmentDataTmpFilename))
                File.Delete(AttachmentDataTmpFilename);
        }

        public static MetierMsgAttachement CreateFromFile(string Filename, string AttachmentName, bool Delete)
        {
            MetierMsgAttachement ret = new MetierMsgAttachement();
            ret.AttachmentDataSourceFilename = Filename;
            ret.DeleteAfterSend = Delete;

            FileStream s = File.OpenRead(Filename);
            ret.Size = (int)s.Length;
            s.Close();

            ret.Name = AttachmentName;
            return ret;
        }

        public static MetierMsgAttachement CreateFromFile(string Path)
        {
            MetierMsgAttachement ret = new MetierMsgAttachement();
            ret.AttachmentDataSourceFilename = Path;

            FileStream s = File.OpenRead(Path);
            ret.Size = (int)s.Length;
            s.Close();

            ret.DeleteAfterSend = false;

            ret._Name = System.IO.Path.GetFileNameWithoutExtension(Path);
            return ret;
        }


        /// <summary>
        /// Créé une piece-jointe à partir d'un tableau d'octets
        /// </summary>
        /// <param name="Bytes"></param>
        /// <param name="AttachmentName"></param>
        /// <returns></returns>
        public static MetierMsgAttachement CreateFromBytes(Byte[] Bytes, string AttachmentName)
        {
            return CreateFromStream(new MemoryStream(Bytes), AttachmentName);
        }

        /// <summary>
        /// Configuration manuelle par un flux entrant
        /// </summary>
        /// <param name="Stream">Flux de donnée binaire représentant la source de donnée</param>
        /// <param name="AttachmentName">Nom du fichier à envoyer</param>
        /// <returns>L'instance de MetierMsgAttachement</returns>
        /// <remarks>
        /// Les secteurs suivant marchent avec ce système : 
        /// <list type="bullet">
        /// <item>Générateur de lettre d'établissement (fonction Flux)</item>
        /// <item>Systeme de Log toujours avec un flux</item>
        /// </list>
        /// </remarks>
        public static MetierMsgAttachement CreateFromStream(Stream Stream, string AttachmentName)
        {
            MetierMsgAttachement ret = new MetierMsgAttachement();
            ret.AttachmentDataSource = Stream;
            ret.Size = (int)Stream.Length;
            ret.Name = AttachmentName;
            return ret;
        }

        public static MetierMsgAttachement CreateFromDatabase(string No_Attachment, string Name, int Size)
        {
            MetierMsgAttachement ret = new MetierMsgAttachement();
            ret.NoAttachment = No_Attachment;
            ret.Name = Name;
            ret.Size = Size;
            return ret;
        }

        /// <summary>
        /// Instancie un rensaren msg attachement et réduit les images image supérieur à la résolution raisonables (Recommandé = <see cref="ImgRecommendedSize"/> sinon
        /// </summary>
        /// <param name="Filename">Chemin vers l'image</param>
        /// <param name="AttachmentName">Nom de la pièce-jointe</param>
        /// <param name="Delete">Supprimer le fichier après l'envoi</param>
        /// <param name="Resized">Signale à la procedure d'appel si l'image a été redimentionné ou non</param>
        /// <returns>MetierMsgAttachement associé à l'image</returns>
        public static MetierMsgAttachement CreateFromImage(string Filename, string AttachmentName, bool Delete, out bool Resized)
        {
            Resized = false;

            Image srcimg = null;
            try { srcimg = Image.FromFile(Filename); }
            catch (Exception) { }

            if (srcimg != null)
            {
                Image img = null;

                if (srcimg.Size.Width > ImgRecommendedSize
                    || srcimg.Size.Height > ImgRecommendedSize
                    || string.Equals(Path.GetExtension(Filename), ".bmp", StringComparison.OrdinalIgnoreCase))
                {
                    Resized = true;
                    img = LoadPack.RetailImg(srcimg, ImgRecommendedSize);
                }
                else
                    img = srcimg;

                MemoryStream dest = new MemoryStream();
                LoadPack.HiResSaveImg(img, srcimg.RawFormat, dest, null);
                dest.Seek(0, System.IO.SeekOrigin.Begin);
                if (img != srcimg)
                    img.Dispose();

                if (dest.Length > MaxPJsSize * 1024L * 1024L)
                {
                    dest.Dispose();
                    srcimg.Dispose();
                    throw new UEG_Exception(33554597, MaxPJsSize);
                }

                MetierMsgAttachement Ret = new MetierMsgAttachement();
                Ret.DeleteAfterSend = Delete;
                Ret.AttachmentDataSourceFilename = Filename;
                Ret.AttachmentDataSource = dest;
                Ret.Name = AttachmentName;
                Ret.Size = (int)dest.Length;

                srcimg.Dispose();

                return Ret;
            }

            return CreateFromFile(Filename, AttachmentName, Delete);
        }
    }
}
