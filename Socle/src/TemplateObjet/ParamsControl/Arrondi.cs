/*
 * Règle d'arrondi d'un montant (remises, soldes, fidélité) : au pas donné (0,05, 1...)
 * vers le plus proche, au-dessus ou au-dessous, puis au nombre de décimales ; sans pas,
 * l'arrondi aux décimales seul.
 */
using System;

namespace TemplateObjet.ParamsControl.TypeParametre
{
    [Serializable]
    public class Arrondi
    {
        public enum TypeArrondi
        {
            Proche = 0,
            Superieur = 1,
            Inferieur = 2
        }

        /// <summary>Pas de l'arrondi (0 : aucun).</summary>
        public decimal Pas;

        public TypeArrondi Type;

        /// <summary>Aucun pas : l'arrondi aux décimales seul.</summary>
        public static Arrondi Empty()
        {
            return new Arrondi();
        }

        public decimal Round(decimal Valeur, int TailleDecimal)
        {
            if (Pas > 0)
            {
                decimal n = Valeur / Pas;
                switch (Type)
                {
                    case TypeArrondi.Superieur: n = Math.Ceiling(n); break;
                    case TypeArrondi.Inferieur: n = Math.Floor(n); break;
                    default: n = Math.Round(n, MidpointRounding.AwayFromZero); break;
                }
                Valeur = n * Pas;
            }
            return Math.Round(Valeur, TailleDecimal, MidpointRounding.AwayFromZero);
        }
    }
}
