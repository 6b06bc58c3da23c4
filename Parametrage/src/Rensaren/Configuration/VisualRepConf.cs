/*
 * Shows the replication services in a browse grid and acts on them. The constructor turns off
 * buttons the current rights do not allow, and the selection handler turns the service tools on or
 * off for the rows picked. Each tool button builds a batch of database instructions (action-flag
 * updates or quarantine changes) and sends it to the replication service; on success the grid is
 * rebuilt with GeneListe. The export button reads the live tables into an ExportSchema and writes
 * it as XML, and the import button sends such a file back to the service. Load runs the selection
 * handler before Shown calls OnStart on the grid, and OnClosed calls its OnClose.
 */
#region
using AvForm;
using DesignProgress;
using Listes;
using LoadResources;
using logger;
using IOLicence;
using LienSGBDM;
using NetworkLayer.Comm;
using Parametrage.Replication;
using RepClient;
using RepClient.Utilitaires;
using RepClient.Utilitaires.ExpSchema;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using TemplateObjet;
using TemplateObjet.API;
using static RepClient.Constante;
using RepCommon.Constantes;
using static RepCommon.StringSQL;
using static TemplateObjet.EnumDescription;
#endregion

namespace Rensaren.Configuration
{
    public partial class VisualRepConf : VForm
    {

	    /// <summary>
	    /// Each ContainsAll call checks a one-element array, so each block tests one right. Lacking
	    /// rgConfRepJetons only turns off the token planner. Lacking rgConfRepService turns off
	    /// create, modify, delete, token planner and export, and unlinks the grid from its three
	    /// buttons.
	    /// </summary>
	    public VisualRepConf()
		{
			InitializeComponent();
			//////
			// Configure tout en fonction de ce que l'on a le droit de faire ou non
			//////
			if (!SGBDM.Replicateur.CurrentRights.ContainsAll(new CSTRights[] { CSTRights.rgConfRepJetons }))
			{
				vButtonTokenPlanner.Enabled = false;
			}
			if (!SGBDM.Replicateur.CurrentRights.ContainsAll(new CSTRights[] { CSTRights.rgConfRepService }))
			{
				vButtonCreate.Enabled = false;
				vButtonTemplate6.Enabled = false;
				vButtonTemplate5.Enabled = false;
				vButtonTokenPlanner.Enabled = false;
				repBrowseMem1.BModifier = null; // on enleve le lien vers le bouton modifier
				repBrowseMem1.BSupprimer = null;// on enleve le lien vers le bouton supprimer
				repBrowseMem1.BCreer = null;//on enleve le lien vers le bouton créer
				vButtonExport.Enabled = false;

			}
			// Resync needs rgGestionReplicateur. The selection handler later sets this button
			// again from the same right through faireActif, so both places must agree.
			if (!SGBDM.Replicateur.CurrentRights.ContainsAll(new CSTRights[] { CSTRights.rgGestionReplicateur }))
			{
				vButtonResync.Enabled = false;
			}

			// Import stays on only when both hold: the current user's profile number equals this
			// fixed value, and the connected service is the master. If either test fails, the
			// button is turned off.
			if (Parametre.CurrentUser.Params.No_Profil != "16384" || !SGBDM.Replicateur.CurrentService.IsMasterRep)
			{
				vButtonImport.Enabled = false;
			}
        }

