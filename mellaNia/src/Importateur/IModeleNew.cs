/*
 * Matches one imported model record against the database, then either adds it as a new pending
 * tmpmodele row or updates the most recent matching one. It first looks the sizes' barcodes up in
 * the code table. Failing that, it matches on the model code with optional brand, category,
 * classification and level filters. It stops with a message when a match is ambiguous or, in
 * showroom-only mode, missing. A second stage looks for a non-quarantined staging row by
 * criterion, by barcode inside its JSON, or by code fields in that JSON; it merges into the row it
 * finds, reloads reference data, and writes through the replicator. The import options in
 * _InfoImportation decide most filters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using LoadResources;
using logger;
using RepClient;
using RepCommon;
using RepCommon.Constantes;
using RepGestionBase;
using RepGestionSQL;
using RepStructureModele = mellaNia.Importateur.IModeleNew.StructureModele;
using RepStructureTaille = mellaNia.Importateur.IModeleNew.structureTaille;
using RepGroupRef = mellaNia.Importateur.IModeleNew.GroupRef;
using RepStuctureGrille = mellaNia.Importateur.IModeleNew.StuctureGrille;
using mellaNia.Common;

namespace mellaNia.Importateur
{
    public partial class IModeleNew : Utilitaire.Extracteur, IModeleRef
    {
        /// <summary>
        /// Verifie si la structure existe déjà, si c'est le cas mais qu'il n'y a pas le bon gencod la fonction le rajoute
        /// </summary>
        /// <param name="contextemetier"></param>
        /// <param name="stModele"></param>
        /// <param name="Force"></param>
        public void RechercheExistant(ContexteMetier contextemetier, RepStructureModele stModele, bool Force = false)
        {
            // Identifier of the staging row found in the second stage; it stays null when nothing
            // matches, and that decides between insert and update at the end.
            long? noTmpModele = null;
            // Distinct barcodes of all sizes, main and secondary together; two sizes sharing a
            // barcode give one entry because IndexOf is checked before adding.
            var dirgencod = new List<string>();
            foreach (var item in stModele._Tailles.Values)
            {
                if (item.Gencod != "" && dirgencod.IndexOf(item.Gencod) < 0)
                {
                    dirgencod.Add(item.Gencod);
                }
                if (item.GencodBis != "" && dirgencod.IndexOf(item.GencodBis) < 0)
                {
                    dirgencod.Add(item.GencodBis);
                }
            }

            List<long> LstCritModePoisson = null;
            // When the model search option is off, the criterion is looked up through the
            // barcodes; otherwise the list stays empty and the code-based search below runs.
            if (_InfoImportation[OptionImportion.RechercheModele].TBool == TBool.False)
            {// Recherche par Poisson
                // The code type defaults to model code; CodeRensaren takes precedence over
                // CodeBizarre when both are true.
                TTypeDeCode TY = TTypeDeCode.Code_Modele;
                if (_InfoImportation[OptionImportion.CodeRensaren].TBool == TBool.True)
                {
                    TY = TTypeDeCode.Gencod;
                }
                else if (_InfoImportation[OptionImportion.CodeBizarre].TBool == TBool.True)
                {
                    TY = TTypeDeCode.Code_Barre;
                }


                // Distinct criterion numbers whose codes of the chosen type are among the
                // collected barcodes, so several barcodes pointing to one criterion give a single
                // row.
                LstCritModePoisson = contextemetier.SqlList<long>(string.Format("SELECT DISTINCT cc.no_critmod FROM code AS co LEFT JOIN critcode AS cc ON(cc.no_code = co.no_code) LEFT JOIN critmod AS c ON(c.no_critmod = cc.no_critmod) LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) WHERE co.code IN({0}) AND co.type = '{1}'", RepCommon.StringSQL.GenerationINCote(dirgencod), (int)TY));
            }
            else
            {
                LstCritModePoisson = new List<long>();
            }

            var PasBesoinDeMaj = false;
            // Read once here because an active stock alert prevents the early return after the
            // barcode check further down.
            var StockAlert = _InfoImportation[ChampDImportation.StockAlert];
            
            // Exactly one criterion: the change check runs directly and the code-based model
            // search is skipped.
            if (LstCritModePoisson.Count == 1)
            {
                PasBesoinDeMaj = _ControleModification(contextemetier, LstCritModePoisson[0], stModele);
            }
            else if (LstCritModePoisson.Count > 1)
            {
                // Barcodes spread over several criteria are ambiguous, so the record is reported
                // and nothing is written.
                MessageErr(LoadPack.StringFormat("Critère en double sur la lecture par gencod : ({0}) ", CodageModele(stModele)));
                return;
            }
            else
            {
                // No criterion found: match the model by its lowercase code, with single quotes
                // doubled for the SQL literal, e.g. D'Or becomes d''or.
                var gr = string.Format("lower(m.code_modele) = '{0}'", stModele.Code_Modele.Replace("'", "''").ToLower());
                // Each further filter is added only when _AModifier accepts the number and the
                // matching control option is off, so turning a control on widens the search.
                if (_AModifier(stModele.Marque.No) && _InfoImportation[OptionImportion.CrontroleMarque].TBool == TBool.False)
                {
                    gr += string.Format(" AND m.No_Marque = '{0}'", stModele.Marque.No);
                }
                if (_AModifier(stModele.Categorie1.No) && _InfoImportation[OptionImportion.CrontroleCat1].TBool == TBool.False)
                {
                    gr += string.Format(" AND m.no_categorie1 = '{0}'", stModele.Categorie1.No);
                }
                if (_AModifier(stModele.Categorie2.No) && _InfoImportation[OptionImportion.CrontroleCat2].TBool == TBool.False)
                {
                    gr += string.Format(" AND m.no_categorie2 = '{0}'", stModele.Categorie2.No);
                }
                if (_AModifier(stModele.Categorie3.No) && _InfoImportation[OptionImportion.CrontroleCat3].TBool == TBool.False)
                {
                    gr += string.Format(" AND m.no_categorie3 = '{0}'", stModele.Categorie3.No);
                }
                if (_AModifier(stModele.Categorie4.No) && _InfoImportation[OptionImportion.CrontroleCat4].TBool == TBool.False)
                {
                    gr += string.Format(" AND m.no_categorie4 = '{0}'", stModele.Categorie4.No);
                }
                if (_AModifier(stModele.Classification.No) && _InfoImportation[OptionImportion.CrontroleRFS].TBool == TBool.False)
                {
                    gr += string.Format(" AND m.no_sous_famille = '{0}'", stModele.Classification.No);
                }

                var NumberModele = 0;

                var PlsCols = new StringBuilder();
                // Builds ", propriete1" through ", propriete60" so the model's 60 property columns
                // follow the grid label in the select list.
                for (int i = 1; i <= 60; i++) { PlsCols.Append(", propriete" + i.ToString()); }

                long? no_Categorie1 = null, no_Categorie2 = null, no_Categorie3 = null, no_Categorie4 = null, no_Sous_Famille = null, no_Modele = null;
                var libelle = "";
                var grilleTaille = new RepGroupRef();
                string[] ProprieteModele = new string[60];
                // In showroom-only mode a model counts only when at least one non-quarantined
                // tmpmodele row refers to it.
                contextemetier.SQLReader(string.Format("SELECT m.no_categorie1, m.no_categorie2, m.no_categorie3, m.no_categorie4, m.no_sous_famille, m.no_modele, m.libelle, m.no_grille_taille, g.libelle{1} FROM modele AS m LEFT JOIN grille_taille as g USING(no_grille_taille) WHERE {0}{2}", gr, PlsCols.ToString(), (_InfoImportation[OptionImportion.ShowroomOnly].TBool == TBool.True ? " and (SELECT count(*) FROM tmpmodele as tm WHERE tm.quarantaine = 0 and tm.no_modele = m.no_modele ) > 0" : "")), (data) =>
                    {
                        // Every row is counted but only the first is read; the count alone decides
                        // below whether the match is unique.
                        if ((++NumberModele) == 1)
                        {
                            no_Categorie1 = data.DataReader.GetInt64(0);
                            no_Categorie2 = data.DataReader.GetInt64(1);
                            no_Categorie3 = data.DataReader.GetInt64(2);
                            no_Categorie4 = data.DataReader.GetInt64(3);
                            no_Sous_Famille = data.DataReader.GetInt64(4);
                            no_Modele = data.DataReader.GetInt64(5);
                            libelle = data.DataReader.GetValue(6) as string;
                            grilleTaille.No = data.DataReader.GetValue(7) as long?;
                            grilleTaille.LibelleRensaren = data.DataReader.GetValue(8) as string;
                            // Property i sits at column 8 + i, so propriete1 is read from column 9
                            // and propriete60 from column 68.
                            for (int i = 1; i <= 60; i++) { ProprieteModele[i - 1] = data.DataReader.GetValue(8 + i) as string; }
                        }
                    });

                // A unique model fixes the model number and size grid, then its criterion is
                // searched.
                if (NumberModele == 1)
                {
                    stModele.No_Modele = no_Modele;
                    stModele.GrilleTaille = grilleTaille;

                    var sqlCritMod = new StringBuilder();
                    var plsCol = new StringBuilder();
                    for (int i = 1; i <= 40; i++) { plsCol.Append(", c.propriete" + i.ToString()); }

                    // Criterion lookup for that model, with the same showroom-only condition
                    // applied per criterion; 40 property columns are selected but only the number
                    // is read.
                    sqlCritMod.AppendFormat("SELECT c.no_critmod, c.no_saison, c.no_collection, c.libelle, c.tag, c.zonage{1} FROM critmod AS c LEFT JOIN niveau1 AS n1 USING(no_niveau1) LEFT JOIN niveau2 AS n2 USING(no_niveau2) LEFT JOIN niveau3 AS n3 USING(no_niveau3) LEFT JOIN niveau4 AS n4 USING(no_niveau4) WHERE c.no_modele = '{0}'{2}", stModele.No_Modele, plsCol.ToString(), (_InfoImportation[OptionImportion.ShowroomOnly].TBool == TBool.True ? " and (SELECT count(*) FROM tmpmodele as tm WHERE tm.quarantaine = 0 and tm.no_critmod = c.no_critmod ) > 0" : ""));

                    // Each level control that is off adds an exact match on that level's
                    // lowercased supplier label; a missing level compares with an empty string.
                    if (_InfoImportation[OptionImportion.CrontroleNiv1].TBool == TBool.False) { sqlCritMod.AppendFormat(" AND n1.libelle = '{0}' ", RepCommon.StringSQL.AddSlash(stModele.Niveau1?.LibelleFourn ?? "").ToLower()); }
                    if (_InfoImportation[OptionImportion.CrontroleNiv2].TBool == TBool.False) { sqlCritMod.AppendFormat(" AND n2.libelle = '{0}' ", RepCommon.StringSQL.AddSlash(stModele.Niveau2?.LibelleFourn ?? "").ToLower()); }
                    if (_InfoImportation[OptionImportion.CrontroleNiv3].TBool == TBool.False) { sqlCritMod.AppendFormat(" AND n3.libelle = '{0}' ", RepCommon.StringSQL.AddSlash(stModele.Niveau3?.LibelleFourn ?? "").ToLower()); }
                    if (_InfoImportation[OptionImportion.CrontroleNiv4].TBool == TBool.False) { sqlCritMod.AppendFormat(" AND n4.libelle = '{0}' ", RepCommon.StringSQL.AddSlash(stModele.Niveau4?.LibelleFourn ?? "").ToLower()); }

                    var numberCritere = 0;
                    contextemetier.SQLReader(sqlCritMod.ToString(), (data) =>
                    {
                        // Each row overwrites the criterion number, so it is meaningful only when
                        // exactly one row came back.
                        ++numberCritere;
                        stModele.No_CritMod = data.DataReader.GetInt64(0);
                    });

                    // Several criteria for one model abort the whole import with an exception
                    // instead of a message.
                    if (numberCritere > 1)
                        throw new UEG_Exception((uint)ErrorCode.RefIncoherenceFichierReferenceur);

                    if (numberCritere == 1)
                    {
                        PasBesoinDeMaj = _ControleModification(contextemetier, stModele.No_CritMod.Value, stModele);
                        // _ControlGencod runs first, so it is called whenever a unique criterion
                        // is found; the method leaves early only when it returns true, the change
                        // check returned false and no stock alert is active.
                        if (_ControlGencod(contextemetier, dirgencod, stModele) && !(PasBesoinDeMaj) && !StockAlert.Actif)
                            return;
                    }
                    else if (_InfoImportation[OptionImportion.ShowroomOnly].TBool == TBool.True && numberCritere == 0)
                    {
                        // In showroom-only mode nothing may be created, so a missing criterion
                        // ends processing with a message.
                        MessageErr(LoadPack.StringFormat("Des critère de type : ({0}) n'a pas été trouvé", CodageModele(stModele)));
                        return;
                    }
                }
                else
                {
                    // Several models with the same code and filters cannot be told apart; zero
                    // models fall through to creation unless showroom-only mode is on.
                    if (NumberModele > 1)
                    {
                        MessageErr(LoadPack.StringFormat("Des modèles de type : ({0}) existent déjà mais il est impossible de déterminer le bon", CodageModele(stModele)));
                        return;
                    }
                    else if (_InfoImportation[OptionImportion.ShowroomOnly].TBool == TBool.True && NumberModele == 0)
                    {
                        MessageErr(LoadPack.StringFormat("Des modèles de type : ({0}) n'a pas été trouvé", CodageModele(stModele)));
                        return;
                    }
                }
            }
            #region tentative de trouver un modele ou le poisson a déjà été crée, il se peut que celui-ci n'était pas connu :)
            {
             
                // First attempt: the most recent non-quarantined staging row of the same criterion
                // and collection.
                if (stModele.No_CritMod != null)//déjà dans critmod
                {
                    contextemetier.SQLReader("SELECT no_tmpmodele, datemodification FROM tmpmodele WHERE quarantaine = 0 and no_critmod = " + stModele.No_CritMod + " and no_collection = " + stModele.Collection.No + "  order by datemodification desc limit 1", (data) =>
                    {
                        // A null number leaves noTmpModele null so the next attempt still runs.
                        if (data.DataReader.IsDBNull(0)) return;
                        noTmpModele = data.DataReader.GetInt64(0);
                    });
                }                
                if (noTmpModele == null)
                {
                    // Unlike dirgencod this list keeps repeated values; duplicates in the IN list
                    // do not change the result.
                    var lstgencod = new List<string>();
                    foreach (var item in stModele._Tailles.Values)
                    {
                        if (item.Gencod != "")
                        {
                            lstgencod.Add(item.Gencod);
                        }
                        if (item.GencodBis != "")
                        {
                            lstgencod.Add(item.GencodBis);
                        }
                    }
                    // Second attempt: staging rows without a criterion in the same collection,
                    // unfolding the Tailles array of the stored JSON and comparing its Gencod
                    // field with both main and secondary barcodes; the latest modification date
                    // wins.
                    contextemetier.SQLReader(string.Format("select distinct no_tmpmodele, datemodification FROM (SELECT no_tmpmodele, datemodification, jsonb_array_elements(t.modele->'Tailles')->>'Gencod' as gencod FROM tmpmodele as t where t.no_critmod is null and t.quarantaine = 0  and no_collection = {1} ) as d WHERE d.gencod in({0})   order by datemodification desc limit 1", RepCommon.StringSQL.GenerationINCote(lstgencod), stModele.Collection.No), (data) =>
                    {
                        if (data.DataReader.IsDBNull(0)) return;
                        noTmpModele = data.DataReader.GetInt64(0);
                    });
                }
                if (noTmpModele == null)
                {
                    var entreereference = new StringBuilder();
                    // Third attempt: compare the JSON model code case-insensitively, then repeat
                    // the model search filters on the JSON fields.
                    entreereference.Append(string.Format("lower(t.modele->>'Code_Modele') = '{0}' and t.quarantaine = 0", RepCommon.StringSQL.AddSlash(stModele.Code_Modele ?? "").ToLower()));
                    if (_AModifier(stModele.Marque.No) && _InfoImportation[OptionImportion.CrontroleMarque].TBool == TBool.False)
                    {
                        // A missing brand number is written as 0.
                        entreereference.AppendFormat(" AND (t.modele->'Marque'->>'No') = '{0}'", stModele.Marque.No.GetValueOrDefault());
                    }
                    if (_AModifier(stModele.Categorie1.No) && _InfoImportation[OptionImportion.CrontroleCat1].TBool == TBool.False)
                    {
                        // A missing category number is replaced by 16384 in the condition, the
                        // same value tested against the classification further down.
                        entreereference.AppendFormat(" AND (t.modele->'Categorie1'->>'No') = '{0}'", stModele.Categorie1.No ?? 16384L);
                    }
                    if (_AModifier(stModele.Categorie2.No) && _InfoImportation[OptionImportion.CrontroleCat2].TBool == TBool.False)
                    {
                        entreereference.AppendFormat(" AND (t.modele->'Categorie2'->>'No') = '{0}'", stModele.Categorie2.No ?? 16384L);
                    }
                    if (_AModifier(stModele.Categorie3.No) && _InfoImportation[OptionImportion.CrontroleCat3].TBool == TBool.False)
                    {
                        entreereference.AppendFormat(" AND (t.modele->'Categorie3'->>'No') = '{0}'", stModele.Categorie3.No ?? 16384L);
                    }
                    if (_AModifier(stModele.Categorie4.No) && _InfoImportation[OptionImportion.CrontroleCat4].TBool == TBool.False)
                    {
                        entreereference.AppendFormat(" AND (t.modele->'Categorie4'->>'No') = '{0}'", stModele.Categorie4.No ?? 16384L);
                    }
                    if (_AModifier(stModele.Classification.No) && _InfoImportation[OptionImportion.CrontroleRFS].TBool == TBool.False)
                    {
                        entreereference.AppendFormat(" AND (t.modele->'Classification'->>'No') = '{0}'", stModele.Classification.No ?? 16384L);
                    }
                    // Level labels are lowercased on both sides here, whereas the criterion search
                    // only lowercases the imported label.
                    if (_InfoImportation[OptionImportion.CrontroleNiv1].TBool == TBool.False) { entreereference.AppendFormat(" AND lower(t.modele->'Niveau1'->>'LibelleFourn') = '{0}' ", RepCommon.StringSQL.AddSlash(stModele.Niveau1?.LibelleFourn ?? "").ToLower()); }
                    if (_InfoImportation[OptionImportion.CrontroleNiv2].TBool == TBool.False) { entreereference.AppendFormat(" AND lower(t.modele->'Niveau2'->>'LibelleFourn') = '{0}' ", RepCommon.StringSQL.AddSlash(stModele.Niveau2?.LibelleFourn ?? "").ToLower()); }
                    if (_InfoImportation[OptionImportion.CrontroleNiv3].TBool == TBool.False) { entreereference.AppendFormat(" AND lower(t.modele->'Niveau3'->>'LibelleFourn') = '{0}' ", RepCommon.StringSQL.AddSlash(stModele.Niveau3?.LibelleFourn ?? "").ToLower()); }
                    if (_InfoImportation[OptionImportion.CrontroleNiv4].TBool == TBool.False) { entreereference.AppendFormat(" AND lower(t.modele->'Niveau4'->>'LibelleFourn') = '{0}' ", RepCommon.StringSQL.AddSlash(stModele.Niveau4?.LibelleFourn ?? "").ToLower()); }
                    // All three attempts stay within the record's collection and keep only the
                    // newest row.
                    contextemetier.SQLReader(string.Format("select distinct no_tmpmodele, datemodification FROM tmpmodele as t WHERE t.quarantaine = 0 and t.no_collection = {0} and {1} order by datemodification desc LIMIT 1 ", stModele.Collection.No, entreereference.ToString()), (data) =>
                    {
                        if (data.DataReader.IsDBNull(0)) return;
                        noTmpModele = data.DataReader.GetInt64(0);
                    });
                }
                if (noTmpModele != null)
                {
                    _IExtracteur.Message(LoadPack.StringFormat("{1} : {0}", CodageModele(stModele), "Modification du groupe"));
                    // The structure returned by fusionFiche replaces the local reference, so every
                    // step below works on the merged data.
                    stModele = fusionFiche(contextemetier, stModele, noTmpModele.Value);

                    MettreAJourQuantitesShowroom(contextemetier, stModele);
                }
                if (stModele.No_CritMod != null)
                {
                    // The shop is the first of the record's shops, or the context's shop when that
                    // list is empty; a season of 0 is passed as null.
                    LoadCritmod(contextemetier, stModele.No_CritMod.Value, stModele.NoMagasins.Count > 0 ? stModele.NoMagasins[0].No.Value : Convert.ToInt64(contextemetier.RepNoMagasin), stModele, _No_Saison == 0 ? (long?)null : _No_Saison);
                }
                else if (stModele.No_Modele != null)
                {
                    // With no criterion but a known model, the model data is loaded instead; with
                    // neither, nothing is loaded.
                    _LoadModele(contextemetier, stModele.No_Modele.Value, stModele, false);
                }
                _CalculPhoto(contextemetier, stModele);

                // For a known model whose classification number is 16384, its ref_sous_famille
                // code must equal the imported supplier label, otherwise the record is rejected.
                if (stModele.Classification.No == 16384L && stModele.No_Modele != null)
                {
                    var code_rfs = "";
                    contextemetier.SQLReader(String.Format("SELECT code_sous_famille\r\nFROM  ref_rfs_modele \r\nLEFT JOIN ref_sous_famille USING(no_ref_sous_famille)\r\nWHERE no_modele = '{0}' and code_sous_famille is not null", stModele.No_Modele), (data) =>
                    {
                        // With several rows the last code read is kept.
                        code_rfs = data.DataReader.GetString(0).Trim();
                    });
                    // An empty code, as when no row came back, skips the check.
                    if (code_rfs != "" && code_rfs != stModele.Classification.LibelleFourn)
                    {
                        MessageErr(LoadPack.StringFormat("Le modèle {0} n'est pas dans la même ref_sous-famille. Il ne peut être recréé", CodageModele(stModele)));
                        return;
                    }
                }
                // Marked as imported only after every rejection above has been passed, on both the
                // insert and the update path.
                stModele.DejaImporter = true;
                if (noTmpModele == null)
                {
                    // A new staging row first resolves its size grid from the sizes, the model and
                    // grid codings, the grouping data stored under the record's grid key, and the
                    // brand number.
                    stModele.GrilleTaille = GestionTaille(contextemetier, stModele.GrilleTaille, getListeTaille(stModele), CodageModele(stModele), CodageGrille(stModele), _DicGrille[stModele.clegrille].groupeclassification, _DicGrille[stModele.clegrille].no_rfs, Convert.ToInt64(stModele.Marque.No));
                    _IExtracteur.Message(LoadPack.StringFormat("{1} : {0}", CodageModele(stModele), "Ajout à la liste"));
                    // The new row goes through the replicator; its source label is the file name
                    // without extension, a colon and today's date in yyyy-MM-dd form, e.g.
                    // "catalogue : " followed by that date.
                    contextemetier.SendToReplicateur(InstTmpModele(contextemetier, stModele, GetFournVsMarque(contextemetier, stModele.Marque, Fournisseur, dicMarque), System.IO.Path.GetFileNameWithoutExtension(_FileName) + " : " + DateTime.Now.ToString("yyyy-MM-dd")));
                }
                else
                {
                    // An existing staging row is updated in place with the same kind of source
                    // label.
                    UpdateTmpModele(contextemetier, noTmpModele.Value, stModele, Fournisseur, System.IO.Path.GetFileNameWithoutExtension(_FileName) + " : " + DateTime.Now.ToString("yyyy-MM-dd"));
                }
            }
            #endregion
        }
    }
}
