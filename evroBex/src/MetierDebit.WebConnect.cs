/*
 * Converts a web sale payload into a sale ticket and writes the ticket's computed values back into
 * the same payload, so one object serves as both request and response. CreateMetierDebit first
 * returns any ticket already tagged with the payload's external reference. Otherwise it checks the
 * till, cashier and shop against the config and the database, and attaches the client's loyalty
 * card. It then adds detail lines, vouchers, prepaid cards and payments, and finally either saves
 * and reloads the ticket or only computes discounts. Return lines locate their original ticket
 * through WebConnectVenteId.GetMetierDebit. DetVte exposes one detail line's columns from a
 * TClassTable row, and its setters ignore writes while the parent ticket's _Annulation flag is
 * set.
 */
using LoadResources;
using Parametre;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using ralrifen_Clients;
using norteRo;
using norroZo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Xml.Serialization;
using RestAPI = WebServiceCore.RestApi;

namespace evroBex
{
	public partial class MetierDebit : CMetier
	{
		/// <summary>
		/// Sale payload whose fields are inputs; after CreateMetierDebit, DateVente, CodeCaisse,
		/// CodeCaissier, CodeCarteFidelite, the detail amounts, Reglements and (on save) the
		/// prepaid card lists hold the values taken from the created ticket.
		/// </summary>
		[Description("Vente")]
		public class WebConnectVenteUpdateable
		{
			[Description("Référence extérieure de la vente. Cette référence doit-être unique.")]
			public string RefExt;

			[Description("Détails de la vente")]
			public List<WebConnectDetailVente> Details = new List<WebConnectDetailVente>();

			[Description("Liste des codes des bons à utiliser pour le règlement")]
			public List<string> UtiliserBons = new List<string>();

			[Description("Liste des codes des bons à utiliser pour le règlement (version 2). Cette version vous permet de préciser les montants des bons.")]
			public List<BonUtilise> UtiliserBonsV2 = new List<BonUtilise>();

			[Description("Détails du règlement de la vente")]
			public List<WebConnectReglement> Reglements = new List<WebConnectReglement>();

			[Description("Type de poste traitement de la vente, nulle par défaut. Ce champ n'a aucune effet si aucun client est lié à la vente")]
			public TypeVenteInternet? TypeVenteInternet;


			[Description("Client lié à la vente, si existant")]
			public MetierClient.WebConnectClientMinimal Client;

			[Description("Magasin dans lequel enregitrer la vente")]
			public int? CodeMagasin;

			[Description("Code de la caisse, si connu")]
			public int? CodeCaisse;

			[Description("Code caissier, si connu")]
			public int? CodeCaissier;

			[Description("Détails des cartes prépayé de la vente")]
			public List<WebConnectCartePrePayee> UtiliserCartePrePayees = new List<WebConnectCartePrePayee>();

			[Description("Détails des cartes prépayé à recharger")]
			public List<WebConnectCartePrePayee> RechargeCartePrePayees = new List<WebConnectCartePrePayee>();

			[Description("Si une carte de fidélité a été utilisée, code de la carte.\r\nLaissez vide pour utiliser la carte par défaut du client quand il en a une.")]
			public string CodeCarteFidelite;

			[Description("Date de la vente")]
			public DateTime? DateVente;

			[Description("Notes rapides sur la vente (50 caractères maximum)")]
			public string Memo;

