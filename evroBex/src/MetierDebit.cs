/*
 * Holds the open sales ticket's logic for API output, prepaid cards, vouchers and receipt flags.
 * GetTicketApi turns the current lines and payments into a snapshot with a balance and optional
 * member data. CalculTLRKey gives saved sale rows sequential keys from a static counter.
 * ChequeAutoFinDeTicket adds up the qualifying lines, picks a spending tier and may issue one gift
 * voucher linked to the ticket. The remaining methods add prepaid-card lines, card and voucher
 * payments, and print or e-mail flags. Every database write goes through SendToReplicateur as
 * instructions rather than as direct SQL.
 */
using Filters;
using logger;
using ralrifen_Clients;
using norteRo.Metier.Vente;
using norteRo.QueVeuxTu;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TemplateObjet;
using TemplateObjet.API;
using TemplateObjet.ParamsControl;

namespace evroBex
{
	public partial class MetierDebit : CMetier
	{
		/// <summary>
		/// Numbers at most 1000 of the oldest ligvte rows that still have a null keytlr, and
		/// returns how many it numbered. A result of 0 means no rows were waiting, and 1000 means
		/// more may remain, so callers can repeat the call until it returns 0.
		/// </summary>
		public static long CalculTLRKey(ContexteMetier ContexteMetier)
		{
			// The counter is static, so this lock is shared by every instance and stops two calls
			// from handing out the same key.
			lock (MetierDebit._lockobjet)
			{
				long? keytlr = MetierDebit._keytlr;
				if (keytlr == null)
				{
					// Seeds the counter once per process from the higher of the largest key in
					// ligvte and the last key saved in maxtable. For example, 40 in ligvte and 55
					// in maxtable seed 55.
					MetierDebit._keytlr = new long?(Convert.ToInt64(ContexteMetier.SQLReader("SELECT max(keytlr) FROM (SELECT max(COALESCE(keytlr, 0)) as keytlr FROM ligvte UNION SELECT max_no_interne::integer as keytlr FROM maxtable WHERE nomtable = 'keytlrligvte') as r")));
				}
				// The oldest rows come first, by insert time or by heure when insert time is null.
				List<long> noLigVtes = ContexteMetier.SqlList<long>("SELECT no_ligvte FROM ligvte WHERE keytlr is null ORDER BY COALESCE(t_dateinsert, heure)  limit 1000", new object[0]);
				if (noLigVtes.Count > 0)
				{
					Instructions instructions = new Instructions();
					foreach (long noLigVte in noLigVtes)
					{
						long? keytlr2 = MetierDebit._keytlr;
						// The counter is increased before each use, so with a seed of 55 three
						// rows receive 56, 57 and 58.
						MetierDebit._keytlr = ((keytlr2 != null) ? new long?(keytlr2.GetValueOrDefault() + 1L) : null);
						instructions.Add(new InsUpdateMagic("ligvte", new Field[]
						{
							new Field("keytlr", MetierDebit._keytlr)
						}, new long?(noLigVte)));
					}
					// Saves the last key handed out, so a later seeding at startup begins past it.
					// ON CONFLICT keeps a single maxtable row for the name and updates it.
					instructions.Add(new InstSQL(string.Format("INSERT INTO maxtable (max_no_interne, nomtable) VALUES ({0}, 'keytlrligvte') ON CONFLICT (nomtable) DO  UPDATE SET max_no_interne = {0}", MetierDebit._keytlr)));
					// The key updates and the maxtable write go to the replicator in one batch,
					// while the in-memory counter has already moved forward.
					ContexteMetier.SendToReplicateur(100, instructions, (RepPriorities)3, (JobTypes)1, null, false);
				}
				return (long)noLigVtes.Count;
			}
		}

