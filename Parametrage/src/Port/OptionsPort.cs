/*
 * Options des ports d'impression et d'affichage : le type du port et, pour chaque type, ce
 * qui le désigne (adresse IP ou IPP, imprimante du système, port parallèle, port série et
 * ses réglages, périphérique USB). SerialiseurOption porte l'option d'un paramètre et
 * s'écrit en XML ; IP.NbImprimante est le nombre d'emplacements d'imprimantes d'étiquettes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Xml.Serialization;

namespace Port
{
    public enum TypeDePort
    {
        [Description("Aucun")]
        Aucun,
        [Description("Imprimante du système")]
        PrinterDriver,
        [Description("Réseau (IP)")]
        IP,
        [Description("Réseau (IPP)")]
        IPP,
        [Description("Parallèle (LPT)")]
        LPT,
        [Description("Série (RS232)")]
        RS232,
        [Description("USB")]
        USB
    }

    /// <summary>
    /// Option d'un port (sans port : type Aucun).
    /// </summary>
    [XmlInclude(typeof(TOptionPrinterDriver)), XmlInclude(typeof(TOptionIP)), XmlInclude(typeof(TOptionIPP)), XmlInclude(typeof(TOptionLPT)), XmlInclude(typeof(TOptionRS232)), XmlInclude(typeof(TOptionUSB))]
    public class TOptionPort
    {
        [XmlIgnore]
        public virtual TypeDePort TypeDePort => TypeDePort.Aucun;

        /// <summary>
        /// Après la fermeture de la fenêtre de réglage de l'option.
        /// </summary>
        public event EventHandler ApresParentReactive;

        public void OnApresParentReactive()
        {
            ApresParentReactive?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Ce qui désigne le port, pour l'affichage.
        /// </summary>
        public virtual string Designation => "";

        /// <summary>
        /// Option neuve du type donné.
        /// </summary>
        public static TOptionPort Creer(TypeDePort Type)
        {
            switch (Type)
            {
                case TypeDePort.PrinterDriver: return new TOptionPrinterDriver();
                case TypeDePort.IP: return new TOptionIP();
                case TypeDePort.IPP: return new TOptionIPP();
                case TypeDePort.LPT: return new TOptionLPT();
                case TypeDePort.RS232: return new TOptionRS232();
                case TypeDePort.USB: return new TOptionUSB();
                default: return new TOptionPort();
            }
        }
    }

    public class TOptionPrinterDriver : TOptionPort
    {
        public override TypeDePort TypeDePort => TypeDePort.PrinterDriver;

        /// <summary>
        /// Nom de l'imprimante du système ("Aucune" : pas choisie).
        /// </summary>
        public string PrinterName = "Aucune";

        /// <summary>
        /// Le ticket est aussi envoyé par courriel.
        /// </summary>
        public bool Email;

        public override string Designation => PrinterName;
    }

    public class TOptionIP : TOptionPort
    {
        public override TypeDePort TypeDePort => TypeDePort.IP;

        /// <summary>
        /// Adresse du port (une URI, par exemple socket://192.168.1.20:9100/).
        /// </summary>
        public string PortName = "";

        public void SetUri(Uri Adresse)
        {
            PortName = Adresse.ToString();
        }

        public override string Designation => PortName;
    }

    public class TOptionIPP : TOptionIP
    {
        public override TypeDePort TypeDePort => TypeDePort.IPP;
    }

    public class TOptionLPT : TOptionPort
    {
        public override TypeDePort TypeDePort => TypeDePort.LPT;

        public string PortName = "LPT1";

        public override string Designation => PortName;
    }

    public class TOptionRS232 : TOptionPort
    {
        public override TypeDePort TypeDePort => TypeDePort.RS232;

        public string PortName = "COM1";

        public int Vitesse = 9600;

        public int BitsDeDonnees = 8;

        public Parity Parite = Parity.None;

        public StopBits BitsDArret = StopBits.One;

        public Handshake ControleDeFlux = Handshake.None;

        public override string Designation => string.Format("{0} {1} {2}{3}{4}", PortName, Vitesse, BitsDeDonnees, Parite.ToString()[0], (int)BitsDArret);
    }

    public class TOptionUSB : TOptionPort
    {
        public override TypeDePort TypeDePort => TypeDePort.USB;

        /// <summary>
        /// Pilote ou chemin du périphérique (préfixé « NEXT: » pour les imprimantes de nouvelle génération).
        /// </summary>
        public string DiversUSB = "";

        public override string Designation => DiversUSB;
    }

    /// <summary>
    /// Valeur d'un paramètre de port : son option, écrite en XML.
    /// </summary>
    [TypeConverter(typeof(SerialiseurOption.Convertisseur))]
    public class SerialiseurOption
    {
        public TOptionPort OptionPort = new TOptionPort();

        private static readonly XmlSerializer _Serialiseur = new XmlSerializer(typeof(SerialiseurOption));

        public override string ToString()
        {
            using (StringWriter texte = new StringWriter())
            {
                _Serialiseur.Serialize(texte, this);
                return texte.ToString();
            }
        }

        public static SerialiseurOption Parse(string Xml)
        {
            if (string.IsNullOrEmpty(Xml))
            {
                return new SerialiseurOption();
            }
            using (StringReader texte = new StringReader(Xml))
            {
                return (SerialiseurOption)_Serialiseur.Deserialize(texte);
            }
        }

        /// <summary>
        /// Conversion en texte (XML) pour l'enregistrement des paramètres.
        /// </summary>
        public class Convertisseur : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext Contexte, Type Source)
            {
                return Source == typeof(string) || base.CanConvertFrom(Contexte, Source);
            }

            public override object ConvertFrom(ITypeDescriptorContext Contexte, System.Globalization.CultureInfo Culture, object Valeur)
            {
                return Valeur is string xml ? Parse(xml) : base.ConvertFrom(Contexte, Culture, Valeur);
            }

            public override object ConvertTo(ITypeDescriptorContext Contexte, System.Globalization.CultureInfo Culture, object Valeur, Type Destination)
            {
                return Destination == typeof(string) && Valeur is SerialiseurOption option ? option.ToString() : base.ConvertTo(Contexte, Culture, Valeur, Destination);
            }
        }
    }

    /// <summary>
    /// Imprimantes d'étiquettes : emplacements ParamsIEltron0 à ParamsIEltron{NbImprimante - 1}.
    /// </summary>
    public static class IP
    {
        public const int NbImprimante = 4;
    }
}