			/// <summary>
			/// Builds the ticket for this payload. When Sauvegarder is false, the ticket is
			/// assembled and its discounts computed but it is not saved. Any validation failure is
			/// raised as an LException, which stops the build part way through.
			/// </summary>
			public MetierDebit CreateMetierDebit(ContexteMetier ctx, RepCommon.WebConnectConfig cfg, bool Sauvegarder)
			{
				// The tag is cfg.Prefix + "-" + RefExt, so prefix "WEB" with RefExt "A12" gives
				// "WEB-A12". The first ticket found is returned as is, so resending the same
				// reference creates no second sale and leaves the payload untouched.
				if (RefExt != null && RefExt.Trim() != "")
				{
					// Vérification si un autre ticket a déjà la même ref ext
					foreach (MetierDebit mdebrefext in LoadTag(ctx, cfg.Prefix + "-" + RefExt, true, true))
					{
						return mdebrefext;
					}
				}

				// The request is refused only when details, UtiliserBons and Reglements are all
				// empty. UtiliserBonsV2 and the prepaid card lists are not considered by this
				// check.
				if (Details == null || Details.Count == 0)
				{
					if (UtiliserBons == null || UtiliserBons.Count == 0)
					{
						if (Reglements == null || Reglements.Count == 0)
						{
							throw new LException("Aucun détail ou Aucun paiement n'a été spécifié");
						}
					}
				}


				// The 0–99 range is checked after the config fallback, so an out-of-range config
				// value is refused too.
				if (CodeCaisse == null) CodeCaisse = cfg.CodeCaisse;
				if (CodeCaisse < 0 || CodeCaisse > 99) throw new LException("{0} n'est pas un code caisse autorisé (0 -> 99)", CodeCaisse);

				if (CodeCaissier == null) CodeCaissier = cfg.CodeCaissier;

				// A scalar of 0 means no non-quarantined vendor has this code.
				long NoVendeur = ctx.SqlQueryScalar<long>(String.Format("SELECT no_vendeur FROM vendeur WHERE code_vendeur = {0} AND quarantaine = 0", CodeCaissier));
				if (NoVendeur == 0) throw new LException("Vendeur code {0} non trouvé", CodeCaissier);

				// The config shop is the default. An explicit CodeMagasin must exist and, when
				// cfg.NoMagasins is set, must be in that list; a null list accepts any existing
				// shop.
				long NoMagasin = cfg.NoMagasin;

				if (CodeMagasin != null)
				{
					NoMagasin = ctx.SqlQueryScalar<long>(String.Format("SELECT no_magasin FROM magasin WHERE code_magasin = {0} AND quarantaine = 0", CodeMagasin));
					if (NoMagasin == 0) throw new LException("Le magasin code {0} est introuvable !", CodeMagasin);
					// Le magasin doit être l'un des magasins autorisés par la config
					if (cfg.NoMagasins != null && !cfg.NoMagasins.Contains(NoMagasin))
					{
						throw new LException("Magasin non autorisé !");
					}
				}

				// If the client has several cards, the loop keeps the number of the last card and
				// the last code of that card. That code becomes the loyalty card only when
				// CodeCarteFidelite is blank.
				long? NoCarte = null;
				string CodeCarteClient = null;
				if (Client != null)
				{
					MetierClient mclient = Client.GetOrCreateMetierClient(ctx, cfg);
					if (mclient != null)
					{
						foreach (MetierCarteClient mcc in MetierCarteClient.LoadFromCarteClient(ctx, NoMembre: mclient.GetMembreNoMembre()))
						{
							NoCarte = mcc.GetCarteNoCarte();
							foreach (MetierCarteClient.CodeCarte cc in mcc.GetCodes()) CodeCarteClient = cc.Code;
						}
						if (CodeCarteFidelite == null || CodeCarteFidelite.Trim() == "") CodeCarteFidelite = CodeCarteClient;
					}
				}

				if (DateVente == null) DateVente = DateTime.Now;
				// The sales day for this date, shop and till is created when missing. A newly
				// created day is saved on the next line whatever the value of Sauvegarder, because
				// the ticket is created from it.
				MetierJourneeVente Journee = MetierJourneeVente.AutoCreateVente(ctx, DateVente.Value, NoMagasin, (short)CodeCaisse.Value, autocreate: true, sauvegarde: Sauvegarder);
				if (Journee.IsCreation()) Journee.Sauvegarde(ctx, true);

				MetierDebit ligvte = Journee.CreateDebit(ctx, NoVendeur, false);
				ligvte.TypeVenteInternet = TypeVenteInternet;

				// Attaching falls back in order: the given code, then the client's card code, then
				// the client's card number.
				if (CodeCarteFidelite != null)
				{
					if (ligvte.AddCarte(ctx, null, null, null, CodeCarteFidelite, null) == null)
					{
						if (ligvte.AddCarte(ctx, null, null, null, CodeCarteClient, null) == null && NoCarte != null)
						{
							ligvte.AddCarte(ctx, NoCarte.Value);
						}
					}
				}


				// The same prefixed tag that the duplicate check at the start looks up, so a later
				// call with this RefExt returns this ticket.
				if (RefExt != null && RefExt.Trim() != "")
				{
					ligvte.SetLigVteTag(cfg.Prefix + "-" + RefExt);
				}

				if (Memo != null && Memo.Trim() != "")
				{
					ligvte.SetLigVteLibelle(Memo);
				}


				// Zero-quantity lines are skipped and keep a null detail, which the second pass
				// below checks. The skip also guarantees that the unit-price divisions by |Qte|
				// never divide by zero.
				foreach (WebConnectDetailVente dv in Details)
				{
					if (dv.Qte == 0) continue; // Si la quantité est zero, on zappe cette ligne !

					// For a return, the unit price is (|MontantTTC| + |RemiseTTC|) / |Qte|;
					// MontantTTC 18, RemiseTTC 2 and Qte 2 give 10 per unit. The quantity is
					// forced negative whatever sign was sent.
					if (dv.RetourDe != null)
					{
						MetierDebit mVenteOrigine = dv.RetourDe.GetMetierDebit(ctx, cfg.Prefix);

						if (mVenteOrigine == null) throw new LException("Ticket {0} introuvable", dv.RetourDe);

						dv.detail = ligvte.AddRetourLien(ctx, mVenteOrigine, dv.SKU, false);

						// When the article is not on the original ticket, the return is added as
						// an unlinked line at the same unit price, and a warning is logged instead
						// of failing.
						if (dv.detail == null)
						{
							dv.detail = ligvte.AddDetail(
								ctx,
								dv.SKU,
								norteRo.QueVeuxTu.TAction.CREATION_RETOUR,
								-Math.Abs(dv.Qte),
								dv.MontantTTC == null ? (decimal?)null : (Math.Abs(dv.MontantTTC.GetValueOrDefault()) + Math.Abs(dv.RemiseTTC)) / Math.Abs(dv.Qte)
							);

							ctx.Logs.Warning("Article {0} introuvable dans le ticket d'origine pour le retour", dv.SKU);
						}

						if (dv.detail == null) throw new LException("Impossible de créer le retour pour l'article {0}", dv.SKU);

						dv.Qte = -Math.Abs(dv.Qte);

						dv.detail.QT_Vte = -Math.Abs(dv.Qte);
						if (dv.MontantTTC != null)
						{
							dv.detail.PVUSaisie = (Math.Abs(dv.MontantTTC.GetValueOrDefault()) + Math.Abs(dv.RemiseTTC)) / Math.Abs(dv.Qte);
						}
						else
						{
							// With no amount supplied, the payload receives the line's computed
							// total as a negative value.
							dv.MontantTTC = -Math.Abs(dv.detail.PVT);
						}
					}
					else
					{
						// For a normal sale, Qte keeps the sign it was sent with, and the unit
						// price uses the same formula as for returns.
						dv.detail = ligvte.AddDetail(
							ctx,
							dv.SKU,
							norteRo.QueVeuxTu.TAction.CREATION_RETOUR,
							dv.Qte,
							dv.MontantTTC == null ? (decimal?)null : (Math.Abs(dv.MontantTTC.GetValueOrDefault()) + Math.Abs(dv.RemiseTTC)) / Math.Abs(dv.Qte)
						);
						dv.detail.SetIsPromoEnsemble(dv.Ensemble, dv.TypeEnsemble);
					}


					if (dv.TypeRemise != StatutVte.NON_RENSEIGNE)
					{
						dv.detail.Statut = dv.TypeRemise;
					}

					// A supplied total overrides the line's computed total; otherwise the computed
					// total is written back to the payload.
					if (dv.MontantTTC != null)
					{
						dv.detail.PVT = dv.MontantTTC.GetValueOrDefault();
					}
					else
					{
						dv.MontantTTC = dv.detail.PVT;
					}

					// TauxTVA is a percentage turned into a multiplier: 20 gives 1.20. Without it,
					// the rate is derived back from the line: Taxe1 1.055 gives 5.5.
					if (dv.TauxTVA != null)
					{
						dv.detail.Taxe1 = 1.0M + dv.TauxTVA.Value / 100;
					}
					else
					{
						dv.TauxTVA = (dv.detail.Taxe1 - 1.0M) * 100;
					}
					// The computed VAT, net amount and ecotax are copied back for the response.
					dv.TVA = dv.detail.TVA;
					dv.MontantHT = dv.detail.PVTHT_Reel;
					dv.EcoTaxeHT = dv.detail.EcoTaxeHT;

					dv.detail.Defectueux = dv.Defectueux;

					// On vérifie les articles de type carte cadeaux pour vérifier que le magasin autorisé et mettre le bon montant
					int isCPCarte = dv.detail.IsCPCarte();
					switch (isCPCarte)
					{
						case 0:
							throw new LException("Cette carte ne peut pas être vendue dans ce magasin : " + dv.detail.Code);
						case 1:
							dv.detail.GetCPCarte().SetCPCarteValeur(dv.MontantTTC.GetValueOrDefault());
							break;
					}

					int MontantCarte = 0;
					// A result of 0 rejects the line. A result of 1 fails only when the returned
					// card amount is negative.
					int isAchatCarte = dv.detail.IsAchatCarte(ref MontantCarte);
					switch (isAchatCarte)
					{
						case 0:
							throw new LException("Cette carte ne peut pas être vendue dans ce magasin : " + dv.detail.Code);
						case 1:
							if (MontantCarte < 0) throw new LException("la carte du client n'est pas compatible : " + dv.detail.Code);
							break;
					}
				}

				// Runs after every line has been added, so the ensemble flags in the response are
				// the ones each line holds in the ticket, not the ones sent.
				foreach (WebConnectDetailVente dv in Details)
				{
					if (dv.detail == null) continue;
					dv.Ensemble = dv.detail.isPromoEnsemble;
					dv.TypeEnsemble = dv.detail.TypeEnsemble;
				}

				// Each voucher code must be accepted. A single unusable code aborts the whole
				// creation.
				if (UtiliserBons != null)
				{
					foreach (string CodeBarreBon in UtiliserBons)
					{
						if (ligvte.AddBonModReg(ctx, CodeBarreBon) == null)
						{
							throw new LException("Impossible d'ajouter le bon {0} : inexistant ou déjà utilisé", CodeBarreBon);
						}
					}
				}

				if (UtiliserBonsV2 != null)
				{
					foreach (BonUtilise b in UtiliserBonsV2)
					{
						// Unlike UtiliserBons, the voucher's own amount is cancelled and replaced
						// by the requested Montant.
						ModReg reg = ligvte.AddBonModReg(ctx, b.Code);
						if (reg == null) throw new LException("Impossible d'ajouter le bon {0} : inexistant ou déjà utilisé", b.Code);

						reg.CancelEvRg();
						reg.Rg = b.Montant;
					}
				}

				// Per WebConnectCartePrePayee.Montant, a null amount uses the card at its maximum
				// value.
				if (UtiliserCartePrePayees != null)
				{
					foreach (WebConnectCartePrePayee b in UtiliserCartePrePayees)
					{
						ModReg reg = ligvte.AddRegCPCarte(ctx, b.Code, b.Montant);
						if (reg == null) throw new LException("Impossible d'ajouter la carte prépayé {0} : inexistant ou déjà utilisé", b.Code);
					}
				}

				if (RechargeCartePrePayees != null)
				{
					foreach (WebConnectCartePrePayee b in RechargeCartePrePayees)
					{
						ModReg reg = ligvte.AddRechargeCPCarte(ctx, b.Code, b.Montant);
						if (reg == null) throw new LException("Impossible de recharger la carte prépayé {0} : inexistant ou déjà utilisé", b.Code);
					}
				}

				if (Reglements != null)
				{
					// Codes are compared case-insensitively. The listed codes cannot be sent as
					// payments and are refused by name.
					foreach (WebConnectReglement reg in Reglements)
					{
						switch (reg.Code.ToLower())
						{
							case "rf":
							case "ra":
							case "da":
							case "rc":
							case "fc":
							case "at":
							case "rr":
							case "rp":
							case "rh":
							case "rb":
							case "epa":
							case "rpp":
							case "cpp":
							case "era":
							case "aes":
							case "rhe":
								throw new LException("Code de règlement {0} non autorisé !", reg.Code.ToUpper());
						}
						// AddModReg returns null for a code it does not know. A non-blank
						// transaction id is stored trimmed.
						ModReg mr = ligvte.AddModReg(reg.Code, reg.Montant);
						if (mr == null) throw new LException("Code de règlement {0} inconnu", reg.Code.ToUpper());

						if (reg.TransactionId != null && reg.TransactionId.Trim() != "")
						{
							mr.TransacId = reg.TransactionId.Trim();
						}
					}
				}

				ligvte.SetNomLogiciel(cfg.Nom);

				// The ticket is reloaded by its number so that the response reflects what was
				// stored. The prepaid lists are emptied so they can be refilled from the reloaded
				// payment lines.
				if (Sauvegarder)
				{
					ligvte.Sauvegarde(ctx, true);

					ligvte = LoadLigVte(ctx, ligvte.GetLigVteNoLigVte().Value, true, true);

					RechargeCartePrePayees = new List<WebConnectCartePrePayee>();
					UtiliserCartePrePayees = new List<WebConnectCartePrePayee>();
				}
				else
				{
					foreach (MetierDebit.ModReg reg in ligvte.GetModRegs(true))
					{
						decimal rg = reg.Rg;
					}

					// La sauvegarde fait ce calcule, mais sans sauvegarde, il faut le faire ici
					ligvte.Calcule_Remise_Article(false);
				}

				// Rebuilds Reglements from the ticket, so it also lists voucher payments and
				// carries lower-case codes and voucher barcodes. Return vouchers recompute the
				// discounts instead of being listed. Prepaid lines ("rpp", "cpp") refill the card
				// lists only after a save; without a save those lists keep their input values.
				List<WebConnectReglement> savereg = new List<WebConnectReglement>();
				foreach (ModReg mr in ligvte.GetModRegs(true))
				{
					if (mr.IsBonRetour)
					{
						ligvte.Calcule_Remise_Article(false);
					}
					else if (mr.Type_Reg.ToLower() == "rpp")
					{
						if (Sauvegarder) RechargeCartePrePayees.Add(new WebConnectCartePrePayee { Code = mr.MetierCPCarte.GetCodeCode(), Montant = mr.MetierCPCarte.GetCPCarteValeur() });
					}
					else if (mr.Type_Reg.ToLower() == "cpp")
					{
						if (Sauvegarder) UtiliserCartePrePayees.Add(new WebConnectCartePrePayee { Code = mr.MetierCPCarte.GetCodeCode(), Montant = mr.MetierCPCarte.GetCPCarteValeur() });
					}
					else
					{
						savereg.Add(new WebConnectReglement { Code = mr.Type_Reg.ToLower(), Montant = mr.Rg, TransactionId = mr.TransacId ?? "", CodeBarre = mr.GetMetierEmissionBon()?.GetBonCode() ?? "" });
					}
				}
				Reglements = savereg;

				return ligvte;
			}
		}

