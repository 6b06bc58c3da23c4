/*
 * Un profil d'utilisateur (table profil) : son numéro, ses droits, sa sorte de jeton (type_prog)
 * et son magasin de référence, lu avec ses greffons (PMGroupProfilGroupeDeDroit : les droits des
 * groupes dont il fait partie), et enregistré par le service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IOLicence;
using RepGestionBase;
using RepMetier;
using TemplateObjet.ParamsControl;

namespace norteRo.Metier.BaseSetup
{
    public class MetierProfil : CMetier
    {
        private TClassTable _Profil;
        private List<PluginMetier> _Plugins = new List<PluginMetier>();

        protected override TClassTable[] NewClass(TClassTable Parent, ContexteCMetier ContexteCMetier)
        {
            _Profil = new TClassTable(Parent, new TRefTable("profil"), ContexteCMetier);
            return new[] { _Profil };
        }

        /// <summary>
        /// Le profil de ce numéro et ce que ses greffons lui ajoutent ; un profil inconnu lève une exception.
        /// </summary>
        public static MetierProfil LoadFromProfil(ContexteMetier c, string NoProfil, List<PluginMetier> Plugins, IOLicence.IOLicence Licence, ParamsSet Set)
        {
            MetierProfil profil = new MetierProfil { _Plugins = Plugins ?? new List<PluginMetier>() };
            profil.Load(c, new ChampWhere("profil", "profil.no_profil = " + Convert.ToInt64(NoProfil)));
            if (profil._Profil.IsCreation())
                throw new LoadResources.LException("Utilisateur «{0}» non trouvé", NoProfil);
            foreach (PluginMetier plugin in profil._Plugins)
                plugin.Load(c, profil);
            return profil;
        }

        public long GetNoProfil() => Convert.ToInt64(_Profil["no_profil"]);

        public long GetProfilNoMagasin() => Convert.ToInt64(_Profil["no_magasin"] ?? 0L);

        public TokenKind GetProfilTypeProg() => (TokenKind)Convert.ToInt32(_Profil["type_prog"] ?? 0);

        public Rights GetProfilRights() => Rights.FromString((string)_Profil["rights"], false);

        public void SetProfilRights(Rights Droits)
        {
            _Profil["rights"] = Droits.SaveToString();
        }

        /// <summary>Les droits des groupes du profil, par groupe (vide sans le greffon des groupes).</summary>
        public Dictionary<string, Rights> GetRightsGroupeProfil()
        {
            return _Plugins.OfType<PMGroupProfilGroupeDeDroit>().FirstOrDefault()?.Groupes ?? new Dictionary<string, Rights>();
        }
    }

    /// <summary>
    /// Greffon d'un profil : les droits des groupes de profils dont il fait partie.
    /// </summary>
    public class PMGroupProfilGroupeDeDroit : PluginMetier
    {
        public readonly Dictionary<string, Rights> Groupes = new Dictionary<string, Rights>();

        public override void Load(ContexteMetier ContexteMetier, CMetier Metier)
        {
            Groupes.Clear();
            ContexteMetier.SqlForEach("SELECT gp.no_groupe_profils, gp.rights FROM groupe_profils_composition gpc JOIN groupe_profils AS gp ON (gp.no_groupe_profils = gpc.no_groupe_profils) WHERE gp.quarantaine = 0 AND gpc.no_profil = {0}",
                r => Groupes[r.GetString(0)] = Rights.FromString(r.IsDBNull(1) ? "" : r.GetString(1), false), ((MetierProfil)Metier).GetNoProfil());
        }
    }
}
