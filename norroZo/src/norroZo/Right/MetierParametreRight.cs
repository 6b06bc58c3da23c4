/*
 * Works out a user profile's effective rights and caches them per profile number. The first
 * GetCacheRights overload registers a loader in the shared cache store. The loader reads the
 * profile's own rights, adds the rights of its active groups, then limits the result to the
 * licence's master rights for the profile's program type. The other two overloads handle a missing
 * profile and profile 16384 before they query that cache.
 */
using System;
using System.Text;
using IOLicence;
using RepGestionSQL;
using LoadResources;
using RepGestionBase;

namespace norroZo.Right
{
    public static class MetierParametreRight
    {
        public static UCache<string, Rights> GetCacheRights(UCacheStore cacheStore)
        {
            return cacheStore.GetOrCreate<string, Rights>(
                () =>
            {
                return new USingleCache<string, Rights>("droits", (c, k) =>
                {
                    using (c.Doing("Chargement des droits du profil n°{0}", k))
                    {
                        Rights rights = null;
                        TokenKind tk = TokenKind.None;
                        // Single quotes are doubled so the key stays inside the quoted SQL
                        // literal; a null key stays null.
                        string noProfil = k == null ? null : k.Replace("'", "''");
                        c.SQLReader($"SELECT rights, type_prog FROM profil WHERE no_profil = '{noProfil}'", r =>
                            {
                                rights = Rights.FromString(r.DataReader.GetString(0), false);
                                tk = (TokenKind)r.DataReader.GetValue(1);
                            });
                        // If no profile row is found, rights is still null, so an unknown profile
                        // throws here rather than returning empty rights.
                        if (rights == null)
                        {
                            throw new LException("Profil n°{0} non trouvé !", k);
                        }
                        // Rights of non-quarantined groups are OR-ed in; groups whose rights are
                        // '*' are left out of the union.
                        c.SQLReader($"SELECT gp.rights FROM groupe_profils_composition gpc LEFT JOIN groupe_profils AS gp ON (gp.no_groupe_profils = gpc.no_groupe_profils) WHERE gp.quarantaine = 0 AND gpc.no_profil = '{noProfil}' and gp.rights <> '*'", r =>
                        {
                            rights.LogicalOr(Rights.FromString(r.DataReader.GetString(0), false));
                        });
                        // The licence limit is applied after the group union, so no group can
                        // grant more than the licence allows.
                        rights.LogicalAnd(OriginalToken.GetMasterRights(c.IOLicence, tk));

                        return rights;
                    }

                }, new string[] { "profil", "groupe_profils", "groupe_profils_composition" });
            });
        }
        public static Rights GetCacheRights(ContexteMetier ctx, long? NoProfil)
        {
            if (NoProfil == null)
            {
                return new Rights(false);
            }

            if (NoProfil == 16384)
            {
                return new Rights(true); // rights Root
            }
            // The number is used as text, so 42 here and "42" in the string overload share the
            // cache key "42".
            return GetCacheRights(ctx.CacheStore).Fetch(ctx, NoProfil.ToString());
        }


        public static Rights GetCacheRights(ContexteMetier ctx, string NoProfil)
        {
            if (NoProfil == "" || NoProfil == null)
            {
                return new Rights(false);
            }

            // Only the exact text "16384" matches; "016384" or " 16384" goes to the cache like any
            // other profile.
            if (NoProfil == (16384).ToString())
            {
                return new Rights(true); // rights Root
            }
            return GetCacheRights(ctx.CacheStore).Fetch(ctx, NoProfil);
        }
    }
}