		/// <summary>
		/// Builds the API snapshot of the ticket. The balance is the sum of line totals minus the
		/// payments: lines of 30 and 20 with a payment of 45 leave a balance of 5.
		/// </summary>
		public MetierDebit.TicketApi GetTicketApi(ContexteMetier ctx)
		{
			MetierDebit.TicketApi ticketApi = new MetierDebit.TicketApi();
			decimal solde = default(decimal);
			foreach (MetierDebit.DetVte detVte in this.GetDetVtes())
			{
				solde += detVte.PVT;
				ticketApi.Details.Add(this.GetTicketApiDetail(detVte));
			}
			foreach (MetierDebit.ModReg modReg in this.GetModRegs(true, null))
			{
				solde -= modReg.Rg;
				ticketApi.Reglement.Add(this.GetTicketApiReglement(modReg));
			}
			// A member gets the full client block. A card without a member gets only its code and
			// card number.
			if (this.IsMembre())
			{
				ticketApi.Client = new MetierDebit.ClientApi
				{
					MagicTicket = new uint?(this._LigVte.MagicNumber.Magic),
					Code = this._MetierCarteClient.GetCodes()[0].Code,
					Nom = this._MetierCarteClient.GetMembreNom().ToUpper(),
					Prenom = FormatString.StylePrenom(this._MetierCarteClient.GetMembrePrenom()),
					NoCarte = this._MetierCarteClient.GetCarteClientNoCarte(),
					NoMembre = this._MetierCarteClient.GetCarteClientNoMembre(),
					EMail = this._MetierCarteClient.GetMembreMail1()
				};
				long? noLigVte = this.NoLigVte;
				// Vouchers, prepaid cards and recent tickets are added only while the ticket has
				// not been saved.
				if (noLigVte == null)
				{
					List<MetierDebit.BonApi> bons = new List<MetierDebit.BonApi>();
					foreach (MetierDebit.OBon bon in this.LBons)
					{
						bons.Add(new MetierDebit.BonApi
						{
							Code = bon.Code,
							DateEmis = new DateTime?(bon.Date_Emis),
							DateValidite = new DateTime?(bon.Date_Validite),
							Libelle = bon.Libelle,
							Montant = new decimal?(bon.Montant),
							P100 = bon.P100,
							TypeBon = bon.TypeBon,
							PlusCher = bon.PlusCher,
							Seuil = bon.Seuil
						});
					}
					ticketApi.Client.BonApis = bons;
					List<MetierDebit.CartePApi> cartes = new List<MetierDebit.CartePApi>();
					foreach (MetierCPCarte metierCPCarte in this.LCPCarte)
					{
						cartes.Add(new MetierDebit.CartePApi
						{
							Code = metierCPCarte.GetCodeCode(),
							Montant = metierCPCarte.GetCPCarteValeur(),
							DateDepart = new DateTime?(metierCPCarte.GetCPCarteDateDepart()),
							DateValidite = metierCPCarte.GetCPCarteDateValidite(),
							Rechargeable = metierCPCarte.MetierCPParam.OptionCP.Rechargeable
						});
					}
					ticketApi.Client.CartePApis = cartes;
					List<MetierDebit.TicketRApi> tickets = new List<MetierDebit.TicketRApi>();
					// When there is no recent-ticket list, TicketRApis is set to an empty list
					// instead of null.
					if (this.ListTicketRecent != null)
					{
						foreach (MetierDebit.Recent recent in this.ListTicketRecent)
						{
							tickets.Add(new MetierDebit.TicketRApi
							{
								NoLigVte = recent.no_ligvte,
								DateVte = recent.DateVte,
								Magasin = recent.Magasin
							});
						}
					}
					ticketApi.Client.TicketRApis = tickets;
				}
			}
			else if (this.IsCarte())
			{
				ticketApi.Client = new MetierDebit.ClientApi
				{
					Code = this._MetierCarteClient.GetCodes()[0].Code,
					NoCarte = this._MetierCarteClient.GetCarteClientNoCarte()
				};
			}
			// The display total is built from the remaining balance, not from the sum of the
			// lines.
			ticketApi.TotalAfficher = this.StringTotal(ctx, solde);
			ticketApi.NoLigVte = this.NoLigVte;
			ticketApi.NoEntVte = this._MetierJourneeVente.GetEntVteNoEntVte();
			ticketApi.MagicTicket = new uint?(this._LigVte.MagicNumber.Magic);
			// True only for an unsaved ticket that balances to zero and has at least one line or
			// payment. Lines of 50 paid with 50 give true, and an empty ticket gives false.
			ticketApi.IsSauve = (this.NoLigVte == null && solde == decimal.Zero && (ticketApi.Details.Count != 0 || ticketApi.Reglement.Count != 0));
			return ticketApi;
		}

