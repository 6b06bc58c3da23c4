using System.Net.Mail;
using System.Xml.Serialization;
using IO = System.IO;
using TemplateObjet;

namespace RepGestionBase.Utilitaire.IMessage {
	public enum UMessageAttachmentZipMethod {
		Auto = 0,
		/// <summary>
		/// Pas de compression, le fichier reste en l'état tel quel.
		/// </summary>
		NoCompression = 1,
		/// <summary>
		/// Zipper le fichier
		/// </summary>
		Zip = 2,
		// Noms que norroZo emploie pour les mêmes choix.
		UNSPECIFIED = Auto,
		NO_ZIP = NoCompression,
		FORCE_ZIP = Zip
	}
}
