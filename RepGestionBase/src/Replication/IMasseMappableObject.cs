using System.Data.Common;
using IOLicence.BinSerializers;
using LoadResources;
using RepCommon;
using TemplateObjet;
using TemplateObjet.API;

namespace RepGestionBase.Replication {
	/// <summary>
	/// Doit être impléementé par toutes les classes qui répondent à des changements de masse 
	/// </summary>
	public interface IMasseMappableObject {
		string GetNo(string Champ);
		void ChangeNo(string Champ, string NewNo);
	}
}