		/// <summary>
		/// Maps one payment for the API. CodeBarre comes from the first DataReg entry, so that
		/// entry must be present and not null.
		/// </summary>
		public MetierDebit.TicketApiReglement GetTicketApiReglement(MetierDebit.ModReg rg)
		{
			MetierDebit.TicketApiReglement result = new MetierDebit.TicketApiReglement();
			result.MagicTicket = new uint?(this._LigVte.MagicNumber.Magic);
			result.MagicReg = new uint?(rg._ModReg.MagicNumber.Magic);
			result.Type = rg.Type_Reg;
			result.Rg = new decimal?(rg.Rg);
			result.RgDevise = rg.ValeurDevise;
			result.DateValeur = rg.Date_Dif;
			result.Devise = rg.LibelleDevise;
			result.Libelle = rg.LibelleLongReg;
			result.CodeBarre = rg.DataReg[0]?.ToString();
			result.NoReglement = new long?(rg.No_Reglement);
			return result;
		}

		/// <summary>
		/// Maps one sale line for the API. GetVendeur is called on every line, so each line needs a
		/// seller.
		/// </summary>
		public MetierDebit.TicketApiDetail GetTicketApiDetail(MetierDebit.DetVte detail)
		{
			MetierDebit.TicketApiDetail result = new MetierDebit.TicketApiDetail();
			result.MagicTicket = new uint?(this._LigVte.MagicNumber.Magic);
			result.MagicDetail = new uint?(detail._DetVte.MagicNumber.Magic);
			result.CodeBarre = detail.Code;
			result.Libelle = detail.FormatDescriptif();
			result.Qte = new int?(detail.QT_Vte);
			result.PVT = new decimal?(detail.PVT);
			result.StatutVte = new StatutVte?(detail.Statut);
			result.Defectueux = new bool?(detail.Defectueux);
			result.CodeVendeur = new int?(detail.GetVendeur().Code_Vendeur);
			result.Stock = new int?(detail.GetStock());
			result.PVU = new decimal?(detail.PV);
			return result;
		}

