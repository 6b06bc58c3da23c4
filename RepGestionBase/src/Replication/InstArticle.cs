/*
 * Turns a replicated article row, identified by a model criterion, a store and a size, into
 * PostgreSQL statements and reconciles it with rows that already exist. _WriteSql first settles
 * the size and its dispotaille row, and corrects sizes that lie outside the model's size grid. It
 * then queues child instructions for dispotaille and barcode rows, and finally either inserts a
 * new article with guessed prices or maps the row onto the existing article. Lookups are cached in
 * dictionaries on the operation's _EspaceOperation, so later articles of the same operation reuse
 * earlier results and see articles created earlier in it. GuessPrice searches stock, then delivery
 * and order lines, in a fixed order of attempts for prices to copy onto a new article.
 */
#region Usings
using RepCommon;
using RepGestionSQL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using TemplateObjet;
using TemplateObjet.ParamsControl.TypeParametre;
#endregion

namespace RepGestionBase.Replication
{
	/// <summary>
	/// Instruction on the article table. Child instructions collected in Instructions are written
	/// from _WriteSql before the article's own row is executed.
	/// </summary>
	public class InstArticle : InstInsToUpdate
	{
		#region Variables
		/// <summary>
		/// When false, creating a new article queues no DupliqueArticle, even if the user's
		/// generation settings ask for one. Defaults to true.
		/// </summary>
		private bool _GenerationArticle = true;
		#endregion

		#region Accesseurs

		public bool GenerationArticle
		{ get { return _GenerationArticle; } set { _GenerationArticle = value; } }
		#endregion

		#region Constructeurs et Destructeur

		///<summary>
		/// Contructeur par défaut pour la désérialisation
		///</summary>
		public InstArticle()
		{

		}
		///<summary>
		/// Méthode pour une insertion en masse
		///</summary>
		public InstArticle(Field[] fields)
			: base("article", fields)
		{

		}
		///<summary>
		/// Méthode pour une insertion en masse
		///</summary>
		public InstArticle(Fields fields)
			: base("article", fields)
		{

		}
		/// <summary>
		/// Création d'une instruction en passant des clefs d'identification
		/// </summary>
		/// <param name="Keys">Clefs d'identification</param>
		/// <param name="fields">Champs avec valeurs à insérer</param>
		public InstArticle(string[] Keys, Field[] fields)
			: base("article", Keys, fields)
		{
		}
		/// <summary>
		/// Création d'une instruction en passant des clefs d'identification
		/// </summary>
		/// <param name="Keys">Clefs d'identification</param>
		/// <param name="fields">Champs avec valeurs à insérer</param>
		public InstArticle(string[] Keys, Fields fields)
			: base("article", Keys, fields)
		{
		}
		#endregion
		#region Methodes
		/// <summary>
		/// Builds an instruction whose only fields are the three columns that identify an article.
		/// It goes through the Field[] constructor, so the table is article.
		/// </summary>
		public InstArticle(string No_CritMod, string No_Magasin, string No_LibTaille)
			: this(new Field[] { new Field("no_critmod", No_CritMod), new Field("no_magasin", No_Magasin), new Field("no_libtaille", No_LibTaille) })
		{
		}