		/// <summary>
		/// Identifies an existing ticket by number, by formatted code or by external reference.
		/// </summary>
		[Description("Identifiant d'une vente")]
		public class WebConnectVenteId
		{
			[Description("Numéro unique du ticket créée")]
			public long? NoTicket;

			[Description("Code unique du ticket créée (Numéro ticket formaté)")]
			public string CodeTicket;

			[Description("Référence extérieure de la vente. Cette référence doit-être unique.")]
			public string RefExt;

			/// <summary>
			/// Only the first identifier present is tried, in the order NoTicket, CodeTicket,
			/// RefExt. If NoTicket is set but no stored ticket has that number, the method returns
			/// null without trying the others. IsCreation being true means nothing stored was
			/// loaded.
			/// </summary>
			public MetierDebit GetMetierDebit(ContexteMetier ctx, string prefixKey)
			{
				if (NoTicket != null)
				{
					MetierDebit mdebNoTicket = MetierDebit.LoadLigVte(ctx, NoTicket.Value, true, true);
					if (!mdebNoTicket.IsCreation()) return mdebNoTicket;
				}
				else if (CodeTicket != null && CodeTicket != "")
				{
					MetierDebit mdebCodeTicket = MetierDebit.LoadLigVte(ctx, ProcedureFormatage.PCodeRevert(CodeTicket), true, true);
					if (!mdebCodeTicket.IsCreation()) return mdebCodeTicket;
				}
				else if (RefExt != null && RefExt != "")
				{
					foreach (MetierDebit mdebRefExt in MetierDebit.LoadTag(ctx, prefixKey + "-" + RefExt, true, true))
					{
						return mdebRefExt;
					}
				}
				return null;
			}

