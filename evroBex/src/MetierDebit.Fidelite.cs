/*
 * Handles the loyalty side of a sale debit: it totals the tax refund, lists the VAT lines, and
 * hands loyalty processing to an IFid strategy stored on MetierJourneeVente, which is chosen from
 * the client card's options. Counters, points and most sale fields are read and written directly
 * in the _LigVte row, so each property here is a view onto that row. Loyalty and card discounts
 * live in ModReg payment lines, which are found by their ComportementReglement and kept valid
 * through TagValide. AddFidelite, SetCadeaux and FinFidelite take a lock on MetierJourneeVente and
 * share the _IFEntrant flag. Filtrage runs SQL queries built from the card's XML filters to mark
 * each item Active, Desactive or Inconnue for each filter index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using Filters;

using LoadResources;

using logger;
using RepMetier;
using RepCommon;
using RepCommon.Constantes;


using TemplateObjet;

using TemplateObjet.ParamsControl;

using RepGestionBase;
using RepGestionBase.Replication;

using RepGestionSQL;

using ralrifen_Clients;

using norteRo;
using norteRo.QueVeuxTu;

using norroZo;

namespace evroBex
{		
			/// <summary>
			/// Description résumée de MetierDebit.
			/// </summary>
			public partial class MetierDebit:CMetier
			{

		#region fonction calcul detaxe
	/// <summary>
	/// Discounts are recomputed first so that each det.TVA reflects them; the VAT of every detail
	/// line is then summed and optionally rounded up to a whole unit.
	/// </summary>
	private decimal _CalCulDetaxe()
		{			
			decimal sommedetaxe=0;
			
			Calcule_Remise_Article(false);
			
			foreach(DetVte det in GetDetVtes())
			{					
				sommedetaxe+=det.TVA;
			}
			
			// With DetaxeSup set, a refund of 12.30 becomes 13, while 12.00 stays 12.
			if(_ParamsValues.LocalComportement.OptionVente.DetaxeSup) sommedetaxe=_DeviceSup(sommedetaxe);

			return sommedetaxe;
		}


    /// <summary>
    /// Acts as a ceiling: 12.30 truncates to 12, which is below the value, so it becomes 13; -2.5
    /// truncates to -2, which is already above the value, so -2 is kept.
    /// </summary>
    private decimal _DeviceSup(decimal ValeurDevise)
	{
		decimal retour;

		retour=Math.Truncate(ValeurDevise);
		if(retour<ValeurDevise)retour++;

			return retour;
	}	
	
	//retour des montants de tvavtes
	public List<TVAVte> GetTVAVtes(){
					
			// Builds one TVAVte for each displayed row of the "tvavte" table.
			List<TVAVte> retour=new List<TVAVte>();
			
			foreach(TClassTable item in ((TClassTable)_LigVte.GetTables("tvavte")).A_Afficher)
			{
				TVAVte tVAVte=new TVAVte(this,item);

				retour.Add(tVAVte);
			}
			// Sorts the list in ascending order of Taxe, so the lowest rate comes first.
			retour.Sort(delegate(TVAVte x, TVAVte y) {
				return x.Taxe.CompareTo(y.Taxe);
			});
			
			return retour;
		}
	#endregion
				public int MinPoint{
					get{
						// With no strategy chosen yet, Int32.MaxValue means no point total can
						// reach the minimum.
						if(MetierJourneeVente._IFid==null) return Int32.MaxValue;
						return MetierJourneeVente._IFid.MinPoint;
					}
				}
				
				public void AddFidelite()
				{					
					// The auto-stop check comes before the lock, so a stopped debit never touches
					// the shared strategy.
					if(ArretAutoFid()) return;
					lock(MetierJourneeVente)
					{
						// A C# lock can be re-entered by the same thread, so _IFEntrant is what
						// blocks a nested call made while one of these loyalty methods is running;
						// the nested call returns without doing anything.
						if(_IFEntrant) return;

						_IFEntrant=true;
						try{
							// The strategy is created lazily on first use and then reused by the
							// later calls.
							if(MetierJourneeVente._IFid==null)
								MetierJourneeVente._IFid=ChoixIFid();
							MetierJourneeVente._IFid.AddFidelite(this);
						}
						finally {_IFEntrant=false;}
					}
				}
				/// <summary>
				/// Unlike AddFidelite and FinFidelite, this method always chooses a new strategy,
				/// so it matches the card as it is now; gifts are set first and points are added
				/// afterwards.
				/// </summary>
				public void SetCadeaux(ContexteMetier ContexteMetier)
				{
					lock(MetierJourneeVente)
					{
						if(_IFEntrant) return;
						_IFEntrant=true;
						try{
							MetierJourneeVente._IFid=ChoixIFid();
							MetierJourneeVente._IFid.SetCadeaux(ContexteMetier,this);
							// The return inside the try still runs the finally, so _IFEntrant is
							// reset.
							if(ArretAutoFid()) return;
							MetierJourneeVente._IFid.AddFidelite(this);
						}
						finally {_IFEntrant=false;}
					}
				}
				//Retourne les instructions pour execution en fin de debit Fidélité
				public Instructions FinFidelite()
				{
					lock(MetierJourneeVente)
					{
						// A re-entrant call gets an empty instruction set instead of running the
						// end-of-debit processing twice.
						if(_IFEntrant) return new Instructions();
						_IFEntrant=true;
						try{
							if(MetierJourneeVente._IFid==null)
								MetierJourneeVente._IFid=ChoixIFid();
							return MetierJourneeVente._IFid.FinFidelite(this);
						}
						finally {_IFEntrant=false;}
					}
				}
				/// <summary>
				/// A debit without a card, or with a card type that has no option, gets
				/// StandardIFid; a card option selects the progressive or multi-card plugin.
				/// </summary>
				private IFid ChoixIFid()
				{
					try{
						if(IsCarte())
						{
							if(MetierCarteClient?.MetierTypeCarteClientOriginal?.GetOptionCarte()==null)
								return new StandardIFid();
							switch(MetierCarteClient?.MetierTypeCarteClientOriginal?.GetOptionCarte()?.PluginFID)
							{
								case PluginFID.FidCarteProgressive:
									return new FidCarteProgressive();
								case PluginFID.FidCarteMultiCarte:
									return new FidCarteMultiCarte();
							}
						}
					}catch{}
					// Reached for any other PluginFID value and also when the lookup threw,
					// because the empty catch swallows the exception.
					return new StandardIFid();
				}
				

				
				
		#region Compteur de debit
	/// <summary>
	/// Resets every counter and neutralises the card-client discount line, if there is one: no
	/// gift, a zero amount and not valid.
	/// </summary>
	internal void AnnuleBonnusCarte(){
				CompteurAZero();
			ModReg modReg=RechercherRemise(ComportementReglement.RemiseCarteClient);
			if(modReg!=null){
				modReg.InfoCadeaux=null;
				modReg.Rg=0;
				modReg.TagValide=false;
			}
			}
			
			/// <summary>
			/// Clears both the saved counters and their Tmp copies; SetNPoint(0) also zeroes
			/// pointflottant.
			/// </summary>
			internal void CompteurAZero()
		{
			N_Article=0;
			N_Passage=0;
			SetNPoint(0);
			MontantCadeaux=0;
			Vente=0;
			_Totalpoint=0;
			TmpN_Article=0;
		   	TmpN_Passage=0;
			TmpMontantCadeaux=0;
			TmpVente=0;		
			ResetCadeaux();
		}
	internal int N_Point
			{
			//*** accès champs 2
				get{return (int)_LigVte["n_point"];}
				// The getter unboxes directly, so a null n_point throws, whereas CptBonus and
				// CarteIndex map null to 0.
				set{_LigVte["n_point"]=value;}
			}
	
	internal int CptBonus
			{
				get{return (_LigVte["cptbonus"]?? 0).ToInt32();}
				set{_LigVte["cptbonus"]=value;}
				
			}
	internal int CarteIndex
			{
				get{return (_LigVte["carteindex"]?? 0).ToInt32();}
				set{_LigVte["carteindex"]=value;}
			}
	
	/// <summary>
	/// Sums the fixed and the floating points, counting a null pointflottant as 0; for example,
	/// n_point 0 with pointflottant 40 gives 40.
	/// </summary>
	internal int N_PointFull
			{
			//*** accès champs2
			get{return (int)_LigVte["n_point"]+((_LigVte["pointflottant"]==null)?0:((int)_LigVte["pointflottant"]));}
			}
		/// <summary>
		/// Accumulateur d'article servant à la gestion de la remise N=X
		/// </summary>
		public int N_Article
			{
			get{return (int)_LigVte["n_article"];}
			internal set{_LigVte["n_article"]=value;}
			}
		/// <summary>
		/// Compteur de passage
		/// </summary>
		public int N_Passage
			{
			get{return (int)_LigVte["n_passage"];}
			internal set{_LigVte["n_passage"]=value;}
			}
		
		/// <summary>
		/// accumulateur de montant de cadeaux
		/// </summary>
		public decimal MontantCadeaux  
			{
			get{return (decimal)_LigVte["montant_cadeaux"];}
			internal set{_LigVte["montant_cadeaux"]=value;}
		}
		
		/// <summary>
		/// Montant de la vente cumulée
		/// </summary>
		public decimal Vente 
			{
			get{return (decimal)_LigVte["vente"];}
			internal set{_LigVte["vente"]=value;}
			}
						
			/// <summary>
		/// Accumulateur temporaire d'article servant à la gestion de la remise N=X
		/// </summary>
		internal int TmpN_Article
			{
				// The Tmp getters return 0 when the field is null, while N_Article, N_Passage,
				// MontantCadeaux and Vente unbox directly and would throw.
				get{
					if(_LigVte["tmpn_article"]!=null)
						return (int)_LigVte["tmpn_article"];
					return 0;
				}
				set{_LigVte["tmpn_article"]=value;}
			}
		/// <summary>
		/// Compteur temporairede passage
		/// </summary>
		internal int TmpN_Passage
			{
			get{
				if(_LigVte["tmpn_passage"]!=null)
					return (int)_LigVte["tmpn_passage"];
				return 0;
			}
			set{_LigVte["tmpn_passage"]=value;}
			}
		
		/// <summary>
		/// accumulateur temporaire de montant de cadeaux
		/// </summary>
		internal decimal TmpMontantCadeaux  
			{
				get{
					if(_LigVte["tmpmontantcadeaux"]!=null)
						return (decimal)_LigVte["tmpmontantcadeaux"];
					return 0m;
				}
				set{_LigVte["tmpmontantcadeaux"]=value;}
			}
		
		/// <summary>
		/// Montant temporaire de la vente cumulée
		/// </summary>
		internal decimal TmpVente 
			{
				get{
					if(_LigVte["tmpvente"]!=null)
						return (decimal)_LigVte["tmpvente"];
					return 0m;
				}
				set{_LigVte["tmpvente"]=value;}
			}
		
		
		/// <summary>
		/// Both fields are cleared first. A positive value goes to pointflottant when the card's
		/// point option is floating, and to n_point otherwise. With no card or no point option, a
		/// positive value is dropped and stays 0. A negative value always goes to n_point. For
		/// example, 15 with floating points gives n_point 0 and pointflottant 15.
		/// </summary>
		public void SetNPoint(int Point)
			{
				N_Point=0;
				_LigVte["pointflottant"]=0;
				if(Point > 0)
				{
					if(IsCarte())
					{
						TPoint Option=MetierCarteClient.MetierTypeCarteClient.GetOptionPoint();
						if(Option!=null)
						{
							if(Option.PointFlottant) {
								_LigVte["pointflottant"]=Point;
								N_Point=0;
							}
							else 
							{
								N_Point=Point;
								_LigVte["pointflottant"]=0;
							}
						}
					}
				}
				else if(Point < 0)
				{
					N_Point=Point;
				}
			}
		/// <summary>
		/// Finds or creates the card-client discount line and attaches the gift details. When a
		/// percentage is given, InfoCadeaux.Montant is cleared, but RgSaisie still takes Montant if
		/// it is not null. TagValide uses a lifted comparison, so a null Montant counts as valid
		/// and only 0 makes the line invalid.
		/// </summary>
		internal ModReg GestionRemiseRF(decimal? Montant,decimal? P100)
			{
				//*** Remises et fidélités
				ModReg modReg=RechercherRemise(ComportementReglement.RemiseCarteClient);
				if(modReg==null)
					modReg=AddModReg(ComportementReglement.RemiseCarteClient,Montant);
				
				MetierCarteClient.InfoCadeaux InfoCadeaux=new MetierCarteClient.InfoCadeaux();
				InfoCadeaux.Montant=Montant;
				InfoCadeaux.Pourcentage=P100;
				
				if (InfoCadeaux.Pourcentage.HasValue) { InfoCadeaux.Montant=null; }
				
				if(Montant!=null) modReg.RgSaisie=(decimal)Montant;
				
				modReg.InfoCadeaux=InfoCadeaux;
				modReg.TagValide=(Montant!=0);

				return modReg;
			}
		

		private	ModReg GestionRemiseRU(decimal Montant)
			{
				ModReg modReg=RechercherRemise(ComportementReglement.RUCarteClient);
				if(modReg==null)
					modReg=AddModReg(ComportementReglement.RUCarteClient,Montant);
				// When automatic processing is stopped, the amount is left as it is and validity
				// follows the existing Rg.
				if(ArretAutoTraitement()) 
				{
					modReg.TagValide=modReg.Rg!=0;
					return modReg;
				}
				modReg.Rg=Montant;
				modReg.TagValide=(Montant!=0);
				
				return modReg;
			}
			
		#endregion



		#region Traitement de remise coté metier
	/// <summary>
	/// Caps a discount at the debit amount. When both values are non-negative, Rg 50 against a
	/// debit of 30 returns 30. Otherwise the bound works the other way: Rg -50 against a debit of
	/// -30 returns -30.
	/// </summary>
	internal decimal ControlRemise(decimal Rg,decimal MontantDebit)
		{
			if((Rg>=0)&&(MontantDebit>=0)){

				if(Rg>MontantDebit)
				{
					return MontantDebit;
				 }
				}
			else  
				if(Rg<MontantDebit)
				{
				return MontantDebit;
				}

		return Rg;
		}
				
		#endregion
				#region Fidélités
				
			public bool IsErreurFid(){
					//Utilisé à la finalisation du débit comme controle des remises
					bool erreur=false;
					// Using more points than were earned is an error.
					if(GetTotalPoint()-GetTotalPointUse() <0) erreur=true;
					ModReg mr=RechercherReg(ComportementReglement.RFCarteClient);
					// A loyalty line that is not valid is ignored, so a deactivated discount
					// cannot raise an error.
					if(mr!=null && !mr.TagValide) mr=null; // adaptation si désacivation
					
					// An active loyalty discount larger than the detail total is also an error.
					if(mr!=null && (mr.Rg > GetTotalDetail())) erreur=true;
					return erreur;
				}
			/// <summary>
			/// Returns true only when the loyalty line exists and is valid; montantremise is left
			/// unchanged otherwise.
			/// </summary>
			public bool IsFidActive(ref decimal montantremise){
					ModReg mr=RechercherReg(ComportementReglement.RFCarteClient);
					if(mr!=null)
					{
						if(!mr.TagValide)
		   					mr=null;
		   				else
		   					montantremise=mr.Rg;
					}
					
					return mr!=null;
				}
			public bool IsFidDesActive(ref decimal montantremise){
					ModReg mr=RechercherReg(ComportementReglement.RFCarteClient);
					if(mr!=null)
					{
						// Unlike IsFidActive, a line that is not valid but is flagged
						// Desactivation still counts and reports its Rg.
						if(!mr.TagValide && !mr.Desactivation)
		   					mr=null;
		   				else
		   					montantremise=mr.Rg;
					}
					
					return mr!=null;
				}
			
			/// <summary>
			/// RFActive and RFDesactive only toggle the Desactivation flag and do nothing when
			/// there is no loyalty line.
			/// </summary>
			public void RFActive()
			{
				ModReg mr=RechercherReg(ComportementReglement.RFCarteClient);
				if(mr!=null) mr.Desactivation=false;
			
			}
			public void RFDesactive()
			{
				ModReg mr=RechercherReg(ComportementReglement.RFCarteClient);
				if(mr!=null) mr.Desactivation=true;
			}		
		#endregion
		#region Fonctions frontend
		/// <summary>
		/// Checked in order: barcode gift, percentage, amount, model criterion, then nothing. Only
		/// the article cases return a new detail line; the discount cases update the existing
		/// loyalty line and return null. The final branch clears and invalidates that line.
		/// </summary>
		public DetVte AddCadeaux(ContexteMetier ContexteMetier,MetierCarteClient.InfoCadeaux InfoCadeaux)
			{
				DetVte detVte=null;
				if (InfoCadeaux.code_barre!=null) {
					detVte=AddDetail(ContexteMetier,InfoCadeaux.code_barre,TAction.TAAjouteArticle,1,0);
					detVte.InfoCadeaux=InfoCadeaux;
				}
				else if(InfoCadeaux.Pourcentage!=null){
				  ModReg mr=RechercherReg(ComportementReglement.RFCarteClient);
				  if(mr!=null) {
				   	mr.InfoCadeaux=InfoCadeaux;
				   	mr.TagValide=true;
				  }
				}
				else if(InfoCadeaux.Montant!=null){
				  ModReg mr=RechercherReg(ComportementReglement.RFCarteClient);
				  if(mr!=null) {
				   	mr.InfoCadeaux=InfoCadeaux;
				   	mr.TagValide=true;
				  }
				}
				else if (InfoCadeaux.No_CritMod!=null) { 
					detVte=AddDetail(ContexteMetier,InfoCadeaux.No_CritMod,InfoCadeaux.No_LibTaille,null,TAction.TAAjouteArticle,1,0);
					detVte.InfoCadeaux=InfoCadeaux;
				}
				else {
				  ModReg mr=RechercherReg(ComportementReglement.RFCarteClient);
				  if(mr!=null) {
				   	mr.InfoCadeaux=null;
				   	mr.TagValide=false;
				  }	
				}
				
				return detVte;
			}
		// recalcul de la remise sur les cadeaux fidélités
			public static void RfCalcul(object sender, EventArgs e)
			{
				// Event handler: the sender must be the loyalty ModReg, and the cast throws
				// otherwise. When automatic processing is stopped, the amount is not recomputed;
				// outside the end of the debit, only validity is refreshed from the stored rg.
				ModReg ModReg=(ModReg) sender;

				if(ModReg.MetierDebit.ArretAutoTraitement()) {
					if(!ModReg.MetierDebit.ArretAutoFinDebit())
						ModReg.TagValide=ModReg._ModReg["rg"]!=null && (decimal)ModReg._ModReg["rg"]!=0;
					return;
				}
				
				// Locks the payment line so that two recalculations on the same line cannot
				// interleave.
				lock(ModReg)
				{
					if(ModReg.InfoCadeaux!=null)
					{
					MetierDebit MetierDebit=ModReg.MetierDebit;
					MetierTypeCarteClient MetierTypeCarteClient=MetierDebit.MetierCarteClient?.MetierTypeCarteClient;
					
					decimal Net=0;
					
					int cadeaux=0;
					int points=0;
					decimal TotalDetail=MetierDebit.GetTotalDetail();
					// Without a strategy or a card type, the whole detail total is the base;
					// otherwise the strategy computes the card-eligible net.
					if(MetierDebit.MetierJourneeVente._IFid==null||MetierTypeCarteClient==null) {
						Net=TotalDetail;
					}
					else{
						TOptionCarte opt=MetierTypeCarteClient.GetOptionCarte();
						MetierDebit.MetierJourneeVente._IFid.CalculTotalCarte(MetierDebit,ref Net,ref cadeaux, ref points,opt,null);
					}
					// Negative payments such as return vouchers are taken off both bases.
					decimal MontantDebit=TotalDetail-MetierDebit.GetTotalRegNegatif(); // montant débit en tenant compte des billets de retours
					decimal NetDebit=Net-MetierDebit.GetTotalRegNegatif();
					decimal Remise=0;
					// A cheque gift leaves Remise at 0.
					if(ModReg.InfoCadeaux!=null && !ModReg.InfoCadeaux.cheque)
					{
						// A fixed amount is capped at MontantDebit. A percentage is applied to
						// NetDebit, rounded with the card's Arrondi to TailleDecimal, and then
						// capped at NetDebit; for example, NetDebit 80 with Pourcentage 0.1 gives
						// 8 before rounding.
						if(ModReg.InfoCadeaux.Montant!=null)
							Remise=MetierDebit.ControlRemise((decimal)ModReg.InfoCadeaux.Montant,MontantDebit);
						
						else
							if(ModReg.InfoCadeaux.Pourcentage!=null)
							Remise=MetierDebit.ControlRemise(
									MetierDebit.MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().Arrondi.Round(NetDebit*(decimal)ModReg.InfoCadeaux.Pourcentage,MetierDebit._ParamsValues.LocalComportement.TailleDecimal),
									NetDebit
												 );

					}
					
					// Protection de la remise par fidélité
					if(ModReg._ModReg["locking"]==null || (int)ModReg._ModReg["locking"]==0)
					{
						// When the row is not already locked, locking is set to 1 while RgSaisie
						// is written and is reset to 0 in the finally block, even if the write
						// throws.
						try{
							
						ModReg._ModReg["locking"]=1;
							ModReg.RgSaisie=Remise;
						}
						finally{
							ModReg._ModReg["locking"]=0;
						}
					}
					else
						ModReg.RgSaisie=Remise;
					}
					// Validity follows the stored rg, not the local Remise, so a zero or null rg
					// leaves the line invalid.
					ModReg.TagValide=(ModReg._ModReg["rg"]!=null && (decimal)ModReg._ModReg["rg"]!=0);
				}
				
			}
		
		#endregion
		/// <summary>
		/// Filtrage des articles en fonction du débit en cours
		/// </summary>
		/// <param name="ContexteMetier"></param>
		/// <param name="DetVte"></param>
  		public void Filtrage(ContexteMetier ContexteMetier,DetVte DetVte)
		{
			// Wraps the single detail line in a list so that both overloads share one path.
			List<DetVte> listVte=new List<DetVte>();
			listVte.Add(DetVte);
			Filtrage(ContexteMetier,listVte);
		}
  		/// <summary>
  		/// Filtrage des articles perttinents en fonction du débit en cours
		/// </summary>
  		/// <param name="ContexteMetier"></param>
		/// <param name="ListVte"></param>
  		public void Filtrage(ContexteMetier ContexteMetier,List<DetVte> ListVte)
		{
			 
			// Only card sales are filtered. Index 1 is the card's general filter, and indexes 2 to
			// 4 are the Remise1 to Remise3 filters of a certified card. One FilterComponent is
			// reused, with XMLFilter replaced before each pass.
			if(IsCarte())
			{

				FilterComponent filtercomponent =ContexteMetier.CreateFilter("");
					if(MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().Filtre)
				{
					filtercomponent.XMLFilter=MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().DonneeFiltre;
					filtrage(ContexteMetier,filtercomponent, ListVte, 1);
				}

				if (MetierCarteClient.MetierTypeCarteClient.GetOptionCarte().ActionCarte==TypeCarte.TCCertifiee)
				{
					if(MetierCarteClient.MetierTypeCarteClient.GetOptionRemise().Remise1.Actif)
					{
						filtercomponent.XMLFilter=MetierCarteClient.MetierTypeCarteClient.GetOptionRemise().Remise1.Filtre;
						filtrage(ContexteMetier, filtercomponent, ListVte, 2);
						
					}
					if(MetierCarteClient.MetierTypeCarteClient.GetOptionRemise().Remise2.Actif)
					{
						filtercomponent.XMLFilter=MetierCarteClient.MetierTypeCarteClient.GetOptionRemise().Remise2.Filtre;
						filtrage(ContexteMetier, filtercomponent, ListVte, 3);
						
					}
					if(MetierCarteClient.MetierTypeCarteClient.GetOptionRemise().Remise3.Actif)
					{
						filtercomponent.XMLFilter=MetierCarteClient.MetierTypeCarteClient.GetOptionRemise().Remise3.Filtre;
						filtrage(ContexteMetier, filtercomponent, ListVte, 4);
					}
				}
			}
		}
		
		/// <summary>
		/// Items with an unknown code are marked Inconnue. Model-criterion items and sub-family
		/// items are gathered into id lists, queried, and then marked Active when the filtered
		/// query returns their id and Desactive otherwise.
		/// </summary>
		private void filtrage(ContexteMetier ContexteMetier, FilterComponent filtercomponent,List<DetVte> ListVte,int index)
			{
				string lstcritmod="";
				string lstsousfamille="";
				foreach(DetVte dv in ListVte)
				{
					if(dv.IsCodeInexistant())
						dv.SetOptionCarteComportement(index,OptionCarteComportement.Inconnue);
						
					else if(dv.IsCritMod)
						lstcritmod+=", "+dv.GetNoCritMod().ToString();
						else if(dv.IsVteRFS)
							lstsousfamille+=", "+dv.GetNoSousFamille().ToString();
				}
				
				if(lstcritmod.Length>0)
				{
					// Removes the leading separator, so ", 12, 15" becomes "12, 15".
					lstcritmod=lstcritmod.Substring(2);
					
					string query=string.Format("SELECT c.no_critmod FROM critmod AS c LEFT JOIN modele AS m ON(m.no_modele = c.no_modele) WHERE c.no_critmod IN ({0})",lstcritmod);
					// FilterQuery receives the base query before SQLFilter is read; a non-empty
					// filter is then appended with AND.
					filtercomponent.FilterQuery(query);
					string filtersql=filtercomponent.SQLFilter;
					if(filtersql!="") query+=" AND "+filtersql;

					List<long> lstlong =ContexteMetier.SqlList<long>(query);
					foreach(DetVte d in ListVte)
					{
						if(!d.IsCodeInexistant() && d.IsCritMod)
							d.SetOptionCarteComportement(index,lstlong.Contains(d.GetNoCritMod().Value)?OptionCarteComportement.Active:OptionCarteComportement.Desactive);
					}
					
				}
				
				if(lstsousfamille.Length>2)
				{
					lstsousfamille=lstsousfamille.Substring(2);
					
					// Same pass for sub-family items, using the sous_famille table.
					string query=string.Format("SELECT sf.no_sous_famille FROM sous_famille AS sf WHERE sf.no_sous_famille IN ({0})",lstsousfamille);
					filtercomponent.FilterQuery(query);
					string filtersql=filtercomponent.SQLFilter;
					if(filtersql!="") query+=" AND "+filtersql;

					List<long> lstlong =ContexteMetier.SqlList<long>(query);
					foreach(DetVte d in ListVte)
					{
						if(!d.IsCodeInexistant() && d.IsVteRFS)
							d.SetOptionCarteComportement(index,lstlong.Contains(d.GetNoSousFamille().Value)?OptionCarteComportement.Active:OptionCarteComportement.Desactive);
					}
				}
			}
		
		/// <summary>
		/// Référence à laquelle le debit est rattaché
		/// </summary>
		public object Metierbon{get; private set;}
		/// <summary>
		/// Sums the return discount of every detail line, counting null as 0.
		/// </summary>
		public decimal remiseRetour()
			{
				decimal remises=0;
							
							foreach(DetVte ddd in GetDetVtes())
							{
								remises+=ddd.remiseretour??0;
							}
							
				return remises;
			}
		/// <summary>
		/// Uses the stored heure first, then the first detail line's time, and falls back to the
		/// current time.
		/// </summary>
		public System.DateTime GetLigVteHeure()
		{
			if(_LigVte["heure"]!=null) return (System.DateTime)_LigVte["heure"];
			
			List<DetVte> vtes=GetDetVtes();
			if(vtes.Count>0)
				return vtes[0].Heure;

			return DateTime.Now;
			
		}
		
		public System.DateTime Heure
		{
			get
			{
			if(_LigVte["heure"]!=null) return (System.DateTime)_LigVte["heure"];
			
			List<DetVte> vtes=GetDetVtes();
			if(vtes.Count>0)
				return vtes[0].Heure;

			return DateTime.Now;
			
			}
			// The setter writes heureforce, which the getter does not read.
			internal set{_LigVte["heureforce"]=value;}
		}
		
		public void SetLigVteHeure(System.DateTime Heure)
		{
			// The forced time is recorded only while the day is importing.
			if(MetierJourneeVente.Importation)
				_LigVte["heureforce"]=Heure;
		}
		
		public System.Nullable<bool> GetModeEcole()
		{
				return (System.Nullable<bool>)_LigVte["modeecole"];
		}

		
		public System.Nullable<long> GetLigVteNoLigVte()
			{
			return (System.Nullable<long>)_LigVte["no_ligvte"];
			}

		public System.Nullable<long> NoLigVte
		{
			get
			{
				return (System.Nullable<long>)_LigVte["no_ligvte"];
			}
			set
			{
				_LigVte["no_ligvte"]=value;
			}
		}

		public string GetLigVteLibelle()
		{
			return ((string)_LigVte["libelle"]);
		}
		public string GetLigVteMessage()
		{
			return ((string)_LigVte["message"]);
		}
		public string GetLigVteTag()
		{
			return ((string)_LigVte["tag"]);
		}
		public string GetLigVteTagMeta()
		{
			return ((string)_LigVte["tagmeta"]);
		}
		public void SetLigVteLibelle(string Libelle)
		{
			_LigVte["libelle"]=Libelle.Trim();
		}
		public void SetLigVteLibelle(ContexteMetier ContexteMetier, string Libelle)
		{
				// For a sale that already exists, the change is written to the NF525 audit log and
				// the trimmed label is sent for replication, keyed on no_ligvte; the local label
				// is set in every case.
				if(!IsCreation())
				{
					string s="";
					// A non-empty old label produces the "replaced" message; a null or empty one
					// produces the "modified" message.
					if(((string)_LigVte["libelle"])!="" && _LigVte["libelle"]!=null)
					{
						s= LoadResources.LoadPack.StringFormat("Le libellé de la vente [{0}] est remplacé par [{1}]", _LigVte["libelle"], Libelle);

					}
					else
						s= LoadResources.LoadPack.StringFormat("Le libellé de la vente modifié en [{0}]", Libelle);
					ContexteMetier.Logs.NF525.AuditFonctionEditeur(logger.FonctionEditeurAuditNF525.Import1,s);
					
					ContexteMetier.SendToReplicateur(new RepGestionBase.Replication.InsUpdateMagic("ligvte",
                     new RepGestionBase.Replication.Field("libelle", Libelle.Trim()),GetLigVteNoLigVte()),
                     RepPriorities.RepP02_HauteMaison,JobTypes.RepTypeTransactions);
				}
				
				SetLigVteLibelle(Libelle);
		}

		public void SetLigVteTag(string tag)
		{
			_LigVte["tag"]=tag;
		}
		public void SetLigVteTagMeta(string tagmeta)
		{
			_LigVte["tagmeta"]=tagmeta;
		}
		
		public void SetLigVteMessage(string Libelle)
		{
			_LigVte["message"]=Libelle;
		}
		

		internal void SetLigVteExterieur(bool Exterieur=true)
			{
				_LigVte["exterieur"]=Exterieur;
			}

		public bool GetLigVteExterieur()
			{
				return (bool)_LigVte["exterieur"];
			}

		public string GetLigVteCodePostal()
			{
				return (string)_LigVte["code_postal"];
			}

		public void SetLigVteCodePostal(string CodePostal)
			{
				_LigVte["code_postal"]=CodePostal;
			}

		public System.Nullable<int> GetLigVteNLigne()
			{
				return (System.Nullable<int>)_LigVte["n_ligne"];
			}

		public System.Nullable<decimal> GetLigVtePVTHT()
			{
				return (System.Nullable<decimal>)_LigVte["pvtht"];
			}

		public System.Nullable<decimal> GetLigVtePVTTTC()
			{
				return (System.Nullable<decimal>)_LigVte["pvtttc"];
			}

		public System.Nullable<long> GetLigVteNDebit()
			{
				return (System.Nullable<long>)_LigVte["n_debit"];
			}

	int GetFlag()
    {
                // Bit 0 of flag marks a debit on hold.
                return (int) _LigVte["flag"];
			}

		public bool GetLigVteAnnulation()
			{
				return (bool)_LigVte["annulation"];
			}

		public bool GetLigVteDebitEnAttente()
			{
				// A non-zero NumeroTmp also counts as on hold; for example, flag 5 gives 5 & 1 =
				// 1, which is true.
				return (GetFlag() & 1)==1 || NumeroTmp!=0;
			}
		
		[Obsolete()]
		internal void SetLigVteDebitEnAttente(bool Attente=true)
			{
				// Only bit 0 changes and the other bits are kept: setting it on flag 4 gives 5,
				// and clearing it on 5 gives 4.
				if (Attente) {_LigVte["flag"]=GetFlag() | 1 ; }
				else {_LigVte["flag"]=GetFlag() & ~1 ;}
				
			}

		public TypeDebit GetLigVteTypeDebit()
			{
				return (TypeDebit)_LigVte["typevente"];
			}

		internal void SetLigVteNoEntVte(long no_entvte)
			{
				_LigVte["no_entvte"]=no_entvte;
			}

		public long GetLigVteNoRevEntite()
		{
		  return (long)_LigVte["no_rev_entite"];
		}
			}
		}
