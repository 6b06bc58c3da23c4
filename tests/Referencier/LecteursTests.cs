using System.Collections.Generic;
using System.IO;
using System.Linq;
using LoadResources;
using mellaNia.Common;
using mellaNia.EDI;
using mellaNia.Importateur;
using TemplateObjet;
using Xunit;

namespace Tests.Referencier
{
    /// <summary>
    /// Lecture des fichiers fournisseurs : fichiers EANCOM D96A (segments à la suite ou un par ligne) ramenés
    /// aux colonnes de l'importation.
    /// </summary>
    public class LecteursTests
    {
        /// <summary>Reçoit les messages et les erreurs de l'extraction.</summary>
        public class Journal : IExtracteur
        {
            public readonly List<string> Messages = new List<string>(), Erreurs = new List<string>();

            public void Message(string Msg) { Messages.Add(Msg); }

            public void Erreur(string Msg) { Erreurs.Add(Msg); }
        }

        public static InfoImportation Definition(NormeEDI Norme, TSeparateur Separateur, params InfoChamp[] Champs)
        {
            InfoImportation info = new InfoImportation();
            info[OptionImportion.Encoding] = new InfoOption { Donnee = TEncoding.UTF8 };
            info[OptionImportion.NormeEDI] = new InfoOption { Donnee = Norme };
            info[OptionImportion.Separateur] = new InfoOption { Donnee = Separateur };
            info[OptionImportion.SautLigne] = new InfoOption { Donnee = 0 };
            info.InfoChamps.AddRange(Champs);
            return info;
        }

        /// <summary>Les valeurs des champs de chaque ligne lue.</summary>
        public static List<string> Lire(string Fichier, InfoImportation Info, Journal Journal, out int Erreurs)
        {
            List<string> lignes = new List<string>();
            LecteurFile lecteur = LecteurFile.ReturnLecteurEDI(Fichier, Info, (source, ligne) => lignes.Add(string.Join("|", Info.InfoChamps.Select(c => c.Champ))), Journal, TImp.Modele);
            using (ProgressTraitment pt = new ProgressTraitment(LString.From("test"), null, null))
            {
                Erreurs = lecteur.Run(pt, new IModeleNew(Info, Journal, Fichier, 0, 0, null));
            }
            return lignes;
        }

        private const string Message = "UNA:+.? 'UNB+UNOC:3+3010000000001:14+3020000000002:14+260101:1200+1'UNH+1+PRICAT:D:96A:UN:EAN008'BGM+9+CAT1+9'NAD+SU+3010000000001::9'"
            + "LIN+1++3012345678901:EN'PIA+1+MOD?+1:SA'IMD+F++:::Pull col rond'IMD+F+98+M'IMD+F+35+Bleu'QTY+1:12'"
            + "LIN+2++3012345678902:EN'PIA+1+MOD?+1:SA'IMD+F+98+L'UNS+S'UNT+13+1'UNZ+1+1'";

        [Theory]
        [InlineData(NormeEDI.Eancom_D96A, false)]
        [InlineData(NormeEDI.Eancom_D96A_Ligne, true)]
        public void UnFichierEancomDonneUneLigneParArticle(NormeEDI Norme, bool UnSegmentParLigne)
        {
            string fichier = Path.GetTempFileName();
            // un segment par ligne, sans fin de segment en bout de ligne
            File.WriteAllText(fichier, UnSegmentParLigne ? "UNA:+.? '\r\n" + Message.Substring(9).Replace("'", "\r\n") : Message);
            InfoImportation info = Definition(Norme, TSeparateur.PointVirgule,
                new InfoChamp { Nom = ChampDImportation.Gencod, Colonne = 1 }, new InfoChamp { Nom = ChampDImportation.Code_Modele, Colonne = 2 },
                new InfoChamp { Nom = ChampDImportation.Libelle, Colonne = 3 }, new InfoChamp { Nom = ChampDImportation.Taille, Colonne = 4 },
                new InfoChamp { Nom = ChampDImportation.Niveau1, Colonne = 5 }, new InfoChamp { Nom = ChampDImportation.StockAlert, Colonne = 7 },
                new InfoChamp { Nom = ChampDImportation.Marque, Colonne = 8, Debut = 1, Fin = 3 });

            List<string> lignes = Lire(fichier, info, new Journal(), out int erreurs);

            Assert.Equal(0, erreurs);
            Assert.Equal(new[] { "3012345678901|MOD+1|Pull col rond|M|Bleu|12|301", "3012345678902|MOD+1||L|||301" }, lignes);
        }
    }
}
