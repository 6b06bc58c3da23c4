-- Schéma de la base du programme (PostgreSQL), dans sa forme la plus simple :
-- les tables de la réplication (opérations, maximums, valeurs internes, services,
-- correspondances de numéros) et les tables de gestion que lisent et écrivent les parties.
-- Les numéros internes (no_...) valent identifiant << 14 | NUR du service qui a créé la ligne.

-- Réplication
CREATE TABLE operations (
    pk_id bigint PRIMARY KEY,
    op_id bigint,
    oa bigint,
    priority smallint NOT NULL DEFAULT 0,
    typeop integer NOT NULL DEFAULT 0,
    flag integer NOT NULL DEFAULT 0,
    version double precision NOT NULL DEFAULT 0,
    typeoperation integer NOT NULL DEFAULT 0,
    opsize integer NOT NULL DEFAULT 0,
    maj timestamp,
    date_insert timestamp,
    rs integer NOT NULL DEFAULT 0,
    no_magasins bigint[],
    instruction text,
    erreur text
);
CREATE INDEX operations_op_id ON operations (op_id);
CREATE INDEX operations_priority_oa ON operations (priority, oa);

CREATE TABLE maxtable (
    nomtable varchar(64) PRIMARY KEY,
    max_no_interne bigint NOT NULL
);

CREATE TABLE maxcodebarre (
    type integer PRIMARY KEY,
    max_code bigint NOT NULL
);

CREATE TABLE internaldatas (
    data_name varchar(255) PRIMARY KEY,
    data_value varchar(255)
);

CREATE TABLE mappage (
    nomtable varchar(64) NOT NULL,
    vno_interne varchar(32) NOT NULL,
    rno_interne varchar(32) NOT NULL,
    PRIMARY KEY (nomtable, vno_interne)
);

