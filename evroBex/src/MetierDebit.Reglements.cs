/*
 * Keeps one sale's payment and discount lines, return links and customer-order links as child
 * tables of _LigVte, and works out totals, user rights and cash-drawer decisions from them. Most
 * queries go through GetModRegs. It reads the "modreg" rows, deletes any whose quarantine state is
 * not Valide, and wraps the rest in new ModReg objects, so even a read can remove rows. Payment
 * families are compared by masking the "flag" column of each line's rev_reglement sub-table with
 * the same constant on both sides; extra bits such as Remise, Automatique or ModifPrive then
 * refine the choice. AddModReg refreshes the tax refund and loyalty lines before it reuses or
 * creates a line. Seller data is cached in the day-level _DicVendeur, which every sale shares.
 */
using norteRo;
using norteRo.Metier.Vente;
using norteRo.QueVeuxTu;
using IOLicence;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using TemplateObjet.ParamsControl;
using logger;
using RepMetier;
using System;
using System.Collections.Generic;
using System.Linq;

namespace evroBex
{
    public partial class MetierDebit : CMetier
    {
        #region Methodes

        #region Retour

        /// <summary>
        /// Ajoute un détaille en lien avec l'ancien détaille.
        /// </summary>
        public DetVte AddRetourLien(ContexteMetier ContexteMetier, DetVte detvte, Boolean ForceDefecteux = false)
        {
            // Returns null when the source line has no number, because both the link row and the
            // "ligvtelien" column need that number.
            long? NoDetVte = detvte.GetNoDetVte();
            if (NoDetVte == null)
            {
                return null;
            }

            // "ligvtelien" rows record which earlier sale lines are already being returned in this
            // sale. A line already listed makes the method return null, so the same line cannot be
            // returned twice.
            TClassTables tablesLigvte = _LigVte.GetTables("ligvtelien");

            foreach (TClassTable tig in tablesLigvte.A_Afficher)
            {
                if ((long)tig["no_detvte"] == NoDetVte)
                {
                    return null;
                }
            }
            {
                // The link row is added before the new detail exists. RemouveNoDetVteLien deletes
                // such a row again while its no_ligvtelien is still null.
                TClassTable t = tablesLigvte.AddNewClassTable();
                t["no_detvte"] = detvte.GetNoDetVte();
            }

            // The detail is rebuilt from the most precise key the original has: the article number
            // first, then the sub-family, then the raw code. The article and code paths pass
            // TAction.Retour.
            DetVte detVte = null;
            if (detvte.GetNoArticle() != null)
            {
                detVte = AddDetail(ContexteMetier, detvte.GetNoArticle().Value, norteRo.QueVeuxTu.TAction.Retour);


            }
            else if (detvte.GetNoSousFamille() != null)
            {
                detVte = AddDetail(ContexteMetier, detvte.GetNoSousFamille());

            }
            else
            {
                detVte = AddDetail(ContexteMetier, detvte.Code, norteRo.QueVeuxTu.TAction.Retour);
            }
            detVte.SetVendeur(detvte.GetVendeur());


            // The return mirrors the original line: the quantity is negated (2 sold gives -2)
            // while the unit price keeps its value. The line total is taken from PVT_Reel, not
            // PVT.
            detVte.QT_Vte = -detvte.QT_Vte;
            detVte.PV = detvte.PV;
            detVte.PVT = detvte.PVT_Reel;
            detVte.Statut = detvte.Statut;
            detVte.Defectueux = detvte.Defectueux;
            if (ForceDefecteux)
                detVte.Defectueux = true;

            // Marks the return as modified when its line total differs in size from the original
            // PVT. For example, an original PVT of 100 with a PVT_Reel of 90 compares 90 with 100,
            // so Statut becomes Modifie.
            if (Math.Abs(detVte.PVT) != Math.Abs(detvte.PVT))
                detVte.Statut = StatutVte.Modifie;
            // Stores the source line number and its TTC discount on the new detail row, so the
            // link and the discount to give back travel with the return.
            detVte._DetVte["ligvtelien"] = detvte.GetNoDetVte();
            detVte._DetVte["remiseretour"] = detvte.RemiseTTC;

            return detVte;
        }

        /// <summary>
        /// Deletes only the first link row for that detail whose no_ligvtelien is still null; rows
        /// that already carry a no_ligvtelien value are kept.
        /// </summary>
        private void RemouveNoDetVteLien(long no_detvte)
        {
            TClassTables tables = _LigVte.GetTables("ligvtelien");
            foreach (TClassTable tig in tables.A_Afficher)
            {
                if ((long)tig["no_detvte"] == no_detvte && tig["no_ligvtelien"] == null)
                {
                    tig.Delete();
                    return;
                }
            }
        }

        /// <summary>
        /// Récupére la liste des numéros de ligne de vente listé.
        /// </summary>
        public List<long> GetNoDetVteLiens()
        {
            // Lists the source line number of every visible link row, in table order, so callers
            // can tell which earlier lines are already being returned.
            List<long> liste = new List<long>();
            TClassTables tables = _LigVte.GetTables("ligvtelien");
            foreach (TClassTable tig in tables.A_Afficher)
            {
                liste.Add((long)tig["no_detvte"]);
            }
            return liste;
        }

        #endregion

        #region CdeCli

		public void AddCdeClis(long No_SiEntCdeCli)
		{
			// _NoEntcdeclis and the "si_lienvte" rows are kept in step. A number already in the
			// list is ignored, so each customer order is attached at most once.
			if (!_NoEntcdeclis.Contains(No_SiEntCdeCli))
			{
				_NoEntcdeclis.Add(No_SiEntCdeCli);
				TClassTable cdeCli = _LigVte.GetTables("si_lienvte").AddNewClassTable();
                cdeCli["no_si_entcdecli"] = No_SiEntCdeCli;
			}

		}
		#endregion

		#region Pause
		/// <summary>
		/// Ajoute à Mettre en pause le debit.
		/// </summary>
		public void Pause()
		{
			// Hands this sale to the day object, which keeps track of the paused sales.
			_MetierJourneeVente.DebitPause(this);
		}


