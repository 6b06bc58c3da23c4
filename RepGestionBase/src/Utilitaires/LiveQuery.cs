/*
 * Describes a predefined database query as an enum member plus string arguments, and gets its rows
 * either remotely or locally. Query serialises the request to XML and sends it to a replicator as
 * a LIVEQUERY packet. It then parses the LiveResults XML carried back in the reply's StrErr.
 * ComputeLocally instead fills the member's SQL template with the arguments and runs it on the
 * local SQL pool after adjusting planner settings. Each enum member carries a Description used as
 * display text and a SqlQueryAttribute holding the SQL.
 */
using ICSharpCode.SharpZipLib.Zip;
using RepClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using TemplateObjet;

namespace RepGestionBase.Utilitaires
{
    public class LiveQuery : SerializableXml<LiveQuery>
    {
        /// <summary>
        /// Holds a SQL template whose {n} placeholders are filled from Args by string.Format in
        /// ComputeLocally.
        /// </summary>
        public class SqlQueryAttribute : Attribute
        {
            public string SqlQuery;

            public SqlQueryAttribute(string Query)
            {
                SqlQuery = Query;
            }
        }

        /// <summary>
        /// Placeholder {n} in both attributes refers to Args[n]. Templates whose {0} sits inside
        /// IN(...) take one argument holding a comma-separated list. Four templates drop rows when
        /// the bitwise OR of the joined tables' quarantaine flags is non-zero, with each NULL
        /// counted as 0.
        /// </summary>
        public enum Queries
        {
            /// <summary>
            /// Both placeholders are quoted in the SQL, so the arguments are compared as text
            /// literals.
            /// </summary>
            [Description("Stock pour la taille {1} et le magasin {0}")]
            [SqlQueryAttribute(@"SELECT * FROM article WHERE no_magasin = '{0}' AND no_article = '{1}'")]
            StockTailleMagasin,
            [Description("Achats du membre {0}")]
            [SqlQueryAttribute(@"SELECT e.date_vte,dv.qt_vte,dv.pv, m.t_symbole,dv.pvt, m.t_symbole,lp.libelle,sf.code_rfs,sf.libelle,v.code_vendeur,v.nom,v.prenom,m.code_magasin, m.nom,m.ville,m.t_nomsociete,lt.libelle,mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle,mo.libelle,co.libelle,mar.nom,e.caisse,COALESCE(l.n_debit, 0),dv.code,coderef(mo.coderef, co.coderef),n1.libelle,n2.libelle,n3.libelle,n4.libelle,dv.no_detvte,COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0),dv.no_critmod FROM detvte AS dv LEFT JOIN vendeur AS v USING(no_vendeur) LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin AS m ON(e.no_magasin = m.no_magasin) FULL JOIN critmod as co USING(no_critmod) LEFT JOIN niveau1 as n1 USING(no_niveau1) LEFT JOIN niveau2 as n2 USING(no_niveau2) LEFT JOIN niveau3 as n3 USING(no_niveau3) LEFT JOIN niveau4 as n4 USING(no_niveau4) FULL JOIN article AS a USING(no_article) LEFT JOIN sous_famille AS sf USING(no_sous_famille) LEFT JOIN modele AS mo USING(no_modele) LEFT JOIN marque AS mar USING(no_marque) LEFT JOIN libtaille as lt ON(a.no_libtaille = lt.no_libtaille)  FULL JOIN  libelleproduit as lp USING(no_libelleproduit) WHERE (l.no_carte IN({0})) AND (( COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0) ) = 0) GROUP BY e.date_vte,dv.qt_vte,dv.pv, m.t_symbole,dv.pvt, m.t_symbole,lp.libelle,sf.code_rfs,sf.libelle,v.code_vendeur,v.nom,v.prenom,m.code_magasin, m.nom,m.ville,m.t_nomsociete,lt.libelle,mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle,mo.libelle,co.libelle,mar.nom,e.caisse,COALESCE(l.n_debit, 0),dv.code,mo.CodeRef, co.CodeRef,dv.no_detvte, COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0),dv.no_critmod")]
            AchatsMembre,
            [Description("Comptes du membre {0}")]
            [SqlQueryAttribute(@"SELECT e.date_vte,r.type_reg,r.libelle,mod.rg, mag.t_symbole,mag.code_magasin, mag.nom,mag.ville,mag.t_nomsociete,CASE WHEN mod.no_bon is null THEN '' ELSE (SELECT cod.code FROM bon AS b LEFT JOIN code AS cod ON (b.no_code = cod.no_code) WHERE b.no_bon = mod.no_bon) END,mod.date_dif,e.caisse,COALESCE(l.n_debit, 0),mod.no_modreg,COALESCE(mod.quarantaine, 0) | COALESCE(r.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(mag.quarantaine, 0) FROM modreg AS mod LEFT JOIN reglement AS r USING(no_reglement) LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin AS mag USING(no_magasin) WHERE (l.no_carte IN({0})) AND (( COALESCE(mod.quarantaine, 0) | COALESCE(r.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(mag.quarantaine, 0) ) = 0)")]
            ComptesMembre,
            [Description("Achats de la famille client avec le chef {0}")]
            [SqlQueryAttribute(@"SELECT e.date_vte,dv.qt_vte,dv.pv, m.t_symbole,dv.pvt, m.t_symbole,lp.libelle,sf.code_rfs,sf.libelle,v.code_vendeur,v.nom,v.prenom,m.code_magasin, m.nom,m.ville,m.t_nomsociete,lt.libelle,mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle,mo.libelle,co.libelle,mar.nom,e.caisse,COALESCE(l.n_debit, 0),dv.code,coderef(mo.coderef, co.coderef),n1.libelle,n2.libelle,n3.libelle,n4.libelle, dv.no_detvte,COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0),dv.no_critmod FROM detvte AS dv LEFT JOIN vendeur AS v USING(no_vendeur) LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin AS m ON(e.no_magasin = m.no_magasin) FULL JOIN critmod as co USING(no_critmod) LEFT JOIN niveau1 as n1 USING(no_niveau1) LEFT JOIN niveau2 as n2 USING(no_niveau2) LEFT JOIN niveau3 as n3 USING(no_niveau3) LEFT JOIN niveau4 as n4 USING(no_niveau4) FULL JOIN article AS a USING(no_article) LEFT JOIN sous_famille AS sf USING(no_sous_famille) LEFT JOIN modele AS mo USING(no_modele) LEFT JOIN marque AS mar USING(no_marque) LEFT JOIN libtaille as lt ON(a.no_libtaille = lt.no_libtaille)  FULL JOIN  libelleproduit as lp USING(no_libelleproduit) WHERE (l.no_carte IN({0})) AND (( COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0) ) = 0) GROUP BY e.date_vte,dv.qt_vte,dv.pv, m.t_symbole,dv.pvt, m.t_symbole,lp.libelle,sf.code_rfs,sf.libelle,v.code_vendeur,v.nom,v.prenom,m.code_magasin, m.nom,m.ville,m.t_nomsociete,lt.libelle,mo.code_modele, n1.libelle, n2.libelle, n3.libelle, n4.libelle,mo.libelle,co.libelle,mar.nom,e.caisse,COALESCE(l.n_debit, 0),dv.code,mo.CodeRef, co.CodeRef,dv.no_detvte, COALESCE(dv.quarantaine, 0) | COALESCE(v.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(m.quarantaine, 0) | COALESCE(co.quarantaine, 0) | COALESCE(n1.quarantaine, 0) | COALESCE(n2.quarantaine, 0) | COALESCE(n3.quarantaine, 0) | COALESCE(n4.quarantaine, 0) | COALESCE(a.quarantaine, 0) | COALESCE(sf.quarantaine, 0) | COALESCE(mo.quarantaine, 0) | COALESCE(mar.quarantaine, 0) | COALESCE(lt.quarantaine, 0),dv.no_critmod")]
            AchatsFamilleClient,
            [Description("Comptes de la famille client avec le chef {0}")]
            [SqlQueryAttribute(@"SELECT e.date_vte,r.type_reg,r.libelle,mod.rg, mag.t_symbole,mag.code_magasin, mag.nom,mag.ville,mag.t_nomsociete,CASE WHEN mod.no_bon is null THEN '' ELSE (SELECT cod.code FROM bon AS b LEFT JOIN code AS cod ON (b.no_code = cod.no_code) WHERE b.no_bon = mod.no_bon) END,mod.date_dif,e.caisse,COALESCE(l.n_debit, 0),mod.no_modreg,COALESCE(mod.quarantaine, 0) | COALESCE(r.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(mag.quarantaine, 0) FROM modreg AS mod LEFT JOIN reglement AS r USING(no_reglement) LEFT JOIN ligvte AS l USING(no_ligvte) LEFT JOIN entvte AS e USING(no_entvte) LEFT JOIN magasin AS mag USING(no_magasin) WHERE (l.no_carte IN({0})) AND (( COALESCE(mod.quarantaine, 0) | COALESCE(r.quarantaine, 0) | COALESCE(e.quarantaine, 0) | COALESCE(mag.quarantaine, 0) ) = 0)")]
            ComptesFamilleClient,
            /// <summary>
            /// Takes two arguments: {0} is compared with a.no_critmod and {1} is a list of
            /// no_magasin values inside IN. The stock column is stock minus qrev. date1er is the
            /// earliest date_liv among order lines still open, where ordered minus delivered minus
            /// cancelled is above zero.
            /// </summary>
            [Description("Stock et commandes du critmod {0}")]
            [SqlQueryAttribute(@"SELECT m.code_magasin, m.nom, m.ville, m.t_nomsociete, a.stock -a.qrev as stock, a.cde, (SELECT MIN(l.date_liv) FROM detcde AS d LEFT JOIN ligcde AS l ON(d.no_ligcde = l.no_ligcde) LEFT JOIN entcde AS e ON (l.no_entcde = e.no_entcde) WHERE d.no_article = a.no_article AND e.quarantaine = 0 AND (d.qt_cde - d.qt_liv - d.qt_ann) > 0) AS date1er, a.qvt, lt.libelle, lt.no_libtaille, m.no_magasin, lt.ordre FROM article AS a LEFT JOIN libtaille AS lt ON (a.no_libtaille = lt.no_libtaille) LEFT JOIN magasin AS m ON(a.no_magasin= m.no_magasin) WHERE a.no_critmod = {0} AND m.quarantaine = 0 and a.no_magasin IN({1}) GROUP BY a.stock, a.cde, lt.ordre, lt.libelle, lt.no_libtaille, a.no_magasin, m.code_magasin, m.nom, m.ville, m.t_nomsociete, m.no_magasin,  a.no_article ORDER BY m.code_magasin, lt.ordre")]
            StockCdeCritMod
        }