		/// <summary>
		/// Writes this article and its children. The size (no_libtaille) is settled first, because
		/// the dispotaille row, the barcode rows and the existing-article key
		/// (store-criterion-size) all depend on it; only then is the article inserted or matched.
		/// Ends by marking the instruction as Insert and adding a NoReturn that carries the
		/// article's internal number.
		/// </summary>
		protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
		{
			_InitEnvironement(Operation);
			ContexteReplicateur context = GetContexteMetier(Operation);
			#region Variables
			// Holds the dispotaille id: a plain value, a reference, or a MagicField whose value is
			// set later. The same object is added to the article's fields and to critcode
			// children, so they all see one id.
			Field magicdispotaille = null;
			#endregion

			// On insert the keys are renumbered first, and the incoming no_dispotaille is kept
			// whatever its kind.
			if (TypeInstruction == RepCommon.TypeInstruction.Insert)
			{
				_ChangeNumeroKey();
				magicdispotaille = _Fields.ReturnObject("no_dispotaille");
			}
			else
			{
				GetUpdateMagicField(Operation, true, null, false);
				magicdispotaille = _Fields.ReturnObject("no_dispotaille");
				// On update a plain, non-reference value is dropped, so the id is looked up again
				// below from size and criterion. MagicField and reference values are kept.
				if (magicdispotaille != null && magicdispotaille is MagicField == false && magicdispotaille.IsRef() == false)
				{
					magicdispotaille = null;
				}
			}

			// These three values build every cache key below. no_libtaille may still be replaced
			// when the size is corrected.
			string no_magasin = _Fields.ValeurChamp("no_magasin");
			string no_critmod = _Fields.ValeurChamp("no_critmod");
			string no_libtaille = _Fields.ValeurChamp("no_libtaille");
			// Set by whichever branch finds an existing dispotaille row. While it stays false, the
			// size is checked against the grid and, on update, a dispotaille insert is queued.
			bool testTailleExiste = false;

			// A concrete dispotaille id is known. The size is read from that row, overrides the
			// incoming no_libtaille, and is pushed onto the pending critcode and dispotaille
			// children.
			if (magicdispotaille != null && magicdispotaille.IsRef() == false)
			{
				context.SQLReader(string.Format("SELECT DISTINCT no_libtaille FROM dispotaille WHERE no_dispotaille = {0}", SqlLiteral(magicdispotaille.Value)), delegate (SQLReaderResult data)
				{
					no_libtaille = data.DataReader.GetString(0);
					_Fields.Add(new Field("no_libtaille", no_libtaille));
					foreach (Instruction instruction in Instructions)
					{
						if (instruction.Table == "critcode")
						{
							((InstructionIU)instruction).Fields.Add(new Field("no_libtaille", no_libtaille));
						}
						if (instruction.Table == "dispotaille")
						{
							calculDispotaille(instruction, no_libtaille, magicdispotaille);
						}
					}
					testTailleExiste = true;
				});
			}
			else if (magicdispotaille == null || magicdispotaille.IsRef())
			{
				// No usable id, so a dispotaille row with this size and criterion is looked for. A
				// missing or plain field is replaced by a new Field. A MagicField keeps its
				// identity and takes the found id as its value, and its magic id is registered
				// once, so other instructions referencing it resolve to the same number.
				context.SQLReader(string.Format("SELECT DISTINCT no_dispotaille FROM dispotaille WHERE no_libtaille = {0} and no_critmod = {1}", SqlLiteral(no_libtaille), SqlLiteral(no_critmod)),
					delegate (SQLReaderResult data)
					{

						if (magicdispotaille == null || magicdispotaille is MagicField == false)
						{
							magicdispotaille = new Field("no_dispotaille", data.DataReader.GetString(0));
						}
						else
						{
							MagicField tempMagicField = magicdispotaille as MagicField;
							tempMagicField.Value = data.DataReader.GetString(0);
							if (!Operation._EspaceOperation._DicMagic.ContainsKey(tempMagicField.MagicID))
								Operation._EspaceOperation.AddMagic(new NoReturns.IDRetour(tempMagicField.MagicID, tempMagicField.Value, tempMagicField.IsNumeric));
						}

						// The found id goes into the article's fields and is copied as a plain
						// no_dispotaille onto pending critcode children.
						_Fields.Add(magicdispotaille);
						foreach (Instruction instruction in Instructions)
						{
							if (instruction.Table == "critcode")
							{
								((InstructionIU)instruction).Fields.Add(new Field("no_dispotaille", data.DataReader.GetString(0)));
							}
							if (instruction.Table == "dispotaille")
							{
								calculDispotaille(instruction, no_libtaille, magicdispotaille);
							}
						}
						testTailleExiste = true;
					});
			}

			// No dispotaille row exists for this size, so before one can be created the size must
			// belong to the model's size grid. _DicCritGrille caches, per criterion-size key, the
			// size to use, whether original or corrected.
			if (!testTailleExiste)
			{
				/*
				 *  Vérification de la possibilité d'ajouter cette taille au dispotaille
				 */
				string key = string.Format("{0}-{1}", no_critmod, no_libtaille);
				if (!_Operation._EspaceOperation._DicCritGrille.ContainsKey(key))
				{
					string libelleTailleOrigine = "";
					bool noterreur = true; // Remettre une valeur par défaut à true si celui ci ne renvoi rien object null
					// The first column compares the model's grid with the size's grid. The label
					// is kept for the warnings below.
					context.SQLReader(string.Format("SELECT m.no_grille_taille = lt.no_grille_taille, lt.libelle FROM critmod LEFT JOIN modele as m USING(no_modele) LEFT JOIN libtaille as lt ON(lt.no_libtaille = {1}) WHERE no_critmod = {0}",
														SqlLiteral(no_critmod), SqlLiteral(no_libtaille)),
					delegate (SQLReaderResult data)
					{
						noterreur = data.DataReader.GetBoolean(0);
						libelleTailleOrigine = data.DataReader.GetString(1);
					});

					// First correction: take the size in the model's grid that has the same label
					// as the incoming size. A match is cached, so the next article with this pair
					// skips the search.
					if (!noterreur)
					{
						/*
						 *  Correspondance d'ancienne taille
						 */
						context.Logs.Warning("Insertion d'une taille incorrecte : {0}-{1} [{2}], Tentative de correction !!",
							no_critmod, no_libtaille, libelleTailleOrigine);
						context.SQLReader(string.Format("SELECT ltm.no_libtaille, ltm.libelle FROM critmod LEFT JOIN modele as m USING(no_modele) LEFT JOIN libtaille as ltm USING(no_grille_taille) WHERE no_critmod = {0} and ltm.libelle = (SELECT lt.libelle FROM libtaille as lt WHERE lt.no_libtaille = {1})",
														SqlLiteral(no_critmod), SqlLiteral(no_libtaille)),
						delegate (SQLReaderResult data)
						{
							context.Logs.Warning("Le programme a trouvé la même taille : {0}", data.DataReader.GetString(1));
							no_libtaille = data.DataReader.GetString(0);
							_Operation._EspaceOperation._DicCritGrille[key] = no_libtaille;
							noterreur = true;
						});

						// Second correction: take the free size of the model's grid closest in
						// ordre to the incoming one. Free means that no article of this criterion
						// uses it yet and that quarantaine is 0.
						if (!noterreur)
						{
							/*
							 * Recherche de la taille libre la plus proche dans la grille
							 */
							int? postailleIdeal = null;
							// Column 0 is the highest ordre at or below the target and column 1
							// its distance; column 2 is the lowest ordre at or above and column 3
							// its distance. The ELSE values keep non-matching rows out of max and
							// min. Example: target ordre 5 with free ordres 3 and 8 gives 3, 2, 8,
							// 3; inf 2 ≤ sup 3, so ordre 3 wins, and ties go to the lower size.
							context.SQLReader(
								"SELECT  \r\n" +
								$"max(case when ltm.ordre <= lt.ordre then ltm.ordre ELSE -1 END),\r\n" +
								$"min(case when ltm.ordre <= lt.ordre then lt.ordre - ltm.ordre END),\r\n" +
								$"min(case when ltm.ordre >= lt.ordre then ltm.ordre ELSE 9999999 END),\t\r\n" +
								$"min(case when ltm.ordre >= lt.ordre then ltm.ordre - lt.ordre ELSE 9999999 END)\r\n" +
								$"FROM critmod as c\r\n" +
								$"LEFT JOIN modele as m USING(no_modele) \r\n" +
								$"LEFT JOIN libtaille as ltm USING(no_grille_taille) \r\n" +
								$"LEFT JOIN libtaille as lt ON(lt.no_libtaille = {SqlLiteral(no_libtaille)}) \r\n" +
								$"LEFT JOIN article as a ON(ltm.no_libtaille = a.no_libtaille and c.no_critmod = a.no_critmod)\r\n" +
								$"WHERE c.no_critmod = {SqlLiteral(no_critmod)} and a.no_article is null and ltm.quarantaine = 0", delegate (SQLReaderResult data)
								{
									int? inf = null;
									int? sup = null;
									// plus petite
									if (!data.DataReader.IsDBNull(1) && data.DataReader.GetInt32(1) >= 0)
									{
										inf = data.DataReader.GetInt32(1);
									}
									// plus grande
									if (!data.DataReader.IsDBNull(3) && data.DataReader.GetInt32(3) < 99999)
									{
										sup = data.DataReader.GetInt32(3);
									}
									if (inf != null && sup != null)
									{
										if (inf <= sup)
										{
											postailleIdeal = data.DataReader.GetInt32(0);
										}
										else
										{
											postailleIdeal = data.DataReader.GetInt32(2);
										}
									}
									else if (inf != null)
									{
										postailleIdeal = data.DataReader.GetInt32(0);
									}
									else if (sup != null)
									{
										postailleIdeal = data.DataReader.GetInt32(2);
									}
								});
							// The chosen ordre is mapped back to a size of the same grid. If a row
							// is found it becomes no_libtaille and is cached for the pair.
							if (postailleIdeal != null)
							{
								context.SQLReader($"SELECT ltm.no_libtaille, ltm.libelle\r\n" +
									$"FROM critmod as c\r\n" +
								$"LEFT JOIN modele as m USING(no_modele) \r\n" +
								$"LEFT JOIN libtaille as ltm USING(no_grille_taille) \r\n" +
								$"WHERE c.no_critmod = {SqlLiteral(no_critmod)}  and ltm.ordre = {postailleIdeal}", delegate (SQLReaderResult data)
								{
									no_libtaille = data.DataReader.GetString(0);
									_Operation._EspaceOperation._DicCritGrille[key] = no_libtaille;
									noterreur = true;
									context.Logs.Warning("Le programme a déterminé que la taille [{0}] était la plus probable pour remplacer [{1}]", data.DataReader.GetString(1), libelleTailleOrigine);
								});
							}
							else
							{
								// No candidate, so the incoming size is kept and nothing is
								// cached. The next article with this pair repeats the whole
								// search.
								context.Logs.Warning("Il est impossible de trouver une taille valide, il y a donc une erreur de taille");
							}
						}
					}
					else
					{
						// The size fits the grid and is cached unchanged.
						_Operation._EspaceOperation._DicCritGrille.Add(key, no_libtaille);
					}
				}
				else
				{
					// Already checked in this operation, so the size chosen before, corrected or
					// not, is reused without querying.
					no_libtaille = _Operation._EspaceOperation._DicCritGrille[key];
				}

				// The settled size is written to the article and to pending children, as in the
				// lookup branches above.
				_Fields.Add(new Field("no_libtaille", no_libtaille));
				foreach (Instruction instruction in Instructions)
				{
					if (instruction.Table == "critcode")
					{
						((InstructionIU)instruction).Fields.Add(new Field("no_libtaille", no_libtaille));
					}
					if (instruction.Table == "dispotaille")
					{
						calculDispotaille(instruction, no_libtaille, magicdispotaille);
					}
				}
			}


			// On update, barcodes are ensured for this size: one CCB2 code, optionally one CB
			// gencod, and any scripted gencods.
			if (TypeInstruction == RepCommon.TypeInstruction.Update)
			{
				// On the first article of a criterion in this operation, this caches the
				// criterion's pm flag (later read by AddArticle) and the sizes that already carry
				// a CCB2 code. When gencods are generated, it also caches the sizes that carry a
				// CB code. Later articles of the criterion use these sets instead of querying.
				if (!_Operation._EspaceOperation._DicCritmod.ContainsKey(no_critmod))
				{
					_Operation._EspaceOperation._DicCritmod.Add(no_critmod, (bool)context.SQLReader(string.Format("SELECT pm FROM critmod WHERE no_critmod = {0}", SqlLiteral(no_critmod))));
					context.SQLReader(string.Format("SELECT DISTINCT cc.no_libtaille FROM critcode AS cc LEFT JOIN code AS c ON(cc.no_code = c.no_code) WHERE cc.no_critmod = {1} AND c.type = {0}", (int)RepCommon.TTypeDeCode.CCB2, SqlLiteral(no_critmod)), delegate (SQLReaderResult data)
					{
						string key = string.Format("{0}-{1}", no_critmod, data.DataReader.GetString(0));
						_Operation._EspaceOperation._DicCountTaille.Add(key);
					});
					if (Operation._Environment.UserParams.LocalComportement.GenerationGencod)
					{
						context.SQLReader(string.Format("SELECT DISTINCT cc.no_libtaille FROM critcode AS cc LEFT JOIN code AS c ON(cc.no_code = c.no_code) WHERE cc.no_critmod = {1} AND c.type = {0}", (int)RepCommon.TTypeDeCode.CB, SqlLiteral(no_critmod)), delegate (SQLReaderResult data)
						{
							string key = string.Format("{0}-{1}", no_critmod, data.DataReader.GetString(0));
							_Operation._EspaceOperation._DicCountTailleGencod.Add(key);
						});
					}
				}
				/*
				 *  Création de la réf barrée et du gencod
				 */
				string key1 = string.Format("{0}-{1}", no_critmod, no_libtaille);
				// This size has no CCB2 code yet. If there is no dispotaille field, a new
				// MagicField with a fresh magic number is created for its id, and the key is
				// marked so the code is queued once per operation.
				if (!_Operation._EspaceOperation._DicCountTaille.Contains(key1))
				{
					if (magicdispotaille == null)
					{
						magicdispotaille = new MagicField("no_dispotaille", "", MagicNumber.CreateRepMagic());
						_Fields.Add(magicdispotaille);
					}

					_Operation._EspaceOperation._DicCountTaille.Add(key1);
					InsInsertMagic disporeturn = null;
					// A dispotaille insert is queued only when no row was found above. It shares
					// the magicdispotaille object, so the critcode children receive the same id.
					if (!testTailleExiste)
					{
						disporeturn = new InsInsertMagic("dispotaille", new Fields() { new Field("no_critmod", no_critmod), new Field("no_libtaille", no_libtaille), magicdispotaille });
						disporeturn.NewIdReplicateur();
						Instructions.Add(disporeturn);
					}
					// An empty configured mask falls back to the built-in pattern. The mask is
					// handed to AutoCodeBarres, which CreateCritCode attaches to the code insert.
					string maskArticle = Operation._Environment.UserParams.LocalComportement.MaskArticle;
					if (maskArticle == "")
					{
						maskArticle = "00<id>______<key>";
					}
					this.Instructions.Add(CreateCritCode(no_critmod, no_libtaille, TTypeDeCode.CCB2, magicdispotaille, new AutoCodeBarres(maskArticle, TTypeDeCode.CCB2, TTypeDeCode.CB)));
				}
				// Same handling for the CB gencod, gated by GenerationGencod and tracked in its
				// own per-operation set.
				if (Operation._Environment.UserParams.LocalComportement.GenerationGencod && !_Operation._EspaceOperation._DicCountTailleGencod.Contains(key1))
				{
					_Operation._EspaceOperation._DicCountTailleGencod.Add(key1);
					string maskGencod = Operation._Environment.UserParams.LocalComportement.MaskGencod;
					if (maskGencod == "")
					{
						maskGencod = "20<id>______<key>";
					}
					this.Instructions.Add(CreateCritCode(no_critmod, no_libtaille, TTypeDeCode.CB, magicdispotaille, new AutoCodeBarres(maskGencod, TTypeDeCode.CB, TTypeDeCode.CCB2)));
				}

				// Scripted gencods: each ScriptGencod with a non-empty mask may add one more CB
				// code for the size, and this is checked once per criterion-size pair in the
				// operation.
				if (Operation._Environment.UserParams.LocalComportement.GenerationScriptGencod && !_Operation._EspaceOperation._DicCountTailleScriptGencod.Contains(key1))
				{
					_Operation._EspaceOperation._DicCountTailleScriptGencod.Add(key1);
					foreach (ScriptGencod scriptGencod in Operation._Environment.UserParams.LocalComportement.GenerationScriptGencodParams.ScriptGencods)
					{
						if (scriptGencod.MaskGencod == "")
						{
							continue;
						}
						// Filtre is a SQL format string, with {0} the criterion and {1} the size,
						// read as a boolean. With FiltreALaTaille it runs for every size.
						// Otherwise it runs once and that first result, cached by filter text,
						// decides for all later sizes. Only the first result per filter text is
						// ever stored.
						if (scriptGencod.Filtre != "")
						{
							if (scriptGencod.FiltreALaTaille || !_Operation._EspaceOperation._DicCountTailleScriptGencodTaille.ContainsKey(scriptGencod.Filtre))
							{
								bool filtreValide = (bool)context.SQLReader(string.Format(scriptGencod.Filtre, no_critmod, no_libtaille));
								if (!_Operation._EspaceOperation._DicCountTailleScriptGencodTaille.ContainsKey(scriptGencod.Filtre))
								{
									_Operation._EspaceOperation._DicCountTailleScriptGencodTaille.Add(scriptGencod.Filtre, filtreValide);
								}
								if (!filtreValide)
								{
									continue;
								}
							}
							if (!scriptGencod.FiltreALaTaille && !_Operation._EspaceOperation._DicCountTailleScriptGencodTaille[scriptGencod.Filtre])
							{
								continue;
							}
						}
						// Turns the mask into a LIKE pattern, where <key> becomes one wildcard
						// character and <id> four. Example: mask "ab<id>x<key>" becomes
						// "ab____x_".
						string likeGencod = scriptGencod.MaskGencod.ToLower().Replace("<key>", "_").Replace("<id>", "____");
						// True only when exactly one code of the queried type for this criterion
						// and size matches the pattern. Otherwise a new code built from the mask
						// is queued.
						string queryGencod = string.Format("SELECT count(*) = 1 FROM code AS c LEFT JOIN critcode AS cc ON(cc.no_code = c.no_code) WHERE cc.no_critmod = {0} AND cc.no_libtaille = {1} AND c.type = 1 AND trim(both ' ' from code) like '{2}'", SqlLiteral(no_critmod), SqlLiteral(no_libtaille), likeGencod);
						if (!(bool)context.SQLReader(queryGencod))
						{
							this.Instructions.Add(CreateCritCode(no_critmod, no_libtaille, TTypeDeCode.CB, magicdispotaille, new AutoCodeBarres(scriptGencod.MaskGencod, TTypeDeCode.CB, TTypeDeCode.CCB2)));
						}
					}
				}
			}


			// Carries the article's internal number back through NoReturns once it is settled
			// below.
			NoReturn tempNoReturn = new NoReturn(this, _Table);
			string key2 = string.Format("{0}-{1}", no_magasin, no_critmod);
			// Existing articles are read once per store-criterion pair, filling _DicExistArt with
			// one entry per size. Example: store M1, criterion C7 and size T3 give key M1-C7-T3,
			// mapped to that article's number.
			if (!Operation._EspaceOperation._DicLectureArt.Contains(key2))
			{
				Operation._EspaceOperation._DicLectureArt.Add(key2);
				context.SQLReader(string.Format("SELECT DISTINCT a.no_libtaille, a.no_article FROM article AS a WHERE a.no_magasin = {0} AND a.no_critmod = {1}", SqlLiteral(no_magasin), SqlLiteral(no_critmod)), delegate (SQLReaderResult data)
				{
					string key = string.Format("{0}-{1}-{2}", no_magasin, no_critmod, data.DataReader.GetString(0));
					_Operation._EspaceOperation._DicExistArt.Add(key, data.DataReader.GetString(1));
				});
			}
			string key3 = string.Format("{0}-{1}-{2}", no_magasin, no_critmod, no_libtaille);
			if (!_Operation._EspaceOperation._DicExistArt.ContainsKey(key3)) // Il faut insérer un article
			{
				// On insert the incoming internal number is kept. On update it is written as the
				// internal field and forced, and prices are filled by AddArticle.
				if (TypeInstruction == RepCommon.TypeInstruction.Insert)
				{
					tempNoReturn.No_Interne = Convert.ToInt64(_Fields.ValeurChamp(_ChampInterne));
				}
				else
				{
					tempNoReturn.No_Interne = tempNoReturn.No_Interne = Convert.ToInt64(_Fields.ValeurChamp(_ChampInterne));
					_Fields.Add(new Field(ChampInterne(), tempNoReturn.No_Interne));
					_ForceNoInterne(tempNoReturn.No_Interne.ToString());
					AddArticle(context, no_critmod, no_magasin, no_libtaille);
				}
				// Children are written before the article, so each dispotaille child's id can be
				// copied into the article's fields. On a TLR daemon, a deferred update of that
				// dispotaille row's size is also queued.
				if (Instructions.Count != 0)
				{
					foreach (Instruction clInstruction in Instructions)
					{
						clInstruction._WriteSql(Operation, Version, NoReturns);
						if (clInstruction.Table == "dispotaille")
						{
							_Fields.Add(new Field("no_dispotaille", ((InstructionIU)clInstruction).Fields.ValeurChamp("no_dispotaille")));
							if (_Operation._Environment.Daemon.IsTLR)
							{
								InsUpdateMagic tlrInstruction = null;
								tlrInstruction = new InsUpdateMagic(
									"dispotaille",
									new Field[] {
																new Field("no_libtaille", no_libtaille)
									},
									((InstructionIU)clInstruction).Fields.ValeurChamp("no_dispotaille"));
								tlrInstruction.NewIdReplicateur();
								AddDifferer(TagOperation.UpDate, tlrInstruction);
							}
						}


					}
				}
				GetUpdateMagicField(Operation, false, null, true);
				_Execute();
				// Recording the new article lets a later instruction for the same store, criterion
				// and size match it instead of inserting again.
				_Operation._EspaceOperation._DicExistArt.Add(key3, tempNoReturn.No_Interne.ToString());
				if (TypeInstruction == RepCommon.TypeInstruction.Update)
				{
					// On update, a deferred InsAddSolde for the criterion is queued.
					AddDifferer(TagOperation.Solde, new InsAddSolde(no_critmod).NewIdReplicateur(), no_critmod, true, 30);
				}
				// Duplication is added to the operation's instruction list, not as a child. It is
				// queued only when a generation setting is on and GenerationArticle is true.
				if ((Operation._Environment.UserParams.LocalComportement.GenerationAllArticle || Operation._Environment.UserParams.LocalComportement.GenerationAllPrix || Operation._Environment.UserParams.LocalComportement.GenerationAllTaille)
						&& _GenerationArticle)
				{
					Operation.Instructions.Add(new DupliqueArticle(no_critmod).NewIdReplicateur());
				}
			}
			else
			{
				// The article already exists: children are still written, but no article row is
				// executed.
				if (Instructions.Count != 0)
				{
					foreach (Instruction clInstruction in Instructions)
					{
						clInstruction._WriteSql(Operation, Version, NoReturns);
						if (_Operation._Environment.Daemon.IsTLR)
						{
							if (clInstruction.Table == "dispotaille")
							{
								InsUpdateMagic tlrInstruction = null;
								tlrInstruction = new InsUpdateMagic(
									"dispotaille",
									new Field[] {
														new Field("no_libtaille", no_libtaille)
									},
									((InstructionIU)clInstruction).Fields.ValeurChamp("no_dispotaille"));
								tlrInstruction.NewIdReplicateur();
								AddDifferer(TagOperation.UpDate, tlrInstruction);
							}
						}
					}
				}
				// On insert, an incoming internal number that differs from the existing article's
				// is passed to _GestionMappage with the existing one. The existing number then
				// replaces it in the fields and in the NoReturn.
				if (TypeInstruction == RepCommon.TypeInstruction.Insert)
				{
					string idinterne = _Fields.ValeurChamp(_ChampInterne);
					if (_Operation._EspaceOperation._DicExistArt[key3] != idinterne)
					{
						_GestionMappage(idinterne, _Operation._EspaceOperation._DicExistArt[key3]);
						_Fields.Add(new Field(ChampInterne(), _Operation._EspaceOperation._DicExistArt[key3]));
						tempNoReturn.No_Interne = Convert.ToInt64(_Operation._EspaceOperation._DicExistArt[key3]);
						_ForceNoInterne(_Operation._EspaceOperation._DicExistArt[key3]);
					}
				}
				else
				{
					// On update the internal field takes the existing number. If it is a
					// MagicField, its magic id is registered with that number or updated to it.
					Field f = _Fields.ReturnObject(ChampInterne());
					if (f != null)
					{
						f.Value = _Operation._EspaceOperation._DicExistArt[key3];
						MagicField m = f as MagicField;
						if (m != null)
						{
							if (!Operation._EspaceOperation._DicMagic.ContainsKey(m.MagicID))
							{
								Operation._EspaceOperation.AddMagic(new NoReturns.IDRetour(m.MagicID, _Operation._EspaceOperation._DicExistArt[key3], true));
							}
							else
							{
								Operation._EspaceOperation._DicMagic[m.MagicID].Valeur = _Operation._EspaceOperation._DicExistArt[key3];
							}
						}
					}
					else
					{
						_Fields.Add(new Field(ChampInterne(), _Operation._EspaceOperation._DicExistArt[key3]));
					}

					tempNoReturn.No_Interne = Convert.ToInt64(_Operation._EspaceOperation._DicExistArt[key3]);
					_ForceNoInterne(_Operation._EspaceOperation._DicExistArt[key3]);

				}
			}
			// The instruction is left marked Insert whatever it started as.
			TypeInstruction = TypeInstruction.Insert;
			NoReturns.Add(tempNoReturn);
		}

