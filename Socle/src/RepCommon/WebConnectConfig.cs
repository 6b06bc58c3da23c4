/*
 * Réglages de la liaison avec un site marchand (WebConnect) : magasin de référence et
 * magasins permis, site, préfixe des références externes, caisse et caissier des ventes
 * importées, et ce qui s'échange (clients, bons, transferts, ventes, réservations, prix,
 * stock minimum publié, filtre des articles).
 */
using System.Collections.Generic;

namespace RepCommon
{
    public class WebConnectConfig : IAppConfig
    {
        public string Nom { get; set; } = "webconnect";

        /// <summary>Préfixe des références externes (tags des ventes importées).</summary>
        public string Prefix = "";

        public long NoMagasin;
        /// <summary>Magasins permis (null : tous).</summary>
        public List<long> NoMagasins;
        public List<long> NoMagasinsClients;
        public long NoSite;
        public int CodeCaisse;
        public int CodeCaissier;
        public bool QueProduitsPublies;
        public bool ImportClients;
        public bool ExportClients;
        public bool ExportClientsMail;
        public bool ModifyClients;
        public bool ExportBons;
        public bool ImportBons;
        public bool ImportTransferts;
        public bool ImportVenteEnGros;
        public bool ImportVentes;
        public bool ExportVentes;
        public bool ExportReservations;
        public bool ImportReservations;
        public bool ExportPA;
        public int StockMin;
        public string XMLFilter;
    }
}
