/*
 * Client de l'API des fichiers du service superviseur : téléchargement d'une photo dans une
 * taille donnée. Sans adresse de service (BaseURL), l'appel est refusé.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using RepCommon;
using TemplateObjet.API;

namespace RepClient.Api
{
    /// <summary>
    /// Réglages d'un appel : délai, et relevé des informations du transfert.
    /// </summary>
    public class RestJsonApiArgs
    {
        public class TransferInfo
        {
            public string ContentType = "";
            public long Length;
        }

        /// <summary>Délai de l'appel, en millisecondes.</summary>
        public int Timeout = 100000;

        /// <summary>Informations du dernier transfert, si demandées par WantXferInfo.</summary>
        public TransferInfo XferInfo;

        public RestJsonApiArgs WantXferInfo()
        {
            XferInfo = new TransferInfo();
            return this;
        }
    }

    /// <summary>
    /// Réponse d'un appel : le flux de son contenu.
    /// </summary>
    public class ApiResponseArgs
    {
        public Stream ResponseStream;
    }

    public class ClientFiles
    {
        /// <summary>
        /// Adresse du service superviseur (http://hôte:port/).
        /// </summary>
        public string BaseURL;

        private HttpWebRequest _Requete(long NoPhoto, PhotoSize Taille, RestJsonApiArgs Args)
        {
            if (string.IsNullOrEmpty(BaseURL))
                throw new ApiException(LoadResources.LoadPack.Translate("Aucun service superviseur n'est configuré"));
            HttpWebRequest requete = (HttpWebRequest)WebRequest.Create(BaseURL.TrimEnd('/') + "/medias/photos/" + NoPhoto + "?size=" + Taille);
            requete.Timeout = (Args ?? new RestJsonApiArgs()).Timeout;
            return requete;
        }

        private static void _Releve(WebResponse Reponse, RestJsonApiArgs Args)
        {
            if (Args?.XferInfo != null)
            {
                Args.XferInfo.ContentType = Reponse.ContentType;
                Args.XferInfo.Length = Reponse.ContentLength;
            }
        }

        public void MediaGetPhoto(Action<ApiResponseArgs> Lecture, long NoPhoto, PhotoSize Taille, RestJsonApiArgs apiCallArgs = null)
        {
            using (WebResponse reponse = _Requete(NoPhoto, Taille, apiCallArgs).GetResponse())
            using (Stream flux = reponse.GetResponseStream())
            {
                _Releve(reponse, apiCallArgs);
                Lecture(new ApiResponseArgs { ResponseStream = flux });
            }
        }

        public async Task MediaGetPhotoAsync(Func<ApiResponseArgs, Task> Lecture, long NoPhoto, PhotoSize Taille, RestJsonApiArgs apiCallArgs = null)
        {
            using (WebResponse reponse = await _Requete(NoPhoto, Taille, apiCallArgs).GetResponseAsync().ConfigureAwait(false))
            using (Stream flux = reponse.GetResponseStream())
            {
                _Releve(reponse, apiCallArgs);
                await Lecture(new ApiResponseArgs { ResponseStream = flux }).ConfigureAwait(false);
            }
        }
    }
}
