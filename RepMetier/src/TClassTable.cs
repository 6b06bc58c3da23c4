/*
 * Ligne d'une table du métier (TClassTable) et liste de lignes d'une table fille (TClassTables).
 * Une ligne garde ses valeurs (et celles lues en base), ses tables filles uniques (la ligne
 * mère porte le numéro de la fille, no_fille) et ses listes (chaque ligne de la liste porte le
 * numéro de la mère, no_mère). La lecture suit ces liens depuis la racine ; l'enregistrement
 * écrit les filles uniques avant leur mère et les listes après, les lignes nouvelles étant
 * désignées par leur numéro magique jusqu'à ce que le service leur donne un numéro.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RepCommon;
using RepGestionBase;
using RepGestionBase.Replication;

namespace RepMetier
{
    /// <summary>
    /// Accès forcés de champs d'une table, qui priment sur celui de sa référence.
    /// </summary>
    public class Comportement
    {
        private readonly Dictionary<string, TypeRW> _Acces = new Dictionary<string, TypeRW>(StringComparer.OrdinalIgnoreCase);

        public void Force(TypeRW TypeRW, params string[] Champs)
        {
            foreach (string champ in Champs)
                _Acces[champ] = TypeRW;
        }

        /// <summary>Accès de tous les champs non forcés un par un ensuite.</summary>
        public void ForceAll(TypeRW TypeRW)
        {
            _Tous = TypeRW;
        }

        private TypeRW? _Tous;

        internal TypeRW? Acces(string Champ)
        {
            TypeRW acces;
            return _Acces.TryGetValue(Champ, out acces) ? acces : _Tous;
        }
    }

    public class TClassTable : IEnumerable<TClassTable>
    {
        public readonly TRefTable RefTable;

        public readonly MagicNumber MagicNumber = MagicNumber.CreateMagic();

        public readonly Comportement Comportement = new Comportement();

        /// <summary>Une ligne de la table vient d'être lue.</summary>
        public event EventHandler<ContexteDeLecture.ContexteDeLectureEventArgs> EvImplementation;

        protected internal TClassTable _Parent;
        protected internal readonly CMetier.ContexteCMetier _ContexteCMetier;
        protected internal readonly List<TClassTable> _Filles = new List<TClassTable>();

        private readonly Dictionary<string, object> _Valeurs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, object> _Lues = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private bool _Lue;
        private bool _Creation;
        private bool _Supprimer;
        private TypeRW? _TypeRW;
        private readonly List<AutoCalCul> _AutoCalculs = new List<AutoCalCul>();

        /// <summary>Ligne d'un autre métier que celle-ci représente (LienTClassTable) : ses valeurs et son numéro.</summary>
        private TClassTable _Lien;

        public TClassTable(TClassTable Parent, TRefTable RefTable)
            : this(Parent, RefTable, Parent?._ContexteCMetier)
        {
        }

        public TClassTable(TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier)
            : this(null, RefTable, ContexteCMetier)
        {
        }

        public TClassTable(TClassTable Parent, TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier)
        {
            this.RefTable = RefTable;
            _Parent = Parent;
            _ContexteCMetier = ContexteCMetier;
            Parent?._Filles.Add(this);
            if (!(this is TClassTables))
                RefTable._Construction(this);
        }

        #region Valeurs

        /// <summary>
        /// Valeur d'un champ ; null quand il est vide ou inconnu. Dynamique : le métier la convertit
        /// au type qu'il attend (un numeric lu se prend en int, un entier en long...).
        /// </summary>
        public dynamic this[string Champ]
        {
            get
            {
                if (_Lien != null)
                    return _Lien[Champ];
                object valeur;
                return _Valeurs.TryGetValue(Champ, out valeur) && !(valeur is MagicField) ? valeur : null;
            }
            set
            {
                if (_Lien != null)
                    _Lien[Champ] = value;
                else
                    _Valeurs[Champ] = (object)value;
            }
        }

        /// <summary>Le champ prend le numéro d'une ligne nouvelle désignée par son champ magique.</summary>
        public void SetMagicField(string Champ, MagicField Magic)
        {
            _Valeurs[Champ] = Magic;
        }

        public bool IsMagicField(string Champ)
        {
            object valeur;
            return _Valeurs.TryGetValue(Champ, out valeur) && valeur is MagicField;
        }

        /// <summary>Valeur du champ lue en base (null pour une ligne nouvelle).</summary>
        public dynamic GetOldValue(string Champ)
        {
            object valeur;
            return _Lue && _Lues.TryGetValue(Champ, out valeur) ? valeur : null;
        }

        /// <summary>Les valeurs posées sont celles de la ligne en base (lue par le métier lui-même).</summary>
        public void SetLectureAll()
        {
            _Lues = new Dictionary<string, object>(_Valeurs, StringComparer.OrdinalIgnoreCase);
            _Lue = true;
            _Creation = false;
        }

        /// <summary>Calcul fait par le service à l'insertion de la ligne (numérotation...).</summary>
        public void AddAutoCalcul(AutoCalCul AutoCalCul)
        {
            _AutoCalculs.Add(AutoCalCul);
        }

        /// <summary>Accès de la ligne : celui de sa référence, sauf réglé pour elle.</summary>
        public TypeRW TypeRW
        {
            get { return _TypeRW ?? RefTable.TypeRW; }
            set { _TypeRW = value; }
        }

        /// <summary>La ligne a son propre numéro interne (elle est en base) ; une table liée à la ligne d'un autre métier n'en a pas.</summary>
        public bool IsPrimaryKey
        {
            get { return _Lien == null && this[RefTable.ChampCle] != null; }
        }

        /// <summary>Valeur d'un champ tant que la ligne n'est pas lue (valeur initiale d'une ligne nouvelle).</summary>
        public void SetLecture(string Champ, object Valeur)
        {
            if (!_Lue)
                _Valeurs[Champ] = Valeur;
        }

        /// <summary>Le champ a changé depuis la lecture (toute valeur d'une ligne nouvelle).</summary>
        public bool GetIsModifDonnee(string Champ)
        {
            object lue;
            if (!_Lue || !_Lues.TryGetValue(Champ, out lue))
                return this[Champ] != null;
            return !Equals(lue, this[Champ]);
        }

        /// <summary>Le champ est écrit : accès forcé, sinon celui de la table ; numéro interne et quarantaine ne s'écrivent que forcés.</summary>
        private bool _Ecrit(string Champ)
        {
            TypeRW? force = Comportement.Acces(Champ);
            if (force != null)
                return (force.Value & TypeRW.Write) != 0;
            if (string.Equals(Champ, RefTable.ChampCle, StringComparison.OrdinalIgnoreCase) || string.Equals(Champ, "quarantaine", StringComparison.OrdinalIgnoreCase))
                return false;
            return (TypeRW & TypeRW.Write) != 0;
        }

        #endregion

        #region Tables filles

        /// <summary>Table fille unique de cet alias (sinon la liste de cet alias), ou null ; une table liée donne celles de la ligne qu'elle représente.</summary>
        public TClassTable GetTable(string Alias)
        {
            if (_Lien != null && _Lien.GetTable(Alias) != null)
                return _Lien.GetTable(Alias);
            return _Filles.FirstOrDefault(f => !(f is TClassTables) && f.RefTable.Alias == Alias) ?? GetTables(Alias);
        }

        /// <summary>Liste fille de cet alias, ou null.</summary>
        public TClassTables GetTables(string Alias)
        {
            return _Filles.OfType<TClassTables>().FirstOrDefault(f => f.RefTable.Alias == Alias);
        }

        /// <summary>Remplace la table fille unique de cet alias (null l'enlève : la ligne garde seulement son numéro).</summary>
        public void SetTableWrite(string Alias, TClassTable Table)
        {
            TClassTable ancienne = GetTable(Alias);
            int position = ancienne == null ? _Filles.Count : _Filles.IndexOf(ancienne);
            _Filles.Remove(ancienne);
            if (Table != null)
            {
                Table._Parent?._Filles.Remove(Table);
                Table._Parent = this;
                _Filles.Insert(position, Table);
            }
        }

        public void SetTableIndependantRead(string Alias, TClassTable Table)
        {
            SetTableWrite(Alias, Table);
        }

        /// <summary>Cette table représente la ligne racine d'un autre métier : la ligne mère prendra son numéro.</summary>
        public void LienTClassTable(CMetier Metier, int Racine, TypeRW TypeRW)
        {
            LienTClassTable(Metier._Racine(Racine));
            this.TypeRW = TypeRW;
        }

        public void LienTClassTable(CMetier Metier, TypeMetier Racine, TypeRW TypeRW)
        {
            LienTClassTable(Metier, (int)Racine, TypeRW);
        }

        /// <summary>Cette table représente la ligne donnée (lue ailleurs) : mêmes valeurs, même numéro.</summary>
        public void LienTClassTable(TClassTable Ligne)
        {
            _Lien = Ligne;
        }

        /// <summary>Le champ de la ligne racine d'un autre métier prend le numéro de cette ligne (magique si elle est nouvelle).</summary>
        public void LienTClassTable(string Champ, CMetier Metier, int Racine)
        {
            TClassTable racine = Metier._Racine(Racine);
            MagicField magique = GetMagicField(RefTable.ChampCle);
            if (magique != null && magique.IsRef())
                racine.SetMagicField(Champ, new MagicField(Champ, "", magique.MagicID));
            else
                racine[Champ] = this[RefTable.ChampCle];
        }

        #endregion

        #region Lignes d'une liste

        /// <summary>Ligne de ce numéro magique.</summary>
        public TClassTable this[MagicNumber Magic]
        {
            get { return _Filles.FirstOrDefault(f => f.MagicNumber.Magic == Magic.Magic); }
        }

        public int Count
        {
            get { return _Filles.Count; }
        }

        /// <summary>Lignes non supprimées, dans leur ordre.</summary>
        public IEnumerable<TClassTable> A_Afficher
        {
            get { return _Filles.Where(f => !f.A_Supprimer).ToList(); }
        }

        /// <summary>Place une ligne à la position donnée de la liste ; elle y reste (Fixe) jusqu'au prochain déplacement.</summary>
        public void SetTablePosition(MagicNumber Magic, int Position, bool Fixe)
        {
            TClassTable ligne = this[Magic];
            if (ligne == null)
                return;
            _Filles.Remove(ligne);
            _Filles.Insert(Math.Max(0, Math.Min(Position, _Filles.Count)), ligne);
        }

        /// <summary>Range les lignes de la liste.</summary>
        public void Sort(Comparison<TClassTable> Comparaison)
        {
            _Filles.Sort(Comparaison);
        }

        /// <summary>La ligne de la liste qui a ce numéro interne, ou null.</summary>
        public TClassTable GetNo(long No)
        {
            return _Filles.FirstOrDefault(f => f[f.RefTable.ChampCle] != null && (long)f[f.RefTable.ChampCle] == No);
        }

        public IEnumerator<TClassTable> GetEnumerator()
        {
            return _Filles.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region États

        public bool A_Supprimer
        {
            get { return _Supprimer; }
        }

        /// <summary>Marque la ligne supprimée ; pour une liste, toutes ses lignes.</summary>
        public void Delete()
        {
            _Supprimer = true;
            if (this is TClassTables)
                foreach (TClassTable ligne in _Filles)
                    ligne._Supprimer = true;
        }

        public void Delete(MagicNumber Magic)
        {
            this[Magic]?.Delete();
        }

        /// <summary>La ligne sera écrite comme une ligne nouvelle, sous un nouveau numéro.</summary>
        public void SetCreation()
        {
            _Creation = true;
            _Valeurs.Remove(RefTable.ChampCle);
        }

        /// <summary>
        /// La ligne et ses filles écrites deviendront des lignes nouvelles (copie) ; les lignes
        /// seulement lues restent des références.
        /// </summary>
        public void CloneNew()
        {
            if (!(this is TClassTables) && (TypeRW & TypeRW.Write) != 0)
                SetCreation();
            foreach (TClassTable fille in _Filles)
                fille.CloneNew();
        }

        /// <summary>La ligne n'est pas en base (nouvelle, ou à créer de nouveau).</summary>
        public bool IsCreation()
        {
            if (_Lien != null)
                return _Lien.IsCreation();
            return !_Lue || _Creation;
        }

        /// <summary>
        /// La ligne sera insérée à l'enregistrement : nouvelle, écrite, sans numéro (une ligne nouvelle qui a
        /// déjà son numéro désigne une ligne en base) et non liée à la ligne d'un autre métier.
        /// </summary>
        internal bool _Insere
        {
            get
            {
                return _Lien == null && IsCreation() && !_Supprimer && (TypeRW & TypeRW.Write) != 0 && this[RefTable.ChampCle] == null
                    && (RefTable.TypeInsWrite != TypeInsWrite.InsertOnly || _Creation);
            }
        }

        /// <summary>
        /// Champ magique qui désigne la ligne (son numéro interne, à trouver si elle est nouvelle) ou la fille
        /// unique nouvelle liée par ce champ, ou qui a été posé sur ce champ ; null sinon.
        /// </summary>
        public MagicField GetMagicField(string Champ)
        {
            object pose;
            if (_Valeurs.TryGetValue(Champ, out pose) && pose is MagicField)
                return (MagicField)pose;
            if (_Lien != null && string.Equals(Champ, RefTable.ChampCle, StringComparison.OrdinalIgnoreCase))
                return _Lien.GetMagicField(_Lien.RefTable.ChampCle);
            if (string.Equals(Champ, RefTable.ChampCle, StringComparison.OrdinalIgnoreCase))
            {
                if (this[Champ] != null)
                    return new MagicField(Champ, Field.Format(this[Champ]), MagicNumber);
                return IsCreation() ? new MagicField(Champ, "", MagicNumber) : null;
            }
            TClassTable fille = _FillesUniques().FirstOrDefault(f => string.Equals(f.RefTable.ChampLien, Champ, StringComparison.OrdinalIgnoreCase));
            return fille != null && fille._Insere ? new MagicField(Champ, "", fille.MagicNumber) : null;
        }

        private IEnumerable<TClassTable> _FillesUniques()
        {
            return this is TClassTables ? Enumerable.Empty<TClassTable>() : _Filles.Where(f => !(f is TClassTables));
        }

        /// <summary>La ligne mère d'une ligne de liste.</summary>
        private TClassTable _Mere
        {
            get { return _Parent is TClassTables ? _Parent._Parent : null; }
        }

        #endregion

        #region Lecture

        /// <summary>
        /// Lit la ligne de la table qui remplit la condition de son alias, puis ses tables filles ;
        /// une fille unique lue donne son numéro à sa mère.
        /// </summary>
        public void Read(ContexteMetier ContexteMetier, params ChampWhere[] Conditions)
        {
            ContexteDeLecture lecture = new ContexteDeLecture(ContexteMetier, Conditions);
            if (_Lire(lecture, lecture.Condition(RefTable.Alias), new object[0]) && _Parent != null && !(_Parent is TClassTables) && RefTable.ChampLien != null)
                _Parent[RefTable.ChampLien] = this[RefTable.ChampCle];
        }

        /// <summary>Lit la ligne (la première qui remplit la condition) et ses filles ; faux si aucune.</summary>
        internal bool _Lire(ContexteDeLecture Lecture, string Condition, object[] Valeurs)
        {
            List<Dictionary<string, object>> lignes = Lecture.Lignes(RefTable, Condition, Valeurs, true);
            if (lignes.Count == 0)
                return false;
            _Charger(Lecture, lignes[0]);
            return true;
        }

        private void _Charger(ContexteDeLecture Lecture, Dictionary<string, object> Ligne)
        {
            foreach (KeyValuePair<string, object> kv in Ligne)
                _Valeurs[kv.Key] = kv.Value;
            _Lues = new Dictionary<string, object>(_Valeurs, StringComparer.OrdinalIgnoreCase);
            _Lue = true;
            _Creation = false;
            EvImplementation?.Invoke(this, new ContexteDeLecture.ContexteDeLectureEventArgs(Lecture));
            foreach (TClassTable fille in _Filles.ToList())
            {
                if (fille is TClassTables)
                    ((TClassTables)fille)._LireListe(Lecture, this[RefTable.ChampCle]);
                else if (this[fille.RefTable.ChampLien] != null)
                    fille._Lire(Lecture, fille.RefTable.Alias + "." + fille.RefTable.ChampCle + " = {0}", new[] { this[fille.RefTable.ChampLien] });
            }
        }

        internal void _ChargerLigne(ContexteDeLecture Lecture, Dictionary<string, object> Ligne)
        {
            _Charger(Lecture, Ligne);
        }

        #endregion

        #region Écriture

        /// <summary>
        /// Les champs écrits de la ligne (tous, ou seulement les modifiés), avec ses liens : le numéro de sa mère
        /// et ceux de ses filles uniques, en champs magiques quand la ligne liée est nouvelle.
        /// </summary>
        public Fields AutoFields(ContexteDeSauvegarde ContexteDeSauvegarde, bool Tous)
        {
            Fields champs = new Fields();
            RepGestionSQL.BaseSchema.DescriptionTable colonnes = ContexteDeSauvegarde.ContexteMetier.Pool?.BaseSchema[RefTable.Table];
            // Seules les colonnes de la table s'écrivent (une table que le schéma ne connaît pas écrit tout).
            Func<string, bool> colonne = c => colonnes == null || colonnes[RefTable.ChampCle] == null || colonnes[c] != null;
            foreach (KeyValuePair<string, object> kv in _Valeurs)
            {
                if (!_Ecrit(kv.Key) || !colonne(kv.Key))
                    continue;
                if (kv.Value is MagicField)
                    champs.Add(new MagicField(kv.Key, ((MagicField)kv.Value).Value, ((MagicField)kv.Value).MagicID));
                else if (Tous ? kv.Value != null : GetIsModifDonnee(kv.Key))
                    champs.Add(new Field(kv.Key, kv.Value));
            }
            TClassTable mere = _Mere;
            if (mere != null)
                champs.Add(mere.GetMagicField(mere.RefTable.ChampCle) ?? new Field(mere.RefTable.ChampCle, mere[mere.RefTable.ChampCle]));
            foreach (TClassTable fille in _FillesUniques())
            {
                string lien = fille.RefTable.ChampLien;
                if (!colonne(lien))
                    continue;
                if (fille._Insere || (fille._Lien != null && fille._Lien._Insere))
                {
                    if (fille.TypeRW != TypeRW.REPSS)
                        champs.Add(new MagicField(lien, "", (fille._Lien ?? fille).MagicNumber));
                }
                else if (fille[fille.RefTable.ChampCle] != null && champs.ReturnObject(lien) == null && !Equals(fille[fille.RefTable.ChampCle], GetOldValue(lien)))
                    champs.Add(new Field(lien, fille[fille.RefTable.ChampCle]));
            }
            return champs;
        }

        /// <summary>
        /// Ajoute les instructions qui écrivent la ligne : filles uniques, la ligne, puis ses listes.
        /// </summary>
        internal void _Ecrire(ContexteDeSauvegarde ContexteDeSauvegarde, List<Instruction> Instructions)
        {
            if (this is TClassTables)
            {
                foreach (TClassTable ligne in _Filles)
                    ligne._Ecrire(ContexteDeSauvegarde, Instructions);
                return;
            }
            bool ecrite = (TypeRW & TypeRW.Write) != 0 && _Lien == null;
            if (_Supprimer)
            {
                if (ecrite && !IsCreation() && RefTable.TypeInsWrite == TypeInsWrite.Auto)
                {
                    string no = Field.Format(this[RefTable.ChampCle]);
                    Instructions.Add(_Valeurs.ContainsKey("quarantaine") ? new InstructionQuarantaine(RefTable.Table, no, TypeQuarantaine.Quarantaine) : new InstructionDelete(RefTable.Table, no));
                }
                return;
            }
            foreach (TClassTable fille in _FillesUniques())
                fille._Ecrire(ContexteDeSauvegarde, Instructions);
            if (_Insere && RefTable.TypeInsWrite != TypeInsWrite.InsModify)
            {
                Fields champs = AutoFields(ContexteDeSauvegarde, true);
                champs.Add(new MagicField(RefTable.ChampCle, "", MagicNumber));
                Instruction insertion = RefTable.OnCreateInstructionForManual(this, RefTable.Table, champs);
                if (insertion is InstructionInsert)
                    foreach (AutoCalCul calcul in _AutoCalculs)
                        ((InstructionInsert)insertion).AutoCalCuls.Add(calcul);
                Instructions.Add(insertion);
                ContexteDeSauvegarde._Inserees.Add(this);
            }
            else if (ecrite && !IsCreation() && RefTable.TypeInsWrite != TypeInsWrite.InsModify)
            {
                Fields champs = AutoFields(ContexteDeSauvegarde, false);
                if (_Mere != null)
                    champs.Remove(champs.ReturnObjectIfExists(_Mere.RefTable.ChampCle));
                if (champs.Count > 0)
                    Instructions.Add(new InsUpdateMagic(RefTable.Table, champs.ToArray(), Field.Format(this[RefTable.ChampCle])));
            }
            foreach (TClassTables liste in _Filles.OfType<TClassTables>())
                liste._Ecrire(ContexteDeSauvegarde, Instructions);
        }

        /// <summary>
        /// Après l'enregistrement : les lignes insérées prennent leur numéro, leurs mères et leurs lignes de liste le reçoivent,
        /// et les valeurs écrites deviennent les valeurs lues.
        /// </summary>
        internal void _Enregistree(NoReturns Retours)
        {
            if (this is TClassTables)
            {
                foreach (TClassTable ligne in _Filles)
                    ligne._Enregistree(Retours);
                return;
            }
            foreach (TClassTable fille in _FillesUniques())
                fille._Enregistree(Retours);
            NoReturns.IDRetour retour = Retours?.ListMagic.LastOrDefault(r => r.Magic == MagicNumber.Magic);
            if (retour != null)
            {
                this[RefTable.ChampCle] = Convert.ToInt64(retour.Valeur);
                foreach (TClassTable fille in _Filles.OfType<TClassTables>().SelectMany(l => l._Filles))
                    fille[RefTable.ChampCle] = this[RefTable.ChampCle];
                if (_Parent != null && !(_Parent is TClassTables))
                    _Parent[RefTable.ChampLien] = this[RefTable.ChampCle];
            }
            if (retour != null || !IsCreation())
            {
                _Lue = true;
                _Creation = false;
                _Lues = new Dictionary<string, object>(_Valeurs, StringComparer.OrdinalIgnoreCase);
            }
            foreach (TClassTables liste in _Filles.OfType<TClassTables>())
                liste._Enregistree(Retours);
        }

        #endregion
    }

    /// <summary>
    /// Liste des lignes d'une table fille : chacune porte le numéro de la ligne mère.
    /// </summary>
    public class TClassTables : TClassTable
    {
        public TClassTables(TClassTable Parent, TRefTable RefTable)
            : base(Parent, RefTable, Parent._ContexteCMetier)
        {
        }

        /// <summary>Liste racine d'un métier (sans ligne mère) ou sous la ligne donnée.</summary>
        public TClassTables(TClassTable Parent, TRefTable RefTable, CMetier.ContexteCMetier ContexteCMetier)
            : base(Parent, RefTable, ContexteCMetier)
        {
        }

        /// <summary>Enlève une ligne de la liste : une ligne nouvelle disparaît, une ligne en base sera supprimée.</summary>
        public void Remove(TClassTable Ligne)
        {
            if (Ligne.IsCreation())
                _Filles.Remove(Ligne);
            else
                Ligne.Delete();
        }


        /// <summary>Ajoute une ligne nouvelle à la liste.</summary>
        public TClassTable AddNewClassTable()
        {
            return new TClassTable(this, RefTable, _ContexteCMetier);
        }

        public void RemoveRange(IEnumerable<TClassTable> Lignes)
        {
            foreach (TClassTable ligne in Lignes.ToList())
                _Filles.Remove(ligne);
        }

        internal void _LireListe(ContexteDeLecture Lecture, object NoMere)
        {
            _Filles.Clear();
            if (NoMere == null)
                return;
            string champ = _Parent.RefTable.ChampCle;
            foreach (Dictionary<string, object> ligne in Lecture.Lignes(RefTable, RefTable.Alias + "." + champ + " = {0}", new[] { NoMere }, false))
                AddNewClassTable()._ChargerLigne(Lecture, ligne);
        }

        /// <summary>Liste racine : les lignes qui remplissent la condition de son alias.</summary>
        internal void _LireListe(ContexteDeLecture Lecture, string Condition)
        {
            _Filles.Clear();
            foreach (Dictionary<string, object> ligne in Lecture.Lignes(RefTable, Condition, new object[0], false))
                AddNewClassTable()._ChargerLigne(Lecture, ligne);
        }
    }
}