        public long GetNumeroTmp()
        {
            // Shifts the temporary number left by 14 bits, which multiplies it by 16384 and always
            // leaves the low 14 bits at zero; NumeroTmp 3 gives 49152.
            return NumeroTmp << 14;
        }

		public void SetMemAttente(bool EnPause)
        {
            // IsPause must be set before PauseLog or RecupeLog is called, because both write
            // nothing unless it is true.
            IsPause = EnPause;        
        }

        public void PauseLog()
        {
            if(IsPause == true)
            {
                // Writes two NF525 audit entries for the parked sale: the editor-function entry,
                // whose enum is converted through its integer value, and an abandonment entry.
                // Both carry InfoVente() as text.
                Logs.NF525.AuditFonctionEditeur((logger.FonctionEditeurAuditNF525)(int)FonctionEditeurAudityNF525.ajouterVenteEnAttente, InfoVente().ToString());
                Logs.NF525.Audit320_Abandonvente(InfoVente().ToString());


            }
        }
        public void RecupeLog()
        {
            if (IsPause == true )
            {
               // Logs that a paused sale was recovered; a sale that was never paused produces no
               // entry.
               Logs.NF525.AuditFonctionEditeur((logger.FonctionEditeurAuditNF525)(int)FonctionEditeurAudityNF525.recupererVente, InfoVente().ToString());
       
            }
        }
        #endregion

        #region Calcules

        /// <summary>
        /// Calcul les remise Rp %.
        /// </summary>
        public void ReCalculDetaxe()
		{
			// Nothing is recomputed when ArretAutoFid returns true, and nothing is recomputed
			// while the ParamsSolPayUse user parameter is on.
			if (ArretAutoFid())
				return;

			if (!_MetierJourneeVente.UserParams.GetBool("ParamsSolPayUse")) // Si Parait Pas ou n'est pas configurer
			{
				// Refreshes both tax refund lines from _CalCulDetaxe: the non-negative line gets
				// the amount and the non-positive line its negation, so a result of 8 gives 8 and
				// -8. With DetaxeFlottant on, a line that already holds a non-zero amount keeps
				// it.
				ModReg modRegP = RechercherReg(ComportementReglement.DetaxeC, "+");
				if (modRegP != null && (_ParamsValues.LocalComportement.OptionVente.DetaxeFlottant == false || modRegP.Rg == 0))
				{
					modRegP.Rg = _CalCulDetaxe();
				}

				modRegP = RechercherReg(ComportementReglement.DetaxeC, "-");
				if (modRegP != null && (_ParamsValues.LocalComportement.OptionVente.DetaxeFlottant == false || modRegP.Rg == 0))
				{
					modRegP.Rg = -_CalCulDetaxe();
				}
			}
        }

        #endregion


        #region ModReg
        public List<ModReg> GetModRegs(bool QueLesValides = true, ModReg SansLui = null)
        {
            // The rows are first copied into a separate list, so quarantined rows can be deleted
            // in the second loop without iterating the collection being changed.
            List<ModReg> liste = new List<ModReg>();
            List<RepMetier.TClassTable> _modreg = new List<RepMetier.TClassTable>();
            foreach (TClassTable table in _LigVte.GetTables("modreg").A_Afficher)
            {
                _modreg.Add(table);
            }

            foreach (TClassTable table in _modreg)
            {
                // Rows whose quarantine state is not Valide are deleted as a side effect of
                // reading, so every caller of GetModRegs also purges them.
                if ((TypeQuarantaine)table["quarantaine"] == TypeQuarantaine.Valide)
                {
                    ModReg modreg = new ModReg(this, table);
                    // With the defaults, only lines whose _TagValide is set are returned. SansLui
                    // drops one line by Equals, because each call wraps the rows in new ModReg
                    // objects.
                    if ((SansLui == null || modreg.Equals(SansLui) == false) && (QueLesValides == false || modreg._TagValide))
                    {
                        liste.Add(modreg);
                    }
                }
                else
                {
                    table.Delete();
                }
            }

            return liste;
        }

        /// <summary>
        /// Permet de recuperer un moins de reg redoul par rapport a des info de sauvegrade.
        /// </summary>
        public ModReg GetModReg(MagicNumber Magic)
        {

            // Finds the line whose MagicNumber matches the saved one, so a payment can be found
            // again from stored data. Like GetModRegs, it deletes any non-Valide rows it passes
            // before the match, and it returns null when nothing matches.
            foreach (TClassTable table in _LigVte.GetTables("modreg").A_Afficher)
            {
                TClassTable t = table;
                if ((TypeQuarantaine)t["quarantaine"] == TypeQuarantaine.Valide)
                {
                    if (t.MagicNumber.Magic != Magic.Magic)
                        continue;

                    return new ModReg(this, table);
                }
                else
                {
                    table.Delete();
                }
            }

            return null;
        }

        /// <summary>
        /// Only valid card capture lines (CBCap or CBCapC) are checked, so a line that has not been
        /// validated never reports the CP card as already used.
        /// </summary>
        public bool IsCPCarteExiste(long No_CP_Carte)
        {
            foreach (ModReg modreg in GetModRegs())
            {
                if(modreg.IsReg(ComportementReglement.CBCap) || modreg.IsReg(ComportementReglement.CBCapC))
                {
                    if (modreg.MetierCPCarte.GetCPCarteNoCPCarte() == No_CP_Carte)
                        return true;
                }
            }

            return false;
        }

        public bool IsCPCarteExiste(string Code)
        {
            // The code is trimmed and stripped of leading zeros before the comparison, so " 000123
            // " matches a card whose code is "123"; the card's own code is compared exactly as
            // stored.
            Code = Code.Trim().TrimStart('0');
            foreach (ModReg modreg in GetModRegs())
            {
                if (modreg.IsReg(ComportementReglement.CBCap) || modreg.IsReg(ComportementReglement.CBCapC))
                {
                    if (modreg.MetierCPCarte.GetCodeCode() == Code)
                        return true;
                }
            }

            return false;
        }