		/// <summary>
		/// Returns an empty list, or one gift voucher worked out from spending tiers over the
		/// ticket's qualifying lines. The voucher is linked to the ticket row.
		/// </summary>
		private List<MetierBon> ChequeAutoFinDeTicket(ContexteMetier ContexteMetier)
		{
			List<MetierBon> bons = new List<MetierBon>();
			if (this._MetierJourneeVente._MetierParamCHAuto == null)
			{
				return bons;
			}
			TOptionChAuto optionChAuto = this._MetierJourneeVente._MetierParamCHAuto.OptionChAuto;
			if (optionChAuto.TypeChAuto == TypeChAuto.No)
			{
				return bons;
			}
			// Gets the ticket's discount amount and its loyalty-sticker payment. The sticker only
			// counts when TagValide is set.
			decimal remise = this.RechercherRemise((MetierDebit.ModReg)null);
			MetierDebit.ModReg modReg = this.RechercherRemise(ComportementReglement.EtiquetteFidele);
			if (modReg != null && !modReg.TagValide)
			{
				modReg = null;
			}
			// With SansRemise, any discount stops the voucher. With SansFidelite, a valid loyalty
			// payment stops it.
			if (optionChAuto.SansRemise && remise != 0m)
			{
				return bons;
			}
			if (optionChAuto.SansFidelite && modReg != null)
			{
				return bons;
			}
			HashSet<long> HashFam = new HashSet<long>();
			HashSet<long> HashCrit = new HashSet<long>();
			// When filtering is on, the model-criterion and sub-family ids of the lines are run
			// through the configured filter, and the ids that pass go into HashCrit and HashFam.
			if (optionChAuto.Filtre)
			{
				FilterComponent filterComponent = ContexteMetier.CreateFilter("");
				filterComponent.XMLFilter = optionChAuto.DonneeFiltre;
				List<long> noCritMods = new List<long>();
				List<long> noSousFamilles = new List<long>();
				foreach (MetierDebit.DetVte detVte in this.GetDetVtes())
				{
					long? noCritMod = detVte.GetNoCritMod();
					if (noCritMod != null)
					{
						noCritMods.Add(noCritMod.Value);
					}
					// A line sold by criterion is matched only by its criterion, so its sub-family
					// is not collected.
					if (!detVte.IsCritMod)
					{
						long? noSousFamille = detVte.GetNoSousFamille();
						if (noSousFamille != null)
						{
							noSousFamilles.Add(noSousFamille.Value);
						}
					}
				}
				if (noCritMods.Count > 0)
				{
					string requeteCritMod = string.Format("SELECT no_critmod FROM critmod AS c LEFT JOIN modele AS m USING(no_modele) WHERE c.no_critmod IN ({0})", StringSQL.GenerationIN(noCritMods));
					filterComponent.FilterQuery(requeteCritMod);
					string filtreCritMod = filterComponent.SQLFilter;
					// An empty filter adds no condition, so every id in the IN list passes.
					if (filtreCritMod != "")
					{
						requeteCritMod = requeteCritMod + " AND " + filtreCritMod;
					}
					ContexteMetier.SQLReader(requeteCritMod, delegate(SQLReaderResult data)
					{
						if (!HashCrit.Contains(data.DataReader.GetInt64(0)))
						{
							HashCrit.Add(data.DataReader.GetInt64(0));
						}
					});
				}
				if (noSousFamilles.Count > 0)
				{
					string requeteSousFamille = string.Format("SELECT sf.no_sous_famille FROM sous_famille AS sf WHERE sf.no_sous_famille IN ({0})", StringSQL.GenerationIN(noSousFamilles));
					filterComponent.FilterQuery(requeteSousFamille);
					string filtreSousFamille = filterComponent.SQLFilter;
					if (filtreSousFamille != "")
					{
						requeteSousFamille = requeteSousFamille + " AND " + filtreSousFamille;
					}
					ContexteMetier.SQLReader(requeteSousFamille, delegate(SQLReaderResult data)
					{
						if (!HashFam.Contains(data.DataReader.GetInt64(0)))
						{
							HashFam.Add(data.DataReader.GetInt64(0));
						}
					});
				}
			}
			decimal totalSaisie = default(decimal);
			decimal totalReel = default(decimal);
			foreach (MetierDebit.DetVte detail in this.GetDetVtes())
			{
				// Lines that are neither IsVteRFS nor IsCritMod count only when ArtErr is set.
				// Criterion lines need their id in HashCrit and the others need theirs in HashFam.
				// Both of these ids must be non-null for those lines.
				if (optionChAuto.Filtre)
				{
					if (!detail.IsVteRFS && !detail.IsCritMod)
					{
						if (!optionChAuto.ArtErr)
						{
							continue;
						}
					}
					else if (detail.IsCritMod)
					{
						if (!HashCrit.Contains(detail.GetNoCritMod().Value))
						{
							continue;
						}
					}
					else if (!HashFam.Contains(detail.GetNoSousFamille().Value))
					{
						continue;
					}
				}
				// totalSaisie chooses the tier and totalReel is the base for percentages. With
				// OnlyPrint, a 100 regular line and a 50 promo line give totalSaisie 150 and
				// totalReel 100. None leaves promo lines out of both totals.
				switch (optionChAuto.CalculChAuto)
				{
				case CalculChAuto.All:
					totalSaisie += detail.PVTSaisie;
					totalReel += detail.PVTTTC_Reel;
					break;
				case CalculChAuto.None:
					if (!detail.IsSoldeOrPromo)
					{
						totalSaisie += detail.PVTSaisie;
						totalReel += detail.PVTTTC_Reel;
					}
					break;
				case CalculChAuto.OnlyPrint:
					totalSaisie += detail.PVTSaisie;
					if (!detail.IsSoldeOrPromo)
					{
						totalReel += detail.PVTTTC_Reel;
					}
					break;
				}
			}
			decimal montant = 0m;
			// Tiers are scanned from the last index down, and the first one whose Seuil is at or
			// below totalSaisie wins. This assumes Paliers rise by Seuil.
			switch (optionChAuto.TypeChAuto)
			{
			case TypeChAuto.Remise:
				for (int i = optionChAuto.NbPalier - 1; i >= 0; i--)
				{
					if (optionChAuto.Paliers[i].Seuil <= totalSaisie)
					{
						// With Repeat on the top tier, Remise is paid per whole Seuil. A Seuil of
						// 100, a Remise of 10 and a total of 350 give Truncate(3.5) × 10 = 30. A
						// Seuil of zero leaves the loop with montant 0.
						if (i == optionChAuto.NbPalier - 1 && optionChAuto.Repeat)
						{
							if (!(optionChAuto.Paliers[i].Seuil > 0m))
							{
								break;
							}
							montant = Math.Truncate(totalSaisie / optionChAuto.Paliers[i].Seuil) * optionChAuto.Paliers[i].Remise;
						}
						else
						{
							montant = optionChAuto.Paliers[i].Remise;
						}
						break;
					}
				}
				break;
			// The tier's Remise is taken as it stands and stored as a percentage on the voucher.
			case TypeChAuto.P100:
				for (int j = optionChAuto.NbPalier - 1; j >= 0; j--)
				{
					if (optionChAuto.Paliers[j].Seuil <= totalSaisie)
					{
						montant = optionChAuto.Paliers[j].Remise;
						break;
					}
				}
				break;
			case TypeChAuto.Pourcent:
				for (int k = optionChAuto.NbPalier - 1; k >= 0; k--)
				{
					if (optionChAuto.Paliers[k].Seuil <= totalSaisie)
					{
						// Pays a percentage of totalReel, rounded by the tier rounding to the
						// user's decimal size. A totalReel of 80 at 5 gives 4.
						montant = optionChAuto.Arrondi.Round(totalReel * optionChAuto.Paliers[k].Remise / 100m, Parametre.CurrentUser.Params.LocalComportement.TailleDecimal);
						break;
					}
				}
				break;
			}
			// A voucher is created only for a positive amount, so a zero result returns the empty
			// list.
			if (montant > 0m)
			{
				MetierBon metierBon = new MetierBon();
				// Starts with the sale date as the issue date, which the start-date rule below may
				// replace.
				metierBon.SetBonDateEmis(ContexteMetier, this._MetierJourneeVente.GetEntVteDateVte());
				metierBon.SetBonNoMonnaies(new long?(this._MetierJourneeVente.MonnaiesMagasin.GetPariteNoMonnaies()));
				if (optionChAuto.TypeChAuto == TypeChAuto.P100)
				{
					metierBon.SetBonP100(montant);
				}
				else
				{
					metierBon.SetBonMontant(montant);
				}
				metierBon.SetBonTypeBon(ContexteMetier, TType_Bon.Cadeau);
				metierBon.SetBonLibelle(LoadResources.LoadPack.StringFormat("Création en fin de ticket : {0:d}", new object[]
				{
					metierBon.GetBonDateEmis()
				}));
				// ORs the bit into the existing flags, so the other bits are kept.
				metierBon.SetBonFlag(2 | metierBon.GetBonFlag());
				if (this.IsMembre())
				{
					metierBon.SetBonNoMembre(this.MetierCarteClient.GetCarteClientNoMembre());
				}
				bons.Add(metierBon);
				// Links the voucher to this ticket through no_ligvte.
				this._LigVte.LienTClassTable("no_ligvte", metierBon, 0);
				// DDEnJour with 0 days keeps the sale date. DDEnJour with N days gives the sale
				// date plus N. Without DDEnJour the fixed date is used.
				if (!optionChAuto.DDEnJour || optionChAuto.DDNJour != 0)
				{
					if (optionChAuto.DDEnJour)
					{
						metierBon.SetBonDateEmis(ContexteMetier, this.MetierJourneeVente.GetEntVteDateVte().AddDays((double)optionChAuto.DDNJour));
					}
					else
					{
						metierBon.SetBonDateEmis(ContexteMetier, optionChAuto.DDDateFixe);
					}
				}
				// Same rule for validity, except that DFEnJour with 0 days leaves the validity
				// date unset here.
				if (!optionChAuto.DFEnJour || optionChAuto.DFNJour != 0)
				{
					if (optionChAuto.DFEnJour)
					{
						metierBon.SetBonDateValidite(new DateTime?(this.MetierJourneeVente.GetEntVteDateVte().AddDays((double)optionChAuto.DFNJour)));
					}
					else
					{
						metierBon.SetBonDateValidite(new DateTime?(optionChAuto.DFDateFixe));
					}
				}
			}
			return bons;
		}