        /// <summary>
        /// base.OnClosed runs in try, so the grid's OnClose runs even if a Closed handler throws.
        /// OnClose pairs with the OnStart call made in the Shown handler.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
			try
			{
				base.OnClosed(e);
			}
			finally
			{
				repBrowseMem1.OnClose();
			}
		}


#region "Utilities"
		/// <summary>
		/// Bound to vClose, which is also the form's CancelButton, so Escape reaches this handler
		/// too.
		/// </summary>
		private void vButtonTemplate1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Caps the number of grid rows at the licence's replicator count. For example, with a
        /// licence of 4 and 4 rows listed, 4 &lt;= 4 cancels the creation and shows the message;
        /// with 3 rows it goes through. Every row in Items counts, the parentless one included.
        /// </summary>
        private void repBrowseMem1_EventCreation(object sender, BrowseEventDataArgs e)
        {
            var supMax = SGBDM.Replicateur.CurrentLicence.Replicateurs;
            if (supMax <= repBrowseMem1.Items.Count)
            {
                e.Cancel = true;
                MessageBox.Show(this, LoadPack.StringFormat("Votre licence ne vous autorise pas d'avoir plus de {0} services de réplication. Vous ne pouvez donc pas en configurer de nouveaux.", supMax), LoadPack.Translate("Impossible de créer de nouvelles configurations"), MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// The checks run only for a valid selection whose first Quarantaines entry reads "0"; in
        /// any other case the deletion is not cancelled here. Tests run in order: no parent, then
        /// children, then tokens. The first match cancels and logs an error through ULog rather
        /// than a message box. The confirmation box is shown only if none matched, and any answer
        /// but Yes cancels.
        /// </summary>
        private void browse1_EventSuppression(object sender, BrowseEventDataArgs e)
        {
            if (repBrowseMem1.SelectValide())
            {
                var rb = (RepBrowseMemData)repBrowseMem1.SelectedItem.Tag;
                // Convert.ToString is used so the comparison works whatever type the first entry
                // holds.
                if (Convert.ToString(e.Quarantaines[0]) == "0")
                {
                    if (rb.Parent == null)
                    {
                        e.Cancel = true;
                        ULog.AppLog.Error("Vous ne pouvez pas supprimer un service de réplication identifié comme superviseur");
                    }
                    else if (rb.Childs.Length > 0)
                    {
                        e.Cancel = true;
                        ULog.AppLog.Error("Vous ne pouvez pas supprimer un service de réplication qui possède des fils. Supprimez ces derniers d'abord !");
                    }
                    else if (rb.NbTokens > 0)
                    {
                        e.Cancel = true;
                        ULog.AppLog.Error("Il existe {0} jetons sur ce service de réplication, vous ne pouvez pas supprimer les services s'ils sont utilisés. Rapatrier d'abord tous les jetons, ou invalidez les.", rb.NbTokens);
                    }
            
                    // Short-circuit evaluation skips the dialog when an earlier rule already
                    // cancelled.
                    if (!e.Cancel && MessageBox.Show(LoadPack.Translate("Le service de réplication sera défitivement DÉTRUIT.") + "\n\n" +
                                                     LoadPack.Translate("Cette opération est irréversible et entraînera la perte définitive des données et des tâches automatisées qui lui sont assignées. Etes-vous sûr de vouloir continuer ?"),
                                                     LoadPack.Translate("!! ATTENTION !!"),
                                                     MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }
        
#endregion
		/// <summary>
		/// The planner opens non-modally. When ApresParentReactive fires, the grid is rebuilt so
		/// token counts, which the deletion guard reads through NbTokens, are current again.
		/// </summary>
		private void vButtonTokenPlanner_Click(object sender, EventArgs e)
		{
			TokenPlanner Plan = new TokenPlanner();
			Plan.ApresParentReactive += delegate (object Sender, EventArgs ea)
			{
				repBrowseMem1.GeneListe();
			};

			Plan.ShowOwned(this);
		}

		#region "Import/Export"

		/// <summary>
		/// Runs one SQLDirectReader per table in a fixed order. For each, the DatasTraitment
		/// handler is attached first, then Execute runs and the handler drains the rows into local
		/// collections, which are copied into the returned ExportSchema. Only rows with quarantaine
		/// = 0 are read, and joined store, company and profile rows must pass the same test. The
		/// services dictionary must be filled before the crontab and token queries, because both
		/// look rows up by service id.
		/// </summary>
		public ExportSchema CalculExport(ProgressTraitment CalculTraitment)
		{
			var res = new ExportSchema();

			// ---------
			// CalcServices
			var services = new Dictionary<string, ExpSchemaRep>();
			// The handler reads columns by position, 0 to 13. Column order here and the GetX
			// indices below must change together. The rp self-join supplies the parent service URL
			// and port as columns 10 and 11.
			string sql = "SELECT r.no_rep_replicateur, r.no_magasin, r.no_replicateur_maitre, r.url, r.port, r.complete_name, r.pem_certificate, ";
			sql += "r.repconf, r.extraconf, m.code_magasin, rp.url, rp.port, r.no_groupe_magasins, r.action FROM rep_replicateur AS r ";
			sql += "LEFT JOIN magasin AS m USING(no_magasin) LEFT JOIN societe USING(no_societe) LEFT JOIN rep_replicateur AS rp ON (rp.no_rep_replicateur = r.no_replicateur_maitre) ";
			sql += "WHERE r.quarantaine = 0 and m.quarantaine = 0 and societe.quarantaine = 0";

			var services_Query = new SQLDirectReader(SGBDM.ListeConnexions, sql);

			// Keyed by no_rep_replicateur. Dictionary.Add throws on a repeated key, so each id
			// must appear once in the result.
			services_Query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					var rep = new ExpSchemaRep();
					var id = SqlDataResult.DataReader.GetString(0);
					rep.No_Rep_Replicateur = id;
					rep.No_Magasin = SqlDataResult.DataReader.GetString(1);
					rep.No_Replicateur_Maitre = SqlDataResult.DataReader.GetString(2);
					rep.URL = SqlDataResult.DataReader.GetString(3);
					rep.Port = SqlDataResult.DataReader.GetInt32(4);
					rep.CompleteName = SqlDataResult.DataReader.GetString(5);
					rep.PEMCertificate = SqlDataResult.DataReader.GetString(6);
					rep.RepConf = SqlDataResult.DataReader.GetString(7);
					rep.ExtraConf = SqlDataResult.DataReader.GetString(8);
					rep.CodeMagasin = SqlDataResult.DataReader.GetInt32(9);
					rep.ParentServiceURL = SqlDataResult.DataReader.GetString(10);
					rep.ParentServicePort = SqlDataResult.DataReader.GetInt32(11);
					rep.No_Groupe_Magasins = SqlDataResult.DataReader.GetString(12);
					rep.Action = SqlDataResult.DataReader.GetInt32(13);

					services.Add(id, rep);
				}
			};

			services_Query.Execute(CalculTraitment);

			// Crontab rows are attached to services already in the dictionary. Rows whose service
			// id is not a key are dropped by the ContainsKey test below.
			var crontabs_Query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT no_rep_replicateur, crontab.libelle, p.utilisateur, minutes, heures, jom, mois, annee, jos, operation, args, options, lastexecution, nextexecution FROM crontab LEFT JOIN profil p USING(no_profil) JOIN magasin AS m USING(no_magasin) LEFT JOIN societe USING(no_societe) LEFT JOIN rep_replicateur AS r USING(no_rep_replicateur)  WHERE p.quarantaine = 0 and m.quarantaine = 0 and societe.quarantaine = 0 and r.quarantaine = 0");

			crontabs_Query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					string repId = SqlDataResult.DataReader.GetString(0);
					var cron = new ExpSchemaCronTab();
					cron.Libelle = SqlDataResult.DataReader.GetString(1).Style();
					cron.User = SqlDataResult.DataReader.GetString(2);
					cron.Minutes = SqlDataResult.DataReader.GetString(3);
					cron.Heures = SqlDataResult.DataReader.GetString(4);
					cron.Jom = SqlDataResult.DataReader.GetString(5);
					cron.Mois = SqlDataResult.DataReader.GetString(6);
					cron.Annee = SqlDataResult.DataReader.GetString(7);
					cron.Jos = SqlDataResult.DataReader.GetString(8);
					cron.Operation = SqlDataResult.DataReader.GetString(9);
					cron.Args = SqlDataResult.DataReader.GetString(10);
					cron.Options = SqlDataResult.DataReader.GetString(11);
					cron.Lastexecution = SqlDataResult.DataReader.GetDateTime(12);
					cron.Nextexecution = SqlDataResult.DataReader.GetDateTime(13);

					if (services.ContainsKey(repId)) services[repId].ListesCronTab.Add(cron);

				}
			};
			crontabs_Query.Execute(CalculTraitment);

			// GROUP BY type, no_rep_replicateur gives one count per service and token kind. For
			// example, 3 tokens of kind 1 and 2 of kind 2 on service A give A.NbJetons = {1: 3, 2:
			// 2}.
			var tokens_Query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT no_rep_replicateur, COUNT(type), type FROM rep_token JOIN rep_replicateur AS r USING(no_rep_replicateur) JOIN magasin AS m USING(no_magasin) LEFT JOIN societe USING(no_societe) WHERE m.quarantaine = 0 and societe.quarantaine = 0 and r.quarantaine = 0 GROUP BY type, no_rep_replicateur");
			tokens_Query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					string repId = SqlDataResult.DataReader.GetString(0);
					// The COUNT column is read as a string and turned into an int with int.Parse
					// before it is stored.
					string nbTokens = SqlDataResult.DataReader.GetString(1);
					TokenKind kind = (TokenKind)SqlDataResult.DataReader.GetInt32(2);
					// If the kind is already a key, the stored count is replaced by the new one,
					// not added to it.
					if (services[repId].NbJetons.ContainsKey(kind))
					{
						services[repId].NbJetons[kind] = int.Parse(nbTokens);
					}
					else
					{
						services[repId].NbJetons.Add(kind, int.Parse(nbTokens));
					}
				}
			};

			tokens_Query.Execute(CalculTraitment);

			// One list per exported table. Each is filled by its query's handler and turned into
			// an array when the result is assembled.
			var magasins = new List<ExpSchemaMagasin>();
			var paramsBase = new List<ExpSchemaParamBase>();
			var paramsMagasin = new List<ExpSchemaParamMagasin>();
			var paramsMagasinProfil = new List<ExpSchemaParamMagasinProfil>();
			var paramsProfil = new List<ExpSchemaParamProfil>();
			var profils = new List<ExpSchemaProfil>();
			var groupeprofils = new List<ExpSchemaGroupeProfils>();
			var groupeprofilscompositions = new List<ExpSchemaGroupeProfilsComposition>();
			var societes = new List<ExpSchemaSociete>();
			var sequencesphoto = new List<ExpSchemaSequencePhoto>();
			var monnaies = new List<ExpSchemaMonnaie>();
			var groupesmagasins = new List<ExpSchemaGroupeMagasins>();

			// All readers are built here, but each one runs only at its own Execute call below,
			// after its handler is attached.
			SQLDirectReader societe_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT no_societe, no_pays, no_sequencephoto, nom, adresse1, adresse2, adresse3, code_postal, ville, tel1, fax, date_exercice, siret, ordrecheque, mail1, web1 FROM societe WHERE quarantaine = 0");
			// ORDER BY gm.no_groupe_magasins is required: the grouping handler below closes a
			// group when the id changes, so rows of one group must come one after another.
			SQLDirectReader groupe_magasins_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT gm.no_groupe_magasins, gm.libelle, mag.code_magasin FROM groupe_magasins AS gm LEFT JOIN magasin_groupe AS mg USING(no_groupe_magasins) LEFT JOIN magasin AS mag USING (no_magasin) LEFT JOIN societe USING(no_societe) WHERE gm.quarantaine = 0 AND mag.quarantaine = 0 and societe.quarantaine = 0 ORDER BY gm.no_groupe_magasins");
			SQLDirectReader magasin_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT m.no_magasin, m.code_magasin, m.no_societe, m.no_pays, m.no_monnaies, m.no_double_monnaie, m.nom, m.adresse1, m.adresse2, m.adresse3, m.code_postal, m.ville, m.tel1, m.tel2, m.tel3, m.fax, m.mail1, m.web1, m.flag, m.code_depot, m.jourouverture FROM magasin as m LEFT JOIN societe USING(no_societe) WHERE m.quarantaine = 0 and societe.quarantaine = 0");
			var profil_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT p.no_profil, p.no_sequencephoto, p.no_magasin, p.utilisateur, p.password, p.type_prog, p.sqlpoint, p.rights, p.startprog, p.icon, p.flag, p.datafilters, p.tel, p.poste, p.email, p.work, p.workhourstart, p.workhourend, p.workstrdays, p.workstrmonths, p.outside_allowed FROM profil as p LEFT JOIN magasin AS mag USING (no_magasin) LEFT JOIN societe USING(no_societe) WHERE p.quarantaine = 0 AND mag.quarantaine = 0 and societe.quarantaine = 0");
			var groupeprofil_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT p.no_groupe_profils, p.groupname, p.rights FROM groupe_profils as p WHERE p.quarantaine = 0 ");
			var groupeprofilscomposition_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT p.groupname, pp.utilisateur, gp.actif FROM groupe_profils_composition as gp LEFT JOIN groupe_profils as p USING(no_groupe_profils) LEFT JOIN profil AS pp USING(no_profil) WHERE p.quarantaine = 0 and pp.quarantaine = 0  ");
			var paramBase_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT no_params_base, params_key, params_value, flag FROM params_base WHERE quarantaine = 0");
			var paramMagasin_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT pm.no_params_magasin, pm.no_magasin, pm.params_key, pm.params_value, pm.flag FROM params_magasin as pm LEFT JOIN magasin AS mag USING (no_magasin) LEFT JOIN societe USING(no_societe) WHERE pm.quarantaine = 0 and mag.quarantaine = 0 and societe.quarantaine = 0");
			var paramMagasinProfil_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT pm.no_params_magasin_profil, pm.no_magasin, pm.no_profil, pm.params_key, pm.params_value, pm.flag FROM params_magasin_profil as pm LEFT JOIN magasin USING(no_magasin) LEFT JOIN societe USING(no_societe) LEFT JOIN profil USING(no_profil) WHERE pm.quarantaine = 0 and magasin.quarantaine = 0 and profil.quarantaine = 0  and societe.quarantaine = 0");
			var paramProfil_query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT pm.no_params_profil, pm.no_profil, pm.params_key, pm.params_value, pm.flag FROM params_profil as pm LEFT JOIN profil USING(no_profil) LEFT JOIN magasin USING(no_magasin) LEFT JOIN societe USING(no_societe) WHERE pm.quarantaine = 0 and profil.quarantaine = 0 and magasin.quarantaine = 0 and societe.quarantaine = 0");

			var monnaies_Query = new SQLDirectReader(SGBDM.ListeConnexions, "SELECT no_monnaies, nom, symbole, code_int, flag FROM monnaies WHERE quarantaine = 0");

			societe_query.DatasTraitment += (SQLDirectReader Reader, SQLReaderResult SqlDataResult) =>
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaSociete soc = new ExpSchemaSociete();

					soc.No_societe = SqlDataResult.DataReader.GetString(0);
					soc.No_pays = SqlDataResult.DataReader.GetString(1);
					soc.No_sequencephoto = SqlDataResult.DataReader.GetString(2);
					soc.Nom = SqlDataResult.DataReader.GetString(3);
					soc.Adresse1 = SqlDataResult.DataReader.GetString(4);
					soc.Adresse2 = SqlDataResult.DataReader.GetString(5);
					soc.Adresse3 = SqlDataResult.DataReader.GetString(6);
					soc.Code_postal = SqlDataResult.DataReader.GetString(7);
					soc.Ville = SqlDataResult.DataReader.GetString(8);
					soc.Tel = SqlDataResult.DataReader.GetString(9);
					soc.Fax = SqlDataResult.DataReader.GetString(10);
					soc.Date_exercice = SqlDataResult.DataReader.GetDateTime(11);
					soc.Siret = SqlDataResult.DataReader.GetString(12);
					soc.Ordrecheque = SqlDataResult.DataReader.GetString(13);
					soc.Mail = SqlDataResult.DataReader.GetString(14);
					soc.Web = SqlDataResult.DataReader.GetString(15);

					societes.Add(soc);
				}
			};