        public ModReg AddModReg(string Type_Reg, decimal? Montant = null, decimal? Pourcentage = null, TAction? Action = null, List<DetVte> DetVtes = null)
        {
            /* Recherche le type */
            TClassTable type_reg = _MetierJourneeVente.TGetReglement(Type_Reg.ToLower());
            // The type code is lowercased before the lookup. An unknown code returns null without
            // touching the sale.
            if (type_reg == null)
            {
                return null;
            }

            /* Rajoute le type de reglement */
            return AddModReg((long)type_reg["no_reglement"], Montant,Pourcentage,Action, DetVtes);
        }

        public ModReg AddModReg(ComportementReglement ComportementReglement, decimal? Montant = null, decimal? Pourcentage = null, TAction? Action = null, List<DetVte> DetVtes = null)
        {
            /* Recherche le type */
            TClassTable type_reg = _MetierJourneeVente.TGetReglement(ComportementReglement);
            // Returns null when the day has no payment type for this behaviour; otherwise it
            // delegates to the overload that takes no_reglement.
            if (type_reg == null)
            {
                return null;
            }

            /* Rajoute le type de reglement */
            return AddModReg((long)type_reg["no_reglement"], Montant, Pourcentage, Action, DetVtes);
        }

        /// <summary>
        /// Ajoute un règlement dans la table.
        /// </summary>
        ///
        /// <param name="No_Reglement">La référence du règlement.</param> 
        ///<param name="DetVtes">
        /// 	liste de detaille specifique (Optionel,
        ///  essentiel pour la remise mannuel).
        /// </param>
        /// <returns>Le règlement ajouté; si aucun règlement ne correspond nul.</returns>
        public ModReg AddModReg(long No_Reglement, decimal? Montant = null, decimal? Pourcentage = null, norteRo.QueVeuxTu.TAction? Action = null,List<DetVte> DetVtes = null)
        {
            // The refund and loyalty lines are brought up to date before any line is looked up or
            // created.
            ReCalculDetaxe();
            AddFidelite();

            // A number the day does not know returns null, after the refund and loyalty
            // recalculation has already run.
            MetierJourneeVente.Reglement reglement = _MetierJourneeVente.GetReglement(No_Reglement);

            if (reglement == null)
                return null;

            ModReg modRegDel = null;
            // A tax refund reuses an existing refund line when there is one. The amount defaults
            // to _CalCulDetaxe and its sign is forced by the Debitez bit, so 12.5 becomes -12.5
            // for a debiting type and stays 12.5 otherwise.
            if (reglement.TypeReglement == ComportementReglement.DetaxeC)
            {
                if (Montant == null)
                    Montant = _CalCulDetaxe();


                if ((reglement.ComportementReglement & ComportementReglement.Debitez) == ComportementReglement.Debitez)
                    Montant = -Math.Abs((decimal)Montant);
                else
                    Montant = Math.Abs((decimal)Montant);

                // The non-negative refund line is tried first, and the non-positive one only when
                // none exists. Montant is never null here, so the assignment after this block also
                // sets Rg on whichever line was chosen.
                modRegDel = RechercherReg(ComportementReglement.DetaxeC, "+");
                if (modRegDel != null)
                {
                    if (!_ParamsValues.LocalComportement.OptionVente.DetaxeFlottant || modRegDel.Rg == 0)
                        modRegDel.Rg = (decimal)Montant;
                }
                else//Si on ne l'a pas trouv on cherche le negatif
                {
                    modRegDel = RechercherReg(ComportementReglement.DetaxeC, "-");
                    if (modRegDel != null && (!_ParamsValues.LocalComportement.OptionVente.DetaxeFlottant || modRegDel.Rg == 0))
                    {
                        modRegDel.Rg = (decimal)Montant;
                    }
                }
            }
            else
            {
                // A Unique type reuses the line with the same type code. The exception is a manual
                // discount scoped to particular details, either by this call or on the existing
                // line; then a separate line is created.
                if ((reglement.ComportementReglement & ComportementReglement.Unique) == ComportementReglement.Unique)
                {
                    modRegDel = RechercherReg(reglement.Type_Reg);
                    if (modRegDel != null && modRegDel.IsRemiseManuel && (DetVtes != null || modRegDel.DetVtes != null))
                    {
                        modRegDel = null;
                    }

                }
                else if (reglement.TypeReglement == ComportementReglement.Espece)
                {
                    // Cash keeps money tendered and money returned apart. A null or positive
                    // amount reuses the line with Rg >= 0, and a negative one reuses the line with
                    // Rg <= 0, so change due sits on its own line.
                    if (Montant == null || Montant >= 0)
                    {
                        modRegDel = RechercherReg(ComportementReglement.Espece, "+");
                    }
                    else if (Montant != null && Montant < 0)
                    {
                        modRegDel = RechercherReg(ComportementReglement.Espece, "-");
                    }
                }
            }

            if (modRegDel == null)
            {
                // A new line links its rev_reglement sub-table to the payment type's own, then
                // copies the type number and the currency number from it.
                modRegDel = new ModReg(this, _LigVte.GetTables("modreg").AddNewClassTable());
                modRegDel._ModReg.GetTable("rev_reglement").LienTClassTable(reglement._Reglement.GetTable("rev_reglement"));

                modRegDel._ModReg["no_reglement"] = reglement._Reglement["no_reglement"];
                modRegDel._ModReg["no_monnaies"] = reglement._Reglement["no_monnaies"];
            }

            // DetVtes is assigned even when null, which clears any detail scope a reused line had.
            modRegDel.DetVtes = DetVtes;
            if (Montant != null)
            {
                modRegDel.Rg = (decimal)Montant;
            }
            else
            {
                // With no explicit amount, promotions are revalidated first. For a detail-scoped
                // line, item discounts and loyalty are also recalculated before the amount is
                // worked out.
                ValidePromo(true);
                if (modRegDel.DetVtes != null)
                {
                    Calcule_Remise_Article(false);
                    AddFidelite();
                }

                if (Pourcentage != null)
                {
                    // A percentage applies to GetTotalDetail, rounded by the discount rounding
                    // rule to TailleDecimal places; for example, 15 percent of 80.00 gives 12.00.
                    modRegDel.Rg = _MetierJourneeVente.GetArrondiRemise().Round(GetTotalDetail() * (decimal)Pourcentage / 100, _ParamsValues.LocalComportement.TailleDecimal);
                }
                else
                {
                    GetTotalReg(modRegDel);
                    modRegDel.SetMontant(null);
                }
            }


            // Only a non-zero line is tagged valid. A zero line stays untagged, so default
            // GetModRegs queries and totals skip it.
            if (modRegDel.Rg != 0)
            {
                modRegDel.TagValide = true;
            }

            return modRegDel;
        }