		/// <summary>
		/// Sets the e-mail receipt flag on a saved ticket through the replicator. It does nothing
		/// while the ticket is unsaved.
		/// </summary>
		public void ImpressionEmail(ContexteMetier ContexteMetier, bool TiketMail)
		{
			if (this.GetLigVteNoLigVte() != null)
			{
				ContexteMetier.SendToReplicateur(new InsUpdateMagic("ligvte", new Field[]
				{
					new Field("tiketmail", TiketMail)
				}, this.GetLigVteNoLigVte()), this.RepPriorities, (JobTypes)1, null, false);
			}
		}

		/// <summary>
		/// Same as ImpressionEmail but for the customer-copy flag.
		/// </summary>
		public void ImpressionDemandeClient(ContexteMetier ContexteMetier, bool TiketClient)
		{
			if (this.GetLigVteNoLigVte() != null)
			{
				ContexteMetier.SendToReplicateur(new InsUpdateMagic("ligvte", new Field[]
				{
					new Field("tiketclient", TiketClient)
				}, this.GetLigVteNoLigVte()), this.RepPriorities, (JobTypes)1, null, false);
			}
		}

		/// <summary>
		/// The lock only covers reading the reference, and callers get the instance's own list.
		/// </summary>
		public List<MetierCPCarte> LCPCarte
		{
			get
			{
				List<MetierCPCarte> listeCPCarte;
				lock (this)
				{
					listeCPCarte = this._ListeCPCarte;
				}
				return listeCPCarte;
			}
		}

