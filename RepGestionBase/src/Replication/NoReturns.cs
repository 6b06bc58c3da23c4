/*
 * Retours d'une opération : pour chaque instruction écrite, sa table et le numéro interne
 * de la ligne (NoReturn), et les numéros magiques résolus en numéros réels (IDRetour).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace RepGestionBase.Replication
{
    public class NoReturn
    {
        [XmlAttribute("T")]
        public string Table = "";

        [XmlAttribute("N")]
        public long No_Interne;

        [XmlAttribute("G")]
        public string Tag = "";

        [XmlIgnore]
        private readonly Instruction _Instruction;

        public NoReturn()
        {
        }

        public NoReturn(Instruction Instruction, string Table)
        {
            _Instruction = Instruction;
            this.Table = Table;
            _Actualise();
        }

        /// <summary>
        /// Relit le numéro interne de la ligne dans les champs de l'instruction, s'il n'est pas posé.
        /// </summary>
        internal void _Actualise()
        {
            InstructionIU iu = _Instruction as InstructionIU;
            long no;
            if (No_Interne == 0 && iu != null && long.TryParse(iu.Fields.ValeurChamp(iu.ChampInterne()), NumberStyles.Integer, CultureInfo.InvariantCulture, out no))
                No_Interne = no;
        }
    }

    public class NoReturns : TemplateObjet.SerializableXml<NoReturns>
    {
        /// <summary>
        /// Un numéro magique et le numéro réel de la ligne qu'il désigne.
        /// </summary>
        public class IDRetour
        {
            [XmlAttribute("M")]
            public uint Magic;

            [XmlAttribute("V")]
            public string Valeur = "";

            [XmlAttribute("L")]
            public bool IsInt64;

            public IDRetour()
            {
            }

            public IDRetour(uint Magic, string Valeur, bool IsInt64)
            {
                this.Magic = Magic;
                this.Valeur = Valeur;
                this.IsInt64 = IsInt64;
            }
        }

        public List<NoReturn> Retours = new List<NoReturn>();

        public List<IDRetour> ListMagic = new List<IDRetour>();

        public int Count
        {
            get { return Retours.Count; }
        }

        public NoReturn this[int Index]
        {
            get { return Retours[Index]; }
        }

        public void Add(NoReturn Retour)
        {
            Retour._Actualise();
            Retours.Add(Retour);
        }

        public void Add(NoReturns Autres)
        {
            if (Autres == null)
                return;
            Retours.AddRange(Autres.Retours);
            ListMagic.AddRange(Autres.ListMagic);
        }
    }
}