		/// <summary>
		/// Sets the settled size on a pending dispotaille child when it differs. On a TLR daemon it
		/// also defers an update of that dispotaille row, identified by magicdispotaille's value,
		/// with ForceUpdateMaster off.
		/// </summary>
		private void calculDispotaille(Instruction instruction, string no_libtaille, Field magicdispotaille)
		{
			if (((InstructionIU)instruction).Fields.ValeurChamp("no_libtaille") != no_libtaille)
			{
				((InstructionIU)instruction).Fields.Add(new Field("no_libtaille", no_libtaille));
				if (_Operation._Environment.Daemon.IsTLR)
				{
					InsUpdateMagic tlrInstruction = new InsUpdateMagic(
						"dispotaille",
						new Field[]
						{
											new Field("no_libtaille", no_libtaille)
						},
						magicdispotaille.Value)
					{
						ForceUpdateMaster = false
					};

					tlrInstruction.NewIdReplicateur();
					AddDifferer(TagOperation.UpDate, tlrInstruction);
				}
			}
		}

		/// <summary>
		/// Builds the two instructions for one barcode. The first is an insert into code with a
		/// fresh magic no_code, an empty code value and the given AutoCalCul attached; the second
		/// is a critcode link. The same magicCode and magicdispotaille objects appear in both field
		/// lists, so the link carries the ids assigned to the code and dispotaille rows. The code
		/// insert is listed first.
		/// </summary>
		public static Instructions CreateCritCode(string no_critmod, string no_libtaille, RepCommon.TTypeDeCode TypeDeCode, Field magicdispotaille, AutoCalCul AutoCalCul)
		{
			Instructions instructions = new Instructions();
			MagicField magicCode = new MagicField("no_code", "", MagicNumber.CreateRepMagic());
			Fields fieldsCodes = new Fields
			{
				new Field("code", ""),
				magicCode,
				new Field("type", (int)TypeDeCode)
			};
			InsInsertMagic insertCodes = new InsInsertMagic("code", fieldsCodes)
			{
				ForceUpdateMaster = false
			};
			insertCodes.NewIdReplicateur();
			insertCodes.AutoCalCuls.AddRange(new[] { AutoCalCul });
			instructions.Add(insertCodes);
			Fields fieldsInsert = new Fields
				{
					new Field("no_critmod", no_critmod),
					new Field("no_libtaille", no_libtaille),
					magicCode,
					magicdispotaille
				};
			InstInsertLienMagic instructionCritCode = new InstInsertLienMagic("critcode", fieldsInsert, false)
			{
				ForceUpdateMaster = false
			};
			instructionCritCode.NewIdReplicateur();
			instructions.Add(instructionCritCode);
			return instructions;

		}