        /// <summary>
        /// Calcul le montat tout les Reg bloque.
        /// </summary>
        /// <param name="SansLui">Defini le modreg a exclur dans le calcul Null si tout son pris en compte.</param>
        /// <returns>Montant calcule.</returns>
        public decimal GetTotalReg(ModReg SansLui = null)
        {
            // Adds the Rg of every valid line except SansLui; lines of 50 and 30, with the 30
            // excluded, give 50.
            decimal total = 0;
            foreach (ModReg modreg in GetModRegs(true, SansLui))
            {
                if (SansLui != null && modreg.Equals(SansLui))
                    continue;

                total += modreg.Rg;
            }
            return total;
        }


        /// <summary>
        /// Calcul le montat tout les Reg bloque sauf les espece.
        /// </summary>
        /// <returns>Montant calcule.</returns>
        public decimal GetTotalRegAutreQueEspece() 
        {
            decimal totalReg = 0;
            foreach (ModReg modreg in GetModRegs())
            {
                // Leaves out cash lines and lines whose type code is "aes" in any case; every
                // other valid line, discounts included, is summed.
                if (modreg.TypeReglement != ComportementReglement.Espece 
                    && modreg.Type_Reg.ToLower() != "aes")
                    totalReg += modreg.Rg;
            }
            return totalReg;
        }

        /// <summary>
        /// Retourn le total des reg negatif.
        /// </summary>
        public decimal GetTotalRegNegatif(ModReg SansLui = null)
        {
            decimal total = 0;
            foreach (ModReg modreg in GetModRegs(true, SansLui))
            {
                if (SansLui != null && modreg.Equals(SansLui))
                    continue;

                // Only negative amounts count, read from the raw "rg" column. Cash,
                // return-voucher, gift-card, privilege, private-discount and gift-card-discount
                // lines never count. Lines of -5 (cheque), -10 (cash) and 20 (cheque) give -5.
                switch (modreg.TypeReglement)
                {
                    case ComportementReglement.Espece:
                    case ComportementReglement.Retourabon:
                    case ComportementReglement.CarteCadeau:
                    case ComportementReglement.Privilege:
                    case ComportementReglement.RemisePrive:
                    case ComportementReglement.RemiseCarteCadeau:
                        break;
                    default:
                        if ((decimal)modreg._ModReg["rg"] < 0)
                            total += (decimal)modreg._ModReg["rg"];
                        break;
                }

            }
            return total;
        }

        /// <summary>
        /// Recherche si un mode d'achat est déjà blocké.
        /// </summary>
        public ModReg RechercherReg(ComportementReglement RC, RepCommon.ComportementReglement autre)
        {
            foreach (TClassTable table in _LigVte.GetTables("modreg"))
            {
                // Unlike GetModRegs, this reads every "modreg" row with no quarantine or validity
                // filter. It returns the first row in RC's family whose flag also carries every
                // bit of autre.
                ComportementReglement comportement = (ComportementReglement)table.GetTable("rev_reglement")["flag"];

                if ((comportement & (ComportementReglement)0x7F80000) == (RC & (ComportementReglement)0x7F80000) && (comportement & autre) == autre)
                {
                    return new ModReg(this, table);
                }
            }

            return null;
}
        