		/// <summary>
		/// Sells a prepaid card. It looks up the store's articles for the card's criterion and adds
		/// a line at the card value, then creates or loads the card. An unknown parameter throws,
		/// and a missing article returns null.
		/// </summary>
		public MetierDebit.DetVte AddCPCarte(ContexteMetier ContexteMetier, RetourCarteInterne CarteInterne)
		{
			if (this._MetierJourneeVente._DicParam.ContainsKey(CarteInterne.No_CP_Param))
			{
				long noCritMod = this._MetierJourneeVente._DicParam[CarteInterne.No_CP_Param].GetCPParamNoCritMod();
				long? no_libtaille = null;
				string code = "";
				StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.Append("SELECT ");
				stringBuilder.Append("a.no_libtaille, a.pva, MAX(c.code) ");
				stringBuilder.Append("FROM article AS a ");
				stringBuilder.Append("LEFT JOIN libtaille AS lt ON(lt.no_libtaille = a.no_libtaille) ");
				stringBuilder.Append("LEFT JOIN critcode AS cc ON(cc.no_libtaille = a.no_libtaille AND cc.no_critmod = a.no_critmod) ");
				stringBuilder.Append("LEFT JOIN code AS c ON(cc.no_code = c.no_code) ");
				stringBuilder.AppendFormat("WHERE a.no_magasin = '{0}' AND a.no_critmod = '{1}' AND c.type = 0 ", this._MetierJourneeVente.GetEntVteNoMagasin(), noCritMod);
				stringBuilder.Append("GROUP BY a.no_libtaille, a.pva, lt.ordre ");
				stringBuilder.Append("ORDER BY lt.ordre ");
				ContexteMetier.SQLReader(stringBuilder.ToString(), delegate(SQLReaderResult data)
				{
					// The first row in size order is the fallback, and a later row whose price
					// equals the card value replaces it. With sizes priced 10, 20 and 50 and a
					// value of 20, the second size is used.
					if (no_libtaille == null)
					{
						no_libtaille = new long?(data.DataReader.GetInt64(0));
						code = data.DataReader.GetString(2);
					}
					if (data.DataReader.GetDecimal(1) == CarteInterne.Valeur)
					{
						no_libtaille = new long?(data.DataReader.GetInt64(0));
						code = data.DataReader.GetString(2);
					}
				});
				if (no_libtaille != null)
				{
					// The line is added before the card is attached, because CreateOrLoadCPCarte
					// runs on that new line.
					MetierDebit.DetVte detVte = this.AddDetail(ContexteMetier, new long?(noCritMod), no_libtaille, code, (TAction)16, 1, new decimal?(CarteInterne.Valeur));
					detVte.CreateOrLoadCPCarte(ContexteMetier, CarteInterne.No_CP_Carte);
					return detVte;
				}
			}
			else
			{
				throw new UEG_Exception(16777363U, new object[0]);
			}
			return null;
		}

		/// <summary>
		/// Pays with the prepaid card found by code. A null amount is passed straight to
		/// SetMontant.
		/// </summary>
		public MetierDebit.ModReg AddRegCPCarte(ContexteMetier ContexteMetier, string code, decimal? montant = null)
		{
			MetierDebit.ModReg modReg = this.AddModReg("cpp", null, null, null, null);
			MetierCPCarte metierCPCarte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, code);
			modReg.MetierCPCarte = metierCPCarte;
			modReg.SetMontant(montant);
			return modReg;
		}

