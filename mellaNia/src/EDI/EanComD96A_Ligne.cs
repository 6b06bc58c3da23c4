/*
 * Lecteur des fichiers EANCOM D96A écrits un segment par ligne (la fin de segment en
 * bout de ligne est facultative).
 */
using mellaNia.Common;
using mellaNia.EDI.Block;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mellaNia.EDI
{
    public class EanComD96A_Ligne : EanComD96A
    {
        public EanComD96A_Ligne(string NameFile, InfoImportation InfoImportation, TraitmentEntete TraitmentEntete, IExtracteur IExtracteur, TImp TypeImport)
            : base(NameFile, InfoImportation, TraitmentEntete, IExtracteur, TypeImport)
        {
        }

        protected override List<string> Segments(string Texte, UNA UNA)
        {
            return Texte.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Where(l => !l.StartsWith("UNA"))
                .Select(l => l.EndsWith(UNA.FinSegment.ToString()) && !l.EndsWith(UNA.Liberation.ToString() + UNA.FinSegment) ? l.Substring(0, l.Length - 1) : l)
                .ToList();
        }
    }
}
