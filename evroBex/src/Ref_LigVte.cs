/*
 * Declares the table mapping tree for a sale. Each TRefTable subclass names one table and may set
 * its access mode; its EvConstruction handler attaches child table references to e.Parent and
 * registers field settings. Ref_LigVte is the root: it hangs detail lines, payments, the client
 * card, entity, cashier, VAT lines and order links under ligvte. Each child repeats the same
 * pattern, down to the article, model, classification and currency tables. The tree therefore
 * unfolds level by level as each parent is built, and an empty handler adds nothing below its
 * table.
 */
using System;
using ralrifen_Clients;
using norteRo.Metier.Vente;
using RepCommon;
using RepGestion;
using RepGestionBase;
using RepGestionBase.Replication;
using RepGestionSQL;
using RepMetier;
using Filters;
using TemplateObjet;
using PlugIns;
using norteRo;


namespace evroBex
{
  public partial class MetierDebit : CMetier
  {
    #region TRefLigVte
    private class Ref_LigVte : TRefTable
    {
      public Ref_LigVte()
        : base(Tables.ligvte)
      {
        // TClassTables is used for detvte, modreg, tvavte, si_lienvte and ligvtelien, which can
        // hang several rows under one sale line. TClassTable is used for single linked records.
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          e.Parent.AddAutoCalcul(new AutoCode("n_debit", ConstantesVente.Champs.debit.no_entvte,""));
          new TClassTables(e.Parent, new Ref_DetVte());
          new TClassTables(e.Parent, new Ref_ModReg());
          new TClassTable(e.Parent, MetierCarteClient.GetRefCarte(TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Rev_Entite(TypeRW.Read));
          // The user table is attached here under the rev_caissier alias and in Ref_DetVte under
          // rev_vendeur, so the cashier and the seller are two separate links.
          new TClassTable(e.Parent, new Ref_Rev_User(TypeRW.Read, ConstantesVente.Champs.vente.rev_caissier));
          new TClassTables(e.Parent, new Ref_TvaVte());

          new TClassTables(e.Parent, new Ref_Si_LienVte());
          new TClassTables(e.Parent, new Ref_LigVteLien());

          // The ligvte parent forces the detvte counters n_detail, maj and n_maj to read access.
          e.Parent.Comportement.Force(TypeRW.Read, ConstantesVente.Champs.detvte.n_detail, ConstantesVente.Champs.detvte.maj, ConstantesVente.Champs.detvte.n_maj);

          e.Parent.SetLecture(Champs.ligvte.libelle, ""); //Utiliser pour le libellé saisi par le vendeur
          // Decimal fields are given 0m or Decimal.Zero and counters 0, because the literal
          // decides the boxed type. Code that unboxes with a cast, as TVAVte does, needs that
          // exact type.
          e.Parent.SetLecture(Champs.ligvte.flag, 0);
          e.Parent.SetLecture(Champs.ligvte.maj, 0);

          e.Parent.SetLecture(Champs.ligvte.n_article, 0);
          e.Parent.SetLecture(Champs.ligvte.n_passage, 0);
          e.Parent.SetLecture(Champs.ligvte.n_point, 0);
          e.Parent.SetLecture(Champs.ligvte.cptbonus, 0);
          e.Parent.SetLecture(Champs.ligvte.carteindex, 0);
          e.Parent.SetLecture(Champs.ligvte.montant_cadeaux, 0m);

          e.Parent.SetLecture(Champs.ligvte.vente, Decimal.Zero);
          e.Parent.SetLecture(Champs.ligvte.ticket, 0);
          // ticket receives 0 and is also forced to read access.
          e.Parent.Comportement.Force(TypeRW.Read, Champs.ligvte.ticket);
          // exterieur is set to true, unlike the other flags here.
          e.Parent.SetLecture(ConstantesVente.Champs.ligvte.exterieur, true);

          e.Parent.SetLecture(Champs.ligvte.typevente, 0);

          // Each tmp field receives the same value as its counterpart without the tmp prefix
          // above.
          e.Parent.SetLecture(Champs.ligvte.tmpn_article, 0);
          e.Parent.SetLecture(Champs.ligvte.tmpn_passage, 0);
          e.Parent.SetLecture(Champs.ligvte.tmpn_point, 0);
          e.Parent.SetLecture(Champs.ligvte.tmpcptbonus, 0);
          e.Parent.SetLecture(Champs.ligvte.tmpmontantcadeaux, 0m);
          e.Parent.SetLecture(Champs.ligvte.tmpvente, 0m);
        };
      }
    }
    #endregion 
    #region Ref_Si_LienVte
    /// <summary>
    /// Référence vers entete de commande client
    /// Note : Non utilisé pour la grande distribution
    /// </summary>
    private class Ref_Si_LienVte : TRefTable
    {
      /// <summary>
      /// Order links use replication access and TypeInsWrite.Auto; each link row carries its own
      /// si_entcdecli reference.
      /// </summary>
      public Ref_Si_LienVte()
        : base(Tables.si_lienvte, TypeRW.Replication)
      {
        TypeInsWrite = TypeInsWrite.Auto;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          new TClassTable(e.Parent, new Ref_Si_EntCdeCli());
        };
      }   
    }
    #endregion
    #region TRefLigVteLien
    private class Ref_LigVteLien : TRefTable
    {
      public Ref_LigVteLien()
        : base(Tables.ligvtelien, TypeRW.Replication)
      {
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {

        };
      }
    }
    #endregion
    #region TRefSi_EntCdeCli
    /// <summary>
    /// Table Lié a une commande client
    /// </summary>
    private class Ref_Si_EntCdeCli : TRefTable
    {
      public Ref_Si_EntCdeCli()
        : base(Tables.si_entcdecli)
      {
        TypeRW = TypeRW.Read;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          // ForceAll marks every si_entcdecli field unknown first, and the following Force reopens
          // only the order id for reading, so the two calls must stay in this order.
          e.Parent.Comportement.ForceAll(TypeRW.Inconnu);
          e.Parent.Comportement.Force(TypeRW.Read, 
                                      Champs.si_entcdecli.no_si_entcdecli);
        };
      }
    }
    #endregion 
    #region Ref_DetVte
    /// <summary>
    /// Each detail line links its article, its CritMod, its classification under the vterfs alias
    /// (the row DetVte.SetClassification reads), its seller and its product label.
    /// </summary>
    private class Ref_DetVte : TRefTable
    {
      public Ref_DetVte()
        : base(Tables.detvte)
      {
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          new TClassTable(e.Parent, new Ref_Article(TypeRW.Read));
          new TClassTable(e.Parent, new Ref_CritMod(TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Sous_Famille("vterfs", TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Rev_User(TypeRW.Read, ConstantesGestion.Champs.detvte.rev_vendeur));
          new TClassTable(e.Parent, new Ref_LibelleProduit() );

          e.Parent.Comportement.Force(TypeRW.Read, Champs.detvte.maj);
          e.Parent.SetLecture(Champs.detvte.pv, Decimal.Zero);
          e.Parent.SetLecture(Champs.detvte.pvuht, Decimal.Zero);
          e.Parent.SetLecture(Champs.detvte.pvt, Decimal.Zero);
          // qt_vte is set to 1, while every other quantity and amount here is set to zero.
          e.Parent.SetLecture(Champs.detvte.qt_vte, 1);
          e.Parent.SetLecture(Champs.detvte.pamp, Decimal.Zero);
          e.Parent.SetLecture(Champs.detvte.remise, Decimal.Zero);
          e.Parent.SetLecture(Champs.detvte.remiseht, Decimal.Zero);
          e.Parent.SetLecture(Champs.detvte.ecotaxeht, 0m);
          e.Parent.SetLecture(Champs.detvte.ecotaxettc, 0m);
          e.Parent.SetLecture(Champs.detvte.pvtttc, Decimal.Zero);
          e.Parent.SetLecture(Champs.detvte.pvtht, Decimal.Zero);
          e.Parent.SetLecture(Champs.detvte.maj, 0);
          e.Parent.SetLecture(Champs.detvte.quarantaine, 0);
          e.Parent.SetLecture(Champs.detvte.pointcadeaux, 0);
          e.Parent.SetLecture(Champs.detvte.qteres, 0);
          e.Parent.SetLecture(Champs.detvte.statutvte, 0);
          e.Parent.SetLecture(Champs.detvte.defectueux, false);
          // flag is given by its literal name rather than through Champs.detvte.
          e.Parent.SetLecture("flag", 0);
        };
      }
    }
    #endregion 
    #region Ref_LibelleProduit
    private class Ref_LibelleProduit : TRefTable
    {
      public Ref_LibelleProduit()
        : base(Tables.libelleproduit)
      {
        // Uses TypeInsWrite.Quiet; this is the libelleproduit row that
        // DetVte._AffecteLibelleProduit fills and looks up.
        TypeInsWrite = TypeInsWrite.Quiet;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          
        };
      }
    }
    #endregion
    #region TRefTvaVte
    private class Ref_TvaVte : TRefTable
    {
      public Ref_TvaVte()
        : base(Tables.tvavte)
      {
        // Every tvavte amount uses a decimal literal because TVAVte reads these fields back with
        // (decimal) casts.
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          e.Parent.SetLecture(Champs.tvavte.remisettc, 0m);
          e.Parent.SetLecture(Champs.tvavte.remiseht, 0m);
          e.Parent.SetLecture(Champs.tvavte.tva, 0m);
          e.Parent.SetLecture(Champs.tvavte.taxe1, 0m);
          e.Parent.SetLecture(Champs.tvavte.pvtttc, 0m);
          e.Parent.SetLecture(Champs.tvavte.pvtht, 0m);
          e.Parent.SetLecture(Champs.tvavte.remiseartttc, 0m);
          e.Parent.SetLecture(Champs.tvavte.remiseartht, 0m);
          e.Parent.SetLecture(Champs.tvavte.ecotaxeht, 0m);
          e.Parent.SetLecture(Champs.tvavte.ecotaxettc, 0m);
        };
      }
    }
    #endregion
    #region Ref_ModReg
    private class Ref_ModReg : TRefTable
    {
      public Ref_ModReg()
        : base(Tables.modreg)
      {
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          // Each payment links its payment type, its links to detail lines, a bon under the bonlie
          // table name and a prepaid card.
          new TClassTable(e.Parent, new Ref_Rev_Reglement());
          new TClassTables(e.Parent, new Ref_LienModregDetvte());
          MetierBon.AddRefBon(e.Parent, ConstantesVente.Tables.bonlie, TypeRW.Read); //filtre par règle_montant en fonction de la session bon, mis en dur de la le métierBonLie 
          new TClassTable(e.Parent, new MetierCPCarte.Ref_CP_Carte(TypeRW.Read));//tclasstable car existe 2 fois (Read,ReplReadForw) dans modreg qui ne doit pas être lié à la tclasstable modreg

          e.Parent.SetLecture(Champs.modreg.quarantaine, 0);
          e.Parent.SetLecture(Champs.modreg.rg, 0m);
        };
      }
    }
    #endregion
    #region Ref_LienModregDetvte
    private class Ref_LienModregDetvte : TRefTable
    {
      public Ref_LienModregDetvte()
        : base(Tables.lienmodregdetvte)
      {
        TypeRW = TypeRW.Read;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
         
        };
      }
    }
    #endregion 
    #region TRefReglement
    internal class Ref_Reglement : TRefTable
    {
      /// <summary>
      /// The caller chooses the access mode here, unlike Ref_Rev_Reglement, which always sets Read.
      /// </summary>
      public Ref_Reglement(TypeRW TypeRW)
        : base(Tables.reglement)
      {
        this.TypeRW = TypeRW;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          new TClassTable(e.Parent, new Ref_Rev_Reglement());
        };
      }
    }
    #endregion 
    #region Ref_Article
    
    private class Ref_Article : TRefTable
    {
      public Ref_Article( TypeRW TypeRW)
        : base(Tables.article)
      {
          this.TypeRW = TypeRW;
          EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
          {
            // Article references pull in their size label table.
            new TClassTable(e.Parent, new Ref_LibTaille(TypeRW.Read));
          };
      }
    }    
    #endregion 
    #region Ref_CritMod
    
    private class Ref_CritMod : TRefTable
    {
      public Ref_CritMod( TypeRW TypeRW)
        : base(Tables.critmod)
      {
        this.TypeRW = TypeRW;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          // A CritMod record links its model and four levels, each level mapped as a separate
          // numbered table.
          new TClassTable(e.Parent, new Ref_Modele(TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Niveau(1, TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Niveau(2, TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Niveau(3, TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Niveau(4, TypeRW.Read));
        };
      }
    }

    #endregion 
    #region Ref_Sous_Famille
    
    private class Ref_Sous_Famille : TRefTable
    {
      /// <summary>
      /// The alias lets the same sous_famille table appear twice in the tree without the names
      /// colliding: as vterfs under detvte and as modrfs under modele.
      /// </summary>
      public Ref_Sous_Famille(String Alias, TypeRW TypeRW)
        : base(Tables.sous_famille, Alias)
      {
        this.TypeRW = TypeRW;
        EvConstruction+= delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
        };
      }
    }

    #endregion 
    #region Ref_Monnaies
    
    private class Ref_Monnaies : TRefTable
    {
      public Ref_Monnaies(String Alias, TypeRW TypeRW)
        : base(Tables.monnaies, Alias)
      {
        this.TypeRW = TypeRW;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
        };
      }
    }

    #endregion 
    #region Ref_LibTaille
    
    private class Ref_LibTaille : TRefTable
    {
      public Ref_LibTaille(TypeRW TypeRW)
        : base(Tables.libtaille)
      {
        this.TypeRW = TypeRW;
        EvConstruction+=delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
        };
      }
    }

    #endregion 
    #region Ref_Modele
    private class Ref_Modele : TRefTable
    {
      public Ref_Modele( TypeRW TypeRW)
        : base(Tables.modele)
      {
        this.TypeRW = TypeRW;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          // Models link their own classification under the modrfs alias, a brand and four
          // categories, and force coderef to read access.
          new TClassTable(e.Parent, new Ref_Sous_Famille("modrfs", TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Marque("modmarque", TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Categorie(1, TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Categorie(2, TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Categorie(3, TypeRW.Read));
          new TClassTable(e.Parent, new Ref_Categorie(4, TypeRW.Read));
          e.Parent.Comportement.Force(TypeRW.Read, Constantes.Champs.modele.coderef);
        };
      }
    }

    #endregion 
    #region Ref_Marque
    private class Ref_Marque : TRefTable
    {
      public Ref_Marque(String alias, TypeRW TypeRW)
        : base(Tables.marque, alias)
      {
        this.TypeRW = TypeRW;
        EvConstruction+= delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
        };
      }
    }

    #endregion 
    #region Ref_Niveau
    private class Ref_Niveau : TRefTable
    {
      private byte Niveau;
      /// <summary>
      /// The level number is appended to the table name, so Ref_Niveau(2, ...) maps Tables.niveau
      /// followed by 2; Ref_Categorie builds its name the same way.
      /// </summary>
      public Ref_Niveau(byte Niveau, TypeRW TypeRW)
        : base(Tables.niveau + Niveau)
      {
        this.Niveau = Niveau;
        this.TypeRW = TypeRW;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
        };
      }
    }

    #endregion 
    #region Ref_Categorie
    private class Ref_Categorie : TRefTable
    {
      private byte Niveau;
      public Ref_Categorie(byte Niveau,TypeRW TypeRW)
        : base(Tables.categorie + Niveau)
      {
        this.Niveau = Niveau;
        this.TypeRW = TypeRW;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
        };
      }
    }

    #endregion 
    #region Ref_Rev_Entite
    
    internal class Ref_Rev_Entite : TRefTable
    {
      public Ref_Rev_Entite( TypeRW TypeRW)
        : base(Tables.rev_entite)
      {
        this.TypeRW = TypeRW;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
        };
      }
    }

    #endregion 
    #region Ref_Rev_User
    
    private class Ref_Rev_User : TRefTable
    {
      /// <summary>
      /// The alias tells the user links apart, for example rev_caissier on ligvte and rev_vendeur
      /// on detvte.
      /// </summary>
      public Ref_Rev_User( TypeRW TypeRW, String alias)
        : base(Tables.rev_user, alias)
      {
        this.TypeRW = TypeRW;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
        };
      }
    }

    #endregion 
    #region Ref_Rev_Reglement
    
    private class Ref_Rev_Reglement : TRefTable
    {
      public Ref_Rev_Reglement()
        : base(Tables.rev_reglement)
      {
        TypeRW = TypeRW.Read;
        EvConstruction += delegate(object sender, RepMetier.TRefTable.EventArgsConstruction e)
        {
          // Payment types link their currency under the regmonnaies alias, and no_reglement is
          // marked unknown.
          new TClassTable(e.Parent, new Ref_Monnaies("regmonnaies", TypeRW.Read));
          e.Parent.Comportement.Force(TypeRW.Inconnu, Champs.reglement.no_reglement);
        };
      }
    }

    #endregion 
  }
}