			societe_query.Execute(CalculTraitment);

			// gere les groupe de magasins
			groupe_magasins_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				// previousgroupeid starts as an empty string, so the first row never triggers a
				// flush. Trace: rows (G1,A,10), (G1,A,12), (G2,B,7). On the third row the id
				// changes, so G1 with stores [10, 12] is added and a new group starts; after the
				// loop, G2 with [7] is added because its Magasins list is not empty. If no rows
				// come back, nothing is added.
				var previousgroupeid = "";
				var groupe = new ExpSchemaGroupeMagasins();

				while (SqlDataResult.DataReader.Read())
				{
					var currentgroupeid = SqlDataResult.DataReader.GetString(0);
					if (previousgroupeid != "" && previousgroupeid != currentgroupeid)
					{
						groupesmagasins.Add(groupe);
						groupe = new ExpSchemaGroupeMagasins();

					}
					groupe.No_Groupe_Magasins = currentgroupeid;
					// Every row of a group writes the label again; rows of the same group carry
					// the same label.
					groupe.Libelle = SqlDataResult.DataReader.GetString(1);
					groupe.Magasins.Add(SqlDataResult.DataReader.GetInt32(2));

					previousgroupeid = currentgroupeid;
				}
				if (groupe.Magasins.Count > 0)
				{
					groupesmagasins.Add(groupe);
				}
			};
			groupe_magasins_query.Execute(CalculTraitment);

			// Reads store columns 0 to 20 by position, matching magasin_query's SELECT list.
			magasin_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaMagasin magasin = new ExpSchemaMagasin();

					magasin.No_magasin = SqlDataResult.DataReader.GetString(0);
					magasin.Code_Magasin = SqlDataResult.DataReader.GetString(1);
					magasin.No_societe = SqlDataResult.DataReader.GetString(2);
					magasin.No_pays = SqlDataResult.DataReader.GetString(3);
					magasin.No_monnaies = SqlDataResult.DataReader.GetString(4);
					if (magasin.No_double_monnaie != "")
					{
						magasin.No_double_monnaie = SqlDataResult.DataReader.GetString(5);
					}
					magasin.Nom = SqlDataResult.DataReader.GetString(6);
					magasin.Adresse1 = SqlDataResult.DataReader.GetString(7);
					magasin.Adresse2 = SqlDataResult.DataReader.GetString(8);
					magasin.Adresse3 = SqlDataResult.DataReader.GetString(9);
					magasin.Code_postal = SqlDataResult.DataReader.GetString(10);
					magasin.Ville = SqlDataResult.DataReader.GetString(11);
					magasin.Tel1 = SqlDataResult.DataReader.GetString(12);
					magasin.Tel2 = SqlDataResult.DataReader.GetString(13);
					magasin.Tel3 = SqlDataResult.DataReader.GetString(14);
					magasin.Fax = SqlDataResult.DataReader.GetString(15);
					magasin.Mail = SqlDataResult.DataReader.GetString(16);
					magasin.Web = SqlDataResult.DataReader.GetString(17);
					magasin.Flag = SqlDataResult.DataReader.GetInt32(18);
					magasin.Code_depot = SqlDataResult.DataReader.GetString(19);
					magasin.JourOuverture = SqlDataResult.DataReader.GetString(20);

					magasins.Add(magasin);
				}
			};

			magasin_query.Execute(CalculTraitment);

			// Reads profile columns 0 to 20 by position. The working-hour columns are read as
			// DateTime and work and outside_allowed as Int32.
			profil_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					var profil = new ExpSchemaProfil();

					profil.No_profil = SqlDataResult.DataReader.GetString(0);
					profil.No_sequencephoto = SqlDataResult.DataReader.GetString(1);
					profil.No_magasin = SqlDataResult.DataReader.GetString(2);
					profil.Utilisateur = SqlDataResult.DataReader.GetString(3);
					profil.Password = SqlDataResult.DataReader.GetString(4);
					profil.Type_prog = SqlDataResult.DataReader.GetString(5);
					profil.Sqlpoint = SqlDataResult.DataReader.GetString(6);
					profil.Rights = SqlDataResult.DataReader.GetString(7);
					profil.Startprog = SqlDataResult.DataReader.GetString(8);
					profil.Icon = SqlDataResult.DataReader.GetString(9);
					profil.Flag = SqlDataResult.DataReader.GetInt32(10);
					profil.Datafilters = SqlDataResult.DataReader.GetString(11);
					profil.Tel = SqlDataResult.DataReader.GetString(12);
					profil.Poste = SqlDataResult.DataReader.GetString(13);
					profil.Mail = SqlDataResult.DataReader.GetString(14);
					profil.Work = SqlDataResult.DataReader.GetInt32(15);
					profil.Workhourstart = SqlDataResult.DataReader.GetDateTime(16);
					profil.Workhourend = SqlDataResult.DataReader.GetDateTime(17);
					profil.Workstrdays = SqlDataResult.DataReader.GetString(18);
					profil.Workstrmonths = SqlDataResult.DataReader.GetString(19);
					profil.Outsideallowed = SqlDataResult.DataReader.GetInt32(20);

					profils.Add(profil);
				}
			};

			profil_query.Execute(CalculTraitment);

			// Groupe de profils

			groupeprofil_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaGroupeProfils groupeprofil = new ExpSchemaGroupeProfils();

					groupeprofil.no_groupe_profils = SqlDataResult.DataReader.GetString(0);
					groupeprofil.groupname = SqlDataResult.DataReader.GetString(1);
					groupeprofil.rights = SqlDataResult.DataReader.GetString(2);

					groupeprofils.Add(groupeprofil);
				}
			};

			groupeprofil_query.Execute(CalculTraitment);

			// Groupe de profils - Composition
			groupeprofilscomposition_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaGroupeProfilsComposition groupeprofilcomposition = new ExpSchemaGroupeProfilsComposition();

					groupeprofilcomposition.groupname = SqlDataResult.DataReader.GetString(0);
					groupeprofilcomposition.profils = SqlDataResult.DataReader.GetString(1);
					groupeprofilcomposition.actif = SqlDataResult.DataReader.GetBoolean(2);

					groupeprofilscompositions.Add(groupeprofilcomposition);
				}
			};

			groupeprofilscomposition_query.Execute(CalculTraitment);

			// Base parameters have no store or profile join, so only their own quarantaine filters
			// them.
			paramBase_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaParamBase @params = new ExpSchemaParamBase();

					@params.No_ParamsBase = SqlDataResult.DataReader.GetString(0);
					@params.Params_key = SqlDataResult.DataReader.GetString(1);
					@params.Params_value = SqlDataResult.DataReader.GetString(2);
					@params.Flag = SqlDataResult.DataReader.GetInt32(3);

					paramsBase.Add(@params);
				}
			};

			paramBase_query.Execute(CalculTraitment);

			// Store parameters keep their store id so they can be linked to the exported stores.
			paramMagasin_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaParamMagasin @paramMagasin = new ExpSchemaParamMagasin();

					@paramMagasin.No_params_magasin = SqlDataResult.DataReader.GetString(0);
					@paramMagasin.No_magasin = SqlDataResult.DataReader.GetString(1);
					@paramMagasin.Params_key = SqlDataResult.DataReader.GetString(2);
					@paramMagasin.Params_value = SqlDataResult.DataReader.GetString(3);
					@paramMagasin.Flag = SqlDataResult.DataReader.GetInt32(4);

					paramsMagasin.Add(@paramMagasin);
				}
			};

			paramMagasin_query.Execute(CalculTraitment);

			// Store-and-profile parameters are dropped if the store, company or profile is
			// quarantined.
			paramMagasinProfil_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaParamMagasinProfil @paramMagasinProfil = new ExpSchemaParamMagasinProfil();

					@paramMagasinProfil.No_params_magasin_profil = SqlDataResult.DataReader.GetString(0);
					@paramMagasinProfil.No_magasin = SqlDataResult.DataReader.GetString(1);
					@paramMagasinProfil.No_profil = SqlDataResult.DataReader.GetString(2);
					@paramMagasinProfil.Params_key = SqlDataResult.DataReader.GetString(3);
					@paramMagasinProfil.Params_value = SqlDataResult.DataReader.GetString(4);
					@paramMagasinProfil.Flag = SqlDataResult.DataReader.GetInt32(5);

					paramsMagasinProfil.Add(@paramMagasinProfil);
				}
			};

			paramMagasinProfil_query.Execute(CalculTraitment);

			// Profile parameters are dropped if the profile, its store or its company is
			// quarantined.
			paramProfil_query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaParamProfil @paramProfil = new ExpSchemaParamProfil();

					@paramProfil.No_params_profil = SqlDataResult.DataReader.GetString(0);
					@paramProfil.No_profil = SqlDataResult.DataReader.GetString(1);
					@paramProfil.Params_key = SqlDataResult.DataReader.GetString(2);
					@paramProfil.Params_value = SqlDataResult.DataReader.GetString(3);
					@paramProfil.Flag = SqlDataResult.DataReader.GetInt32(4);

					paramsProfil.Add(@paramProfil);
				}
			};

			paramProfil_query.Execute(CalculTraitment);
		
			// Unlike the other flag columns, the currency flag is read with GetString.
			monnaies_Query.DatasTraitment += delegate (SQLDirectReader Reader, SQLReaderResult SqlDataResult)
			{
				while (SqlDataResult.DataReader.Read())
				{
					ExpSchemaMonnaie monnaie = new ExpSchemaMonnaie();

					monnaie.no_monnaie = SqlDataResult.DataReader.GetString(0);
					monnaie.nom = SqlDataResult.DataReader.GetString(1);
					monnaie.symbole = SqlDataResult.DataReader.GetString(2);
					monnaie.code_int = SqlDataResult.DataReader.GetString(3);
					monnaie.flag = SqlDataResult.DataReader.GetString(4);

					monnaies.Add(monnaie);
				}
			};

			monnaies_Query.Execute(CalculTraitment);
			// assemblage global de donnée

			res.Services = new ExpSchemaRep[services.Count];
			int i = 0;
			foreach (var elem in services.Values)
			{
				res.Services[i++] = elem;
			}

			// Each list becomes an array on the schema. A table with no rows gives an empty array.
			res.Magasins = magasins.ToArray();
			res.ParamsBase = paramsBase.ToArray();
			res.ParamsMagasin = paramsMagasin.ToArray();
			res.ParamsMagasinProfil = paramsMagasinProfil.ToArray();
			res.ParamsProfil = paramsProfil.ToArray();
			res.Profils = profils.ToArray();
			res.GroupeProfil = groupeprofils.ToArray();
			res.GroupeProfilsCompositions = groupeprofilscompositions.ToArray();
			res.Societes = societes.ToArray();
			res.SequencesPhoto = sequencesphoto.ToArray();
			res.Monnaies = monnaies.ToArray();
			res.GroupesMagasins = groupesmagasins.ToArray();

			return res;
		}


		/// <summary>
		/// The file name is chosen before any work starts. The export and the XML write both run
		/// inside the Traitment's procedure, and the Traitment is passed to CalculExport as its
		/// progress object.
		/// </summary>
		private void vButtonExport_Click(object sender, EventArgs e)
		{
			SaveFileDialog saveas = new SaveFileDialog();
			saveas.Title = LoadPack.Translate("Exporter le schéma de réplication");
			saveas.AddExtension = true;
			saveas.Filter = "Fichier XML|*.xml";
			saveas.RestoreDirectory = true;

			if (saveas.ShowDialog(this) == DialogResult.OK)
			{
				var progress = new Traitment(LoadPack.Translate("Exportation en cours"));
				progress.TraitmentProc += delegate (Traitment Source, ProgressStats Stats)
				{
					ExportSchema xmls = CalculExport(Source);
					xmls.SaveToXmlFile(saveas.FileName);
				};

				progress.BeginExecute(this);
			}
		}

		/// <summary>
		/// Three steps: the option dialog chooses the file and what to import or delete, a Yes/No
		/// box confirms, then a Traitment runs the import in the background.
		/// </summary>
		private void vButtonImport_Click(object sender, EventArgs e)
		{
			var configImport = new ConfigImportSchemaRep();
			if (configImport.ShowDialog(this) == DialogResult.OK)
			{
				if (MessageBox.Show(LoadPack.Translate("L'importation de ce fichier modifiera profondément le schéma de réplication actuel. Etes-vous sûr de vouloir continuer ?"), LoadPack.Translate("Confirmation d'importation"), MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					Traitment Progress = new Traitment(LoadPack.Translate("Importation en cours"));
					// This step is added to the progress display before the job starts. Its text
					// warns that connected terminals get a short delay and that the user will be
					// disconnected.
					Progress.Stats.AddStep(new ProgressStep(LoadPack.Translate("Attente de courtoisie"), LoadPack.Translate("Le service de réplication donne quelques secondes aux terminaux actuellement connectés pour finir leur opération en cours puis procèdera à l'importation du schéma. Vous serez alors déconnecté..."), false));
					Traitment.TraitmentEventHandler Proc = delegate (Traitment Source, ProgressStats Stats)
					{

						// Every failure, including an unreadable file or a refused answer, is
						// caught and logged here, so none escapes the progress job.
						try
						{
							ExportSchema xmls = ExportSchema.LoadFromXmlFile(configImport.Path);

							if (xmls == null)
							{
								throw new Exception("Importation du fichier XML impossible : le fichier est probablement invalide !");
							}
							// The five choices from the option dialog travel inside the schema
							// object, so they are sent to the service with the data.
							xmls.traiterMagasins = configImport.ImporterMagasins;
							xmls.traiterProfils = configImport.ImporterProfils;
							xmls.traiterServices = configImport.ImporterServices;
							xmls.DelProfils = configImport.SupprimerProfils;
							xmls.DelServices = configImport.SupprimerServices;
							// The schema is serialized to XML and sent under
							// strToken_importschrep. Any answer code other than Ok becomes a
							// RepException carrying the message.
							RepMessage msg = SGBDM.Replicateur.Send(Source, TALDABEXPacket.BuildQuery(strToken_importschrep, xmls.ToXml()));
							if (msg.AnswerCode != ErrorCodes.Ok)
							{
								throw new RepException(msg);
							}

						}
						catch (Exception ex)
						{
							ULog.AppLog.Error(ex);
						}
					};
					Progress.TraitmentProc += Proc;
					Progress.BeginExecute(this);
				}
			}

		}
		#endregion

		/// <summary>
		/// The box is enabled only for a valid selection; all six tools start off and are then
		/// switched on by the selected rows. A button is on if at least one selected row qualifies.
		/// For example, selecting A (suspended) and B (running) turns on both Reprendre and
		/// Suspendre. Rows without a parent never turn anything on.
		/// </summary>
		private void repBrowseMem1_SelectedIndexChanged(object sender, EventArgs e)
        {
            vGroupBoxControl.Enabled = repBrowseMem1.SelectValide();
            // On suppose que l'on peut RIEN faire
            vButtonAuthorize.Enabled = false;
            vButtonBlock.Enabled = false;
            vButtonResync.Enabled = false;
            vButtonRepair.Enabled = false;
            vButtonClose.Enabled = false;
            vButtonOpen.Enabled = false;

            // gererActif comes from rgConfRepService and governs suspend, resume, deactivate and
            // reactivate; faireActif comes from rgGestionReplicateur and governs resync and
            // repair. A null replicator or rights object gives false.
            var gererActif = SGBDM.Replicateur?.CurrentRights?.ContainsAtLeastOne(CSTRights.rgConfRepService) ?? false;
            var faireActif = SGBDM.Replicateur?.CurrentRights?.ContainsAtLeastOne(CSTRights.rgGestionReplicateur) ?? false;
            foreach (var itemFor in repBrowseMem1.GetMultiSelect())
            {
                var item = (RepBrowseMemData)itemFor.Tag;
                if (item.Parent != null)
                {
                    vButtonResync.Enabled = faireActif;
                    vButtonRepair.Enabled = faireActif;
                    // Reprendre needs every bit of ArretTotal set and Suspendre needs none of
                    // them. A row with only part of the mask set turns on neither.
                    if (((int)item.Actions & (int)RepActions.ArretTotal) == (int)RepActions.ArretTotal)
                    {
                        vButtonAuthorize.Enabled = gererActif;
                    }
                    if (((int)item.Actions & (int)RepActions.ArretTotal) == 0)
                    {
                        vButtonBlock.Enabled = gererActif;
                    }
                    // Quarantined rows can be reactivated and the others deactivated.
                    if (item.Quarantaine)
                    {
                        vButtonOpen.Enabled = gererActif;
                    }
                    else
                    {
                        vButtonClose.Enabled = gererActif;
                    }
                }
            }
        }

        /// <summary>
        /// With no argument it reads the grid's current multi-selection. Each row's Tag is cast to
        /// RepBrowseMemData, in selection order.
        /// </summary>
        private List<RepBrowseMemData> GetSelectedServices(IEnumerable<BListViewItem> selected = null)
        {
            if (selected == null) selected = repBrowseMem1.GetMultiSelect();
            List<RepBrowseMemData> result = new List<RepBrowseMemData>();

            foreach (var item in selected)
            {
                result.Add((RepBrowseMemData)item.Tag);
            }
            return result;
        }
        /// <summary>
        /// Turns grid rows into service data and forwards to the overload that builds the
        /// instructions.
        /// </summary>
        private void ChangeActions(RepActions Actions, bool Add, bool IgnoreIfPresent, IEnumerable<BListViewItem> Rep, DateTime? resyncDate = null)
        {
            ChangeActions(Actions, Add, IgnoreIfPresent, GetSelectedServices(Rep), resyncDate);
        }

        /// <summary>
        /// Returns true as soon as any row shares at least one bit with Actions, and false for an
        /// empty sequence.
        /// </summary>
        private bool Already(RepActions Actions, IEnumerable<BListViewItem> Rep)
        {
            foreach (var item in Rep)
            {
                if (((int)((RepBrowseMemData)item.Tag).Actions & (int)Actions) > 0)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Builds one rep_replicateur update per row whose final mask is not zero and sends them
        /// all as one batch. On an Ok answer the grid is rebuilt; any failure is logged. Each
        /// queued change is logged as a warning in the "Syn" log scope opened by the using block.
        /// </summary>
        private void ChangeActions(RepActions Actions, bool Add, bool IgnoreIfPresent, IEnumerable<RepBrowseMemData> Reps, DateTime? resyncDate = null)
        {
            ContexteMetier contexte = new LienSGBDM.ContexteFrontEnd(new ProgressTraitment("", null));

            using (contexte.UseLog("Syn"))
            { 
                // The operator is applied to the stored action column. "|" sets the bits; "& ~"
                // clears them. For example, stored 0101 with mask 0100 removed gives 0001.
                string opConcat;
                if (Add)
                {
                    opConcat = "|";
                }
                else
                {
                    opConcat = "& ~";
                }

                var inst = new Instructions();
                foreach (var item in Reps)
                {
                    RepActions acToApp = Actions;
                    // A row with no parent cannot take any stop flag. For example, Suspendre on
                    // that row turns ArretTotal into 0, so no instruction is queued for it.
                    if (item.Parent == null)
                    {
                        //On remet les acitons impossibles à true comme ça, on les enlève de la demande
                        acToApp = acToApp & ~RepActions.ArretRealTime & ~RepActions.ArretTotal & ~RepActions.ArretRepairing & ~RepActions.ArretResync & ~RepActions.ArretDistribution;
                    }
                    // This tests the requested Actions, not the trimmed mask. Any bit the row
                    // already has skips it. Every caller shown passes false.
                    if (IgnoreIfPresent && (item.Actions & Actions) > 0)
                    {
                        acToApp = 0;
                    }
                    // A zero mask queues nothing. If every row ends at zero, inst stays empty and
                    // nothing is sent.
                    if (acToApp != (RepActions)0)
                    {
                        var field = new UField("action", (int)acToApp, "+", "") { IsNumeric = true, Action = opConcat };
                        // synchro_a_faire is written only when adding NeedResync with a date.
                        // Clearing the flag or any other action updates only the action column.
                        if (Add && Actions == RepActions.NeedResync && resyncDate.HasValue)
                        {
                            inst.Add(new InstructionUpdate("rep_replicateur", new Field[] { field, new Field("synchro_a_faire", StringSQL.FormatSQLDateTime(resyncDate.Value)) }, item.Id));
                            contexte.Logs.Warning($"Action [{EnumDescription.ReturnDescription(acToApp)}] demandée par l'utilisateur : {Parametre.CurrentUser.Params.Username} sur le réplicateur {item.Id} pour la date du {resyncDate:d}");
                        }
                        else
                        {
                            inst.Add(new InstructionUpdate("rep_replicateur", new Field[] { field }, item.Id));
                            contexte.Logs.Warning($"Action [{EnumDescription.ReturnDescription(acToApp)}] demandée par l'utilisateur : {Parametre.CurrentUser.Params.Username} sur le réplicateur {item.Id}");
                        }
                    }
                }

                // The tools box is turned off while the request is pending. This method does not
                // turn it back on; the selection handler does.
                if (inst.Count > 0)
                {
                    vGroupBoxControl.Enabled = false;
                    SGBDM.SendToReplicateur(this, LoadPack.Translate("Envoi commande au service"), RepPriorities.Normal, delegate (RepMessage Result)
                    {
                        try
                        {
                            if (Result.AnswerCode != ErrorCodes.Ok) throw new RepException(Result);
                            repBrowseMem1.GeneListe();
                        }
                        catch (Exception ex)
                        {
                            ULog.AppLog.Error(ex);
                        }
                    },
                                    JobTypes.Short,
                                    inst);
                }
            }
        }

        /// <summary>
        /// Sets ArretTotal on every selected row; rows without a parent are left out by
        /// ChangeActions.
        /// </summary>
        private void vButtonBlock_Click(object sender, EventArgs e)
        {
            ChangeActions(RepActions.ArretTotal, true, false, repBrowseMem1.GetMultiSelect());

        }

        /// <summary>
        /// Clears ArretTotal on every selected row, the reverse of Suspendre.
        /// </summary>
        private void vButtonAuthorize_Click(object sender, EventArgs e)
        {
            ChangeActions(RepActions.ArretTotal, false, false, repBrowseMem1.GetMultiSelect());
        }

        /// <summary>
        /// Looks only at selected rows already flagged NeedResync. If they all share one
        /// NextSynchro, the planner is pre-filled with it. For example, A and B both due at 10:00
        /// UTC pre-fill 10:00 local time; if B is due at 11:00, allHaveSame becomes false and
        /// nothing is pre-filled. DateTime.MinValue marks "no flagged row seen yet".
        /// </summary>
        private void vButtonResync_Click(object sender, EventArgs e)
        {
            var selected = repBrowseMem1.GetMultiSelect();
            bool allHaveSame = true;
            DateTime lastNext = DateTime.MinValue;
            foreach (var item in selected)
            {
                // Uses an as cast, unlike the direct casts used elsewhere.
                var rb = item.Tag as RepBrowseMemData;
                if (((int)rb.Actions & (int)RepActions.NeedResync) > 0)
                {
                    if (lastNext == DateTime.MinValue) lastNext = rb.NextSynchro;
                    else if (lastNext != rb.NextSynchro)
                    {
                        allHaveSame = false;
                        break;
                    }
                }
            }

            // The planner works in local time, so the stored time is converted with ToLocalTime
            // before it is shown.
            ResyncPlanner rp = new ResyncPlanner();
            if (allHaveSame && lastNext != DateTime.MinValue) rp.DateChoosed = lastNext.ToLocalTime();
            // The planner is non-modal, so the request is built in this handler once it closes.
            // selected was captured at click time, so later selection changes do not affect it.
            // DateTime.MaxValue from the planner means clear the flag; any other date sets it,
            // converted back to UTC.
            rp.ApresParentReactive += delegate(object snd, EventArgs e2)
            {
                if (rp.DialogResult == DialogResult.OK)
                {
                    if (rp.DateChoosed == DateTime.MaxValue)
                    {
                        ChangeActions(RepActions.NeedResync, false, false, selected);
                    }
                    else
                    {
                        ChangeActions(RepActions.NeedResync, true, false, selected, rp.DateChoosed.ToUniversalTime());
                    }
                }
            };
            rp.ShowOwned(this);
        }

        /// <summary>
        /// Sets NeedRepair on every selected row with a parent. Rows without a parent are sent
        /// unchanged, since NeedRepair is not one of the bits removed for them.
        /// </summary>
        private void vButtonRepair_Click(object sender, EventArgs e)
        {
            ChangeActions(RepActions.NeedRepair, true, false, repBrowseMem1.GetMultiSelect());
        }

        /// <summary>
        /// Starts the grid only once the form is visible. Load has already run the selection
        /// handler with no rows.
        /// </summary>
        private void VisualRepConf_Shown(object sender, EventArgs e)
        {
            repBrowseMem1.OnStart();
        }

        /// <summary>
        /// After a Yes, each selected row that is not quarantined and has no children gets three
        /// things: a quarantine instruction, NeedResync OR'ed into action with synchro_a_faire set
        /// to now in UTC, and an audit entry. Other rows are skipped without a message. The message
        /// text has singular and plural forms chosen by the selection count. Unlike ChangeActions,
        /// this does not turn off the tools box.
        /// </summary>
        private void vButtonClose_Click(object sender, EventArgs e)
        {
            var selected = GetSelectedServices();
            if (MessageBox.Show((selected.Count == 1 ? LoadPack.Translate("Cette action va invalider la base de données du service sélectionné, déconnecter ses utilisateurs et empêcher tout travail sur ce dernier tant qu'il ne sera pas réactivé.") + "\n\n" 
                                              + LoadPack.Translate("Le service sera également éteint à distance. ") + "\n\n"
                                              + LoadPack.Translate("A la réactivation, la base de donnée sera réinstallée automatiquement, ce qui peut prendre un peu de temps pendant lequel le service restera inutilisable. ") + "\n\n"
                                              : LoadPack.Translate("Cette action va invalider la base de données des services sélectionnés, déconnecter leurs utilisateurs et empêcher tout travail sur ces derniers tant qu'ils ne seront pas réactivés.") + "\n\n" 
                                              + LoadPack.Translate("Les services seront également éteints à distance. ") + "\n\n"
                                              + LoadPack.Translate("A la réactivation, la base de donnée sera réinstallée automatiquement, ce qui peut prendre un peu de temps pendant lequel les services resteront inutilisables. ") + "\n\n")
                                              + LoadPack.Translate("Etes-vous sûr de vouloir continuer ?"),
                                              LoadPack.Translate("!! ATTENTION !!"),
                                              MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            var inst = new Instructions();
            foreach (var item in selected)
            {
                if (!item.Quarantaine && item.Childs.Length == 0)
                {
                    inst.Add(new InstructionQuarantaine("rep_replicateur", item.Id, TypeQuarantaine.TypeQuarantaine_Set));
                    // The "|" operator keeps the existing action bits and adds NeedResync.
                    UField field = new UField("action", (int)RepActions.NeedResync, "|", "") { IsNumeric = true };
                    inst.Add(new InstructionUpdate("rep_replicateur",
                                                   new Field[] { field, new Field("synchro_a_faire", DateTime.UtcNow) },
                                                   item.Id));
                    // 2024-09-26 : on log avec le service Local
                    var logInf = new ContexteFrontEnd(new ProgressTraitment("")).Logs;
                    // The audit entry is written once per row that passed the test, before the
                    // batch is sent, so it is logged even if the service later refuses the batch.
                    logInf.NF525.Audit127_SuppressionPointDeVente($"Suppression du service : {item.CompleteName}");
                }
            }


            if (inst.Count > 0)
            {
                SGBDM.SendToReplicateur(this, LoadPack.Translate("Envoi commande au service"), RepPriorities.Normal, delegate (RepMessage Result)
                {
                    try
                    {
                        if (Result.AnswerCode != ErrorCodes.Ok) throw new RepException(Result);
                        repBrowseMem1.GeneListe();
                    }
                    catch (Exception ex)
                    {
                        ULog.AppLog.Error(ex);
                    }
                },
                                        JobTypes.Short,
                                        inst);
            }
        }

        /// <summary>
        /// Only quarantined rows get an unset-quarantine instruction and a restore audit entry. If
        /// none are selected, nothing is sent.
        /// </summary>
        private void vButtonOpen_Click(object sender, EventArgs e)
        {
            var inst = new Instructions();
            foreach (var item in GetSelectedServices())
            {
                if (item.Quarantaine)
                {
                    inst.Add(new InstructionQuarantaine("rep_replicateur", item.Id, TypeQuarantaine.TypeQuarantaine_Unset));
                    // 2024-09-26 : on log avec le service Local
                    var logInf = new ContexteFrontEnd(new ProgressTraitment("")).Logs;
                    logInf.NF525.Audit126_AjoutPointDeVente($"restauration du service : {item.CompleteName}");
                }
            }

            // On an Ok answer the grid is rebuilt; any other answer is raised as a RepException
            // and logged.
            if (inst.Count > 0)
            {
                SGBDM.SendToReplicateur(this, LoadPack.Translate("Envoi commande au service"), RepPriorities.Normal, delegate (RepMessage Result)
                {
                    try
                    {
                        if (Result.AnswerCode != ErrorCodes.Ok) throw new RepException(Result);
                        repBrowseMem1.GeneListe();
                    }
                    catch (Exception ex)
                    {
                        ULog.AppLog.Error(ex);
                    }
                },
                                        JobTypes.Short,
                                        inst);
            }
        }

        /// <summary>
        /// Running the selection handler here leaves the tools box and the six tool buttons
        /// matching the empty selection before the grid is filled.
        /// </summary>
        private void VisualRepConf_Load(object sender, EventArgs e)
        {
            repBrowseMem1_SelectedIndexChanged(sender, e);
        }
    }
}