        /// <summary>
        /// Each row holds one string per column. lignes is set only when the main query returns a
        /// result set, so it stays null if ComputeLocally fails before that point.
        /// </summary>
        public class LiveResults : SerializableXml<LiveResults>
        {
            public List<string[]> lignes;
        }

        public Queries TypeRequete;
        /// <summary>
        /// Inserted verbatim into the SQL text, which is why ComputeLocally checks them with
        /// EstArgumentSur first.
        /// </summary>
        public string[] Args;

        public LiveQuery()
        {

        }

        public LiveQuery(Queries TypeRequete, params string[] Args)
        {
            this.TypeRequete = TypeRequete;
            this.Args = Args;
        }

        /// <summary>
        /// True when the daemon IsTLR or when RepFiltreMagasin is off in its remote configuration;
        /// false otherwise.
        /// </summary>
        public bool IsInformationOn(ReplicationDaemon Replicateur)
        {
            if (Replicateur.IsTLR)
                return true;

            if (!Replicateur.Config.RemoteConfiguration.RepFiltreMagasin)
                return true;

            return false;
        }

        public LiveResults Query(ProgressTraitment LiveTraitment, RepStream Replicateur)
        {
            // Sends this request as XML. The reply's StrErr field carries the LiveResults XML,
            // which is parsed directly.
            return LiveResults.LoadFromXML(Replicateur.Send(LiveTraitment, NetworkLayer.Comm.TALDABEXPacket.BuildQuery("LIVEQUERY", this.ToXml())).StrErr);
        }

