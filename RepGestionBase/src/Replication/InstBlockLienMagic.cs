/*
 * Instructions d'écriture des objets métier : le bloc des lignes de liaison d'une ligne
 * (toutes remplacées d'un coup), et l'insertion d'une photo (une photo déjà présente,
 * de même empreinte md5, est reprise plutôt que dupliquée).
 */
using System.Linq;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    /// <summary>
    /// Remplace les lignes de liaison d'une ligne : les lignes de la table dont ChampLien vaut celui des lignes données
    /// sont supprimées, puis les lignes données insérées (sans numéro interne propre).
    /// </summary>
    public class InstBlockLienMagic : Instruction
    {
        [XmlAttribute("Lien")]
        public string ChampLien = "";

        public InstBlockLienMagic()
        {
        }

        /// <summary>Chaque ligne devient une insertion fille, écrite après la suppression des lignes existantes.</summary>
        public InstBlockLienMagic(string Table, Fields[] Lignes, string ChampLien)
        {
            _Table = Table;
            this.ChampLien = ChampLien;
            foreach (Fields ligne in Lignes)
                _Instructions.Add(new InstInsertLienMagic(Table, ligne, false));
        }

        private Field _Lien()
        {
            return _Instructions.OfType<InstructionIU>().Select(i => i.Fields.ReturnObjectIfExists(ChampLien)).FirstOrDefault(f => f != null);
        }

        protected internal override string _SqlQuery()
        {
            return string.Format("DELETE FROM {0} WHERE {1} = {2}", _Table, ChampLien, _Valeur(_ReturnRNoInterne(ChampLien, _Lien().Value, ChampLien.Substring(3).ToLower())));
        }

        protected internal override void _WriteSql(Operation Operation, double Version, NoReturns NoReturns)
        {
            _InitEnvironement(Operation);
            MagicField magique = _Lien() as MagicField;
            NoReturns.IDRetour r;
            if (magique != null && Operation._EspaceOperation._DicMagic.TryGetValue(magique.MagicID, out r))
                magique.Value = r.Valeur;
            if (_Lien() != null)
                _Execute();
            foreach (Instruction ligne in _Instructions)
                ligne._WriteSql(Operation, Version, NoReturns);
            TypeInstruction = TypeInstruction.Replicateur;
        }
    }

    /// <summary>
    /// Insertion d'une photo ; une photo de même md5 déjà en base est reprise (son numéro rendu pour les numéros magiques).
    /// </summary>
    public class InsertPhoto : InstInsToUpdate
    {
        public InsertPhoto()
        {
        }

        public InsertPhoto(Fields Fields)
            : base("photo", new[] { "md5" }, Fields)
        {
        }
    }
}