		/// <summary>
		/// Pays with a card found by number. No_CP_Carte must be set because .Value is read.
		/// </summary>
		public MetierDebit.ModReg AddRegCPCarte(ContexteMetier ContexteMetier, RetourCarteInterne CarteInterne)
		{
			MetierDebit.ModReg modReg = this.AddModReg("cpp", null, null, null, null);
			MetierCPCarte metierCPCarte = MetierCPCarte.LoadFromCPCarte(ContexteMetier, CarteInterne.No_CP_Carte.Value);
			modReg.MetierCPCarte = metierCPCarte;
			modReg.SetMontant(default(decimal?));
			return modReg;
		}

		/// <summary>
		/// Adds a reload payment for the card found by number, and the lookup and amount are
		/// handled by RechercheCPCarte.
		/// </summary>
		public MetierDebit.ModReg AddRechargeCPCarte(ContexteMetier ContexteMetier, long No_CP_Carte, decimal? Montant = null)
		{
			MetierDebit.ModReg modReg = this.AddModReg("rpp", null, null, null, null);
			modReg.RechercheCPCarte(ContexteMetier, No_CP_Carte, Montant);
			return modReg;
		}

		public MetierDebit.ModReg AddRechargeCPCarte(ContexteMetier ContexteMetier, string code, decimal? Montant = null)
		{
			MetierDebit.ModReg modReg = this.AddModReg("rpp", null, null, null, null);
			modReg.RechercheCPCarte(ContexteMetier, code, Montant);
			return modReg;
		}

		/// <summary>
		/// Lists a member's usable cards in the sale's store. These are cards already started, not
		/// quarantined or locked, with value above zero, and not expired more than a month before
		/// the sale date. Each card is then loaded with its own query.
		/// </summary>
		private List<MetierCPCarte> LoadListCPCarte(ContexteMetier ContexteMetier, List<long> No_Membres)
		{
			List<long> cp_cartes = new List<long>();
			ContexteMetier.SQLReader(string.Format("SELECT no_cp_carte FROM cp_carte LEFT JOIN cp_magasin USING(no_cp_param) WHERE no_membre IN({0}) and (date_validite is null or date_validite >= '{1}') and quarantaine = 0 and date_depart <= '{2}' AND no_magasin = {3} and not verrou and valeur > 0", new object[]
			{
				StringSQL.GenerationIN(No_Membres),
				StringSQL.FormatSQLDate(this._MetierJourneeVente.GetEntVteDateVte().AddMonths(-1)),
				StringSQL.FormatSQLDate(this._MetierJourneeVente.GetEntVteDateVte()),
				this._MetierJourneeVente.GetEntVteNoMagasin()
			}), delegate(SQLReaderResult data)
			{
				cp_cartes.Add(data.DataReader.GetInt64(0));
			});
			List<MetierCPCarte> list = new List<MetierCPCarte>();
			foreach (long no_cp_carte in cp_cartes)
			{
				list.Add(MetierCPCarte.LoadFromCPCarte(ContexteMetier, no_cp_carte));
			}
			return list;
		}

		public MetierDebit.ModReg AddBonModReg(ContexteMetier ContexteMetier, string Code_Bon)
		{
			// The code is lowercased, escaped, trimmed and stripped of leading zeros before the
			// lookup, so "00123" matches "123". An unknown code returns null.
			long? noBon = (long?)ContexteMetier.SQLReader(string.Format("SELECT no_bon FROM bon LEFT JOIN code USING(no_code) WHERE code = '{0}'", FormatString.SqlEscape(Code_Bon.ToLower()).Trim().TrimStart(new char[]
			{
				'0'
			})));
			if (noBon != null)
			{
				return this.AddBonModReg(ContexteMetier, noBon.Value);
			}
			return null;
		}

