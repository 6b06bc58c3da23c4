/*
 * Contract for scheduled-task settings controls: save and load as a string and post data for a
 * profile, with the last run time added in the Plus variant.
 */
using RepCommon;
using System;
using IOLicence;
using LoadResources;
using TemplateObjet;
using TemplateObjet.API;

namespace RepGestionBase.Utilitaire.TacheCron {
	public interface ICronConfControl {
		string SaveToString();
		void LoadFromString(string XML);
		void PostData(string NoProfil);
	}

	public interface ICronConfControlPlus : ICronConfControl {
		void SetLastExecution(DateTime LastExecution);
	}
}