		/// <summary>
		/// Same pair of instructions, but with the given code value and no AutoCalCul.
		/// </summary>
		public static Instructions CreateCritCode(string no_critmod, string no_libtaille, RepCommon.TTypeDeCode TypeDeCode, Field magicdispotaille, string code)
		{
			Instructions instructions = new Instructions();
			MagicField magicCode = new MagicField("no_code", "", MagicNumber.CreateRepMagic());
			Fields fieldsCodes = new Fields
			{
				new Field("code", code),
				magicCode,
				new Field("type", (int)TypeDeCode)
			};
			InsInsertMagic insertCodes = new InsInsertMagic("code", fieldsCodes)
			{
				ForceUpdateMaster = false
			};
			insertCodes.NewIdReplicateur();
			instructions.Add(insertCodes);
			Fields fieldsInsert = new Fields
				{
					new Field("no_critmod", no_critmod),
					new Field("no_libtaille", no_libtaille),
					magicCode,
					magicdispotaille
				};
			InstInsertLienMagic instructionCritCode = new InstInsertLienMagic("critcode", fieldsInsert, false)
			{
				ForceUpdateMaster = false
			};
			instructionCritCode.NewIdReplicateur();
			instructions.Add(instructionCritCode);
			return instructions;

		}

		/// <summary>
		/// Fills the price fields of a new article. The criterion's pm flag decides whether prices
		/// are guessed per size (key criterion-store-size, e.g. C7-M1-T3) or per criterion and
		/// store (C7-M1). Each guess is cached for the operation, and explicit numeric values
		/// already in the fields win through GetPrix.
		/// </summary>
		protected virtual void AddArticle(ContexteMetier context, String No_CritMod, String No_Magasin, String No_LibTaille)
		{
			if (!_Operation._EspaceOperation._DicCritmod.ContainsKey(No_CritMod))
			{ context.SQLReader(string.Format("SELECT pm FROM critmod WHERE no_critmod = {0}", SqlLiteral(No_CritMod)), delegate (SQLReaderResult data) { _Operation._EspaceOperation._DicCritmod.Add(No_CritMod, data.DataReader.GetBoolean(0)); }); }
			Boolean prixMultiple = _Operation._EspaceOperation._DicCritmod[No_CritMod];
			if (!_Operation._EspaceOperation._DicMonnaiesMagasin.ContainsKey(No_Magasin)) { _Operation._EspaceOperation._DicMonnaiesMagasin.Add(No_Magasin, context.SQLReader(string.Format("SELECT no_monnaies FROM magasin WHERE no_magasin = {0}", SqlLiteral(No_Magasin))).ToString()); }
			string NoMonnaieR = _Operation._EspaceOperation._DicMonnaiesMagasin[No_Magasin];
			// recherche d'un prix dans les tables article, detmvt et detcde
			String keyGuessPrice = "";
			if (!prixMultiple) { keyGuessPrice = string.Format("{0}-{1}", No_CritMod, No_Magasin); } else { keyGuessPrice = string.Format("{0}-{1}-{2}", No_CritMod, No_Magasin, No_LibTaille); }
			GuessPrice guessPrice = null;
			if (!_Operation._EspaceOperation._DicGuessPrices.ContainsKey(keyGuessPrice))
			{
				guessPrice = new GuessPrice();
				guessPrice.FindPrice(context, prixMultiple, No_CritMod, No_Magasin, No_LibTaille, NoMonnaieR, _Operation._Environment.UserParams.LocalComportement.MonnaieDefaut, _Operation._Environment.UserParams.LocalComportement.TailleDecimal);
				_Operation._EspaceOperation._DicGuessPrices.Add(keyGuessPrice, guessPrice);
			}
			else
			{
				guessPrice = _Operation._EspaceOperation._DicGuessPrices[keyGuessPrice];
			}

			// pa_hc is settled first because pa and pamp fall back to it when their own value is
			// zero.
			guessPrice.PCF = GetPrix("pa_hc", guessPrice.PCF, ref guessPrice.PCF);

			Fields.Add(new Field("pa_hc", guessPrice.PCF));

			// With CreationPrixCatalogue, pa and pamp both take the settled pa_hc, and any value
			// sent for them is ignored.
			if (_Operation._Environment.UserParams.LocalComportement.CreationPrixCatalogue)
			{
				Fields.Add(new Field("pa", guessPrice.PCF));
				Fields.Add(new Field("pamp", guessPrice.PCF));
			}
			else
			{
				Fields.Add(new Field("pa", GetPrix("pa", guessPrice.PA, ref guessPrice.PA, guessPrice.PCF)));
				Fields.Add(new Field("pamp", GetPrix("pamp", guessPrice.Pamp, ref guessPrice.Pamp, guessPrice.PCF)));
			}
			Fields.Add(new Field("pva", GetPrix("pva", guessPrice.PVA, ref guessPrice.PVA)));
			Fields.Add(new Field("pvaht", GetPrix("pvaht", guessPrice.PVAHT, ref guessPrice.PVAHT)));
			Fields.Add(new Field("pvb", GetPrix("pvb", guessPrice.PVB, ref guessPrice.PVB)));
			Fields.Add(new Field("pvc", GetPrix("pvc", guessPrice.PVC, ref guessPrice.PVC)));
			Fields.Add(new Field("pvd", GetPrix("pvd", guessPrice.PVD, ref guessPrice.PVD)));
			Fields.Add(new Field("pve", GetPrix("pve", guessPrice.PVE, ref guessPrice.PVE)));
			Fields.Add(new Field("pvf", GetPrix("pvf", guessPrice.PVF, ref guessPrice.PVF)));

		}

