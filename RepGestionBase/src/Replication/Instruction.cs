/*
 * Base des instructions répliquées : une instruction porte une table, ses champs et ses
 * instructions filles. Le service qui l'écrit le premier résout ses numéros magiques, calcule
 * les numéros internes nouveaux (identifiant << 14 | NUR, le maximum étant tenu dans maxtable),
 * écrit son SQL dans la transaction de l'opération, puis pose dans TypeInstruction la façon dont
 * les autres services la rejouent ; ceux-ci traduisent les numéros par la table mappage quand un
 * numéro y est associé à une ligne locale.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using NetworkLayer.Comm;
using RepCommon;

namespace RepGestionBase.Replication
{
    public abstract class Instruction
    {
        protected string _Table = "";

        protected Instructions _Instructions = new Instructions();

        [XmlAttribute("Table")]
        public string Table
        {
            get { return _Table; }
            set { _Table = value; }
        }

        /// <summary>Instructions filles, écrites après celle-ci.</summary>
        public Instructions Instructions
        {
            get { return _Instructions; }
            set { _Instructions = value; }
        }

        /// <summary>
        /// Insert : première écriture d'une instruction reçue d'un client ; Master : instruction créée par le service,
        /// dont il calcule les numéros ; les autres valeurs disent comment les autres services la rejouent.
        /// </summary>
        [XmlAttribute("TI")]
        public TypeInstruction TypeInstruction = TypeInstruction.Insert;

        /// <summary>Instruction de tenue locale : elle ne déclenche pas les observateurs de la base.</summary>
        [XmlAttribute("DNRAM"), DefaultValue(false)]
        public bool DNRAM;

        /// <summary>Une mise à jour qui ne touche aucune ligne est une erreur.</summary>
        [XmlAttribute("Err"), DefaultValue(true)]
        public bool Erreur = true;

        [XmlIgnore]
        protected internal Operation _Operation;

        /// <summary>Les valeurs passées en paramètres de la prochaine commande (marques @v0, @v1...).</summary>
        private readonly List<object> _Valeurs = new List<object>();

        /// <summary>Le numéro unique du service qui écrit l'instruction.</summary>
        public int NUR
        {
            get { return _Operation._Environment.Daemon.Environment.NUR; }
        }

        /// <summary>La colonne du numéro interne de la table : no_ suivi du nom de la table.</summary>
        public string ChampInterne()
        {
            return "no_" + _Table.ToLower();
        }

        protected string _ChampInterne
        {
            get { return ChampInterne(); }
        }

        protected internal abstract string _SqlQuery();

        protected internal abstract void _WriteSql(Operation Operation, double Version, NoReturns NoReturns);

        protected internal void _InitEnvironement(Operation Operation)
        {
            _Operation = Operation;
        }

        /// <summary>
        /// Marque une instruction créée par le service : elle sera écrite ici comme une instruction reçue d'un client.
        /// </summary>
        public Instruction NewIdReplicateur()
        {
            TypeInstruction = TypeInstruction.Master;
            return this;
        }

        public ContexteReplicateur GetContexteMetier(Operation Operation)
        {
            return new ContexteReplicateur(Operation._OperationProgressTraitment, Operation._Environment, Operation._SqlConnection);
        }

        /// <summary>La liste de tête de l'opération en cours.</summary>
        protected internal Instructions _DernierList()
        {
            return _Operation.Instructions;
        }

        /// <summary>
        /// Diffère une instruction : elle sera enregistrée comme opération à part, une seule par clé et par étiquette.
        /// </summary>
        public void AddDifferer(TagOperation Tag, Instruction Instruction, string Key = "", bool Remplace = false, int Delai = 0)
        {
            Instructions instrs = new Instructions();
            instrs.Add(Instruction);
            _AddDifferer(Tag, instrs, Key, Remplace, Delai);
        }

        public void AddDifferer(TagOperation Tag, Instructions Instructions, string Key)
        {
            _AddDifferer(Tag, Instructions, Key, false, 0);
        }

        private void _AddDifferer(TagOperation Tag, Instructions Instructions, string Key, bool Remplace, int Delai)
        {
            Dictionary<string, List<RepJob>> parCle;
            if (!_Operation._EspaceOperation._DicOperation.TryGetValue(Tag, out parCle))
                _Operation._EspaceOperation._DicOperation[Tag] = parCle = new Dictionary<string, List<RepJob>>();
            List<RepJob> jobs;
            if (!parCle.TryGetValue(Key ?? "", out jobs) || Remplace)
                parCle[Key ?? ""] = jobs = new List<RepJob>();
            RepJob job = new RepJob(Instructions);
            job.SetDifferee();
            if (Delai > 0)
                job.UT = DateTime.UtcNow.AddSeconds(Delai);
            jobs.Add(job);
        }

        /// <summary>
        /// Ajoute une mise à jour à rejouer après celle-ci, dans la même opération.
        /// </summary>
        public void AddUpdate(Instruction Instruction)
        {
            _Operation.Instructions.Add(Instruction);
        }

        /// <summary>
        /// Le numéro interne local qui correspond au numéro reçu pour la table (table mappage), ou le numéro lui-même.
        /// </summary>
        protected internal string _ReturnRNoInterne(string Champ, string No, string Table, object Cache = null)
        {
            if (string.IsNullOrEmpty(No) || No == Field.Nil)
                return No;
            DbCommand cmd = _Operation._SqlConnection.CreateCommand();
            cmd.CommandText = "SELECT rno_interne FROM mappage WHERE nomtable = @t AND vno_interne = @v";
            _Parametre(cmd, "t", Table);
            _Parametre(cmd, "v", No);
            object r = cmd.ExecuteScalar();
            return r == null || r is DBNull ? No : Convert.ToString(r, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Associe un numéro reçu à la ligne locale qui lui correspond.
        /// </summary>
        protected internal void _GestionMappage(string Ancien, string Nouveau, string Table = null)
        {
            if (Ancien == Nouveau)
                return;
            DbCommand cmd = _Operation._SqlConnection.CreateCommand();
            cmd.CommandText = "INSERT INTO mappage (nomtable, vno_interne, rno_interne) VALUES (@t, @v, @r)";
            _Parametre(cmd, "t", Table ?? _Table);
            _Parametre(cmd, "v", Ancien);
            _Parametre(cmd, "r", Nouveau);
            cmd.ExecuteNonQuery();
        }

        internal static void _Parametre(DbCommand Cmd, string Nom, object Valeur)
        {
            DbParameter p = Cmd.CreateParameter();
            p.ParameterName = Nom;
            p.Value = Valeur;
            Cmd.Parameters.Add(p);
        }

        /// <summary>Traduit une liste de numéros par la table mappage.</summary>
        public IEnumerable<string> TraitementMasseMappage(List<string> Numeros)
        {
            return Numeros.Select(n => _ReturnRNoInterne(_ChampInterne, n, _Table)).ToList();
        }

        /// <summary>
        /// Un numéro interne nouveau pour la table : l'identifiant suivant de ce service, au-delà du maximum de maxtable et de la table.
        /// </summary>
        public string CalNoInterne()
        {
            Operation.InfoTableMax info;
            if (!_Operation._EspaceOperation._DicInfoTableMax.TryGetValue(_Table, out info))
            {
                info = new Operation.InfoTableMax { Table = _Table };
                DbCommand cmd = _Operation._SqlConnection.CreateCommand();
                cmd.CommandText = "SELECT max_no_interne FROM maxtable WHERE nomtable = @t FOR UPDATE";
                _Parametre(cmd, "t", _Table);
                object enBase = cmd.ExecuteScalar();
                info.Insert = enBase == null || enBase is DBNull;
                long max = info.Insert ? 0 : Convert.ToInt64(enBase);
                cmd = _Operation._SqlConnection.CreateCommand();
                cmd.CommandText = string.Format("SELECT COALESCE(MAX({0}), 0) FROM {1} WHERE {0} & 16383 = @nur", _ChampInterne, _Table);
                DbParameter nur = cmd.CreateParameter();
                nur.ParameterName = "nur";
                nur.Value = (long)NUR;
                cmd.Parameters.Add(nur);
                max = Math.Max(max, Convert.ToInt64(cmd.ExecuteScalar()));
                info.Max = max.ToString(CultureInfo.InvariantCulture);
                _Operation._EspaceOperation._DicInfoTableMax.Add(_Table, info);
            }
            long suivant = ((long.Parse(info.Max, CultureInfo.InvariantCulture) >> 14) + 1 << 14) + NUR;
            info.Max = suivant.ToString(CultureInfo.InvariantCulture);
            return info.Max;
        }

        /// <summary>Le niveau de sécurité réseau que demande l'instruction.</summary>
        public virtual TALDABEXCrypting GetSecurity()
        {
            return TALDABEXCrypting.None;
        }

        public virtual bool CompareTo(Instruction Instr)
        {
            return ReferenceEquals(this, Instr);
        }

        /// <summary>
        /// Passe une valeur en paramètre de la prochaine commande et rend sa marque ; « %nil% » vaut NULL.
        /// Le type du paramètre est laissé à PostgreSQL, comme pour un littéral.
        /// </summary>
        protected string _Valeur(string Valeur)
        {
            _Valeurs.Add(Valeur == null || Valeur == Field.Nil ? (object)DBNull.Value : Valeur);
            return "@v" + (_Valeurs.Count - 1);
        }

        /// <summary>Une commande sur la connexion de l'opération, avec les valeurs passées par _Valeur.</summary>
        protected DbCommand _Commande(string Sql)
        {
            DbCommand cmd = _Operation._SqlConnection.CreateCommand();
            cmd.CommandText = Sql;
            for (int i = 0; i < _Valeurs.Count; i++)
            {
                Npgsql.NpgsqlParameter p = new Npgsql.NpgsqlParameter("v" + i, NpgsqlTypes.NpgsqlDbType.Unknown) { Value = _Valeurs[i] };
                cmd.Parameters.Add(p);
            }
            _Valeurs.Clear();
            return cmd;
        }

        /// <summary>
        /// Exécute une commande SQL dans la transaction de l'opération ; sans commande, celle de l'instruction.
        /// Une mise à jour qui ne touche aucune ligne est une erreur quand Erreur est posé.
        /// </summary>
        protected internal int _Execute(string Sql = null)
        {
            bool propre = Sql == null;
            if (propre)
            {
                _Valeurs.Clear();
                Sql = _SqlQuery();
            }
            DbCommand cmd = _Commande(Sql);
            try
            {
                int n = cmd.ExecuteNonQuery();
                if (n == 0 && Erreur && propre && this is InstructionUpdate)
                    throw new InvalidOperationException(LoadResources.LoadPack.StringFormat("Aucune ligne de {0} n'a été mise à jour : {1}", _Table, cmd.CommandText));
                return n;
            }
            catch (InvalidOperationException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new logger.UEG_Exception(e, 16777221, cmd.CommandText);
            }
        }

        protected static string _EscapeSql(string Value)
        {
            return (Value ?? "").Replace("'", "''");
        }

        /// <summary>Un littéral SQL : NULL, ou la valeur entre apostrophes.</summary>
        protected static string _SqlLiteral(string Value)
        {
            return Value == null || Value == Field.Nil ? "NULL" : "'" + _EscapeSql(Value) + "'";
        }

        public static string SqlLiteral(object Value)
        {
            return _SqlLiteral(Value == null ? null : Field.Format(Value));
        }
    }
}