			/// <summary>
			/// Joins the identifiers that are present: NoTicket 42 with RefExt "A1" gives "42, A1".
			/// It is used in the return error message above.
			/// </summary>
			public override string ToString()
			{
				List<string> ret = new List<string>();
				if (NoTicket != null) ret.Add(NoTicket.ToString());
				if (CodeTicket != null && CodeTicket != "") ret.Add(CodeTicket);
				if (RefExt != null && RefExt != "") ret.Add(RefExt);
				return String.Join(", ", ret);
			}
		}

		/// <summary>
		/// Adds the identifiers of the created ticket to the sale payload.
		/// </summary>
		[Description("Vente")]
		public class WebConnectVente : WebConnectVenteUpdateable
		{
			[Description("Numéro unique du ticket créée")]
			public long? NoTicket;

			[Description("Code unique du ticket créée (Numéro ticket formaté)")]
			public string CodeTicket;

			[Description("Code du ticket de vente créée")]
			public string CodeDebit;
		}

		/// <summary>
		/// One detail line of a sale. MontantTTC, TauxTVA, Qte, Ensemble and TypeEnsemble may be
		/// rewritten during creation, and TVA, MontantHT and EcoTaxeHT are filled in from the
		/// ticket.
		/// </summary>
		public class WebConnectDetailVente
		{
			[Description("Code barres de l'article, peut être un EAN fournisseur")]
			public string SKU;