		/// <summary>
		/// Returns the field's numeric value when present, otherwise Default, and a zero result
		/// falls back to Default2. The result is also written through prix, so a cached GuessPrice
		/// keeps the last article's values. Example: pa "12.5" gives 12.5; pa absent with a guessed
		/// PA of 0 and a PCF of 8 gives 8.
		/// </summary>
		private decimal GetPrix(string Champ, decimal Default, ref decimal prix, decimal Default2 = 0)
		{
			Field f = Fields.ReturnObject(Champ);
			prix = Default;
			if (f != null && f.Champ != "" && TemplateObjet.API.FormatString.IsNumeric(f.Value))
			{
				prix = RepCommon.StringSQL.SQLToDecimal(f.Value);
			}
			if (prix == 0m)
			{
				prix = Default2;
			}
			return prix;
		}

		/// <summary>
		/// Quotes a value as a PostgreSQL escape string literal, doubling backslashes and single
		/// quotes. Example: O'K\ becomes E'O''K\\'.
		/// </summary>
		private static string SqlLiteral(object value)
		{
			string text = Convert.ToString(value) ?? "";
			return "E'" + text.Replace("\\", "\\\\").Replace("'", "''") + "'";
		}

		/// <summary>
		/// Holds prices guessed for a new article. FindPrice fills the _temp_ fields from each
		/// query and copies them to the public fields only when pa_hc is non-zero; if every attempt
		/// fails, the public fields are zeroed.
		/// </summary>
		public class GuessPrice
		{
			public decimal PA, PCF, PVA, PVAHT, PVB, PVC, PVD, PVE, PVF, Pamp;
			decimal _temp_PA, _temp_PCF, _temp_Pamp, _temp_PVA, _temp_PVAHT, _temp_PVB, _temp_PVC, _temp_PVD, _temp_PVE, _temp_PVF;