        /// <summary>
        /// Accepts null, or text made only of digits, commas, hyphens and whitespace. "12, 15" and
        /// "-3" pass, while "'1'" and "1;2" are refused.
        /// </summary>
        private static bool EstArgumentSur(string arg)
        {
            return arg == null || arg.All(c => (c >= '0' && c <= '9') || c == ',' || c == '-' || char.IsWhiteSpace(c));
        }

        /// <summary>
        /// Always returns a LiveResults. Unknown query types, refused arguments and SQL errors are
        /// logged to ComputeTraitment rather than thrown, which leaves lignes null or partly
        /// filled.
        /// </summary>
        public LiveResults ComputeLocally(ProgressTraitment ComputeTraitment, RepEnvironment RepEnv)
        {
            LiveResults resultats = new LiveResults();
            try
            {
                var attr = (SqlQueryAttribute)EnumDescription.ReturnAttribute(typeof(SqlQueryAttribute), TypeRequete);

                // A member without a SqlQueryAttribute cannot run locally.
                if (attr == null)
                    throw new NotSupportedException();

                if (Args != null && !Args.All(EstArgumentSur))
                    throw new ArgumentException("Arguments de la live query invalides");

                var query = attr.SqlQuery.ToLower();
                int minJoin = 0;
                foreach (var subq in query.Split(new[] { "union" }, StringSplitOptions.None))
                {
                    // minJoin is the number of pieces left when the lowercased template is split
                    // on "join" and "(select", plus one. AchatsMembre has 15 joins and no
                    // subselect, giving 16 pieces and a minJoin of 17, so both collapse limits
                    // become 17. StockCdeCritMod has 4 joins and one subselect, giving 6 pieces
                    // and 7, so the floor of 8 applies.
                    minJoin = Math.Max(minJoin, attr.SqlQuery.ToLower().Split(new[] { "join", "(select" }, StringSplitOptions.None).Length + 1);
                }
                var connexion = RepEnv.Daemon.SqlPool;
                // The four statements run in UID order on the same connection, so the SET commands
                // shape the plan of the main query. Raising PostgreSQL's join_collapse_limit and
                // from_collapse_limit to at least minJoin lets the planner reorder every join of
                // the template. geqo_threshold sets the FROM-item count at which the genetic
                // optimizer takes over. If Args is shorter than the template's highest
                // placeholder, string.Format throws FormatException, which the catch logs.
                using (var reader = new RepGestionSQL.SQLDirectReader(connexion,
                    new RepGestionSQL.SQLQuery(0, $"SET geqo_threshold = {12}"),
                    new RepGestionSQL.SQLQuery(1, $"SET join_collapse_limit = {Math.Max(8, minJoin)}"),
                    new RepGestionSQL.SQLQuery(2, $"SET from_collapse_limit = {Math.Max(8, minJoin)}"),
                    new RepGestionSQL.SQLQuery(3, string.Format(attr.SqlQuery, Args))))
                {
                    reader.DatasTraitment += (RepGestionSQL.SQLDirectReader Reader, RepGestionSQL.SQLReaderResult SqlDataResult) =>
                    {
                        // Only the main query (UID 3) yields rows; the SET statements are ignored
                        // here.
                        if (SqlDataResult.Query.UID == 3)
                        {
                            resultats.lignes = new List<string[]>();
                            while (SqlDataResult.DataReader.Read())
                            {
                                // Checked once per row so that a cancelled treatment stops a long
                                // result early.
                                Reader.CancelCheck();
                                var row = new string[SqlDataResult.DataReader.FieldCount];
                                for (int i = 0; i < SqlDataResult.DataReader.FieldCount; i++)
                                {
                                    var data = SqlDataResult.DataReader.GetValue(i);
                                    // The row array is new, so each cell ends up as the value's
                                    // Convert.ToString text, or an empty string for SQL NULL.
                                    if (data == null || data is DBNull)
                                        row[i] = row[i] ?? "";
                                    else
                                        row[i] += Convert.ToString(data);
                                }
                                resultats.lignes.Add(row);
                            }
                        }
                    };
                    reader.RawTraitement += (RepGestionSQL.SQLDirectReader Reader) =>
                    {
                        // Hands the connection to SqlPool.RestaureOptimisation, since the SET
                        // statements above changed that session's planner settings.
                        RepEnv.Daemon.SqlPool.RestaureOptimisation(ComputeTraitment, Reader.SQLConnection);
                    };
                    reader.Execute(ComputeTraitment);
                }
            }
            catch (Exception e)
            {
                // Unwraps one level so the log names the underlying error rather than its wrapper.
                if (e.InnerException != null)
                    e = e.InnerException;
                ComputeTraitment.Logs.Error(e, "Erreur durant l'éxécution de la live query '{0}'", EnumDescription.ReturnDescription(TypeRequete));
            }
            return resultats;
        }

        public override string ToString()
        {
            // Formats the Description with Args. For example, AchatsMembre with Args {"42"} gives
            // "Achats du membre 42".
            return string.Format(EnumDescription.ReturnDescription(TypeRequete), Args);
        }
    }
}