			[Description("Dans le cas d'un retour, une des données permettant d'identifier ce dernier, et quantité ci-dessous négative")]
			public WebConnectVenteId RetourDe;

			/// <summary>
			/// Defaults to 1, so an omitted quantity sells a single unit.
			/// </summary>
			[Description("Quantité")]
			public int Qte = 1;

			[Description("Montant total TTC, remises inclues")]
			public decimal? MontantTTC;

			[Description("Montant total TTC des remises accordées")]
			public decimal RemiseTTC;

			[Description("Type de remise (solde, promo, caisse, ...)")]
			public StatutVte TypeRemise = 0;

			[Description("Taux de TVA appliqué ou vide pour TVA automatique (20 pour taux de tva à 20%")]
			public decimal? TauxTVA;

			[Description("TVA; (Donnée calculé par Rensaren)")]
			public decimal? TVA;

			[Description("Montant total HT, remises inclues; (Donnée calculé par Rensaren)")]
			public decimal MontantHT;

			[Description("EcoTaxe HT, remises inclues; (Donnée calculé par Rensaren)")]
			public decimal EcoTaxeHT;

			[Description("Cette article fait partie d'une vente par ensemble")]
			public bool Ensemble = false;

			[Description("Libellé de la vente par ensemble utilisé pour ce détail")]
			public string TypeEnsemble;