			/// <summary>
			/// Tries the queries in order and stops at the first whose pa_hc is non-zero, returning
			/// true. With prixMultiple every query is limited to the same size. Article stock is
			/// searched first, then detmvt and detcde lines.
			/// </summary>
			public bool FindPrice(ContexteMetier ContexteMetier, bool prixMultiple, string noCritmod, string noMagasin, string noLibTaille, string noMonnaieR, string noMonnaieDefaut, int Round)
			{
				StringBuilder queryGetPrice = null;
				if (prixMultiple)
				{
					/*
					 *  Tentative 1 : Recherche dans le stock d'un article ayant la même taille des magasins
					 *  et de la même monnaie des facilité ou la spécialisée dépend du magasin
					 */
					queryGetPrice = new StringBuilder();
					queryGetPrice.Append("SELECT a.pa AS a_pa, a.pa_hc AS a_pa_hc, a.pamp AS a_pamp, a.pva AS p_pva, a.pvb AS p_pvb, a.pvc AS p_pvc, a.pvd AS p_pvd, a.pve AS p_pve, a.pvf AS p_pvf, a.pvaht as p_pvaht ");
					queryGetPrice.Append("FROM article AS a ");
					queryGetPrice.Append("LEFT JOIN magasin AS m ON (a.no_magasin = m.no_magasin) ");
					// Store ranking: first the store named by the target store's code_depot, then
					// stores sharing its no_double_monnaie, then the rest. Only the top row is
					// read.
					queryGetPrice.AppendFormat("WHERE a.no_libtaille = {0} AND a.no_critmod = {1} AND m.no_monnaies = {2} AND a.pva <> 0 ORDER BY CASE WHEN m.no_magasin = (SELECT code_depot FROM magasin WHERE no_magasin = {3}) THEN 0 ELSE CASE WHEN (SELECT no_double_monnaie FROM magasin WHERE no_magasin = {3}) = m.no_double_monnaie THEN 1 ELSE 2 END END LIMIT 1 ",
															SqlLiteral(noLibTaille), SqlLiteral(noCritmod), SqlLiteral(noMonnaieR), SqlLiteral(noMagasin));
					lecture(ContexteMetier, queryGetPrice);
					if (_temp_PCF != 0m)
					{
						AffectBonPrix();
						// monnaie locale du magasin de l'article précédent
						return true;
					}

					/*
					 * Tentative 2 : Recherche dans la table détail des bons de livraison/commandes ayant
					 * la même taille, la même monnaie des facilité ou la spécialisée dépend du magasin
					 */
					queryGetPrice = new StringBuilder();
					// date_ent is selected in both halves because ORDER BY after a UNION can only
					// use output columns, and it puts the most recent line first. pamp reuses pa2,
					// and pvb to pvf are 0.
					queryGetPrice.Append("(SELECT d.pa2 AS a_pa, d.pa_hc2 AS a_pa_hc, d.pa2 AS a_pamp, COALESCE(d.pv2, 0) AS p_pva, 0 AS p_pvb, 0 AS p_pvc, 0 AS p_pvd, 0 AS p_pve, 0 AS p_pvf, COALESCE(d.pvht2, 0) as p_pvaht, date_ent ");
					queryGetPrice.Append("FROM detmvt AS d ");
					queryGetPrice.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
					queryGetPrice.Append("LEFT JOIN ligmvt AS l ON(l.no_ligmvt = d.no_ligmvt) ");
					queryGetPrice.Append("LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) ");
					queryGetPrice.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
					queryGetPrice.AppendFormat("WHERE l.no_critmod = {0} AND (e.no_double_monnaie = {1} OR m.no_double_monnaie = {1}) AND a.no_libtaille = {2} AND d.pv2 <> 0", SqlLiteral(noCritmod), SqlLiteral(noMonnaieR), SqlLiteral(noLibTaille));
					queryGetPrice.Append(" UNION ");
					queryGetPrice.Append("SELECT d.pa2 AS a_pa, d.pa_hc2 AS a_pa_hc, d.pa2 AS a_pamp, COALESCE(d.pv2, 0) AS p_pva, 0 AS p_pvb, 0 AS p_pvc, 0 AS p_pvd, 0 AS p_pve, 0 AS p_pvf, COALESCE(d.pvht2, 0) as p_pvaht, date_ent ");
					queryGetPrice.Append("FROM detcde AS d ");
					queryGetPrice.Append("LEFT JOIN article AS a ON(a.no_article = d.no_article) ");
					queryGetPrice.Append("LEFT JOIN ligcde AS l ON(l.no_ligcde = d.no_ligcde) ");
					queryGetPrice.Append("LEFT JOIN entcde AS e ON(l.no_entcde = e.no_entcde) ");
					queryGetPrice.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
					queryGetPrice.AppendFormat("WHERE l.no_critmod = {0} AND (e.no_double_monnaie = {1} OR m.no_double_monnaie = {1}) AND a.no_libtaille = {2} AND d.pv2 <> 0) ORDER BY date_ent desc LIMIT 1", SqlLiteral(noCritmod), SqlLiteral(noMonnaieR), SqlLiteral(noLibTaille));
					lecture(ContexteMetier, queryGetPrice);
					if (_temp_PCF != 0m)
					{
						AffectBonPrix();
						return true;
					}
					Clear();
					return false;
				}
				else
				{
					/*
					 *  Tentative 1 : Recherche dans le stock d'un article ayant le même magasin que celui à créer
					 */
					queryGetPrice = new StringBuilder();
					queryGetPrice.Append("SELECT a.pa AS a_pa, a.pa_hc AS a_pa_hc, a.pamp AS a_pamp, a.pva AS p_pva, a.pvb AS p_pvb, a.pvc AS p_pvc, a.pvd AS p_pvd, a.pve AS p_pve, a.pvf AS p_pvf, a.pvaht as p_pvaht ");
					queryGetPrice.Append("FROM article AS a ");
					// Without prixMultiple, the first try is any priced article of the criterion
					// in the target store itself.
					queryGetPrice.AppendFormat("WHERE a.no_magasin = {0} AND a.no_critmod = {1} AND a.pva <> 0 LIMIT 1", SqlLiteral(noMagasin), SqlLiteral(noCritmod));
					lecture(ContexteMetier, queryGetPrice);
					if (_temp_PCF != 0m)
					{
						AffectBonPrix();
						// monnaie locale du magasin de l'article précédent
						return true;
					}
					/*
					 *  Tentative 2 : Recherche dans le stock d'un article des magasins
					 *  de la même monnaie des facilité ou la spécialisée dépend du magasin
					 */
					queryGetPrice = new StringBuilder();
					queryGetPrice.Append("SELECT a.pa AS a_pa, a.pa_hc AS a_pa_hc, a.pamp AS a_pamp, a.pva AS p_pva, a.pvb AS p_pvb, a.pvc AS p_pvc, a.pvd AS p_pvd, a.pve AS p_pve, a.pvf AS p_pvf, a.pvaht as p_pvaht ");
					queryGetPrice.Append("FROM article AS a ");
					queryGetPrice.Append("LEFT JOIN magasin AS m ON (a.no_magasin = m.no_magasin) ");
					queryGetPrice.AppendFormat("WHERE a.no_critmod = {0} AND m.no_monnaies = {1} AND a.pva <> 0 ORDER BY CASE WHEN m.no_magasin = (SELECT code_depot FROM magasin WHERE no_magasin = {2}) THEN 0 ELSE CASE WHEN (SELECT no_double_monnaie FROM magasin WHERE no_magasin = {2}) = m.no_double_monnaie THEN 1 ELSE 2 END END LIMIT 1",
															SqlLiteral(noCritmod), SqlLiteral(noMonnaieR), SqlLiteral(noMagasin));
					lecture(ContexteMetier, queryGetPrice);
					if (_temp_PCF != 0m)
					{
						AffectBonPrix();
						// monnaie locale du magasin de l'article précédent
						return true;
					}

					/*
					 * Tentative 3 : Recherche dans la table détail des bons de livraison/commandes ayant
					 * la même monnaie des facilité ou la spécialisée dépend du magasin
					 */
					queryGetPrice = new StringBuilder();
					queryGetPrice.Append("(SELECT d.pa2 AS a_pa, d.pa_hc2 AS a_pa_hc, d.pa2 AS a_pamp, COALESCE(d.pv2, 0) AS p_pva, 0 AS p_pvb, 0 AS p_pvc, 0 AS p_pvd, 0 AS p_pve, 0 AS p_pvf, COALESCE(d.pvht2, 0) as p_pvaht, date_ent ");
					queryGetPrice.Append("FROM detmvt AS d ");
					queryGetPrice.Append("LEFT JOIN ligmvt AS l ON(l.no_ligmvt = d.no_ligmvt) ");
					queryGetPrice.Append("LEFT JOIN entmvt AS e ON(l.no_entmvt = e.no_entmvt) ");
					queryGetPrice.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
					// Unlike the per-size search, these lines must also have pv2 different from
					// pv.
					queryGetPrice.AppendFormat("WHERE l.no_critmod = {0} AND (e.no_double_monnaie = {1} or m.no_double_monnaie = {1}) AND d.pv2 <> 0 AND d.pv2 <> d.pv", SqlLiteral(noCritmod), SqlLiteral(noMonnaieR));
					queryGetPrice.Append(" UNION ");
					queryGetPrice.Append("SELECT d.pa2 AS a_pa, d.pa_hc2 AS a_pa_hc, d.pa2 AS a_pamp, COALESCE(d.pv2, 0) AS p_pva, 0 AS p_pvb, 0 AS p_pvc, 0 AS p_pvd, 0 AS p_pve, 0 AS p_pvf, COALESCE(d.pvht2, 0) as p_pvaht, date_ent ");
					queryGetPrice.Append("FROM detcde AS d ");
					queryGetPrice.Append("LEFT JOIN ligcde AS l ON(l.no_ligcde = d.no_ligcde) ");
					queryGetPrice.Append("LEFT JOIN entcde AS e ON(l.no_entcde = e.no_entcde) ");
					queryGetPrice.Append("LEFT JOIN magasin AS m ON(m.no_magasin = e.no_magasin) ");
					queryGetPrice.AppendFormat("WHERE l.no_critmod = {0} AND (e.no_double_monnaie = {1} or m.no_double_monnaie = {1}) AND d.pv2 <> 0 AND d.pv2 <> d.pv) ORDER BY date_ent desc LIMIT 1", SqlLiteral(noCritmod), SqlLiteral(noMonnaieR));
					lecture(ContexteMetier, queryGetPrice);
					if (_temp_PCF != 0m)
					{
						AffectBonPrix();
						return true;
					}
					Clear();
					return false;
				}

			}

