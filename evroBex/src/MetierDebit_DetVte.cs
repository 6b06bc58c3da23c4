/*
 * Builds display text for a sale line and reads or writes its fields, all held in the `_DetVte`
 * record and its linked tables. `_FormatDescriptif` picks a layout from `TypeAffichageVte`: a
 * placeholder template, one of several fixed layouts, or a bit mask of `DescriptifArticle` flags.
 * Most getters follow the chain critmod → modele. When critmod is not a primary key they fall back
 * to the vterfs table or to an empty default. The price and quantity setters keep either pv/pvt or
 * pvuht/pvtht in step, depending on `GetMagasinEnPvht`. They handle points-based sales and end
 * with `CalCulSurModification`.
 */
using System.Collections.Generic;
using TemplateObjet.API;
using System;
using RepCommon;
using LoadResources;
using RepMetier;

namespace evroBex
{
	public partial class MetierDebit: CMetier
	{
		public partial class DetVte : MetierData
		{
            /// <summary>
            /// There are three outcomes. With no code, only the sous-famille text is returned. With
            /// a code and a known critmod, the article description follows `TypeAffichageVte`. With
            /// a code but no known critmod, the result is the bracketed barcode plus a label or an
            /// "Article inexistant" message. `Type` only controls the leading barcode in the fixed
            /// and flag layouts. `libelleRFS` is used only in the unknown-article branch.
            /// </summary>
            internal string _FormatDescriptif(bool Type = true, string libelleRFS = null)
			{
				if (_DetVte["code"] != null)
				{
					var critmod = _DetVte.GetTable("critmod");
					if (critmod.IsPrimaryKey)
					{
						var modele = critmod.GetTable("modele");
						List<string> l = new List<string>();
						// These copies run on every call before any layout is chosen.
						// `GarantieLegale` and `GarantieDure` read back the copied fields.
						_DetVte["garantielegale"] = modele["garantielegale"];
						_DetVte["garantiedure"] = modele["garantiedure"];
						// `service` is true when the bits of `flag` under `Masque` equal
						// `Service`; other bits of `flag` do not matter.
						_DetVte["service"] = ((int)modele["flag"] & (int)TypeModeles.Masque) == (int)TypeModeles.Service;

						// `DecliPerso` takes its layout from the parameter string.
						// `String.Replace` changes every occurrence of a tag, and a tag missing
						// from the template changes nothing.
						if ((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte == (int)EnumDescriptifArticle.DecliPerso)
						{
							var format = MetierDebit.MetierJourneeVente._ParamsValues.GetString("ParamsTypeAffichageVteComposite");
							
							format = format.Replace("<modele>", ((String)modele["code_modele"]).ToUpper());
							
							format = format.Replace("<niveau1>", FormatString.Style((String)critmod.GetTable("niveau1")["libelle"]));
							format = format.Replace("<niveau2>", FormatString.Style((String)critmod.GetTable("niveau2")["libelle"]));
							format = format.Replace("<niveau3>", FormatString.Style((String)critmod.GetTable("niveau3")["libelle"]));
							format = format.Replace("<niveau4>", FormatString.Style((String)critmod.GetTable("niveau4")["libelle"]));

							format = format.Replace("<categorie1>", FormatString.Style(Categorie1));
							format = format.Replace("<categorie2>", FormatString.Style(Categorie2));
							format = format.Replace("<categorie3>", FormatString.Style(Categorie3));
							format = format.Replace("<categorie4>", FormatString.Style(Categorie4));

							format = format.Replace("<marque>", FormatString.Style(LibMarque));

							format = format.Replace("<modlibelle>", FormatString.Style((String)modele["libelle"]));
							format = format.Replace("<critlibelle>", FormatString.Style((String)critmod["libelle"]));
							// Unlike the other tags, the size label is only uppercased and is not
							// passed through `Style`.
							format = format.Replace("<taille>", _DetVte.GetTable("article").GetTable("libtaille")["libelle"].ToString().ToUpper());

							format = format.Replace("<code classification>", FormatString.Style(Code_RFS));
							format = format.Replace("<classification>", FormatString.Style(LibelleRFS));
							// The modele coderef is padded to six digits and the critmod coderef
							// to two. For example, 1234 and 5 give "001234-05".
							format = format.Replace("<coderef>", string.Format("{0:000000}-{1:00}", (object)modele["coderef"] ?? 0, (object)critmod["coderef"] ?? 0));

							// Replaces `<modpropriete1>` through `<modpropriete60>`, with a null
							// property giving "". The closing '>' stops `<modpropriete1>` from
							// matching inside `<modpropriete10>`.
							for (int i = 1; i <= 60; i++)
								format = format.Replace("<modpropriete" + i.ToString() + ">", FormatString.Style((string)modele["propriete" + i.ToString()] ?? ""));

							for (int i = 1; i <= 40; i++)
								format = format.Replace("<critpropriete" + i.ToString() + ">", FormatString.Style((string)critmod["propriete" + i.ToString()] ?? ""));

							// In this template branch the barcode prefix is always added, whatever
							// `Type` is.
							return $"[{FormatString.FormatageCodeBarre((string)_DetVte["code"])}] " + format;
						}

						// `DecliSeul` builds these parts in order: the modele libelle followed by
						// "§", then the size parts, then the size label in parentheses, then "§",
						// then the optional barcode, then `code_modele` up to its first '|'.
						if ((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte == (int)EnumDescriptifArticle.DecliSeul)
						{
							l.Add(FormatString.Style((String)modele["libelle"]) + "§");

							string taille = "";
							var tmp = ((String)critmod.GetTable("niveau2")["libelle"]).Split('|');
							// Only the text after the first '|' counts. For example, "Rouge|m/"
							// gives "m". A libelle with no '|' adds nothing, but the next part
							// still adds its leading "/".
							if (tmp.Length > 1) taille += FormatString.SansChaineVide(tmp[1].ToLower().Trim().Trim('\\','/').Trim());

							tmp = ((String)critmod.GetTable("niveau3")["libelle"]).Split('|');
							if (tmp.Length > 1) taille += "/" + FormatString.SansChaineVide(tmp[1].ToLower().Trim().Trim('\\', '/').Trim());

							tmp = ((String)critmod.GetTable("niveau4")["libelle"]).Split('|');
							if (tmp.Length > 1) taille += "/" + FormatString.SansChaineVide(tmp[1].ToLower().Trim().Trim('\\', '/').Trim());

							l.Add(taille);


							var libtaille = _DetVte.GetTable("article").GetTable("libtaille");
							l.Add($"({((String)libtaille["libelle"]).ToUpper()})");
							l.Add("§");
							if (Type)
								l.Add($"[{FormatString.FormatageCodeBarre((string)_DetVte["code"])}]");
							l.Add(((String)modele["code_modele"]).ToUpper().Split('|')[0]);

							// The chained `Replace` calls tidy the slashes left by empty size
							// parts: "//" becomes "/", and a slash next to a space becomes a
							// space.
							return FormatString.SansChaineVide(l).Replace("//","/").Replace(" /"," ").Replace("/ "," ");
						}

						// Every remaining layout starts with the bracketed barcode when `Type` is
						// true.
						if (Type)
							l.Add($"[{FormatString.FormatageCodeBarre((string)_DetVte["code"])}]");

						// Both modes list the marque, the first category, the modele libelle and
						// the niveau2 libelle. Only `MarqDecTaiR1` also appends the uppercased
						// size in parentheses.
						if ((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte == (int)EnumDescriptifArticle.MarqDecR1 ||
							(int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte == (int)EnumDescriptifArticle.MarqDecTaiR1)
						{
							l.Add(FormatString.Style(LibMarque));
							l.Add(FormatString.Style(Categorie1));
							l.Add(FormatString.Style((String)modele["libelle"]));
							var niveau2 = critmod.GetTable("niveau2");
							l.Add(FormatString.SansChaineVide(FormatString.Style((String)niveau2["libelle"])));


							if ((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte == (int)EnumDescriptifArticle.MarqDecTaiR1)
							{
								var libtaille = _DetVte.GetTable("article").GetTable("libtaille");
								l.Add($"({((String)libtaille["libelle"]).ToUpper()})");
							}
							return FormatString.SansChaineVide(l);
						}

						// Same leading parts as above. The size is followed by "/" and the niveau1
						// label when that label is not empty; for example, size "m" with label X
						// gives "(M/X)".
						if ((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte == (int)EnumDescriptifArticle.MarqDecR1TaiR2)
						{
							l.Add(FormatString.Style(LibMarque));
							l.Add(FormatString.Style(Categorie1));
							l.Add(FormatString.Style((String)modele["libelle"]));
							var niveau2 = critmod.GetTable("niveau2");
							l.Add(FormatString.SansChaineVide(FormatString.Style((String)niveau2["libelle"])));

							var niveau1 = critmod.GetTable("niveau1");
							var n1 = FormatString.SansChaineVide(FormatString.Style((String)niveau1["libelle"]));
							var libtaille = _DetVte.GetTable("article").GetTable("libtaille");;
							if (n1 == "")
							{
								l.Add($"({((String)libtaille["libelle"]).ToUpper()})");
							}
							else
							{
								l.Add($"({((String)libtaille["libelle"]).ToUpper()}/{n1})");
							}
							return FormatString.SansChaineVide(l);
						}

						// Same as the previous mode, except the label after the slash comes from
						// niveau3. The local variable keeps the name `n1`.
						if ((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte == (int)EnumDescriptifArticle.MarqDecR1TaiR1r2)
						{
							l.Add(FormatString.Style(LibMarque));
							l.Add(FormatString.Style(Categorie1));
							l.Add(FormatString.Style((String)modele["libelle"]));
							var niveau2 = critmod.GetTable("niveau2");
							l.Add(FormatString.SansChaineVide(FormatString.Style((String)niveau2["libelle"])));

							var niveau3 = critmod.GetTable("niveau3");
							var n1 = FormatString.SansChaineVide(FormatString.Style((String)niveau3["libelle"]));
							var libtaille = _DetVte.GetTable("article").GetTable("libtaille"); ;
							if (n1 == "")
							{
								l.Add($"({((String)libtaille["libelle"]).ToUpper()})");
							}
							else
							{
								l.Add($"({((String)libtaille["libelle"]).ToUpper()}/{n1})");
							}
							return FormatString.SansChaineVide(l);
						}

						// From here `TypeAffichageVte` is read as a bit mask. Each set flag
						// appends its part in the order written below, so the output order comes
						// from this code and not from the flag values.
						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.RefAT) != 0)
							l.Add(((String)modele["code_modele"]).ToUpper());

						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.LMOT) != 0)
							l.Add(FormatString.Style((String)modele["libelle"]));

						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.Marque) != 0)
							l.Add(FormatString.Style(LibMarque));
						
						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.CategorieTreeView) != 0)
							l.Add(FormatString.Style(Categorie1));


						// All four level labels are combined by the multi-argument
						// `SansChaineVide` into a single list entry.
						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.DeclinaisonTreeView) != 0)
						{
							var critmod1 = critmod.GetTable("niveau1");
							var critmod2 = critmod.GetTable("niveau2");
							var critmod3 = critmod.GetTable("niveau3");
							var critmod4 = critmod.GetTable("niveau4");
							l.Add(FormatString.SansChaineVide(
								FormatString.Style((String)critmod1["libelle"]),
								FormatString.Style((String)critmod2["libelle"]),
								FormatString.Style((String)critmod3["libelle"]),
								FormatString.Style((String)critmod4["libelle"])));
						}

						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.Niveau1Declinaison) != 0)
						{
							var critmod1 = critmod.GetTable("niveau1");
							l.Add(FormatString.SansChaineVide(FormatString.Style((String)critmod1["libelle"])));
						}

						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.Niveau2Declinaison) != 0)
						{
							var critmod2 = critmod.GetTable("niveau2");
							l.Add(FormatString.SansChaineVide(FormatString.Style((String)critmod2["libelle"])));
						}

						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.LibelleAT) != 0)
							l.Add(FormatString.Style((String)critmod["libelle"]));

						if (((int)MetierDebit._ParamsValues.LocalComportement.OptionVente.TypeAffichageVte & (int)DescriptifArticle.Taille) != 0)
						{
							var libtaille = _DetVte.GetTable("article").GetTable("libtaille");
							l.Add($"({((String)libtaille["libelle"]).ToUpper()})");
						}

						// If no flag is set, the list holds at most the barcode, added only when
						// `Type` is true.
						return FormatString.SansChaineVide(l);

					}
					else
					{
						// A null sous-famille means the code matches nothing. Otherwise the
						// caller's `libelleRFS` takes precedence over the vterfs label formatted
						// by `PSousFamille`.
						var sousfamille=GetNoSousFamille();
						if (sousfamille == null)
							return LoadPack.StringFormat("[{0}] Article inexistant", FormatString.FormatageCodeBarre((String)_DetVte["code"]));
						
						if (libelleRFS != null)
							return LoadPack.StringFormat("[{0}] {1}", FormatString.FormatageCodeBarre((String)_DetVte["code"]), libelleRFS);
						
						var vterfs = _DetVte.GetTable("vterfs");
						return LoadPack.StringFormat("[{0}] {1}", FormatString.FormatageCodeBarre((String)_DetVte["code"]), ProcedureFormatage.PSousFamille(MetierDebit._ParamsValues, null, (String)vterfs["code_rfs"], (String)vterfs["libelle"]));
					}
				}
				else
				{
					// With no code, only sous-famille text is returned. When the sous-famille
					// number equals 16384, `LibelleRFS` is returned instead, or "" if it is null.
					var sousfamille = GetNoSousFamille();
					if (sousfamille==16384)
						return LibelleRFS ?? "";
					var vterfs = _DetVte.GetTable("vterfs");
					return ProcedureFormatage.PSousFamille(MetierDebit._ParamsValues, null, (String)vterfs["code_rfs"], (String)vterfs["libelle"]);
				}
			}
			/// <summary>
			/// Reads the field that `_FormatDescriptif` copies from the modele.
			/// </summary>
			public string GarantieLegale { get { return (String)_DetVte["garantielegale"]; } }
			public string GarantieDure { get { return (String)_DetVte["garantiedure"]; } }

			/// <summary>
			/// Same test that sends `_FormatDescriptif` into its unknown-article branch: a code is
			/// present but critmod is not a primary key.
			/// </summary>
			public Boolean IsCodeInexistant()
			{
				if (_DetVte["code"] != null && !_DetVte.GetTable("critmod").IsPrimaryKey)
					return true;
				return false;
			}

			/// <summary>
			/// Brand name from modele.modmarque. It is "" for an unknown critmod, so layouts that
			/// use it get an empty part.
			/// </summary>
			public String LibMarque
			{
				get
				{
					var critmod = _DetVte.GetTable("critmod");
					if (critmod.IsPrimaryKey)
					{
						var modele = critmod.GetTable("modele");
						return (String)modele.GetTable("modmarque")["nom"];
					}
					else
					{
						return "";
					}
				}
			}
			/// <summary>
			/// A non-null internallibelle, written through the internal setter, overrides the
			/// lookup. Otherwise the label comes from the modele's modrfs for a known critmod, else
			/// from vterfs. Setting null brings the lookup back.
			/// </summary>
			public String LibelleRFS
			{
				get
				{
					if(_DetVte["internallibelle"]==null)
					{ 
						var critmod = _DetVte.GetTable("critmod");
						if (critmod.IsPrimaryKey)
						{
							var modele = critmod.GetTable("modele");

							var modrfs = modele.GetTable("modrfs");
							return (String)modrfs["libelle"];
						}
						else
						{
							var vterfs = _DetVte.GetTable("vterfs");

							return (String)vterfs["libelle"];
						}
					}
					return (String)_DetVte["internallibelle"];
				}
				internal set
				{
					_DetVte["internallibelle"] = value;
				}
			}

			/// <summary>
			/// Uses the same fallback as `LibelleRFS`, but has no override field.
			/// </summary>
			public String Code_RFS
			{
				get
				{
					var critmod = _DetVte.GetTable("critmod");
					if (critmod.IsPrimaryKey)
					{
						var modele = critmod.GetTable("modele");

						var modrfs = modele.GetTable("modrfs");
						return (String)modrfs["code_rfs"];
					}
					else
					{
						var vterfs = _DetVte.GetTable("vterfs");
						return (String)vterfs["code_rfs"];
					}
				}
			}
			/// <summary>
			/// `Categorie1` to `Categorie4` share this pattern, each reading its own modele
			/// category table and returning "" for an unknown critmod.
			/// </summary>
			public String Categorie1
			{
				get
				{
					var critmod = _DetVte.GetTable("critmod");
					if (critmod.IsPrimaryKey)
					{
						var modele = critmod.GetTable("modele");
						return (String)modele.GetTable("categorie1")["libelle"];
					}
					else
					{
						return "";
					}
				}
			}
			public String Categorie2
			{
				get
				{
					var critmod = _DetVte.GetTable("critmod");
					if (critmod.IsPrimaryKey)
					{
						var modele = critmod.GetTable("modele");
						return (String)modele.GetTable("categorie2")["libelle"];
					}
					else
					{
						return "";
					}
				}
			}
			public String Categorie3
			{
				get
				{
					var critmod = _DetVte.GetTable("critmod");
					if (critmod.IsPrimaryKey)
					{
						var modele = critmod.GetTable("modele");
						return (String)modele.GetTable("categorie3")["libelle"];
					}
					else
					{
						return "";
					}
				}
			}
			public String Categorie4
			{
				get
				{
					var critmod = _DetVte.GetTable("critmod");
					if (critmod.IsPrimaryKey)
					{
						var modele = critmod.GetTable("modele");
						return (String)modele.GetTable("categorie4")["libelle"];
					}
					else
					{
						return "";
					}
				}
			}

			public Nullable<long> GetNoDetVte()
			{
				return (long?)_DetVte["no_detvte"];
			}
			public Nullable<long> GetNoArticle()
			{
				return (long?)_DetVte["no_article"];
			}
			/// <summary>
			/// Unlike the other getters, this one also accepts a null critmod table and returns
			/// null for it.
			/// </summary>
			public Nullable<long> GetNoCritMod()
			{
				var critmod = _DetVte.GetTable("critmod");
				if (critmod != null && critmod.IsPrimaryKey)
				{
					return (long)critmod["no_critmod"];
				}

				return null;
			}
			/// <summary>
			/// Returns only the masked type bits of the modele flag, or 0 when critmod is unknown.
			/// `GetStock` compares this result with `Service`.
			/// </summary>
			public TypeModeles GetTypeModeles()
			{
				var critmod = _DetVte.GetTable("critmod");
				if (critmod.IsPrimaryKey)
				{
					var modele = critmod.GetTable("modele");
					return (TypeModeles)((int)modele["flag"] & (int)TypeModeles.Masque);
				}

				return (TypeModeles)0;
			}

			/// <summary>
			/// Null when vterfs is not a primary key; `_FormatDescriptif` treats that null as a
			/// code that matches nothing.
			/// </summary>
			public Nullable<long> GetNoSousFamille()
			{
				var vterfs = _DetVte.GetTable("vterfs");
				if (vterfs.IsPrimaryKey)
				{
					return (long)vterfs["no_sous_famille"];
				}

				return null;
			}

			public Nullable<long> GetNoSequencePhoto()
			{
				var critmod = _DetVte.GetTable("critmod");
				if (critmod.IsPrimaryKey)
				{
					return (long?)critmod["no_sequencephoto"];
				}
				return null;
			}

			/// <summary>
			/// Combines the rev_vendeur table with the line's own `no_vendeur` field.
			/// `Convert.ToInt32` accepts whichever numeric type code_user is stored as.
			/// </summary>
			public Vendeur GetVendeur()
			{
				var rev_vendeur = _DetVte.GetTable("rev_vendeur");
				return new Vendeur(Convert.ToInt32(rev_vendeur["code_user"]), (String)rev_vendeur["nom"], (String)rev_vendeur["prenom"], (long)_DetVte["no_vendeur"], (long)rev_vendeur["no_rev_user"]);
			}

			/// <summary>
			/// Builds a new write-mode rev_vendeur table and attaches it with
			/// `SetTableIndependantRead`. It then stores the numbers on the line itself;
			/// `GetVendeur` reads from both places.
			/// </summary>
			internal void SetVendeur(Vendeur Donnees)
			{
				var rev_vendeur = new TClassTable(new Ref_Rev_User(TypeRW.Write, "rev_vendeur"), MetierDebit._ContexteCMetier);
				rev_vendeur["code_user"] = Donnees.Code_Vendeur;
				rev_vendeur["nom"] = Donnees.Nom;
				rev_vendeur["prenom"] = Donnees.Prenom;
				rev_vendeur["no_rev_user"] = Donnees.No_Rev_User;
				_DetVte.SetTableIndependantRead("rev_vendeur", rev_vendeur);

				_DetVte["no_rev_user"] = Donnees.No_Rev_User;
				_DetVte["no_vendeur"] = Donnees.No_Vendeur;
			}

			/// <summary>
			/// Looks up the seller by number through `_GetVendeur` and passes the result to the
			/// internal overload.
			/// </summary>
			public void SetVendeur(RepGestionBase.ContexteMetier ContexteMetier, long no_vendeur)
			{
				SetVendeur(MetierDebit._GetVendeur(ContexteMetier, no_vendeur));
			}
			/// <summary>
			/// A unit stored on libelleproduit takes precedence; otherwise the modele unit is used,
			/// with `avPIECE` when no modele is found.
			/// </summary>
			public RepCommon.SystemeMetrique SystemeMetrique
			{
				get
				{
					var libelleproduit = _DetVte.GetTable("libelleproduit");
					if (libelleproduit != null && libelleproduit["unite"] != null) return (RepCommon.SystemeMetrique)libelleproduit["unite"];
					return _SystemeMetrique;
				}
			}
			internal RepCommon.SystemeMetrique _SystemeMetrique
			{
				get
				{
					TClassTable critmod = _DetVte.GetTable("critmod");
					if (critmod != null)
					{
						var modele = critmod.GetTable("modele");
						if (modele.IsPrimaryKey)
						{
							return (RepCommon.SystemeMetrique)modele["unite"];
						}
						else
						{
							return RepCommon.SystemeMetrique.avPIECE;
						}
					}
					else
					{
						return RepCommon.SystemeMetrique.avPIECE;
					}
				}
			}

			/// <summary>
			/// A tailleenvente on libelleproduit takes precedence; otherwise the modele value is
			/// used, and 1 when there is none.
			/// </summary>
			public int TailleEnVente
			{
				get
				{
					var libelleproduit = _DetVte.GetTable("libelleproduit");
					if (libelleproduit["tailleenvente"] != null) { return (int)libelleproduit["tailleenvente"]; }
					return _TailleEnVente;
				}
			}
			internal int _TailleEnVente
			{
				get
				{
					TClassTable critmod = _DetVte.GetTable("critmod");
					if (critmod != null)
					{
						var modele = critmod.GetTable("modele");
						if (modele.IsPrimaryKey)
						{
							return (int)modele["tailleenvente"];
						}
						return 1;
					}
					return 1;
				}
			}

			/// <summary>
			/// Returns the raw quantity together with its display text from `AfficheQte`, built
			/// from the unit and the size in sale.
			/// </summary>
			public Object[] GetQteVteMetrique()
			{
				var metrique = SystemeMetrique;
				var taille = TailleEnVente;
				var qte = (int)_DetVte["qt_vte"];
				return new object[] { qte, RepCommon.ConvertionMetrique.AfficheQte(metrique, qte, taille) };
			}
			public int QT_Vte
			{
				get { return (int)_DetVte["qt_vte"]; }
				set
				{
					// With `RetourFreepry` set, only the sign is kept: 0 or 5 becomes 1, and -3
					// becomes -1.
					if (this.RetourFreepry != null)
					{
						if (value >= 0)
						{
							value = 1;
						}
						else if (value < 0)
						{
							value = -1;
						}
					}
					// Work happens only when the value changes. `DonneeCartePrePayer` then forces
					// the stored quantity to 1, and the totals below read `QT_Vte` after that
					// change.
					if ((int?)_DetVte["qt_vte"] != value)
					{
						_DetVte["qt_vte"] = value;
						if (this.DonneeCartePrePayer != null)
						{
							_DetVte["qt_vte"] = 1;
						}
						if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
						{
							// The total is `PVS` times the quantity through `_RoundTruncate`; for
							// example, 12.50 × 3 gives 37.50. This mode writes pvtht, and the
							// other branch writes pvt.
							_DetVte["pvtht"] = _RoundTruncate(this.PVS * QT_Vte);
							// A points sale converts the unit price to points times the quantity.
							// It sets the money total to 0, marks the status `Cadeaux`, and
							// attaches a new `InfoCadeaux` carrying the points and the code.
							if (this.VenteEnPoint)
                            {
								this.PointCadeaux = _CalculPoint(this.PvUHT) * this.QT_Vte;
								_DetVte["pvtht"] = 0m;
								_DetVte["statutvte"] = (int) StatutVte.Cadeaux;
								this.InfoCadeaux = new ralrifen_Clients.MetierCarteClient.InfoCadeaux();
								this.InfoCadeaux.Point = this.PointCadeaux;
								this.InfoCadeaux.code_barre = this.Code;
							}
						}
						else
						{
							_DetVte["pvt"] = _RoundTruncate(this.PVS * QT_Vte);
							if (this.VenteEnPoint)
							{
								this.PointCadeaux = _CalculPoint(this.PV) * this.QT_Vte;
								_DetVte["pvt"] = 0m;
								_DetVte["statutvte"] = (int)StatutVte.Cadeaux;
								this.InfoCadeaux = new ralrifen_Clients.MetierCarteClient.InfoCadeaux();
								this.InfoCadeaux.Point = this.PointCadeaux;
								this.InfoCadeaux.code_barre = this.Code;
							}
						}
						
						
						CalCulSurModification(true);
					}
				}
			}
			public decimal PV
			{
				get { return (decimal)_DetVte["pv"]; }
				set
				{
					// Changes are ignored in pvht mode; there `PVUSaisie` writes `PvUHT` instead.
					if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
						return;

					if ((decimal)_DetVte["pv"] != value)
					{
						_DetVte["pv"] = value;
						// The line total is recomputed from `PVS`, not directly from the new `PV`.
						_DetVte["pvt"] = _RoundTruncate(this.PVS * QT_Vte);
						if (this.VenteEnPoint)
						{
							this.PointCadeaux = _CalculPoint(this.PV) * this.QT_Vte;
							_DetVte["pvt"] = 0m;
							_DetVte["statutvte"] = (int)StatutVte.Cadeaux;
							this.InfoCadeaux = new ralrifen_Clients.MetierCarteClient.InfoCadeaux();
							this.InfoCadeaux.Point = this.PointCadeaux;
							this.InfoCadeaux.code_barre = this.Code;
						}
						CalCulSurModification(true);
					}
				}
			}
			/// <summary>
			/// The discount equals unit × quantity minus the entered total. For example, 20 × 2 −
			/// 35 gives 5. The setter reverses this: the total becomes 40 − 5 = 35 and `PVS`
			/// becomes 17.5, rounded to `TailleDecimal`. A non-zero discount takes `GetAutoStatut`,
			/// and zero resets the status to `VteNormal`.
			/// </summary>
			public decimal PVRemise
			{
				get
				{
					return (PVUSaisie * QT_Vte) - PVTSaisie;
				}
				set
				{
					PVTSaisie = PVUSaisie * QT_Vte - _RoundTruncate(value);
					PVS = Math.Round((decimal)PVTSaisie / (decimal)QT_Vte, MetierDebit._MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
					if (value != 0)
						Statut = GetAutoStatut();
					else
						Statut = StatutVte.VteNormal;
				}
			}
			/// <summary>
			/// Returns the automatic article discount when it is non-zero, and otherwise the same
			/// difference as `PVRemise`.
			/// </summary>
			public decimal PvRemiseEnsemble
			{
				get
				{
					if (this.RemiseAutoArticle != 0m)
                    {
						return this.RemiseAutoArticle;
                    }
					else
                    {
						return  ((PVUSaisie * QT_Vte) - PVTSaisie);
                    }
				}
			}
			/// <summary>
			/// `PVUSaisie` and `PVTSaisie` point to either the pvht fields or the pv/pvt fields,
			/// depending on `GetMagasinEnPvht`.
			/// </summary>
			public decimal PVUSaisie
			{
				get
				{
					if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht()) return PvUHT;
					return PV;
				}
				set
				{
					if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
						PvUHT = value;
					else
						PV = value;
				}
			}
            public decimal PVTSaisie
            {
                get
                {
                    if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht()) return PVTHT_Reel;
                    return PVT;
                }
                set
                {
                    if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                        PVTHT_Reel = value;
                    else
                        PVT = value;
                }
            }
            /// <summary>
            /// True only when the unit price differs from the article's base price and both the
            /// unit price and the total are non-zero. A null pvaht on the article is written as 0
            /// so that the cast works.
            /// </summary>
            public bool IsPVUModifier
            {
                get
                {
                    if (IsArticle())
                    {
                        TClassTable art = _DetVte.GetTable("article");
                        if (art["pvaht"] == null)
                            art["pvaht"] = 0m;
                        if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
                            return ((decimal)_DetVte["pvuht"] != (decimal)art["pvaht"] && (decimal)_DetVte["pvuht"] != 0m && (decimal)_DetVte["pvtht"] != 0m);
                        else
                            return ((decimal)_DetVte["pv"] != (decimal)art["pva"] && (decimal)_DetVte["pv"] != 0m && (decimal)_DetVte["pvt"] != 0m);
                    }
                    return false;
                }
            }
            public decimal PVT
            {
                get {
					if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
						return (decimal)_DetVte["pvt"];

					// Returns whichever candidate has the smaller absolute value. For example,
					// with quantity 2, unit 10 and card discount 3 the first candidate is 17; if
					// pvt is 18 with no automatic discount, 17 is returned.
					if(Math.Abs((QT_Vte * PVUSaisie) - RemiseCarte) > Math.Abs((decimal)_DetVte["pvt"] - RemiseAutoArticle))
						return (decimal)_DetVte["pvt"] - RemiseAutoArticle;
					else
						return (QT_Vte * PVUSaisie) - RemiseCarte;
					}
				set 
				{
					// Ignored in pvht mode. Otherwise the value is rounded, and a zero quantity is
					// set to 1 through the `QT_Vte` setter, with all of that setter's side
					// effects.
					if (MetierDebit._MetierJourneeVente._MetierMagasin.GetMagasinEnPvht())
						return;

					if ((decimal)_DetVte["pvt"] != value)
					{
						value = _RoundTruncate(value);

						if (QT_Vte == 0) QT_Vte = 1;
						// Outside `IsCritMod`, `PV` is raised to the per-unit amount when `PV` is
						// 0 or lower than that amount. For `IsCritMod`, `PV` changes only when it
						// is 0.
						if (!this.IsCritMod)
						{
							if (PV == 0 || Math.Abs(value / (decimal)QT_Vte) > PV)
							{
								PV = Math.Abs(value / (decimal)QT_Vte);
							}
						}
						if (this.IsCritMod && PV == 0)
						{
							PV = Math.Abs(value / (decimal)QT_Vte);
						}

						// Stores the absolute value with the sign of the quantity. For example,
						// -30 with quantity 3 gives 30, and with quantity -3 gives -30.
						_DetVte["pvt"] = Math.Abs(value) * (decimal)QT_Vte / Math.Abs(QT_Vte);
						SetSolde(this.PourcentageDeRemiseArticle, StatutVte.VteNormal);
						// With a percentage discount, the entered total is written again after
						// `SetSolde`, so the stored total is the entered one.
						if (this.PourcentageDeRemiseArticle != 0)
                        {
							_DetVte["pvt"] = Math.Abs(value) * (decimal)QT_Vte / Math.Abs(QT_Vte);
						}
						CalCulSurModification(true);
					}
				}
			}
			public Decimal RemiseTTC
			{
				get { return (Decimal)_DetVte["remise"]; }
				internal set
				{
					// When the value changes, stores the discount, sets `RemiseHT` to it minus its
					// tax part, and recalculates with `false`.
					if ((Decimal)_DetVte["remise"] != value)
					{
						_DetVte["remise"] = value;
						RemiseHT = RemiseTTC - RemiseTVA;
						CalCulSurModification(false);
					}
				}
			}
			public Decimal RemiseHT
			{
				get { return (Decimal)_DetVte["remiseht"]; }
				private set
				{
					_DetVte["remiseht"] = value;
				}
			}
			private Decimal RemiseTVA {
				// Treats `Taxe1` as a multiplier. For example, a discount of 12 with `Taxe1` of
				// 1.2 gives 12 × 0.2 / 1.2 = 2, so `RemiseHT` becomes 10.
				get { return Math.Round(this.RemiseTTC * (this.Taxe1 - 1m) / this.Taxe1, MetierDebit._ParamsValues.LocalComportement.TailleDecimal); }
			}
			public Decimal RemiseAutoRu
			{
                // `RemiseAutoRu`, `RemiseRE` and `RemiseAutoArticle` read a null field as 0.
                get {if(_DetVte["remiseautoru"] != null) { return (decimal)_DetVte["remiseautoru"];} return 0m; }
				internal set
				{
					_DetVte["remiseautoru"] = value;
                }
			}
            public Decimal RemiseRE
            {
				get { if (_DetVte["remisere"] != null) { return (decimal)_DetVte["remisere"]; } return 0m; }
				internal set
				{
					_DetVte["remisere"] = value;
				}
			}
			public Decimal RemiseAutoArticle
			{
				get { if (_DetVte["remiseautoart"] != null) { return (decimal)_DetVte["remiseautoart"]; } return 0m; }
				internal set
				{
					_DetVte["remiseautoart"] = value;
				}
			}

			public Boolean IsArticle()
			{
				return _DetVte.GetTable("article").IsPrimaryKey;
			}

			/// <summary>
			/// A line that has a primary key returns the article's stock, or 0 without an article.
			/// A new line returns stock minus the quantity held in `_DicVte`; for example, stock 5
			/// with 2 held gives 3. Services always return 1.
			/// </summary>
			public Int32 GetStock()
			{
				if (_DetVte.IsPrimaryKey)
				{
					if (GetTypeModeles() == TypeModeles.Service)
						return 1;
					var art = _DetVte.GetTable("article");
					if (art.IsPrimaryKey)
						return (Int32)art["stock"];
					return 0;
				}
				Int32 stockdispo = 0;
				var detvte = _DetVte.GetTable("article");
				if (detvte.IsPrimaryKey)
				{
					long no_art = (long)detvte["no_article"];
					Int32 stockvirtuel = (Int32)detvte["stock"];
					if (MetierDebit._DicVte.ContainsKey(no_art))
						stockdispo = stockvirtuel - MetierDebit._DicVte[no_art];
					else
						stockdispo = stockvirtuel;
				}
				if (GetTypeModeles() == TypeModeles.Service)
					return 1;
				return stockdispo;
			}

			/// <summary>
			/// Returns `ARien` when critmod is unknown.
			/// </summary>
			public TypeQuarantaine GetQuarantaine()
			{
				var critmod = _DetVte.GetTable("critmod");
				if (critmod.IsPrimaryKey)
				{
					return (TypeQuarantaine)critmod["quarantaine"];
				}
				return TypeQuarantaine.ARien;
			}

			/// <summary>
			/// `RemiseArtTTC` and `RemiseArtHT` are plain accessors to their stored fields, written
			/// only from inside the assembly.
			/// </summary>
			public decimal RemiseArtTTC
			{
				get { return (decimal)_DetVte["remiseartttc"]; }
				internal set { _DetVte["remiseartttc"] = value; }
			}
			public decimal RemiseArtHT
			{
				get { return (decimal)_DetVte["remiseartht"]; }
				internal set { _DetVte["remiseartht"] = value; }
			}
		}
	}
}
