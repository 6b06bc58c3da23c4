/*
 * Base des messages EDIFACT (EANCOM D96A) : les caractères de service (segment UNA), qui
 * séparent, protègent et terminent les données ; un composite (ISegment) qui s'écrit avec
 * eux, et un segment (SegmentEDIFACT). À la lecture, UNA découpe un fichier en segments
 * et un segment en éléments et composants.
 */
using System.Collections.Generic;
using System.Text;

namespace mellaNia.EDI.Block
{
    public class UNA
    {
        public char SerparateurInterne = ':';
        public char Separateur = '+';
        public char Decimal = '.';
        public char Liberation = '?';
        public char FinSegment = '\'';

        /// <summary>
        /// La donnée coupée à Max caractères, ses caractères de service précédés du caractère de libération.
        /// </summary>
        public string FiltreService(string Donnee, int Max)
        {
            Donnee = Donnee ?? "";
            if (Donnee.Length > Max)
                Donnee = Donnee.Substring(0, Max);
            StringBuilder filtre = new StringBuilder();
            foreach (char c in Donnee)
            {
                if (c == SerparateurInterne || c == Separateur || c == Liberation || c == FinSegment)
                    filtre.Append(Liberation);
                filtre.Append(c);
            }
            return filtre.ToString();
        }

        /// <summary>
        /// Le texte sans ses séparateurs de fin, sauf celui que précède un caractère de libération.
        /// </summary>
        public string SansSeparateursDeFin(string Edi)
        {
            string fin = Edi.TrimEnd(Separateur, SerparateurInterne);
            int liberations = fin.Length - fin.TrimEnd(Liberation).Length;
            return liberations % 2 == 1 ? Edi.Substring(0, fin.Length + 1) : fin;
        }

        public string WriteEDI()
        {
            return "UNA" + SerparateurInterne + Separateur + Decimal + Liberation + " " + FinSegment;
        }

        /// <summary>
        /// Les caractères de service du segment UNA qui ouvre le texte, sinon ceux par défaut.
        /// </summary>
        public static UNA Lire(string Texte)
        {
            if (Texte == null || !Texte.StartsWith("UNA") || Texte.Length < 9)
                return new UNA();
            return new UNA { SerparateurInterne = Texte[3], Separateur = Texte[4], Decimal = Texte[5], Liberation = Texte[6], FinSegment = Texte[8] };
        }

        /// <summary>
        /// Les segments du texte (sans UNA ni fins de lignes entre les segments).
        /// </summary>
        public List<string> Segments(string Texte)
        {
            List<string> segments = new List<string>();
            StringBuilder segment = new StringBuilder();
            for (int i = Texte.StartsWith("UNA") ? 9 : 0; i < Texte.Length; i++)
            {
                char c = Texte[i];
                if (c == Liberation && i + 1 < Texte.Length)
                {
                    segment.Append(c).Append(Texte[++i]);
                }
                else if (c == FinSegment)
                {
                    segments.Add(segment.ToString().Trim('\r', '\n'));
                    segment.Clear();
                }
                else
                {
                    segment.Append(c);
                }
            }
            if (segment.ToString().Trim().Length > 0)
                segments.Add(segment.ToString().Trim('\r', '\n'));
            return segments;
        }

        /// <summary>
        /// Les éléments d'un segment (le premier est son étiquette), chacun en composants libérés des caractères de libération.
        /// </summary>
        public List<List<string>> Elements(string Segment)
        {
            List<List<string>> elements = new List<List<string>> { new List<string>() };
            StringBuilder composant = new StringBuilder();
            for (int i = 0; i < Segment.Length; i++)
            {
                char c = Segment[i];
                if (c == Liberation && i + 1 < Segment.Length)
                {
                    composant.Append(Segment[++i]);
                    continue;
                }
                if (c != Separateur && c != SerparateurInterne)
                {
                    composant.Append(c);
                    continue;
                }
                elements[elements.Count - 1].Add(composant.ToString());
                composant.Clear();
                if (c == Separateur)
                    elements.Add(new List<string>());
            }
            elements[elements.Count - 1].Add(composant.ToString());
            return elements;
        }
    }

    /// <summary>
    /// Un composite (ou groupe d'éléments) d'un segment, écrit précédé du séparateur d'éléments.
    /// </summary>
    public interface ISegment
    {
        string WriteEDI(UNA UNA);
    }

    /// <summary>
    /// Un segment, écrit avec les caractères de service de son message.
    /// </summary>
    public abstract class SegmentEDIFACT
    {
        protected UNA _UNA;

        public SegmentEDIFACT(UNA UNA)
        {
            _UNA = UNA;
        }

        public abstract string WriteEDI();

        /// <summary>
        /// Le composite écrit ; vide, son seul séparateur, qui garde leur place aux éléments suivants.
        /// </summary>
        protected string _Composite(ISegment Composite)
        {
            string edi = Composite.WriteEDI(_UNA);
            return edi == "" ? _UNA.Separateur.ToString() : edi;
        }
    }
}
