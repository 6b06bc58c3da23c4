/*
 * Client REST du service d'envoi de SMS Rensaren Mailing (comptes, campagnes) sur HttpClient
 * et Newtonsoft.Json : solde d'un compte, relevé HTML, création, planification et annulation
 * d'une campagne, historique, liste CSV des numéros en erreur. L'adresse du service est
 * BaseUrl (par défaut le réglage RensarenMailingUrl de norroZo, http://127.0.0.1:5380/).
 */
namespace Zalvaren.RensarenMailing
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Net.Http;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Newtonsoft.Json;

    public enum JobTypes
    {
        PremiumSMS = 0,
        LowCostSMS = 1
    }

    public partial class Price
    {
        [JsonProperty("jobType")]
        public JobTypes JobType { get; set; }

        [JsonProperty("unitPrice")]
        public decimal UnitPrice { get; set; }
    }

    public partial class Account
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("balance")]
        public decimal Balance { get; set; }

        [JsonProperty("maxCreditPerMonth")]
        public decimal MaxCreditPerMonth { get; set; }
    }

    public partial class CampaignModification
    {
        [JsonProperty("accountCode")]
        public string AccountCode { get; set; }

        [JsonProperty("campaignType")]
        public JobTypes CampaignType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("isAdvertising")]
        public bool IsAdvertising { get; set; }

        [JsonProperty("datePlanned")]
        public DateTimeOffset? DatePlanned { get; set; }

        /// <summary>Numéros des destinataires, un par ligne.</summary>
        [JsonProperty("recipients")]
        public string Recipients { get; set; }
    }

    public partial class Campaign : CampaignModification
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("state")]
        public string State { get; set; }

        [JsonProperty("dateCreation")]
        public DateTimeOffset DateCreation { get; set; }
    }

    public partial class DataSetOfCampaign
    {
        [JsonProperty("totalCount")]
        public int TotalCount { get; set; }

        [JsonProperty("data")]
        public ICollection<Campaign> Data { get; set; } = new List<Campaign>();
    }

    /// <summary>
    /// Réponse en erreur du service : son code HTTP et son contenu.
    /// </summary>
    public class ApiException : Exception
    {
        public int StatusCode { get; private set; }

        public string Response { get; private set; }

        public ApiException(string message, int statusCode, string response)
            : base(message)
        {
            StatusCode = statusCode;
            Response = response;
        }
    }

    /// <summary>
    /// Appels du service : adresse, envoi, lecture de la réponse (une réponse en erreur lève ApiException).
    /// </summary>
    public abstract class RensarenMailingClientBase
    {
        public static string DefaultBaseUrl = norroZo.Properties.Settings.Default.RensarenMailingUrl;

        private readonly HttpClient _httpClient;

        public string BaseUrl { get; set; } = DefaultBaseUrl;

        protected RensarenMailingClientBase(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        protected static string Query(params object[] nomsValeurs)
        {
            List<string> parties = new List<string>();
            for (int i = 0; i < nomsValeurs.Length; i += 2)
            {
                object v = nomsValeurs[i + 1];
                if (v == null)
                    continue;
                string texte = v is DateTimeOffset ? ((DateTimeOffset)v).ToString("o", CultureInfo.InvariantCulture)
                    : v is bool ? ((bool)v ? "true" : "false")
                    : Convert.ToString(v, CultureInfo.InvariantCulture);
                parties.Add(nomsValeurs[i] + "=" + Uri.EscapeDataString(texte));
            }
            return parties.Count == 0 ? "" : "?" + string.Join("&", parties);
        }

        protected async Task<HttpContent> SendAsync(HttpMethod methode, string chemin, object corps, CancellationToken cancellationToken)
        {
            HttpRequestMessage requete = new HttpRequestMessage(methode, BaseUrl.TrimEnd('/') + "/" + chemin);
            if (corps != null)
                requete.Content = new StringContent(JsonConvert.SerializeObject(corps), Encoding.UTF8, "application/json");
            HttpResponseMessage reponse = await _httpClient.SendAsync(requete, cancellationToken).ConfigureAwait(false);
            if (!reponse.IsSuccessStatusCode)
            {
                string texte = await reponse.Content.ReadAsStringAsync().ConfigureAwait(false);
                throw new ApiException("The HTTP status code of the response was not expected (" + (int)reponse.StatusCode + ").", (int)reponse.StatusCode, texte);
            }
            return reponse.Content;
        }

        protected async Task<T> SendAsync<T>(HttpMethod methode, string chemin, object corps, CancellationToken cancellationToken)
        {
            HttpContent contenu = await SendAsync(methode, chemin, corps, cancellationToken).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(await contenu.ReadAsStringAsync().ConfigureAwait(false));
        }
    }

    public class AccountsClient : RensarenMailingClientBase
    {
        public AccountsClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        public Task<Account> GetAccountAsync(string code, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync<Account>(HttpMethod.Get, "accounts/" + Uri.EscapeDataString(code ?? ""), null, cancellationToken);
        }

        /// <summary>Relevé HTML du compte sur la période.</summary>
        public async Task<byte[]> GetAccountStatementReportAsHTMLAsync(string code, DateTimeOffset? dateFrom, DateTimeOffset? dateTo, CancellationToken cancellationToken = default(CancellationToken))
        {
            HttpContent contenu = await SendAsync(HttpMethod.Get, "accounts/" + Uri.EscapeDataString(code ?? "") + "/statement.html" + Query("dateFrom", dateFrom, "dateTo", dateTo), null, cancellationToken).ConfigureAwait(false);
            return await contenu.ReadAsByteArrayAsync().ConfigureAwait(false);
        }
    }

    public class CampaignsClient : RensarenMailingClientBase
    {
        public CampaignsClient(HttpClient httpClient)
            : base(httpClient)
        {
        }

        /// <summary>Crée une campagne ; autoSend la planifie aussitôt.</summary>
        public Task<Campaign> PostCampaignAsync(CampaignModification body, bool autoSend, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync<Campaign>(HttpMethod.Post, "campaigns" + Query("autoSend", autoSend), body, cancellationToken);
        }

        /// <summary>Planifie (ou retire du planning) une campagne.</summary>
        public Task<Campaign> PutCampaignAsync(long id, bool planned, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync<Campaign>(HttpMethod.Put, "campaigns/" + id + Query("planned", planned), null, cancellationToken);
        }

        /// <summary>Annule une campagne.</summary>
        public Task<Campaign> DeleteCampaignAsync(long id, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync<Campaign>(HttpMethod.Delete, "campaigns/" + id, null, cancellationToken);
        }

        public Task<DataSetOfCampaign> GetCampaignsAsync(string accountCode, string name, string state, bool? withDetails, DateTimeOffset? dateTo, DateTimeOffset? dateFrom, int? limit, CancellationToken cancellationToken = default(CancellationToken))
        {
            return SendAsync<DataSetOfCampaign>(HttpMethod.Get, "campaigns" + Query("accountCode", accountCode, "name", name, "state", state, "withDetails", withDetails, "dateTo", dateTo, "dateFrom", dateFrom, "limit", limit), null, cancellationToken);
        }

        /// <summary>Numéros en erreur d'une campagne, en CSV (numéro;code;opérateur).</summary>
        public async Task<string> GetCampaignErrorCsvAsync2(long id, CancellationToken cancellationToken = default(CancellationToken))
        {
            HttpContent contenu = await SendAsync(HttpMethod.Get, "campaigns/" + id + "/errors.csv", null, cancellationToken).ConfigureAwait(false);
            return await contenu.ReadAsStringAsync().ConfigureAwait(false);
        }
    }
}

namespace OpenAPIs
{
    using System.Collections.Generic;

    /// <summary>
    /// Détail d'un refus (HTTP 400) : les messages par champ.
    /// </summary>
    public class ValidationError
    {
        public int status { get; set; }

        public Dictionary<string, string[]> errors { get; set; }
    }
}