CREATE TABLE rep_replicateur (
    no_rep_replicateur bigint PRIMARY KEY,
    no_magasin bigint,
    no_groupe_magasins bigint,
    repconf text,
    url varchar(255),
    port integer,
    map_point text,
    map_point_date timestamp,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE rep_sync (
    no_rep_sync bigint PRIMARY KEY,
    no_rep_replicateur bigint,
    date_request timestamp,
    date_modif timestamp,
    state integer
);

CREATE TABLE groupe_magasins (
    no_groupe_magasins bigint PRIMARY KEY,
    libelle varchar(64),
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE magasin_groupe (
    no_magasin_groupe bigint PRIMARY KEY,
    no_groupe_magasins bigint,
    no_magasin bigint
);

CREATE TABLE profil (
    no_profil bigint PRIMARY KEY,
    utilisateur varchar(64),
    password varchar(255),
    rights text,
    no_magasin bigint,
    datafilters text,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Codes (codes-barres des articles) et leurs liens aux tailles des articles
CREATE TABLE code (
    no_code bigint PRIMARY KEY,
    code varchar(32) NOT NULL DEFAULT '',
    type integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE critcode (
    no_critmod bigint,
    no_libtaille bigint,
    no_code bigint,
    no_dispotaille bigint,
    quarantaine integer NOT NULL DEFAULT 0,
    UNIQUE (no_critmod, no_libtaille, no_code)
);

-- Articles, mouvements, commandes et ventes lus par les vues de la vitrine (004)
CREATE TABLE classification (
    no_classification bigint PRIMARY KEY,
    no_classificationlien bigint
);

CREATE TABLE modele (
    no_modele bigint PRIMARY KEY,
    no_marque bigint,
    no_grille_taille bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE critmod (
    no_critmod bigint PRIMARY KEY,
    no_modele bigint,
    no_classification bigint,
    no_saison bigint NOT NULL DEFAULT 0,
    pm boolean NOT NULL DEFAULT false,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE article (
    no_article bigint PRIMARY KEY,
    no_critmod bigint,
    no_magasin bigint,
    no_libtaille bigint,
    no_dispotaille bigint,
    pa numeric(15,4) NOT NULL DEFAULT 0,
    pa_hc numeric(15,4) NOT NULL DEFAULT 0,
    pamp numeric(15,4) NOT NULL DEFAULT 0,
    pva numeric(15,4) NOT NULL DEFAULT 0,
    pvaht numeric(15,4),
    pvb numeric(15,4) NOT NULL DEFAULT 0,
    pvc numeric(15,4) NOT NULL DEFAULT 0,
    pvd numeric(15,4) NOT NULL DEFAULT 0,
    pve numeric(15,4) NOT NULL DEFAULT 0,
    pvf numeric(15,4) NOT NULL DEFAULT 0,
    stock numeric(15,3) NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE collection (
    no_collection bigint PRIMARY KEY,
    date_debut date,
    analysedatedebut date,
    analysedatefin date
);

CREATE TABLE entcde (
    no_entcde bigint PRIMARY KEY,
    no_collection bigint,
    no_magasin bigint,
    no_double_monnaie bigint,
    date_ent date,
    annulation boolean NOT NULL DEFAULT false,
    maj integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE ligcde (
    no_ligcde bigint PRIMARY KEY,
    no_entcde bigint,
    no_critmod bigint,
    qt_cde numeric(15,3) NOT NULL DEFAULT 0
);

CREATE TABLE entmvt (
    no_entmvt bigint PRIMARY KEY,
    no_collection bigint,
    no_magasin bigint,
    no_double_monnaie bigint,
    date_ent date,
    annulation boolean NOT NULL DEFAULT false,
    maj integer NOT NULL DEFAULT 0,
    flag_type integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE ligmvt (
    no_ligmvt bigint PRIMARY KEY,
    no_entmvt bigint,
    no_critmod bigint,
    qt_liv numeric(15,3) NOT NULL DEFAULT 0
);

CREATE TABLE mvtmagasin (
    no_mvtmagasin bigint PRIMARY KEY,
    annulation boolean NOT NULL DEFAULT false,
    maj integer NOT NULL DEFAULT 0
);

CREATE TABLE mvtlig (
    no_mvtlig bigint PRIMARY KEY,
    no_mvtmagasin bigint
);

CREATE TABLE mvtdet (
    no_mvtdet bigint PRIMARY KEY,
    no_mvtlig bigint,
    no_article bigint,
    t_typeent integer NOT NULL DEFAULT 0,
    t_datevaleur date,
    qt_mvt numeric(15,3) NOT NULL DEFAULT 0
);

CREATE TABLE detvte (
    no_detvte bigint PRIMARY KEY,
    no_article bigint,
    date_vte date,
    qt_vte numeric(15,3) NOT NULL DEFAULT 0,
    pamp numeric(15,4) NOT NULL DEFAULT 0
);

-- Fonctions
-- limitmax(a, b) : la plus petite des deux valeurs.
CREATE FUNCTION limitmax(numeric, numeric) RETURNS numeric
    LANGUAGE sql IMMUTABLE AS 'SELECT LEAST($1, $2)';

-- coderef(modèle, coloris) : la référence affichée d'un article, « 000123-04 ».
CREATE FUNCTION coderef(bigint, bigint) RETURNS text
    LANGUAGE sql IMMUTABLE AS 'SELECT lpad(COALESCE($1, 0)::text, 6, ''0'') || ''-'' || lpad(COALESCE($2, 0)::text, 2, ''0'')';

-- Articles, tailles, prix (instructions de 008)
-- Les tailles d'une grille (libtaille, rangées par ordre), les tailles ouvertes d'un
-- critère-modèle (dispotaille), les magasins et leur monnaie, les détails des bons de
-- livraison et de commande où l'on cherche un prix, et les prix de solde par magasin.
CREATE TABLE libtaille (
    no_libtaille bigint PRIMARY KEY,
    no_grille_taille bigint,
    libelle varchar(32) NOT NULL DEFAULT '',
    ordre integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE dispotaille (
    no_dispotaille bigint PRIMARY KEY,
    no_critmod bigint,
    no_libtaille bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE magasin (
    no_magasin bigint PRIMARY KEY,
    libelle varchar(64) NOT NULL DEFAULT '',
    no_monnaies bigint,
    no_double_monnaie bigint,
    code_depot bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE detmvt (
    no_detmvt bigint PRIMARY KEY,
    no_ligmvt bigint,
    no_article bigint,
    pa2 numeric(15,4) NOT NULL DEFAULT 0,
    pa_hc2 numeric(15,4) NOT NULL DEFAULT 0,
    pv numeric(15,4) NOT NULL DEFAULT 0,
    pv2 numeric(15,4),
    pvht2 numeric(15,4),
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE detcde (
    no_detcde bigint PRIMARY KEY,
    no_ligcde bigint,
    no_article bigint,
    pa2 numeric(15,4) NOT NULL DEFAULT 0,
    pa_hc2 numeric(15,4) NOT NULL DEFAULT 0,
    pv numeric(15,4) NOT NULL DEFAULT 0,
    pv2 numeric(15,4),
    pvht2 numeric(15,4),
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE soldeentete (
    no_soldeentete bigint PRIMARY KEY,
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE soldemagasin (
    no_soldemagasin bigint PRIMARY KEY,
    no_soldeentete bigint,
    no_magasin bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE soldeprix (
    no_soldeprix bigint PRIMARY KEY,
    no_soldemagasin bigint,
    no_article bigint,
    p1 numeric(7,2) NOT NULL DEFAULT 0,
    pvs1 numeric(15,4) NOT NULL DEFAULT 0,
    p2 numeric(7,2) NOT NULL DEFAULT 0,
    pvs2 numeric(15,4) NOT NULL DEFAULT 0,
    p3 numeric(7,2) NOT NULL DEFAULT 0,
    pvs3 numeric(15,4) NOT NULL DEFAULT 0,
    p4 numeric(7,2) NOT NULL DEFAULT 0,
    pvs4 numeric(15,4) NOT NULL DEFAULT 0,
    p5 numeric(7,2) NOT NULL DEFAULT 0,
    pvs5 numeric(15,4) NOT NULL DEFAULT 0,
    p6 numeric(7,2) NOT NULL DEFAULT 0,
    pvs6 numeric(15,4) NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Fidélité, bons, commandes clients, plans d'achat, publication web (instructions de 008)
-- Hiérarchie des articles : un numéro absent vaut 0.
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_sous_famille bigint NOT NULL DEFAULT 0;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_categorie1 bigint NOT NULL DEFAULT 0;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_categorie2 bigint NOT NULL DEFAULT 0;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_categorie3 bigint NOT NULL DEFAULT 0;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_categorie4 bigint NOT NULL DEFAULT 0;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_niveau1 bigint NOT NULL DEFAULT 0;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_niveau2 bigint NOT NULL DEFAULT 0;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_niveau3 bigint NOT NULL DEFAULT 0;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_niveau4 bigint NOT NULL DEFAULT 0;

CREATE TABLE sous_famille (
    no_sous_famille bigint PRIMARY KEY,
    no_famille bigint NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);
-- Sous-famille 16384 : celle des lignes sans article (codes inconnus, classification par défaut des ventes importées).
INSERT INTO sous_famille (no_sous_famille) VALUES (16384);

CREATE TABLE famille (
    no_famille bigint PRIMARY KEY,
    no_rayon bigint NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE thememodele (
    no_thememodele bigint PRIMARY KEY,
    no_modele bigint,
    no_theme bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Carte de fidélité : le membre, sa famille de clients, les points à durée limitée
CREATE TABLE familleclient (
    no_familleclient bigint PRIMARY KEY,
    flag integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE membre (
    no_membre bigint PRIMARY KEY,
    no_familleclient bigint,
    chef boolean NOT NULL DEFAULT false,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE carte (
    no_carte bigint PRIMARY KEY,
    no_membre bigint,
    no_typecarte bigint,
    date_emit date,
    date_validite date,
    date_passage date,
    n_article integer NOT NULL DEFAULT 0,
    n_passage integer NOT NULL DEFAULT 0,
    n_point integer NOT NULL DEFAULT 0,
    cptbonus integer NOT NULL DEFAULT 0,
    vente numeric(15,4) NOT NULL DEFAULT 0,
    montant_cadeaux numeric(15,4) NOT NULL DEFAULT 0,
    total_article integer NOT NULL DEFAULT 0,
    total_passage integer NOT NULL DEFAULT 0,
    total_vente numeric(15,4) NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE cartepointflottant (
    no_cartepointflottant bigint PRIMARY KEY,
    no_carte bigint,
    datecreation date,
    point integer NOT NULL DEFAULT 0,
    pointconso integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Ventes, bons et règlements
CREATE TABLE entvte (
    no_entvte bigint PRIMARY KEY,
    date_vte date,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE ligvte (
    no_ligvte bigint PRIMARY KEY,
    no_entvte bigint,
    no_carte bigint,
    annulation boolean NOT NULL DEFAULT false,
    quarantaine integer NOT NULL DEFAULT 0
);

ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_ligvte bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_critmod bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS qteres numeric(15,3) NOT NULL DEFAULT 0;

CREATE TABLE bon (
    no_bon bigint PRIMARY KEY,
    no_code bigint,
    date_validite date,
    n_retour integer NOT NULL DEFAULT 0,
    date_retour date,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE reglement (
    no_reglement bigint PRIMARY KEY,
    type_reg varchar(8) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE modreg (
    no_modreg bigint PRIMARY KEY,
    no_ligvte bigint,
    no_reglement bigint,
    no_bon bigint,
    rg numeric(15,4) NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Commandes des clients (réservations) et lignes de vente qui les servent
CREATE TABLE si_entcdecli (
    no_si_entcdecli bigint PRIMARY KEY,
    etat integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_ligcdecli (
    no_si_ligcdecli bigint PRIMARY KEY,
    no_si_entcdecli bigint,
    no_critmod bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_detcdecli (
    no_si_detcdecli bigint PRIMARY KEY,
    no_si_ligcdecli bigint,
    no_article bigint,
    qte_cde numeric(15,3) NOT NULL DEFAULT 0,
    qte_exp numeric(15,3) NOT NULL DEFAULT 0,
    qte_annul numeric(15,3) NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE ligvtecdecli (
    no_si_entcdecli bigint,
    no_ligvte bigint
);

-- Plans d'achat : l'en-tête (filtre, niveau de détail, collection) et ses lignes par élément
CREATE TABLE entplan (
    no_entplan bigint PRIMARY KEY,
    filtrexml text,
    niveaudetail integer NOT NULL DEFAULT 0,
    no_collection bigint,
    maj integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE detplan (
    no_detplan bigint PRIMARY KEY,
    no_entplan bigint,
    no_magasin bigint,
    no_marque bigint,
    no_sous_famille bigint,
    no_famille bigint,
    no_rayon bigint,
    no_categorie1 bigint,
    no_categorie2 bigint,
    no_categorie3 bigint,
    no_categorie4 bigint,
    no_niveau1 bigint,
    no_niveau2 bigint,
    no_niveau3 bigint,
    no_niveau4 bigint,
    no_libtaille bigint,
    qterestcde numeric(15,3) NOT NULL DEFAULT 0,
    parestcde numeric(15,4) NOT NULL DEFAULT 0,
    qteencours numeric(15,3) NOT NULL DEFAULT 0,
    paencours numeric(15,4) NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Publication web : ce que chaque site publie
CREATE TABLE si_critmod (
    no_si_critmod bigint PRIMARY KEY,
    no_si_site bigint,
    no_critmod bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_sous_famille (
    no_si_sous_famille bigint PRIMARY KEY,
    no_si_site bigint,
    no_sous_famille bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);


CREATE TABLE si_modele (
    no_si_modele bigint PRIMARY KEY,
    no_si_site bigint,
    no_modele bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_marque (
    no_si_marque bigint PRIMARY KEY,
    no_si_site bigint,
    no_marque bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_categorie1 (
    no_si_categorie1 bigint PRIMARY KEY,
    no_si_site bigint,
    no_categorie1 bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_categorie2 (
    no_si_categorie2 bigint PRIMARY KEY,
    no_si_site bigint,
    no_categorie2 bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_categorie3 (
    no_si_categorie3 bigint PRIMARY KEY,
    no_si_site bigint,
    no_categorie3 bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_categorie4 (
    no_si_categorie4 bigint PRIMARY KEY,
    no_si_site bigint,
    no_categorie4 bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE si_theme (
    no_si_theme bigint PRIMARY KEY,
    no_si_site bigint,
    no_theme bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    description text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

-- Codes des cartes clients et des vendeurs (balayage des codes orphelins)
CREATE TABLE codecarte (
    no_codecarte bigint PRIMARY KEY,
    no_code bigint,
    no_carte bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE vendeur (
    no_vendeur bigint PRIMARY KEY,
    no_code bigint,
    code_vendeur varchar(32) NOT NULL DEFAULT '',
    nom varchar(64) NOT NULL DEFAULT '',
    prenom varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

-- Ventes signées (NF525) : montants, heure, type et signature chaînée du ticket ; taxes par taux
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS pvtttc numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS heure timestamp;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS typevente integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS signature text;

CREATE TABLE tvavte (
    no_tvavte bigint PRIMARY KEY,
    no_ligvte bigint,
    code_tva varchar(8) NOT NULL DEFAULT '',
    taxe1 numeric(7,3) NOT NULL DEFAULT 0,
    pvtttc numeric(15,2) NOT NULL DEFAULT 0
);

-- NF525 : documents signés (duplicatas, grands totaux, factures) et tables lues par l'archive fiscale (InsArchive)
-- upper(nombre) : le code d'un grand total en texte (l'archive compare upper(code) à un préfixe de date).
CREATE FUNCTION upper(bigint) RETURNS text AS 'SELECT $1::text' LANGUAGE sql IMMUTABLE;
-- array_accum(valeur) : les valeurs dans un tableau.
CREATE AGGREGATE array_accum (anycompatible) (SFUNC = array_append, STYPE = anycompatiblearray, INITCOND = '{}');

ALTER TABLE entvte ADD COLUMN IF NOT EXISTS datecreate date;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS ouverture timestamp;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS caisse varchar(16);

ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS version bigint NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS ticket bigint NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_rev_entite bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_rev_user bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_rev_profil bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS n_ligne integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS modeecole boolean NOT NULL DEFAULT false;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tiketmail boolean;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tiketclient boolean;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS nomlogiciel varchar(64);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_ligvteann bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS exterieur boolean NOT NULL DEFAULT false;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS pvtht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS remisettc numeric(15,2);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_carte_compte bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS n_point integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS soldepoint integer NOT NULL DEFAULT 0;

ALTER TABLE detvte ADD COLUMN IF NOT EXISTS code_ligne integer NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS code varchar(32);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_classification bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS code_tva varchar(8);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS taxe1 numeric(7,3) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pv numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvuht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remise numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remiseartttc numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvtht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvtttc numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS heure timestamp;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_rev_user bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_libelleproduit bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS garantielegale varchar(64);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS garantiedure varchar(64);

ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS pvtht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS tva numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS remisettc numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS remiseartttc numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS code_ligne integer NOT NULL DEFAULT 0;

ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_rev_reglement bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS taux numeric(15,6) NOT NULL DEFAULT 0;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS valeurdevise numeric(15,2) NOT NULL DEFAULT 0;

ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS datevaleur date;

-- Société (entité), utilisateurs, libellés de produits, règlements et monnaies tels que l'archive les écrit
CREATE TABLE rev_entite (
    no_rev_entite bigint PRIMARY KEY,
    code_entite varchar(32),
    nom varchar(64),
    raisonsociale varchar(64),
    adresse1 varchar(64),
    adresse2 varchar(64),
    adresse3 varchar(64),
    code_postal varchar(16),
    ville varchar(64),
    pays varchar(64),
    siret varchar(32),
    code_naf varchar(16),
    tva_intra varchar(32),
    formejuridique varchar(32),
    capitalsocial varchar(32),
    rcs varchar(64),
    villedugreffe varchar(64),
    rm varchar(64)
);

CREATE TABLE rev_user (
    no_rev_user bigint PRIMARY KEY,
    code_user bigint,
    nom varchar(64),
    prenom varchar(64)
);

CREATE TABLE libelleproduit (
    no_libelleproduit bigint PRIMARY KEY,
    libelle varchar(128),
    tailleenvente integer NOT NULL DEFAULT 0,
    unite integer NOT NULL DEFAULT 0
);

CREATE TABLE monnaies (
    no_monnaies bigint PRIMARY KEY,
    code_int_a varchar(8)
);

CREATE TABLE rev_reglement (
    no_rev_reglement bigint PRIMARY KEY,
    type_reg varchar(8),
    libelle varchar(64),
    no_monnaies bigint,
    libelledevise varchar(64),
    flag integer NOT NULL DEFAULT 0
);

-- Duplicatas (réimpressions) d'un ticket ou d'une facture
CREATE TABLE duplicata (
    no_duplicata bigint PRIMARY KEY,
    no_ligvte bigint,
    no_facture bigint,
    ticket bigint NOT NULL DEFAULT 0,
    type_impression integer NOT NULL DEFAULT 0,
    no_rev_user bigint,
    heure timestamp,
    version bigint,
    motif varchar(255),
    signature text
);

-- Factures : en-tête, liens aux documents facturés, lignes, taxes et règlements
CREATE TABLE facture (
    no_facture bigint PRIMARY KEY,
    codefsoc varchar(16),
    annee varchar(4),
    codefacture bigint,
    sens integer,
    type integer NOT NULL DEFAULT 0,
    t_annulation boolean NOT NULL DEFAULT false,
    no_last_facture bigint,
    datecreation date,
    heure timestamp,
    no_rev_entite bigint,
    no_rev_profil bigint,
    no_rev_client bigint,
    no_membre bigint,
    ac_nom varchar(64),
    ac_raisonsociale varchar(64),
    ac_adresse1 varchar(64),
    ac_adresse2 varchar(64),
    ac_adresse3 varchar(64),
    ac_code_poste varchar(16),
    ac_ville varchar(64),
    ac_pays varchar(64),
    ac_tva_intra varchar(32),
    ac_siret varchar(32),
    ac_rcs varchar(64),
    ecotaxeht numeric(15,2) NOT NULL DEFAULT 0,
    pvtht numeric(15,2) NOT NULL DEFAULT 0,
    remisettc numeric(15,2),
    frais numeric(15,2),
    tva numeric(15,2),
    pvtttc numeric(15,2) NOT NULL DEFAULT 0,
    acompte numeric(15,2),
    montantnet numeric(15,2),
    version bigint NOT NULL DEFAULT 0,
    nomlogiciel varchar(64),
    typeversion integer,
    dateexigibilite date,
    typeservice integer NOT NULL DEFAULT 0,
    signature text
);

CREATE TABLE ligvtefacture (
    no_ligvtefacture bigint PRIMARY KEY,
    no_facture bigint,
    no_ligvte bigint
);

CREATE TABLE mvtmagasinfacture (
    no_mvtmagasinfacture bigint PRIMARY KEY,
    no_facture bigint,
    no_mvtmagasin bigint
);

CREATE TABLE facturelien (
    no_facturelien bigint PRIMARY KEY,
    no_facture bigint
);

CREATE TABLE facturelig (
    no_facturelig bigint PRIMARY KEY,
    no_facturelien bigint,
    nligne integer NOT NULL DEFAULT 0,
    code_modele varchar(32),
    niveau1 varchar(64),
    niveau2 varchar(64),
    niveau3 varchar(64),
    niveau4 varchar(64),
    taille varchar(16),
    libelleproduit varchar(128),
    qt_vte integer NOT NULL DEFAULT 0,
    unite varchar(16),
    pvuht numeric(15,2) NOT NULL DEFAULT 0,
    pvtht numeric(15,2) NOT NULL DEFAULT 0,
    code_tva varchar(8),
    taxe1 numeric(7,3) NOT NULL DEFAULT 0,
    pvuttc numeric(15,2) NOT NULL DEFAULT 0,
    tva numeric(15,2) NOT NULL DEFAULT 0,
    pvtttc numeric(15,2) NOT NULL DEFAULT 0,
    dateliv date,
    code varchar(32),
    ecotaxe boolean NOT NULL DEFAULT false,
    ecotaxeht numeric(15,2) NOT NULL DEFAULT 0,
    remiseht numeric(15,2) NOT NULL DEFAULT 0,
    remisettc numeric(15,2) NOT NULL DEFAULT 0,
    garantielegale varchar(64),
    garantiedure varchar(64)
);

CREATE TABLE tvafacture (
    no_tvafacture bigint PRIMARY KEY,
    no_facture bigint,
    code_ligne integer NOT NULL DEFAULT 0,
    code_tva varchar(8),
    taxe1 numeric(7,3) NOT NULL DEFAULT 0,
    pvtht numeric(15,2) NOT NULL DEFAULT 0,
    tva numeric(15,2) NOT NULL DEFAULT 0,
    ecotaxeht numeric(15,2) NOT NULL DEFAULT 0,
    remisettc numeric(15,2) NOT NULL DEFAULT 0,
    remiseartttc numeric(15,2) NOT NULL DEFAULT 0
);

CREATE TABLE facturemodreg (
    no_facturemodreg bigint PRIMARY KEY,
    no_facturelien bigint,
    no_modreg bigint,
    type_reg varchar(8),
    libelle varchar(64),
    rg numeric(15,2) NOT NULL DEFAULT 0
);

-- Grands totaux signés : par ticket, par jour (code AAAAMMJJ suivi du NUR), par mois et par exercice
-- (code AAAAMM suivi du NUR) ; les colonnes _fac portent ceux des factures.
CREATE TABLE grandticket (
    no_ligvte bigint PRIMARY KEY,
    montantpartaux text,
    heurecloture timestamp,
    gt numeric(15,2) NOT NULL DEFAULT 0,
    gtr numeric(15,2) NOT NULL DEFAULT 0,
    gtp numeric(15,2) NOT NULL DEFAULT 0,
    signature text
);

CREATE TABLE grandtotal (
    no_grandtotal bigint PRIMARY KEY,
    code_grandtotal bigint,
    heurecloture timestamp,
    version bigint NOT NULL DEFAULT 0,
    montantpartaux text,
    gt numeric(15,2) NOT NULL DEFAULT 0,
    gtr numeric(15,2) NOT NULL DEFAULT 0,
    gtp numeric(15,2) NOT NULL DEFAULT 0,
    signature text,
    montantpartaux_fac text,
    gt_fac numeric(15,2) NOT NULL DEFAULT 0,
    gtr_fac numeric(15,2) NOT NULL DEFAULT 0,
    gtp_fac numeric(15,2) NOT NULL DEFAULT 0,
    signature_fac text
);

CREATE TABLE grandtotalperiode (
    no_grandtotalperiode bigint PRIMARY KEY,
    code_grandtotalperiode integer,
    heurecloture timestamp,
    version bigint NOT NULL DEFAULT 0,
    montantpartaux text,
    gt numeric(15,2) NOT NULL DEFAULT 0,
    gtr numeric(15,2) NOT NULL DEFAULT 0,
    gtp numeric(15,2) NOT NULL DEFAULT 0,
    signature text,
    montantpartaux_fac text,
    gt_fac numeric(15,2) NOT NULL DEFAULT 0,
    gtr_fac numeric(15,2) NOT NULL DEFAULT 0,
    gtp_fac numeric(15,2) NOT NULL DEFAULT 0,
    signature_fac text
);

CREATE TABLE grandtotalperiodeexercice (
    no_grandtotalperiodeexercice bigint PRIMARY KEY,
    code_grandtotalperiodeexercice integer,
    heurecloture timestamp,
    version bigint NOT NULL DEFAULT 0,
    montantpartaux text,
    gt numeric(15,2) NOT NULL DEFAULT 0,
    gtr numeric(15,2) NOT NULL DEFAULT 0,
    gtp numeric(15,2) NOT NULL DEFAULT 0,
    signature text,
    montantpartaux_fac text,
    gt_fac numeric(15,2) NOT NULL DEFAULT 0,
    gtr_fac numeric(15,2) NOT NULL DEFAULT 0,
    gtp_fac numeric(15,2) NOT NULL DEFAULT 0,
    signature_fac text
);

-- 005 Referencier : fiches des fichiers fournisseurs en attente (tmpmodele, le « showroom »),
-- ce qu'il faut pour les chercher et en créer les modèles (marques, catégories, niveaux des
-- critères-modèles, grilles, sous-familles du référenceur, alertes de stock des tailles),
-- les quantités des détails de commandes que l'export EDI envoie, et le pays des magasins
-- (cache système du service).
ALTER TABLE modele ADD COLUMN IF NOT EXISTS code_modele varchar(32) NOT NULL DEFAULT '';
ALTER TABLE modele ADD COLUMN IF NOT EXISTS libelle varchar(64) NOT NULL DEFAULT '';
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_collection bigint NOT NULL DEFAULT 0;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS libelle varchar(64) NOT NULL DEFAULT '';
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS tag varchar(64);
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS zonage varchar(64);
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS no_sequencephoto bigint;
DO $$ BEGIN
    FOR i IN 1..60 LOOP
        EXECUTE format('ALTER TABLE modele ADD COLUMN IF NOT EXISTS propriete%s varchar(64)', i);
    END LOOP;
    FOR i IN 1..40 LOOP
        EXECUTE format('ALTER TABLE critmod ADD COLUMN IF NOT EXISTS propriete%s varchar(64)', i);
    END LOOP;
    FOR i IN 1..4 LOOP
        EXECUTE format('CREATE TABLE IF NOT EXISTS categorie%s (no_categorie%s bigint PRIMARY KEY, libelle varchar(64) NOT NULL DEFAULT '''', quarantaine integer NOT NULL DEFAULT 0)', i, i);
        EXECUTE format('CREATE TABLE IF NOT EXISTS niveau%s (no_niveau%s bigint PRIMARY KEY, libelle varchar(64) NOT NULL DEFAULT '''', quarantaine integer NOT NULL DEFAULT 0)', i, i);
    END LOOP;
END $$;
ALTER TABLE dispotaille ADD COLUMN IF NOT EXISTS stockalerte numeric(15,3);
ALTER TABLE detcde ADD COLUMN IF NOT EXISTS qt_cde numeric(15,3) NOT NULL DEFAULT 0;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_pays bigint NOT NULL DEFAULT 0;

CREATE TABLE IF NOT EXISTS marque (
    no_marque bigint PRIMARY KEY,
    libelle varchar(64) NOT NULL DEFAULT '',
    no_fournisseur bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

-- 008 LiveQuery : colonnes que les requêtes en direct lisent (achats et comptes d'un membre ou d'une
-- famille client, stock et commandes d'un critère-modèle)
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS t_symbole varchar(8) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS t_nomsociete varchar(64) NOT NULL DEFAULT '';
ALTER TABLE marque ADD COLUMN IF NOT EXISTS nom varchar(64) NOT NULL DEFAULT '';
ALTER TABLE modele ADD COLUMN IF NOT EXISTS coderef bigint;
ALTER TABLE critmod ADD COLUMN IF NOT EXISTS coderef bigint;
ALTER TABLE article ADD COLUMN IF NOT EXISTS qrev numeric(15,3) NOT NULL DEFAULT 0;
ALTER TABLE article ADD COLUMN IF NOT EXISTS cde numeric(15,3) NOT NULL DEFAULT 0;
ALTER TABLE article ADD COLUMN IF NOT EXISTS qvt numeric(15,3) NOT NULL DEFAULT 0;
ALTER TABLE ligcde ADD COLUMN IF NOT EXISTS date_liv date;
ALTER TABLE detcde ADD COLUMN IF NOT EXISTS qt_liv numeric(15,3) NOT NULL DEFAULT 0;
ALTER TABLE detcde ADD COLUMN IF NOT EXISTS qt_ann numeric(15,3) NOT NULL DEFAULT 0;

CREATE TABLE IF NOT EXISTS grille_taille (
    no_grille_taille bigint PRIMARY KEY,
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ref_sous_famille (
    no_ref_sous_famille bigint PRIMARY KEY,
    code_sous_famille varchar(32) NOT NULL DEFAULT '',
    no_sous_famille bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ref_rfs_modele (
    no_ref_rfs_modele bigint PRIMARY KEY,
    no_modele bigint,
    no_ref_sous_famille bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS tmpmodele (
    no_tmpmodele bigint PRIMARY KEY,
    no_modele bigint,
    no_critmod bigint,
    no_collection bigint,
    no_fournisseur bigint,
    libelle varchar(128) NOT NULL DEFAULT '',
    datemodification timestamp,
    datemodele timestamp,
    modele jsonb,
    erreur text,
    auto_importation boolean NOT NULL DEFAULT false,
    quarantaine integer NOT NULL DEFAULT 0
);

-- 003 Parametrage : valeurs des paramètres (communes, par magasin, par magasin et profil, par profil)
CREATE TABLE IF NOT EXISTS params_base (
    no_params_base bigint PRIMARY KEY,
    params_key varchar(255),
    params_value text,
    flag integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS params_magasin (
    no_params_magasin bigint PRIMARY KEY,
    no_magasin bigint,
    params_key varchar(255),
    params_value text,
    flag integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS params_magasin_profil (
    no_params_magasin_profil bigint PRIMARY KEY,
    no_magasin bigint,
    no_profil bigint,
    params_key varchar(255),
    params_value text,
    flag integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS params_profil (
    no_params_profil bigint PRIMARY KEY,
    no_profil bigint,
    params_key varchar(255),
    params_value text,
    flag integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

-- norroZo (006) : tâches planifiées, messagerie interne, droits des groupes de profils, diaporamas
-- Une tâche : son plan (minutes heures jours mois années jours-de-semaine, « * » pour tous),
-- l'entrée de plugin qui l'exécute (« plugin|type »), ses arguments et ses dates (en UTC).
CREATE TABLE crontab (
    no_crontab bigint PRIMARY KEY,
    no_profil bigint,
    no_rep_replicateur bigint,
    libelle varchar(255) NOT NULL DEFAULT '',
    minutes varchar(255) NOT NULL DEFAULT '*',
    heures varchar(255) NOT NULL DEFAULT '*',
    jom varchar(255) NOT NULL DEFAULT '*',
    mois varchar(255) NOT NULL DEFAULT '*',
    annee varchar(255) NOT NULL DEFAULT '*',
    jos varchar(255) NOT NULL DEFAULT '*',
    operation varchar(255) NOT NULL DEFAULT '',
    args text NOT NULL DEFAULT '',
    options integer NOT NULL DEFAULT 0,
    send_report_to text NOT NULL DEFAULT '',
    nextexecution timestamp,
    lastexecution timestamp,
    lastexecution_we timestamp,
    quarantaine integer NOT NULL DEFAULT 0
);

ALTER TABLE profil ADD COLUMN IF NOT EXISTS email varchar(255) NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS type_prog integer NOT NULL DEFAULT 0;
-- Informations système que le profil reçoit dans sa messagerie (1 alertes, 2 erreurs de programmation).
ALTER TABLE profil ADD COLUMN IF NOT EXISTS infosyst integer NOT NULL DEFAULT 0;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS nom varchar(64) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS mail1 varchar(255) NOT NULL DEFAULT '';

-- Les numéros de groupe sont lus comme du texte (001 et 003 : GetString) ; le nom du groupe se
-- lit nom (006) ou groupname (003).
CREATE TABLE IF NOT EXISTS groupe_profils (
    no_groupe_profils varchar(32) PRIMARY KEY,
    nom varchar(64) NOT NULL DEFAULT '',
    groupname varchar(64) NOT NULL DEFAULT '',
    rights text NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS groupe_profils_composition (
    no_groupe_profils_composition bigint PRIMARY KEY,
    no_groupe_profils varchar(32),
    no_profil bigint,
    actif boolean NOT NULL DEFAULT true
);

-- Messagerie interne : un message par boîte (« recu » d'un destinataire, « envoye » de l'expéditeur).
CREATE TABLE messagerie (
    no_messagerie bigint PRIMARY KEY,
    no_profil bigint,
    boite varchar(8) NOT NULL DEFAULT 'recu',
    expediteur varchar(255) NOT NULL DEFAULT '',
    destinataires text NOT NULL DEFAULT '',
    sujet varchar(255) NOT NULL DEFAULT '',
    corps text NOT NULL DEFAULT '',
    datemsg timestamp,
    lu integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Diaporamas : une suite ordonnée (index) de photos ; une photo garde son image en base 64
-- tant que le service ne l'a pas rangée en fichier dans sa zone (medias/photos).
CREATE TABLE sequencephoto (
    no_sequencephoto bigint PRIMARY KEY,
    nom varchar(255) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE listesequencephoto (
    no_sequencephoto bigint,
    no_photo bigint,
    index integer NOT NULL DEFAULT 0
);

-- Méta-central : la clé extérieure (keytlr) et l'étiquette « licence+numéro » (tagmeta) des lignes synchronisées.
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tagmeta varchar(64);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS keytlr bigint;
ALTER TABLE entcde ADD COLUMN IF NOT EXISTS tagmeta varchar(64);
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS tagmeta varchar(64);
ALTER TABLE mvtmagasin ADD COLUMN IF NOT EXISTS tagmeta varchar(64);
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS tagmeta varchar(64);
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS keytlr bigint;

CREATE TABLE photo (
    no_photo bigint PRIMARY KEY,
    data text NOT NULL DEFAULT '',
    md5 varchar(32) NOT NULL DEFAULT '',
    size integer NOT NULL DEFAULT 0,
    imageformat varchar(32) NOT NULL DEFAULT '',
    typemedia integer,
    quarantaine integer NOT NULL DEFAULT 0
);

-- 003 Parametrage : tables de référence que les éditeurs de paramètres cherchent par leur code
CREATE TABLE IF NOT EXISTS saison (
    no_saison bigint PRIMARY KEY,
    code_saison varchar(32) NOT NULL DEFAULT '',
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS etiquette (
    no_etiquette bigint PRIMARY KEY,
    code_etiquette varchar(32) NOT NULL DEFAULT '',
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS client_etiquette (
    no_client_etiquette bigint PRIMARY KEY,
    code_client_etiquette varchar(32) NOT NULL DEFAULT '',
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS clavier_tactile (
    no_clavier_tactile bigint PRIMARY KEY,
    code_clavier_tactile varchar(32) NOT NULL DEFAULT '',
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS document_modele (
    no_document_modele bigint PRIMARY KEY,
    code_document_modele varchar(32) NOT NULL DEFAULT '',
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS plan_achat (
    no_plan_achat bigint PRIMARY KEY,
    code_plan_achat varchar(32) NOT NULL DEFAULT '',
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS site_internet (
    no_site_internet bigint PRIMARY KEY,
    code_site_internet varchar(32) NOT NULL DEFAULT '',
    libelle varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

-- Contrôles et fenêtres (001) : droits des profils (profil.type_prog et les groupes de profils
-- sont plus haut, avec norroZo), code des magasins (listes à cocher, recherches), sociétés
-- (fiche ouverte par les applications web)
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS code_magasin varchar(16) NOT NULL DEFAULT '';

CREATE TABLE IF NOT EXISTS societe (
    no_societe bigint PRIMARY KEY,
    nom varchar(64) NOT NULL DEFAULT '',
    ville varchar(64) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);

-- 003 Parametrage : services de réplication vus de la console (nom, parent, certificat, actions,
-- marques d'envoi et de réception, synchronisations) et jetons répartis entre eux
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS complete_name varchar(255) NOT NULL DEFAULT '';
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS no_replicateur_maitre bigint;
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS no_groupe_magasins_cli bigint;
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS pem_certificate text NOT NULL DEFAULT '';
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS extraconf text NOT NULL DEFAULT '';
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS action integer NOT NULL DEFAULT 0;
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS snd_mark_medium timestamp NOT NULL DEFAULT '2000-01-01';
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS rcv_mark_medium timestamp NOT NULL DEFAULT '2000-01-01';
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS snd_mark_all timestamp NOT NULL DEFAULT '2000-01-01';
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS rcv_mark_all timestamp NOT NULL DEFAULT '2000-01-01';
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS last_synchro timestamp NOT NULL DEFAULT '2000-01-01';
ALTER TABLE rep_replicateur ADD COLUMN IF NOT EXISTS synchro_a_faire timestamp;

CREATE TABLE IF NOT EXISTS rep_token (
    no_rep_token bigint PRIMARY KEY,
    no_rep_replicateur bigint,
    type integer NOT NULL DEFAULT 0
);

-- 007 Ventes (piu-Ventes) : le ticket (ligvte, detvte, modreg, tvavte) tel que MetierDebit le lit et
-- l'écrit, la journée de vente (entvte), les taxes par groupe, les modes de règlement et leurs révisions,
-- les monnaies, les bons, les cartes clients et leurs types, les cartes prépayées, les promotions,
-- la remise en banque à l'aveugle, les soldes (returnsolde...), les tâches des ventes internet.
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS n_debit bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS heureutc timestamp;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS t_dateinsert timestamp DEFAULT now();
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_vendeur bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS libelle varchar(255);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS message varchar(255);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS code_postal varchar(16);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS maj integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS n_article integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS n_passage integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS cptbonus integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS carteindex integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS montant_cadeaux numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS vente numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tmpn_article integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tmpn_passage integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tmpn_point integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tmpcptbonus integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tmpmontantcadeaux numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tmpvente numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS pointflottant integer NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS ecotaxeht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS ecotaxettc numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS remiseht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS typeventeinternet integer;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tag varchar(64);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS tagmeta varchar(64);
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS keytlr bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS autoannulation boolean;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS autoannule_no_ligvte bigint;
ALTER TABLE ligvte ADD COLUMN IF NOT EXISTS no_ligvtemodif bigint;

ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_sous_famille bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_vendeur bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS no_collection bigint;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS libelle varchar(255);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvt numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pa numeric(15,4);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remiseht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remiseartht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remisecarte numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remiseautoart numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remiseautoru numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS remisere numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS ecotaxeht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS ecotaxettc numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS taxe1_1 numeric(7,3) NOT NULL DEFAULT 1;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS taxe1_2 numeric(7,3) NOT NULL DEFAULT 1;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS taxe2 numeric(7,3) NOT NULL DEFAULT 1;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS tva numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS valeur_taxe1_1 numeric(15,2);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS valeur_taxe1_2 numeric(15,2);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS statutvte integer NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS defectueux boolean NOT NULL DEFAULT false;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pointcadeaux integer NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS maj integer NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvs numeric(15,2);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvs_a numeric(15,2);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvs_p numeric(15,2);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS pvsauto numeric(15,2);
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS issoldeauto boolean;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS infovte text;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS optioncartecomportement1 integer;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS optioncartecomportement2 integer;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS optioncartecomportement3 integer;
ALTER TABLE detvte ADD COLUMN IF NOT EXISTS optioncartecomportement4 integer;

ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_monnaies bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_cp_carte bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS no_si_entcdecli bigint;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS rght numeric(15,2);
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS date_dif date;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS transacid varchar(128);
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS tagvalide boolean;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS desactivation boolean;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS tagdetaxe varchar(128);
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS verroutpe boolean;
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS correction numeric(15,2);
ALTER TABLE modreg ADD COLUMN IF NOT EXISTS infovte text;

ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS remiseht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS remiseartht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS ecotaxeht numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE tvavte ADD COLUMN IF NOT EXISTS ecotaxettc numeric(15,2) NOT NULL DEFAULT 0;

ALTER TABLE entvte ADD COLUMN IF NOT EXISTS no_magasin bigint;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS cloture boolean NOT NULL DEFAULT false;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS findejournee boolean NOT NULL DEFAULT false;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS modeecole boolean NOT NULL DEFAULT false;
ALTER TABLE entvte ADD COLUMN IF NOT EXISTS heurecloture timestamp;

ALTER TABLE magasin ADD COLUMN IF NOT EXISTS enpvht boolean NOT NULL DEFAULT false;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS pays varchar(8) NOT NULL DEFAULT 'FR';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_rev_entite bigint;

ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS parite numeric(15,6) NOT NULL DEFAULT 1;
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS symbole varchar(8);
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS libelle varchar(64);

-- Un mode de règlement pointe sa révision (libellés et comportement tels qu'un règlement les copie).
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS no_rev_reglement bigint;
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS no_monnaies bigint;
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS libelle varchar(64);
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE reglement ADD COLUMN IF NOT EXISTS remiseaveugle boolean NOT NULL DEFAULT false;
ALTER TABLE rev_reglement ADD COLUMN IF NOT EXISTS libellecourt varchar(16);
-- Les modes de règlement que la relecture d'un ticket ajoute : remise de la carte client (CREDIT | REMISE) et remise unique (CREDIT | PROPRIO_FIDELITE).
INSERT INTO rev_reglement (no_rev_reglement, type_reg, libelle, flag) VALUES (16384, 'rf', 'Remise fidélité', 10485856), (32768, 'ru', 'Remise unique', 11534432);
INSERT INTO reglement (no_reglement, no_rev_reglement, type_reg, libelle, flag) VALUES (16384, 16384, 'rf', 'Remise fidélité', 10485856), (32768, 32768, 'ru', 'Remise unique', 11534432);

ALTER TABLE vendeur ADD COLUMN IF NOT EXISTS no_rev_user bigint;
ALTER TABLE profil ADD COLUMN IF NOT EXISTS no_rev_user bigint;
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint;
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS code_rfs varchar(16);
ALTER TABLE sous_famille ADD COLUMN IF NOT EXISTS libelle varchar(64);
ALTER TABLE modele ADD COLUMN IF NOT EXISTS no_groupe_taxe bigint;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS ecotaxeht numeric(15,2);
ALTER TABLE modele ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS unite integer NOT NULL DEFAULT 0;
ALTER TABLE modele ADD COLUMN IF NOT EXISTS tailleenvente integer NOT NULL DEFAULT 1;
ALTER TABLE article ADD COLUMN IF NOT EXISTS derniere_date_vte date;
ALTER TABLE article ADD COLUMN IF NOT EXISTS t_lastmodif timestamp;
ALTER TABLE collection ADD COLUMN IF NOT EXISTS libelle varchar(64);

-- Groupes de taxes : multiplicateurs (1.2 pour 20 %) et code de TVA (1 : A...).
CREATE TABLE groupe_taxe (
    no_groupe_taxe bigint PRIMARY KEY,
    taxe1 numeric(7,3) NOT NULL DEFAULT 1,
    taxe1_1 numeric(7,3),
    taxe1_2 numeric(7,3),
    taxe2 numeric(7,3),
    code_tva integer NOT NULL DEFAULT 1,
    quarantaine integer NOT NULL DEFAULT 0
);
-- Groupe de taxes 16384 : celui par défaut (LocalComportement.TaxeDefault) des lignes sans article ni taxe.
INSERT INTO groupe_taxe (no_groupe_taxe) VALUES (16384);

ALTER TABLE bon ADD COLUMN IF NOT EXISTS type_bon integer NOT NULL DEFAULT 0;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS montant numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS pourcentage numeric(7,2);
ALTER TABLE bon ADD COLUMN IF NOT EXISTS reservation integer;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS pluscher boolean NOT NULL DEFAULT false;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS seuil numeric(15,2) NOT NULL DEFAULT 0;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS date_emis date;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS libelle varchar(128);
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_membre bigint;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_monnaies bigint;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_ligvte bigint;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_modreg bigint;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS no_si_entcdecli bigint;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS typerb integer NOT NULL DEFAULT 0;
ALTER TABLE bon ADD COLUMN IF NOT EXISTS infotva text;

ALTER TABLE membre ADD COLUMN IF NOT EXISTS ident varchar(32);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS nom varchar(64);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS prenom varchar(64);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS adresse1 varchar(64);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS adresse2 varchar(64);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS adresse3 varchar(64);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS codepostal varchar(16);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS ville varchar(64);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS pays varchar(64);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS province varchar(64);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS tel1 varchar(32);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS tel2 varchar(32);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS mail1 varchar(128);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS okmail boolean NOT NULL DEFAULT false;
ALTER TABLE membre ADD COLUMN IF NOT EXISTS sexe varchar(8);
ALTER TABLE membre ADD COLUMN IF NOT EXISTS datecomptedepart date;
ALTER TABLE membre ADD COLUMN IF NOT EXISTS comptedepart numeric(15,2);
ALTER TABLE carte ADD COLUMN IF NOT EXISTS carteindex integer NOT NULL DEFAULT 0;
ALTER TABLE carte ADD COLUMN IF NOT EXISTS premise numeric(7,2) NOT NULL DEFAULT 0;
ALTER TABLE carte ADD COLUMN IF NOT EXISTS t_lastmodif timestamp;
ALTER TABLE cartepointflottant ADD COLUMN IF NOT EXISTS no_ligvte bigint;

-- Clés extérieures des membres (Méta-Central), types de cartes clients et leurs magasins
CREATE TABLE cachemembre (
    no_cachemembre bigint PRIMARY KEY,
    no_membre bigint,
    prefix varchar(32),
    cle varchar(64)
);

CREATE TABLE typecarte (
    no_typecarte bigint PRIMARY KEY,
    libelle varchar(64),
    options text,
    no_typecarte1 bigint,
    no_typecarte2 bigint,
    no_typecarte3 bigint,
    no_critmod bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE typecartemagasin (
    no_typecarte bigint,
    no_magasin bigint
);

-- Cartes prépayées et leur paramétrage (options en XML, magasins)
CREATE TABLE cp_param (
    no_cp_param bigint PRIMARY KEY,
    no_critmod bigint,
    optioncp text,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE cp_magasin (
    no_cp_param bigint,
    no_magasin bigint
);

CREATE TABLE cp_carte (
    no_cp_carte bigint PRIMARY KEY,
    no_cp_param bigint,
    no_code bigint,
    no_membre bigint,
    valeur numeric(15,2) NOT NULL DEFAULT 0,
    valeuroff numeric(15,2),
    date_emit date,
    date_depart date,
    date_validite date,
    vendue boolean NOT NULL DEFAULT false,
    verrou boolean NOT NULL DEFAULT false,
    quarantaine integer NOT NULL DEFAULT 0
);

-- Chèque automatique de fin de ticket (réglages en XML, par magasin), tâches des ventes internet,
-- suivis des services vendus, articles repris (freepry), liens des règlements aux lignes et aux commandes
CREATE TABLE paramchauto (
    no_paramchauto bigint PRIMARY KEY,
    no_magasin bigint,
    optionchauto text,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE tache (
    no_tache bigint PRIMARY KEY,
    no_ligvte bigint,
    no_magasin bigint,
    libelle varchar(255),
    datemodif timestamp,
    typeent integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE ts_suivis (
    no_ts_suivis bigint PRIMARY KEY,
    no_detvte bigint,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE freepry (
    no_freepry bigint PRIMARY KEY,
    cptvte integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0
);

CREATE TABLE lienmodregdetvte (
    no_lienmodregdetvte bigint PRIMARY KEY,
    no_modreg bigint,
    no_detvte bigint
);

CREATE TABLE ligvtelien (
    no_ligvtelien bigint PRIMARY KEY,
    no_ligvte bigint,
    no_detvte bigint
);

CREATE TABLE si_lienvte (
    no_si_lienvte bigint PRIMARY KEY,
    no_ligvte bigint,
    no_si_entcdecli bigint
);

-- Promotions : groupes (remise, prix fixe, dernier article, tous, seuil), unités (quantité, filtre des
-- articles en XML), plans datés et leurs magasins
CREATE TABLE lotplan (
    no_lotplan bigint PRIMARY KEY,
    datedebut date,
    datefin date
);

CREATE TABLE lotplanmagasin (
    no_lotplan bigint,
    no_magasin bigint
);

CREATE TABLE promogroup (
    no_promogroup bigint PRIMARY KEY,
    no_lotplan bigint,
    libelle varchar(64) NOT NULL DEFAULT '',
    pourcentage numeric(7,2) NOT NULL DEFAULT 0,
    vterfs boolean NOT NULL DEFAULT false,
    solde boolean NOT NULL DEFAULT false,
    isnonlimite boolean NOT NULL DEFAULT false,
    isfixe boolean NOT NULL DEFAULT false,
    pvfixe numeric(15,2) NOT NULL DEFAULT 0,
    isdernier boolean NOT NULL DEFAULT false,
    isroundeuro boolean NOT NULL DEFAULT false,
    remisemontant boolean,
    montantbase numeric(15,2),
    montantremise numeric(15,2),
    tousles boolean
);

CREATE TABLE promounite (
    no_promounite bigint PRIMARY KEY,
    no_promogroup bigint,
    qte integer NOT NULL DEFAULT 1,
    filtrexml text NOT NULL DEFAULT ''
);

-- Remise en banque à l'aveugle : le montant compté par mode de règlement et journée ; fonds de caisse
CREATE TABLE remiseaveugle (
    no_remiseaveugle bigint PRIMARY KEY,
    no_reglement bigint,
    no_entvte bigint,
    montant numeric(15,2) NOT NULL DEFAULT 0
);

CREATE TABLE gestioncaisse (
    no_gestioncaisse bigint PRIMARY KEY,
    no_entvte bigint,
    no_monnaies bigint,
    fondcaisse numeric(15,2) NOT NULL DEFAULT 0,
    remiseespece numeric(15,2) NOT NULL DEFAULT 0
);

-- Mouvements de transfert et d'ajustement créés par la mise à jour des ventes
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS no_magasin_dest bigint;
ALTER TABLE entmvt ADD COLUMN IF NOT EXISTS commentaire varchar(255);
ALTER TABLE detmvt ADD COLUMN IF NOT EXISTS qte numeric(15,3) NOT NULL DEFAULT 0;

-- Soldes et promotions datés d'une opération de soldes, et les prix soldés d'un article à une date :
-- returnsolde le prix de l'opération en cours (soldes ou promotion), returnprochainsolde celui de la
-- prochaine, returnanciensolde celui de la dernière finie ; 0 sans prix.
ALTER TABLE soldeentete ADD COLUMN IF NOT EXISTS datedebut date;
ALTER TABLE soldeentete ADD COLUMN IF NOT EXISTS datefin date;
ALTER TABLE soldeentete ADD COLUMN IF NOT EXISTS promo boolean NOT NULL DEFAULT false;

CREATE FUNCTION returnsolde(bigint, date, boolean, boolean, boolean, boolean, text) RETURNS numeric
    LANGUAGE sql STABLE AS $$
    SELECT COALESCE((SELECT min(p.pvs1) FROM soldeprix AS p LEFT JOIN soldemagasin AS m USING(no_soldemagasin) LEFT JOIN soldeentete AS e USING(no_soldeentete)
        WHERE p.no_article = $1 AND p.quarantaine = 0 AND ((e.promo AND $4) OR (NOT e.promo AND $3))
        AND (e.datedebut IS NULL OR e.datedebut <= $2) AND (e.datefin IS NULL OR e.datefin >= $2)), 0) $$;

CREATE FUNCTION returnprochainsolde(bigint, date, boolean, boolean, boolean, boolean) RETURNS numeric
    LANGUAGE sql STABLE AS $$
    SELECT COALESCE((SELECT p.pvs1 FROM soldeprix AS p LEFT JOIN soldemagasin AS m USING(no_soldemagasin) LEFT JOIN soldeentete AS e USING(no_soldeentete)
        WHERE p.no_article = $1 AND p.quarantaine = 0 AND ((e.promo AND $4) OR (NOT e.promo AND $3)) AND e.datedebut > $2
        ORDER BY e.datedebut LIMIT 1), 0) $$;

CREATE FUNCTION returnanciensolde(bigint, date, boolean, boolean, boolean, boolean) RETURNS numeric
    LANGUAGE sql STABLE AS $$
    SELECT COALESCE((SELECT p.pvs1 FROM soldeprix AS p LEFT JOIN soldemagasin AS m USING(no_soldemagasin) LEFT JOIN soldeentete AS e USING(no_soldeentete)
        WHERE p.no_article = $1 AND p.quarantaine = 0 AND ((e.promo AND $4) OR (NOT e.promo AND $3)) AND e.datefin < $2
        ORDER BY e.datefin DESC LIMIT 1), 0) $$;

-- 003 Parametrage, applications externes : les accès des appareils et des prestataires
-- (applications, options en JSON, jumelage), ce que la fiche d'un profil montre de son
-- magasin (ville, rang, société), et les caissiers et classifications que choisit le Méta-central
CREATE TABLE IF NOT EXISTS app_access (
    no_app_access bigint PRIMARY KEY,
    title varchar(255) NOT NULL DEFAULT '',
    apps_id text NOT NULL DEFAULT '',
    guid varchar(64),
    suspended integer NOT NULL DEFAULT 0,
    quarantaine integer NOT NULL DEFAULT 0,
    pin_code varchar(16),
    test_mode integer NOT NULL DEFAULT 0,
    launcher_mode integer NOT NULL DEFAULT 0,
    no_profil bigint NOT NULL DEFAULT 0,
    no_rep_replicateur bigint NOT NULL DEFAULT 0,
    options text NOT NULL DEFAULT ''
);

ALTER TABLE magasin ADD COLUMN IF NOT EXISTS ville varchar(64) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS ordre integer NOT NULL DEFAULT 0;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_societe bigint;

CREATE TABLE IF NOT EXISTS caissier (
    no_caissier bigint PRIMARY KEY,
    code_caissier varchar(16) NOT NULL DEFAULT '',
    quarantaine integer NOT NULL DEFAULT 0
);
ALTER TABLE classification ADD COLUMN IF NOT EXISTS t_coderef varchar(32) NOT NULL DEFAULT '';
ALTER TABLE classification ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;

-- 007 Journée de vente (promotions, remise en banque à l'aveugle, mise à jour des ventes, clôture) :
-- la caisse d'une journée est un texte que le contrôle à l'aveugle prend modulo 100 (caisse % 100) ;
-- le code d'un magasin est un texte que la correction des stocks et les ventes comparent à un nombre.
CREATE FUNCTION caisse_modulo(varchar, integer) RETURNS integer AS 'SELECT $1::integer % $2' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR % (LEFTARG = varchar, RIGHTARG = integer, FUNCTION = caisse_modulo);
CREATE FUNCTION code_egal(text, integer) RETURNS boolean AS 'SELECT $1 = $2::text' LANGUAGE sql IMMUTABLE;
CREATE OPERATOR = (LEFTARG = text, RIGHTARG = integer, FUNCTION = code_egal);


-- 003 Parametrage : colonnes que l'export et l'import du schéma de réplication lisent et écrivent
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_societe bigint;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_pays bigint;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_monnaies bigint;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS no_double_monnaie bigint;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS code_magasin varchar(16) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS nom varchar(64) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS adresse1 varchar(64) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS adresse2 varchar(64) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS adresse3 varchar(64) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS code_postal varchar(16) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS ville varchar(64) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS tel1 varchar(32) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS tel2 varchar(32) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS tel3 varchar(32) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS fax varchar(32) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS mail1 varchar(255) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS web1 varchar(255) NOT NULL DEFAULT '';
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE magasin ADD COLUMN IF NOT EXISTS jourouverture varchar(32) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS no_pays bigint;
ALTER TABLE societe ADD COLUMN IF NOT EXISTS no_sequencephoto bigint;
ALTER TABLE societe ADD COLUMN IF NOT EXISTS adresse1 varchar(64) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS adresse2 varchar(64) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS adresse3 varchar(64) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS code_postal varchar(16) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS tel1 varchar(32) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS fax varchar(32) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS date_exercice timestamp;
ALTER TABLE societe ADD COLUMN IF NOT EXISTS siret varchar(32) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS ordrecheque varchar(64) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS mail1 varchar(255) NOT NULL DEFAULT '';
ALTER TABLE societe ADD COLUMN IF NOT EXISTS web1 varchar(255) NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS no_sequencephoto bigint;
ALTER TABLE profil ADD COLUMN IF NOT EXISTS sqlpoint text NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS startprog varchar(255) NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS icon varchar(255) NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE profil ADD COLUMN IF NOT EXISTS tel varchar(32) NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS poste varchar(32) NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS work integer NOT NULL DEFAULT 0;
ALTER TABLE profil ADD COLUMN IF NOT EXISTS workhourstart timestamp;
ALTER TABLE profil ADD COLUMN IF NOT EXISTS workhourend timestamp;
ALTER TABLE profil ADD COLUMN IF NOT EXISTS workstrdays varchar(64) NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS workstrmonths varchar(64) NOT NULL DEFAULT '';
ALTER TABLE profil ADD COLUMN IF NOT EXISTS outside_allowed integer NOT NULL DEFAULT 0;
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS nom varchar(64) NOT NULL DEFAULT '';
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS symbole varchar(8) NOT NULL DEFAULT '';
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS code_int varchar(8) NOT NULL DEFAULT '';
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS flag integer NOT NULL DEFAULT 0;
ALTER TABLE monnaies ADD COLUMN IF NOT EXISTS quarantaine integer NOT NULL DEFAULT 0;
