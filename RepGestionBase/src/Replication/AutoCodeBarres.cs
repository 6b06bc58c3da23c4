/*
 * Calculs automatiques de codes : le code-barres d'un masque (AutoCodeBarres), dont les
 * chiffres « _ » viennent du compteur du type de code tenu dans maxcodebarre, « <id> » est
 * le numéro du service sur quatre chiffres et « <key> » la clé de contrôle EAN/UPC ; un code déjà pris pour le
 * type ou le type de vérification est sauté. AutoMulti et AutoNumFacture sont les autres
 * calculs que la sérialisation des instructions reconnaît.
 */
using System;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Xml.Serialization;
using RepCommon;

namespace RepGestionBase.Replication
{
    [Serializable]
    public class AutoCodeBarres : AutoCalCul
    {
        [XmlAttribute("Masque")]
        public string Masque = "";

        [XmlAttribute("Type")]
        public TTypeDeCode Type;

        [XmlAttribute("TypeVerif")]
        public TTypeDeCode TypeVerification;

        public AutoCodeBarres()
        {
            _ChampAutoCalcul = "code";
        }

        public AutoCodeBarres(string Masque, TTypeDeCode Type, TTypeDeCode TypeVerification)
            : this()
        {
            this.Masque = Masque ?? "";
            this.Type = Type;
            this.TypeVerification = TypeVerification;
        }

        /// <summary>La clé de contrôle EAN/UPC des chiffres donnés.</summary>
        public static int Cle(string Chiffres)
        {
            int somme = 0;
            for (int i = 0; i < Chiffres.Length; i++)
                somme += (Chiffres[Chiffres.Length - 1 - i] - '0') * (i % 2 == 0 ? 3 : 1);
            return (10 - somme % 10) % 10;
        }

        /// <summary>Le code du masque pour une valeur du compteur, ou null si le compteur dépasse la place du masque.</summary>
        private string _Code(long Compteur, int Nur)
        {
            string masque = Masque.Replace("<id>", Nur.ToString("D4", CultureInfo.InvariantCulture));
            int place = masque.Split('_').Length - 1;
            string chiffres = Compteur.ToString(CultureInfo.InvariantCulture).PadLeft(place, '0');
            if (chiffres.Length > place)
                return null;
            StringBuilder code = new StringBuilder();
            int c = 0;
            foreach (char ch in masque.Replace("<key>", "\u0001"))
            {
                if (ch == '_')
                    code.Append(chiffres[c++]);
                else if (ch == '\u0001')
                    code.Append(Cle(code.ToString()));
                else
                    code.Append(ch);
            }
            return code.ToString();
        }

        protected override string CalculChampAuto(InstructionInsert InstructionInsert)
        {
            Operation op = InstructionInsert._Operation;
            DbConnection cnx = op._SqlConnection;
            Operation.InfoTableMax compteur;
            if (!op._EspaceOperation._DicInfoCodeMax.TryGetValue((int)Type, out compteur))
            {
                compteur = new Operation.InfoTableMax { Type = (int)Type, Table = "maxcodebarre" };
                DbCommand lecture = cnx.CreateCommand();
                lecture.CommandText = "SELECT max_code FROM maxcodebarre WHERE type = @type FOR UPDATE";
                Instruction._Parametre(lecture, "type", (int)Type);
                object max = lecture.ExecuteScalar();
                compteur.Insert = max == null || max is DBNull;
                compteur.Max = compteur.Insert ? "0" : Convert.ToString(max, CultureInfo.InvariantCulture);
                op._EspaceOperation._DicInfoCodeMax.Add((int)Type, compteur);
            }
            while (true)
            {
                long suivant = long.Parse(compteur.Max, CultureInfo.InvariantCulture) + 1;
                compteur.Max = suivant.ToString(CultureInfo.InvariantCulture);
                string code = _Code(suivant, InstructionInsert.NUR);
                if (code == null)
                    throw new InvalidOperationException(LoadResources.LoadPack.StringFormat("Plus de code libre pour le masque {0}", Masque));
                DbCommand existe = cnx.CreateCommand();
                existe.CommandText = "SELECT count(*) FROM code WHERE code = @code AND type IN (@type, @verif)";
                Instruction._Parametre(existe, "code", code);
                Instruction._Parametre(existe, "type", (int)Type);
                Instruction._Parametre(existe, "verif", (int)TypeVerification);
                if (Convert.ToInt64(existe.ExecuteScalar()) == 0)
                    return code;
            }
        }
    }

    /// <summary>Calcul automatique reconnu par la sérialisation des instructions.</summary>
    [Serializable]
    public class AutoMulti : AutoCalCul
    {
    }

    /// <summary>Calcul automatique reconnu par la sérialisation des instructions.</summary>
    [Serializable]
    public class AutoNumFacture : AutoCalCul
    {
    }
}
