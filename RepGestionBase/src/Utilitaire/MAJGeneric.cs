/*
 * Base class for update treatments. InitTraitment stores the replication context and culture and
 * hands the argument string to SetParams. Execute then runs the subclass's Run and returns its
 * log. Subclasses override SetParams, NeedRights and GetTraitmentName as needed.
 */
using System;
using System.Text;
using IOLicence;
using TemplateObjet.API;
using TemplateObjet;
using LoadResources;
using RepGestionSQL;

namespace RepGestionBase.Utilitaire
{
    public abstract class MAJGeneric
    {
        protected ContexteReplicateur _ContexteReplicateur;
        protected System.Globalization.CultureInfo _SlotCulture = LoadPack.CurrentCulture;

        public MAJGeneric()
        {
        }

        public void InitTraitment(ContexteReplicateur ContexteReplicateur, System.Globalization.CultureInfo SlotCulture, String Args)
        {
            _ContexteReplicateur = ContexteReplicateur;
            _SlotCulture = SlotCulture;
            SetParams(Args);
        }

        public ULogInfo Execute()
        {
            return Run();
        }

        protected abstract ULogInfo Run();

        protected virtual void SetParams(String Args)
        {

        }

        /// <summary>
        /// Reads datafilters for the current user's profile. It returns an empty string when no row
        /// comes back, and the last row's value if several do.
        /// </summary>
        public string LoadFilters(ContexteReplicateur ContexteReplicateur)
        {
            string datafilters = "";

            ContexteReplicateur.SQLReader(string.Format("SELECT datafilters FROM profil WHERE no_profil = {0}", ContexteReplicateur.UserParams.No_Profil), (SQLReaderResult data) =>
            {
                datafilters = data.DataReader.GetString(0);
            });

            return datafilters;
        }

        public virtual CSTRights[] NeedRights()
        {
            return new CSTRights[] { CSTRights.Action1 };
        }

        public virtual string GetTraitmentName()
        {
            return LoadPack.Translate("Traitement de mise à jour");
        }
    }
}