			[Description("Défectueux")]
			public bool Defectueux = false;

			/// <summary>
			/// Link to the ticket line created for this entry. It stays null for zero-quantity
			/// entries.
			/// </summary>
			internal MetierDebit.DetVte detail;
		}


		[RestAPI.RestApiDoc("", Readme = "WebConnect.CartePrePayee")]
		public class WebConnectCartePrePayee
		{
			[RestAPI.RestApiDoc("Code barres de la carte")]
			public string Code;

			[Description("Montant à utiliser sur la carte ou de recharge. Null pour forcer la carte à sa valeur maximum")]
			public decimal? Montant;
		}

		[Description("Réglement")]
		public class TicketApiReglement
		{
			[Description("Numéro magic du ticket")]
			public uint? MagicTicket;

			[Description("Numéro magic de la ligne de réglement")]
			public uint? MagicReg;

			[Description("Code barre du bon")]
			public string CodeBarre;

			[Description("Code de réglement")]
			public string Type;

			[Description("libellé du reglement")]
			public string Libelle;

			[Description("Montant réglée")]
			public decimal? Rg;

			[Description("Montant réglée en devise")]
			public decimal? RgDevise;

			[Description("Date de rémise en banque demandé par le client")]
			public DateTime? DateValeur;

			[Description("Nom de la devise")]
			public string Devise;

			[Description("Numéro magic du ticket")]
			public long? NoReglement;
		}