		/// <summary>
		/// Records an external promo payment. The transaction id is built from the check key, the
		/// code and the date, and an existing Promo payment with the same id is updated instead of
		/// added again.
		/// </summary>
		public MetierDebit.ModReg AddBonModReg(string code, DateTime? datevalide, decimal montant)
		{
			string transacId = "**" + Ean13.CleRLMC(code).ToString() + "** " + code + " - " + datevalide.ToString();
			foreach (TClassTable tclass in (TClassTable)this._LigVte.GetTables("modreg"))
			{
				MetierDebit.ModReg modReg = new MetierDebit.ModReg(this, tclass);
				if (modReg.TypeReglement == ComportementReglement.Promo && modReg.TransacId == transacId)
				{
					modReg.TagValide = true;
					modReg.SetMontant(new decimal?(montant));
					modReg.Date_Dif = datevalide;
					return modReg;
				}
			}
			MetierDebit.ModReg nouveauModReg = this.AddModReg(ComportementReglement.Promo | (ComportementReglement)1U, new decimal?(montant), null, null, null);
			nouveauModReg.Date_Dif = datevalide;
			nouveauModReg.TagValide = true;
			nouveauModReg.TransacId = transacId;
			return nouveauModReg;
		}

		/// <summary>
		/// The voucher's currency must equal the sales day's currency, otherwise null is returned.
		/// The day's currency must be set because .Value is read. Group-promo flags on every line
		/// are cleared first.
		/// </summary>
		public MetierDebit.ModReg AddBonModReg(ContexteMetier ContexteMetier, long no_bon)
		{
			MetierBon metierBon = MetierBon.LoadFromBon(ContexteMetier, no_bon);
			long bonNoMonnaies = metierBon.GetBonNoMonnaies();
			long? noMonnaies = this._MetierJourneeVente.GetNoMonnaies();
			if (bonNoMonnaies != noMonnaies.Value)
			{
				return null;
			}
			foreach (MetierDebit.DetVte detVte in this.GetDetVtes())
			{
				detVte.SetIsPromoEnsemble(false, "");
			}
			foreach (TClassTable tclass in (TClassTable)this._LigVte.GetTables("modreg"))
			{
				MetierDebit.ModReg modReg = new MetierDebit.ModReg(this, tclass);
				if (modReg.TypeReglement == metierBon.GetTypeReglementBon())
				{
					MetierBon metierRetourBon = modReg.GetMetierRetourBon();
					// If the same voucher is already a payment, its amount is recalculated and
					// that payment is returned rather than adding a second one.
					if (metierRetourBon != null && metierBon.GetBonCode() == metierRetourBon.GetBonCode())
					{
						this.RecalculMontantBon(modReg);
						return modReg;
					}
				}
			}
			MetierDebit.ModReg nouveauModReg = this.AddModReg((ComportementReglement)((int)metierBon.GetTypeReglementBon() | 1), new decimal?(0m), null, null, null);
			// The new payment starts at zero and has its voucher amount recalculated every time it
			// raises EvRg.
			nouveauModReg.EvRg += delegate(object sender, EventArgs e)
			{
				MetierDebit.ModReg source = (MetierDebit.ModReg)sender;
				this.RecalculMontantBon(source);
			};
			nouveauModReg.SetBon(metierBon, TypeRW.Lecture);
			this.RecalculMontantBon(nouveauModReg);
			// Promotions are checked again once the voucher amount has been set.
			this.ValidePromo(false);
			return nouveauModReg;
		}

		public const int MaxEntrance = 2;

		/// <summary>
		/// Prepaid cards shown in the member's API block, read through LCPCarte.
		/// </summary>
		private List<MetierCPCarte> _ListeCPCarte;

		private int _reentrance;

		/// <summary>
		/// Card and member data read by GetTicketApi and by voucher creation.
		/// </summary>
		private MetierCarteClient _MetierCarteClient;

		internal int _Totalpoint;

		/// <summary>
		/// The ticket row. Its magic number identifies the ticket in every API object, and it holds
		/// the modreg payment tables.
		/// </summary>
		internal TClassTable _LigVte;

		/// <summary>
		/// Sales-day context, which provides the sale date, store, currency and voucher settings.
		/// </summary>
		internal MetierJourneeVente _MetierJourneeVente;

		private IParamsValues _ParamsValues;

		internal bool MetaFonction;

		private bool _Annulation;

		private bool FinDebit;

		private byte _GroupeEdit;

		private bool _IFEntrant;

		internal long NumeroTmp;

		private bool IsPause;

		private MetierDebit.Vendeur _Vendeur;

		private MetierDebit.ListeBons _ListeBons;

		private List<MetierDebit.Recent> _ListRecent;

		private MetierDebit.EnComptes _EnComptes;
	}
}