			/// <summary>
			/// Reads the current row into the _temp_ fields by column position: 0 pa, 1 pa_hc, 2
			/// pamp, 3 pva, 4 to 8 pvb to pvf, 9 pvaht. Only pvaht tolerates NULL, which becomes 0.
			/// A query that returns no row leaves the previous values in place.
			/// </summary>
			private void lecture(ContexteMetier ContexteMetier, StringBuilder queryGetPrice)
			{
				ContexteMetier.SQLReader(queryGetPrice.ToString(), delegate (SQLReaderResult data)
				{
					_temp_PA = data.DataReader.GetDecimal(0);
					_temp_PCF = data.DataReader.GetDecimal(1);
					_temp_Pamp = data.DataReader.GetDecimal(2);
					_temp_PVA = data.DataReader.GetDecimal(3);
					_temp_PVB = data.DataReader.GetDecimal(4);
					_temp_PVC = data.DataReader.GetDecimal(5);
					_temp_PVD = data.DataReader.GetDecimal(6);
					_temp_PVE = data.DataReader.GetDecimal(7);
					_temp_PVF = data.DataReader.GetDecimal(8);

					if (!data.DataReader.IsDBNull(9))
					{
						_temp_PVAHT = data.DataReader.GetDecimal(9);
					}
					else
					{ _temp_PVAHT = 0; }
				});
			}

			/// <summary>
			/// Publishes the values of the last successful read.
			/// </summary>
			private void AffectBonPrix()
			{
				PA = _temp_PA;
				PCF = _temp_PCF;
				PVA = _temp_PVA;
				PVAHT = _temp_PVAHT;
				PVB = _temp_PVB;
				PVC = _temp_PVC;
				PVD = _temp_PVD;
				PVE = _temp_PVE;
				PVF = _temp_PVF;
				Pamp = _temp_Pamp;
			}

			/// <summary>
			/// Zeroes the public prices only; the _temp_ fields keep their last values.
			/// </summary>
			private void Clear()
			{
				PA = 0;
				PCF = 0;
				PVA = 0;
				PVAHT = 0;
				PVB = 0;
				PVC = 0;
				PVD = 0;
				PVE = 0;
				PVF = 0;
				Pamp = 0;
			}
		}
		#endregion
	}
}