        /// <summary>
        /// "+" accepts Rg &gt;= 0 and "-" accepts Rg &lt;= 0, so a zero line satisfies both. A line
        /// of the wrong sign is skipped and the search moves to the next row of the family. Any
        /// other Type, null included, returns the first line of the family.
        /// </summary>
        public ModReg RechercherReg(ComportementReglement RC, string Type = null)
        {
            foreach (TClassTable table in _LigVte.GetTables("modreg"))
            {
                // Only the masked bits of the two flags are compared, so any line of the same
                // family matches, whatever its other bits are.
                if (((ComportementReglement)table.GetTable("rev_reglement")["flag"] & (ComportementReglement)0x7F80000) == (RC & (ComportementReglement)0x7F80000))
                {
                    //seulement si >0
                    if (Type == "+")
                    {
                        if ((decimal)table["rg"] >= 0)
                            return new ModReg(this, table);
                    }
                    //seulement si <0
                    else if (Type == "-")
                    {
                        if ((decimal)table["rg"] <= 0)
                            return new ModReg(this, table);
                    }
                    else
                    {
                        return new ModReg(this, table);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Recherche si un mode d'achat est déjà blocké.
        /// </summary>
        public ModReg RechercherReg(string Type)
        {
            // Compares type codes exactly and case-sensitively, and returns the first matching row
            // whatever its validity.
            foreach (TClassTable table in _LigVte.GetTables("modreg"))
            {
                if ((string)table.GetTable("rev_reglement")["type_reg"] == Type)
                {
                    return new ModReg(this, table);
                }
            }

            return null;
        }

        public ModReg RechercherRemise(ComportementReglement Remise)
        {

            // Only discount-like arguments are searched: those with the Remise bit, or whose
            // family is RemiseAchat, RemiseCarteCadeau or RemisePrive. Anything else returns null
            // at once.
            if ((Remise & ComportementReglement.Remise) != ComportementReglement.Remise &&
                (Remise & (ComportementReglement)0x7F80000) != ComportementReglement.RemiseAchat &&
                (Remise & (ComportementReglement)0x7F80000) != ComportementReglement.RemiseCarteCadeau &&
                (Remise & (ComportementReglement)0x7F80000) != ComportementReglement.RemisePrive)
            {
                return null;
            }

            foreach (TClassTable table in _LigVte.GetTables("modreg"))
            {
                if (((ComportementReglement)table.GetTable("rev_reglement")["flag"] & (ComportementReglement)0x7F80000) == (Remise & (ComportementReglement)0x7F80000))
                {
                    return new ModReg(this, table);
                }
            }

            return null;
        }

        /// <summary>
        /// Permet de supprimer un mode d'achat
        /// </summary>
        public void Remove(ModReg ModReg)
        {
            ModReg.Remove();
        }
        #endregion
        #region Gestion des droits utilisateur
        /// <summary>
        /// Works out two rights for one payment line, DroitRc and QuestionRc, which stay AUCUN
        /// unless a branch sets them. The Referencement bit is checked first; when it is present,
        /// only the family decides: Prive, Remboursable with or without CodeRc, or any other
        /// family.
        /// </summary>
        private void _DroitReglement(ModReg modreg, out CSTRights DroitRc, out CSTRights QuestionRc)
        {
            ComportementReglement comportement = modreg.ComportementReglement;

            DroitRc = CSTRights.AUCUN; 
            QuestionRc = CSTRights.AUCUN;



            if ((comportement & ComportementReglement.Referencement) == ComportementReglement.Referencement)
            {
                switch (comportement & (ComportementReglement)0x7F80000)
                {
                    case ComportementReglement.Prive:
                        DroitRc = CSTRights.BLOCAGE_RC_PRIVE;
                        QuestionRc = CSTRights.QUESTION_RC_PRIVE;
                        return;

                    case ComportementReglement.Remboursable:
                        if ((comportement & ComportementReglement.CodeRc) == ComportementReglement.CodeRc)//SPECIFIQUE pour les CODERC
                        {
                            DroitRc = CSTRights.BLOCAGE_PRIVE_ANY;
                            QuestionRc = CSTRights.QUESTION_PRIVE_ANY;
                        }
                        else
                        {
                            DroitRc = CSTRights.BLOCAGE_PRIVE_REF;
                            QuestionRc = CSTRights.QUESTION_PRIVE_REF;
                        }
                        return;

                    default:
                        DroitRc = CSTRights.BLOCAGE_REF_ANY;
                        QuestionRc = CSTRights.QUESTION_REF_ANY;
                        return;
                }

            }
            // Without Referencement, the masked family picks the pair. For the cheque-cadeau,
            // return, privilege, gift-card and bon-retour families, ModifPrive with no bon or an
            // empty code gives the INIT_VALEUR rights. ModifPrive with a coded bon grants ACCES,
            // and no ModifPrive gives CONS_VALEUR.
            switch (comportement & (ComportementReglement)0x7F80000)
            {
                case ComportementReglement.ChequeCadeau:
                    {
                        if ((comportement & ComportementReglement.ModifPrive) == ComportementReglement.ModifPrive)
                        {
                            norteRo.Metier.Vente.MetierBon bonRetour = modreg.GetMetierRetourBon();
                            if (bonRetour == null || bonRetour.GetBonCode() == null || bonRetour.GetBonCode() == "")
                            {
                                DroitRc = CSTRights.INIT_VALEUR_CHEQUE_CADEAU;
                                QuestionRc = CSTRights.INIT_VALEUR_CHEQUE_CADEAU2;
                            }
                            else
                            {
                                DroitRc = CSTRights.ACCES;
                                QuestionRc = CSTRights.ACCES;
                            }
                        }
                        else
                        {
                            DroitRc = CSTRights.CONS_VALEUR_CHEQUE_CADEAU;
                            QuestionRc = CSTRights.CONS_VALEUR_CHEQUE_CADEAU2;
                        }
                        break;
                    }
                case ComportementReglement.Espece:
                    DroitRc = CSTRights.RC_ESPECES;
                    QuestionRc = CSTRights.Q_ESPECES;
                    break;
                case ComportementReglement.Retourabon:
                    {
                        if ((comportement & ComportementReglement.ModifPrive) == ComportementReglement.ModifPrive)
                        {
                            norteRo.Metier.Vente.MetierBon bonRetour = modreg.GetMetierRetourBon();
                            if (bonRetour == null || bonRetour.GetBonCode() == null || bonRetour.GetBonCode() == "")
                            {
                                DroitRc = CSTRights.INIT_VALEUR_RETOUR;
                                QuestionRc = CSTRights.INIT_VALEUR_RETOUR2;
                            }
                            else
                            {
                                DroitRc = CSTRights.ACCES;
                                QuestionRc = CSTRights.ACCES;
                            }
                        }
                        else
                        {
                            DroitRc = CSTRights.CONS_VALEUR_RETOUR;
                            QuestionRc = CSTRights.CONS_VALEUR_RETOUR2;
                        }
                        break;
                    }
                case ComportementReglement.Prive:
                    {
                        DroitRc = CSTRights.RC_PRIVE;
                        QuestionRc = CSTRights.Q_PRIVE;
                        break;
                    }

                case ComportementReglement.Cheque:
                    {
                        if ((comportement & ComportementReglement.ModifPrive) == ComportementReglement.ModifPrive)
                        {
                            DroitRc = CSTRights.BLOCAGE_CHEQUE_SANS_BANQUE;
                            QuestionRc = CSTRights.QUESTION_CHEQUE_SANS_BANQUE;
                        }
                        else
                        {
                            DroitRc = CSTRights.BLOCAGE_CHEQUE_AVEC_BANQUE;
                            QuestionRc = CSTRights.QUESTION_CHEQUE_AVEC_BANQUE; 
                        }
                        break;
                    }
                case ComportementReglement.DetaxeC:
                    {
                        if ((comportement & ComportementReglement.ModifPrive) == ComportementReglement.ModifPrive)
                        {
                            DroitRc = CSTRights.BLOCAGE_RC_TAXE_MODIF;
                            QuestionRc = CSTRights.QUESTION_RC_TAXE_MODIF;
                        }
                        else
                        {
                            DroitRc = CSTRights.BLOCAGE_RC_TAXE;
                            QuestionRc = CSTRights.QUESTION_RC_TAXE;
                        }
                        break;
                    }
                case ComportementReglement.Remboursable:
                    {
                        if ((comportement & ComportementReglement.CodeRc) == ComportementReglement.CodeRc)
                        {
                            DroitRc = CSTRights.BLOCAGE_RC_REMBOURSABLE_CODE;
                            QuestionRc = CSTRights.QUESTION_RC_REMBOURSABLE_CODE;
                        }
                        else
                        { 
                            DroitRc = CSTRights.BLOCAGE_RC_REMBOURSABLE;
                            QuestionRc = CSTRights.QUESTION_RC_REMBOURSABLE; 
                        }
                        break;
                    }

                case ComportementReglement.Mybuzz:
                    {
                        DroitRc = CSTRights.BLOCAGE_RC_MYBUZZ;
                        QuestionRc = CSTRights.QUESTION_RC_MYBUZZ;
                        break;
                    }

                case ComportementReglement.Soldepaiement:
                    {
                        DroitRc = CSTRights.BLOCAGE_RC_SOLDEPAIEMENT;
                        QuestionRc = CSTRights.QUESTION_RC_SOLDEPAIEMENT;

                        break;
                    }
                case ComportementReglement.CBCap:
                    {
                        DroitRc = CSTRights.BLOCAGE_RC_CBCAP;
                        QuestionRc = CSTRights.QUESTION_RC_CBCAP;

                        break;
                    }
                case ComportementReglement.CBCapC:
                    {
                        DroitRc = CSTRights.BLOCAGE_RC_CBCAP_CORRECTION;
                        QuestionRc = CSTRights.QUESTION_RC_CBCAP_CORRECTION;

                        break;
                    }
                case ComportementReglement.espece_donnee:
                    {
                        DroitRc = CSTRights.RC_ESPECE_DONNEE;
                        QuestionRc = CSTRights.Q_ESPECE_DONNEE;
                        break;
                    }
                case ComportementReglement.Privilege:
                    {
                        if ((comportement & ComportementReglement.ModifPrive) == ComportementReglement.ModifPrive)
                        {
                            norteRo.Metier.Vente.MetierBon bonRetour = modreg.GetMetierRetourBon();
                            if (bonRetour == null || bonRetour.GetBonCode() == null || bonRetour.GetBonCode() == "")
                            {
                                DroitRc = CSTRights.INIT_VALEUR_PRIVILEGE;
                                QuestionRc = CSTRights.INIT_VALEUR_PRIVILEGE2;
                            }
                            else
                            {
                                DroitRc = CSTRights.ACCES;
                                QuestionRc = CSTRights.ACCES;

                            }
                        }
                        else
                        {
                            DroitRc = CSTRights.CONS_VALEUR_PRIVILEGE;
                            QuestionRc = CSTRights.CONS_VALEUR_PRIVILEGE2;
                        }
                        break;
                    }
                case ComportementReglement.CarteCadeau:
                    {
                        if ((comportement & ComportementReglement.ModifPrive) == ComportementReglement.ModifPrive)
                        {
                            norteRo.Metier.Vente.MetierBon bonRetour = modreg.GetMetierRetourBon();
                            if (bonRetour == null || bonRetour.GetBonCode() == null || bonRetour.GetBonCode() == "")
                            {
                                DroitRc = CSTRights.INIT_VALEUR_CADEAUX;
                                QuestionRc = CSTRights.INIT_VALEUR_CADEAUX2;
                            }
                            else
                            {
                                DroitRc = CSTRights.ACCES;
                                QuestionRc = CSTRights.ACCES;
                            }
                        }
                        else
                        {
                            DroitRc = CSTRights.CONS_VALEUR_CADEAUX;
                            QuestionRc = CSTRights.CONS_VALEUR_CADEAUX2;
                        }
                        break;
                    }
                case ComportementReglement.RemiseBonretour:
                    {
                        if ((comportement & ComportementReglement.ModifPrive) == ComportementReglement.ModifPrive)
                        {
                            norteRo.Metier.Vente.MetierBon bonRetour = modreg.GetMetierRetourBon();
                            if (bonRetour == null || bonRetour.GetBonCode() == null || bonRetour.GetBonCode() == "")
                            {
                                DroitRc = CSTRights.INIT_VALEUR_BONRETOUR;
                                QuestionRc = CSTRights.INIT_VALEUR_BONRETOUR2;
                            }
                            else
                            {
                                DroitRc = CSTRights.ACCES;
                                QuestionRc = CSTRights.ACCES;
                            }
                        }
                        else
                        {
                            DroitRc = CSTRights.CONS_VALEUR_BONRETOUR;
                            QuestionRc = CSTRights.CONS_VALEUR_BONRETOUR2;
                        }
                        break;
                    }
                default:
                    // Families without their own case fall back on the flag bits. An automatic
                    // discount grants ACCES, a manual discount gives MODIF_REMISE, a mandatory
                    // payment gives the OBLIGATOIRE pair, and any other line gives the generic
                    // RC_ANY pair.
                    if ((comportement & ComportementReglement.Remise) == ComportementReglement.Remise)
                    {
                        if ((comportement & ComportementReglement.Automatique) == ComportementReglement.Automatique)
                        {
                            DroitRc = CSTRights.ACCES;
                            QuestionRc = CSTRights.ACCES;
                        }
                        else
                        {
                            DroitRc = CSTRights.MODIF_REMISE;
                            QuestionRc = CSTRights.MODIF_REMISE2;
                        }
                    }
                    else if ((comportement & ComportementReglement.mandatory) == ComportementReglement.mandatory)
                    {
                        DroitRc = CSTRights.BLOCAGE_OBLIGATOIRE_ANY;
                        QuestionRc = CSTRights.QUESTION_OBLIGATOIRE_ANY;
                    }
                    else
                    {
                        DroitRc = CSTRights.BLOCAGE_RC_ANY;
                        QuestionRc = CSTRights.QUESTION_RC_ANY;
                    }
                    break;

            }
        }
        #endregion

        #region Reglement
        /// <summary>
        /// Fonction -> Determine la valeur du renduMonnaie
        /// </summary>
        /// <returns>montant du rendu de monnaie</returns>
        public decimal GetRenduMonnaies()
        {
            // Change due is the Rg of the non-positive cash line, so it is zero or negative. It is
            // 0 when no such line exists, or when any espece_donnee line exists whatever its sign.
            ModReg espece = RechercherReg(ComportementReglement.Espece, "-");
            ModReg esGiven = RechercherReg(ComportementReglement.espece_donnee);

            if (espece == null || esGiven != null)
                return 0;
            return espece.Rg;
        }
        #region Remise
        /// <summary>
        /// Savoir si quelqu'un a déjà fait une remise.
        /// </summary>
        /// <param name="SansRB">
        ///  	true si on veux ne pas prendre en compte les remises Retour Bon.
        /// </param>
        public bool RechercherRemiseCaisse(bool SansRB)
        {
            // Scans every valid line without stopping early. Any non-automatic Remise line makes
            // the result true, and so does a RemiseBonretour line when SansRB is false; when SansRB
            // is true, RemiseBonretour lines are skipped.
            bool remise = false;
            foreach (ModReg modreg in GetModRegs())
            {
                if ((modreg.ComportementReglement & (ComportementReglement)0x7F80000) == ComportementReglement.RemiseBonretour)
                {
                    if (SansRB)
                        continue;
                    remise = true;
                }
                if ((modreg.ComportementReglement & ComportementReglement.Remise) == ComportementReglement.Remise
                    && (modreg.ComportementReglement & ComportementReglement.Automatique) != ComportementReglement.Automatique)
                {
                    remise = true;
                }
            }

            return remise;
        }

        /// <summary>
        /// Retour le total des remise de la vente.
        /// </summary>
        public decimal RechercherRemise(ModReg SansLui = null)
        {
            decimal calculRemise = 0;
            foreach (ModReg modreg in GetModRegs())
            {
                // Counts lines that have the Remise bit or the RemiseBonretour family, but only
                // when they are not automatic or are in the RemisePrive family. A bon retour whose
                // bon has GetBonPlusCher true is skipped, and SansLui is left out.
                if ((modreg.ComportementReglement & ComportementReglement.Remise) == ComportementReglement.Remise
                    || (modreg.ComportementReglement & (ComportementReglement)0x7F80000) == ComportementReglement.RemiseBonretour)
                {
                    if (modreg.IsRemiseAuto == false ||
                        (modreg.TypeReglement & (ComportementReglement)0x7F80000) == ComportementReglement.RemisePrive) // Cas Spécifique
                    {
                        if(modreg.IsBonRetour && modreg.GetMetierRetourBon() != null && modreg.GetMetierRetourBon().GetBonPlusCher() == true)
                        {
                            continue;
                        }

                        if (SansLui == null || modreg.Equals(SansLui) == false)
                        {
                            calculRemise += modreg.Rg;
                        }
                    }
                }

            }
            return calculRemise;
        }

        /// <summary>
        /// Retour le total des remise pour le calcul des remises P100.
        /// </summary>
        public decimal RechercherRemiseSansRremiseP100(ModReg SansLui = null)
        {
            // Sums the same discount lines as RechercherRemise, except that automatic discounts
            // count here. Percentage bons retour are skipped, as are RemisePrive lines that are
            // not TagValide or that carry a percentage in InfoCadeaux.
            decimal calculRemise = 0;
            foreach (ModReg modreg in GetModRegs())
            {
                // On ne prend pas en compte les remise achat.
                if ((modreg.ComportementReglement & ComportementReglement.Remise) == ComportementReglement.Remise
                    || (modreg.ComportementReglement & (ComportementReglement)0x7F80000) == ComportementReglement.RemiseBonretour)
                {
                    if (SansLui == null || modreg.Equals(SansLui) == false)
                    {
                        if ((modreg.ComportementReglement & (ComportementReglement)0x7F80000) == ComportementReglement.RemiseBonretour)
                        {
                            norteRo.Metier.Vente.MetierBon metierBonRemise = modreg.GetMetierRetourBon();
                            if (metierBonRemise != null
                                && metierBonRemise.IsPourcentage())
                            {
                                continue;
                            }
                        }
                        // Les remises cadeaux sont des remises en pourcentage surligné qui ne suive pas la même régle.
                        if ((modreg.ComportementReglement & (ComportementReglement)0x7F80000) == ComportementReglement.RemisePrive
                            && (modreg.TagValide == false
                            || (modreg.InfoCadeaux != null && modreg.InfoCadeaux.Pourcentage != null)))
                            continue;

                        calculRemise += modreg.Rg;
                    }
                }
            }
            return calculRemise;
        }

        /// <summary>
        /// Retour la liste de toutes les remise de la vente.
        /// </summary>
        public List<ModReg> GetRemises()
        {
            // Uses the same discount test as the totals above, so GetRemises and GetNotRemises
            // split the valid lines into two sets with no overlap.
            List<ModReg> listeModRegs = new List<ModReg>();
            foreach (ModReg modreg in GetModRegs())
            {
                if ((modreg.ComportementReglement & ComportementReglement.Remise) == ComportementReglement.Remise
                    || (modreg.ComportementReglement & (ComportementReglement)0x7F80000) == ComportementReglement.RemiseBonretour)
                {
                    listeModRegs.Add(modreg);

                }
            }
            return listeModRegs;
        }

        /// <summary>
        /// Retour la liste de tout les reglements qui ne sont pas des remises.
        /// </summary>
        public List<ModReg> GetNotRemises()
        {
            // The exact complement of GetRemises over the valid lines: no Remise bit and not the
            // RemiseBonretour family.
            List<ModReg> listeModRegs = new List<ModReg>();
            foreach (ModReg modreg in GetModRegs())
            {
                if ((modreg.ComportementReglement & ComportementReglement.Remise) != ComportementReglement.Remise
                    && (modreg.ComportementReglement & (ComportementReglement)0x7F80000) != ComportementReglement.RemiseBonretour)
                {
                    listeModRegs.Add(modreg);
                }
            }
            return listeModRegs;
        }


        /// <summary>
        /// Fonction qui permet de répartir les remises
        /// </summary>
        private void _RepartitionRE(decimal MontantRemise, List<DetVte> Detvtes)
        {
            // Spreads a discount over the given lines in proportion to their PVT, adding to any
            // RemiseRE they already have.
            decimal totalHt = 0;  // total hors taxe de la ligne de vente.
            decimal pourcentage; // pourcentage de la ligne de vente par rapport au total HT.
            decimal montantAppliqueDetail; // montant de remise par ligne de vente.
            decimal montantAppliqueTemp = MontantRemise; // compteur temporaire utilisé pour le calcul.

            foreach (DetVte detvt in Detvtes)
            {
                totalHt += detvt.PVT;
            }
            // The ratio is the discount divided by the summed PVT. Every line except the last gets
            // its share rounded with Math.Round, midpoint to even, to TailleDecimal places.
            pourcentage = MontantRemise / totalHt;

            int x = 0;
            foreach (DetVte det in Detvtes)
            {
                if (x < Detvtes.Count - 1)
                {
                    montantAppliqueDetail = Math.Round(det.PVT * pourcentage, _MetierJourneeVente._ParamsValues.LocalComportement.TailleDecimal);
                    det.RemiseRE += montantAppliqueDetail;
                    montantAppliqueTemp -= montantAppliqueDetail;
                }
                else
                {
                    // The last line takes whatever remains, so the shares always add up to
                    // MontantRemise exactly; 10.00 over three lines of 30 gives 3.33, 3.33 and
                    // 3.34.
                    det.RemiseRE += montantAppliqueTemp;
                }
                x++;
            }
        }
        #endregion
        #endregion

        #region Caisse

        /// <summary>
        /// Recherche si on doit ouvrir le tiroir de caisse.
        /// 
        /// </summary>
        public bool IsOpenTiroir()
        {
            // The OpenTiroir option opens the drawer for every sale, before any payment line is
            // read.
            if (_ParamsValues.LocalComportement.OptionVente.OpenTiroir)
                return true;

            string[] ListeReg = new string[] { };
            if (_ParamsValues.LocalComportement.OptionVente.OpenTiroirListeReglement != "")
            {
                // The setting lists type codes separated by spaces and is lowercased, so "CB Chq"
                // yields "cb" and "chq". Each code is compared with the trimmed, lowercased
                // Type_Reg of every valid line.
                ListeReg = _ParamsValues.LocalComportement.OptionVente.OpenTiroirListeReglement.Trim().ToLower().Split(' ');
            }

            foreach (ModReg modreg in GetModRegs())
            {
                // With OpenTiroirES on, a cash line, a cash-given line or a line with the
                // Diveseses bit also opens the drawer.
                if (_ParamsValues.LocalComportement.OptionVente.OpenTiroirES == true)
                {
                    if (modreg.TypeReglement == ComportementReglement.Espece
                    ||  modreg.TypeReglement == ComportementReglement.espece_donnee
                    || (modreg.ComportementReglement & ComportementReglement.Diveseses) == ComportementReglement.Diveseses)
                    {
                        return true;
                    }
                }

                foreach (string regFix in ListeReg)
                {
                    if (regFix == modreg.Type_Reg.ToLower().Trim())
                        return true;
                }
            }
            return false;
        }

		#endregion

        #region Vendeurs

        public Vendeur GetVendeur()
        {
            // Returns the seller last set on this sale, either by SetVendeur or by the query
            // callback in _GetVendeur.
            return _Vendeur;
        }

        /// <summary>
        /// Mettre le vendeur a jours.
        /// 
        /// </summary>
        public void SetVendeur(ContexteMetier ContexteMetier, long No_Vendeur)
        {
            // The seller object comes from the day-wide cache, so other sales of the day may hold
            // the same instance.
            _Vendeur = _GetVendeur(ContexteMetier, No_Vendeur);
        }

        /// <summary>
        /// Cherche s'il se trouve dans la base de données et le retourne ou le cree avec les information du code .
        /// </summary>
        internal Vendeur _GetVendeur(ContexteMetier ContexteMetier, long No_Vendeur)
        {
            // Sellers are cached for the day in _DicVendeur, keyed by seller number, so the query
            // runs only when the number is missing.
            if (_MetierJourneeVente._DicVendeur.ContainsKey(No_Vendeur) == false)
            {
                ContexteMetier.SQLReader("SELECT ru.code_user, ru.nom ,ru.prenom ,v.no_vendeur, ru.no_rev_user FROM vendeur AS v LEFT JOIN rev_user AS ru USING(no_rev_user) WHERE v.no_vendeur = " + No_Vendeur, (SQLReaderResult data) =>
                {
                    // Each row builds a Vendeur from code_user read as Int32, the last name, the
                    // first name, the seller number and the user number. It also becomes this
                    // sale's current seller.
                    long VendNoRevUser = data.DataReader.GetInt64(4);
                    Vendeur vendeur = new Vendeur(data.DataReader.GetInt32(0), data.DataReader.GetString(1), data.DataReader.GetString(2), data.DataReader.GetInt64(3), data.DataReader.GetInt64(4)); ;
                    _Vendeur = vendeur;
                    lock (_MetierJourneeVente._DicVendeur)
                    {
                        lock (_MetierJourneeVente._DicVendeur)
                        {
                            // The entry is added only if it is still absent, so a concurrent fill
                            // cannot add the same key twice.
                            if (_MetierJourneeVente._DicVendeur.ContainsKey(No_Vendeur) == false)
                                _MetierJourneeVente._DicVendeur.Add(No_Vendeur, vendeur);
                        }
                    }
                });
            }
            // The result is read from the cache, so the number must exist in "vendeur"; when the
            // query returns no row, nothing was stored under that key.
            return _MetierJourneeVente._DicVendeur[No_Vendeur];
        }

        /// <summary>
        /// Recherche d'un caissier passer en parametre.
        /// </summary>
        public void SetCaissier(ContexteMetier ContexteMetier, long No_Vendeur)
        {
            // SetVendeur fills the cache that the lookup below relies on. The cashier number then
            // goes onto the sale row, and the user's number, code and names are copied into
            // rev_caissier.
            SetVendeur(ContexteMetier, No_Vendeur);
            _LigVte["no_vendeur"] = No_Vendeur;

            TClassTable rev_caissier = _LigVte.GetTable("rev_caissier");
            Vendeur vendeur = _MetierJourneeVente._DicVendeur[No_Vendeur];

            rev_caissier["no_rev_user"] = vendeur.No_Rev_User;
            rev_caissier["code_user"] = vendeur.Code_Vendeur;
            rev_caissier["nom"] = vendeur.Nom;
            rev_caissier["prenom"] = vendeur.Prenom;
        }
        #endregion
        #endregion
    }
}
