using RepGestionBase.Utilitaire.IMessage;
using System;

namespace RepGestionBase.Utilitaire.TacheCron
{
    /// <summary>
    /// Interface à implementer pour tout envoi de résultat de crontask via messagerie interne
    /// </summary>
  public interface ISendResultCronTask
  {
    /// <summary>
    ///  Message de retour vers l'utilisateur
    /// </summary>
    UMessageModele MsgOut { get; set; }
    UMessageSanitizer MsgSanitizer { get; }
  }
  /// <summary>
  /// Mode d'envoi disponible pour les tâches cron
  /// </summary>
  [Flags]
  public enum SendWorkMethods
  {
    /// <summary>
    /// envoi sur un dossier file
    /// </summary>
    [System.ComponentModel.Description("Chemin sur le serveur")]
    File = 1,
    /// <summary>
    /// envoi d'un fichier sur un dossier FTP
    /// </summary>
    [System.ComponentModel.Description("Sur un serveur externe via FTP/SFTP/IMAP")]
    FTP = 2,
    /// <summary>
    /// envoi d'un fichier en email
    /// </summary>
    [System.ComponentModel.Description("Envoi par courrier électronique")]
    Email = 4,
    #region InternalMsg
    /// <summary>
    /// envoi d'un résultat via la messagerie interne
    /// </summary>
    [System.ComponentModel.Description("Envoi par messagerie interne")]
    IMsg = 8
    #endregion InternalMsg
  }
}