		[RestAPI.RestApiDoc("", Readme = "WebConnect.Reglements")]
		public class WebConnectReglement
		{
			[RestAPI.RestApiDoc("Mode de règlement (types standard : CC pour carte de crédit, ES pour espèce, CH pour chèque)")]
			public string Code;

			[Description("Montant du mode de règlement")]
			public decimal Montant;

			[Description("En cas de transaction de carte bleue, identifiant de la transaction (optionnel)")]
			public string TransactionId;

			[Description("Code barre du réglement pour les bons nouvellements créés (avoir, acompte ... ) (donnée en lecture seulement)")]
			public string CodeBarre;
		}

		public class BonUtilise
		{
			[Description("Code barres du bon")]
			public string Code;

			[Description("Montant utilisé du bon")]
			public decimal Montant;
		}

		private class remsiemax
		{
			public decimal montant;
			public int qte;
			public DetVte detvte;
		}

		public partial class DetVte : MetierData
		{
			/// <summary>
			/// Row holding this line's columns, read and written by column name. A missing value
			/// falls back to the defaults shown in each getter.
			/// </summary>
			internal readonly TClassTable _DetVte;
			public readonly MetierDebit MetierDebit;
			/// <summary>
			/// Setter writes are dropped while the parent ticket's _Annulation flag is set.
			/// </summary>
			public bool IsBonPossible
			{
				get
				{
					return (bool)(_DetVte["isbonpossible"] ?? false);
				}
				set
				{
					if (!MetierDebit._Annulation)
						_DetVte["isbonpossible"] = value;
				}
			}
			public decimal RemiseCarte
			{
				get
				{
					return (decimal)(_DetVte["remisecarte"] ?? 0.0M);
				}
				set
				{
					if (!MetierDebit._Annulation)
						_DetVte["remisecarte"] = value;
				}
			}
			public bool isPromoEnsemble
			{
				get
				{
					return (bool)(_DetVte["ensemble"] ?? (bool)false);
				}
			}
			public string TypeEnsemble
			{
				get
				{
					return (string)(_DetVte["typeensemble"] ?? "");
				}
			}
			/// <summary>
			/// The label is kept only when value is true and a label is given, truncated to 50
			/// characters, so a 60-character label keeps its first 50. Otherwise it is stored as
			/// null.
			/// </summary>
			public void SetIsPromoEnsemble(bool value, string TypeEnsemble = "")
			{
				if (MetierDebit._Annulation) return;
				_DetVte["ensemble"] = value;
				_DetVte["typeensemble"] = value && TypeEnsemble != null ? TypeEnsemble.Substring(0, Math.Min(50, TypeEnsemble.Length)) : null;
			}
			public bool Service
			{
				get
				{
					return (bool)(_DetVte["service"] ?? false);
				}
			}
			/// <summary>
			/// True when the row is flagged for deletion or has no linked "rev_vendeur" table.
			/// </summary>
			public bool A_Supprimer
			{
				get
				{
					return _DetVte.A_Supprimer || _DetVte.GetTable("rev_vendeur") == null;
				}
			}
			public string CodeTva
			{
				get
				{
					return (string)_DetVte["code_tva"];
				}
				internal set
				{
					if (!MetierDebit._Annulation)
						_DetVte["code_tva"] = value;
				}
			}
			public int CodeLigne
			{
				get
				{
					return (int)_DetVte["code_ligne"];
				}
			}
			public MagicNumber MagicDetVte
			{
				get
				{
					// Returns null when the row itself is null.
					return _DetVte?.MagicNumber;
				}
			}
			public MagicField GetMagicField
			{
				get
				{
					return _DetVte.GetMagicField("no_detvte");
				}
			}
			/// <summary>
			/// A null code reads as an empty string.
			/// </summary>
			public string Code
			{
				get
				{
					if (_DetVte["code"] != null)
					{
						return (string)_DetVte["code"];
					}
					return "";
				}
			}
			/// <summary>
			/// Reads the label from the linked "libelleproduit" table rather than from this row.
			/// </summary>
			public string FormatDescriptif()
			{
				TClassTable libelle = _DetVte.GetTable("libelleproduit");
				return (string)libelle["libelle"];
			}

			public string FormatDescriptifAfficheur()
			{
				return _FormatDescriptif(false, null);
			}
		}
	}
}
