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
