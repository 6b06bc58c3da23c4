/*
 * Calls a remote SMS service for one licence: balance, monthly usage statement, campaign creation,
 * scheduling, cancellation, history and failed-recipient reports. The constructor builds one
 * HttpClient that carries an API key derived from the licence, and each operation wraps it in a
 * new AccountsClient or CampaignsClient. The synchronous methods run their call through _RunSync,
 * which blocks for the result and turns failures into exceptions with a French message. The two
 * Async methods can be awaited directly, but they do not get that translation.
 */
using Newtonsoft.Json;
using RepGestionBase;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Zalvaren.RensarenMailing;

namespace norroZo.Utilitaire
{
    public class SendSMS
    {
        /// <summary>
        /// Shared by every client this instance creates, so the API key header set once in the
        /// constructor goes out with each request.
        /// </summary>
        HttpClient _HttpClient;

        public SendSMS(ContexteMetier ctx)
        {
            _HttpClient = new HttpClient();

            using (SHA1 sha1 = SHA1.Create())
            using (SHA256 sha256 = SHA256.Create())
            {
                // The key is the SHA-1 of a fixed prefix followed by the licence passphrase.
                var key = sha1.ComputeHash(Encoding.UTF8.GetBytes("SALT_PLACEHOLDER" + ctx.IOLicence.Passphrase));

                // BitConverter writes the 20 hash bytes as dash-separated uppercase pairs (59
                // chars); removing the dashes and lowercasing leaves 40 hex digits.
                var password = BitConverter.ToString(key).Replace("-", "").ToLower();

                // The header value is the customer code, a slash, then those 40 digits.
                _HttpClient.DefaultRequestHeaders.Add("X-Api-Key", $"{ctx.IOLicence.CustomerCode}/{password}");
            }
        }

        private T _RunSync<T>(Func<Task<T>> func)
        {
            try
            {
                // The work runs on a thread-pool thread while the caller blocks.
                // GetAwaiter().GetResult() rethrows the original exception rather than an
                // AggregateException, which is what lets the ApiException clause below see the
                // service error.
                return Task.Run(async () =>
                {
                    return await func().ConfigureAwait(true);

                }).GetAwaiter().GetResult();
            }
            catch (Zalvaren.RensarenMailing.ApiException ex)
            {
                // Exceptions thrown inside this clause are not caught by the catch (Exception)
                // clause that follows, so these messages reach the caller unchanged.
                if (ex.StatusCode == 503)
                {
                    throw new Exception("Le service SMS est actuellement en maintenance. Merci de réessayer plus tard...");
                }
                else if (ex.StatusCode == 400)
                {
                    // deserialize resultException
                    OpenAPIs.ValidationError error = null;
                    // If the body does not deserialize, the error is ignored and the code falls
                    // through to the generic message below.
                    try
                    {
                        error = JsonConvert.DeserializeObject<OpenAPIs.ValidationError>(ex.Response);
                    }
                    catch { }


                    // Each field's messages are joined with ", " on a line of their own, so two
                    // invalid fields give two lines after the prefix.
                    if (error != null && error.status == 400)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (KeyValuePair<string, string[]> kvp in error.errors)
                        {
                            sb.AppendLine(string.Join(", ", kvp.Value));
                        }

                        throw new Exception($"Le service SMS a refusé l'opération : {sb}");
                    }
                }

                // Any other status ends here, as does a 400 whose body is not a status-400
                // validation error; the service message is appended and the original exception
                // becomes the inner one.
                throw new Exception("Une erreur s'est produit lors de l'interaction avec notre service de SMS : " + ex.Message, ex);
            }
            catch (Exception ex)
            {
                // Other failures, such as network errors or cancellation, are wrapped the same
                // way.
                throw new Exception("Une erreur s'est produit lors de l'interaction avec notre service de SMS : " + ex.Message, ex);
            }
        }

        public int GetSoldeSMS(ContexteMetier ctx)
        {
            return _RunSync(async () =>
            {
                var account =
                    await (new AccountsClient(this._HttpClient))
                        .GetAccountAsync(ctx.IOLicence.CustomerCode)
                        .ConfigureAwait(false);

                // The available count is the monthly credit allowance plus the current balance;
                // Convert.ToInt32 throws if the sum does not fit in an int, and _RunSync then
                // wraps that error.
                return Convert.ToInt32(account.MaxCreditPerMonth + account.Balance);
            });
        }


        /// <summary>
        /// Obtenir le solde et pour la liste des messages envoyés
        /// </summary>
        /// <param name="ctx"></param>
        public string GetReleveUtilisation(ContexteMetier ctx, DateTime dateRef)
        {
            return _RunSync(async () =>
            {
                var client = new AccountsClient(_HttpClient);

                // Any day is moved back to the first of its month at midnight. The end bound is
                // one millisecond before the first of the next month, so the whole calendar month
                // is covered whichever day is passed.
                dateRef = new DateTime(dateRef.Year, dateRef.Month, 1);

                var bytes = await client.GetAccountStatementReportAsHTMLAsync(
                    ctx.IOLicence.CustomerCode, dateRef,
                    dateRef.AddMonths(1).AddMilliseconds(-1),
                    ctx.ProgressTraitment.CancellationToken
                    ).ConfigureAwait(false);

                // StreamReader decodes the report bytes as UTF-8 unless a byte order mark says
                // otherwise.
                using (StreamReader sr = new StreamReader(new MemoryStream(bytes)))
                {
                    return sr.ReadToEnd();
                }
            });
        }


        public Campaign SetEnvoiPublicPostage(ContexteMetier ctx, string Titre, string Corp, StringBuilder recipients, DateTimeOffset expeditionDate, bool EnvoiAuto = false, bool Commercial = true)
        {
            return _RunSync(async () =>
            {
                var client = new CampaignsClient(_HttpClient);

                // A title over 127 characters is cut to 124 and given "...", so a 200-character
                // title comes out at exactly 127. The title is not passed through ConvertChar.
                if (Titre.Length > 127)
                {
                    Titre = Titre.Substring(0, 124) + "...";
                }

                StringBuilder termeRemplacer = new StringBuilder();

                // The body and the recipient list go through ConvertChar one character at a time:
                // "ä" becomes "a", "Æ" becomes "AE" and "$" becomes "USD", so the text can get
                // longer.
                for (int i = 0; i < Corp.Length; i++)
                {
                    termeRemplacer.Append(ConvertChar(Corp[i]));
                }

                StringBuilder recipients2 = new StringBuilder();

                for (int i = 0; i < recipients.Length; i++)
                {
                    recipients2.Append(ConvertChar(recipients[i]));
                }

                // EnvoiAuto is not part of the campaign body; it is passed as the second argument
                // of PostCampaignAsync.
                var campaignEdit = new CampaignModification
                {
                    AccountCode = ctx.IOLicence.CustomerCode,
                    CampaignType = JobTypes.PremiumSMS,
                    Name = Titre,
                    Title = Titre,
                    Message = termeRemplacer.ToString(),
                    IsAdvertising = Commercial,
                    DatePlanned = expeditionDate,

                    Recipients = recipients2.ToString(),
                };

                return await client.PostCampaignAsync(campaignEdit, EnvoiAuto).ConfigureAwait(false);
            });
        }


        /// <summary>
        /// Only the characters listed are mapped to ASCII; every other character, including 'é',
        /// 'è', 'à' and 'ê', is returned unchanged.
        /// </summary>
        private static string ConvertChar(char Char)
        {
            switch (Char)
            {
                case 'ë':
                    return "e";
                case 'á':
                case 'ã':
                case 'ä':
                case 'å':
                    return "a";
                case 'ì':
                case 'í':
                case 'ï':
                    return "i";
                case 'ò':
                case 'ó':
                case 'õ':
                case 'ö':
                    return "o";
                case 'ú':
                case 'ü':
                    return "u";
                case 'ÿ':
                    return "y";
                case 'ç':
                    return "c";
                case 'æ':
                    return "ae";
                case 'Ë':
                    return "E";
                case 'Á':
                case 'Ä':
                case 'Å':
                    return "A";
                case 'Ì':
                case 'Í':
                case 'Ï':
                    return "I";
                case 'Ò':
                case 'Ó':
                case 'Õ':
                case 'Ö':
                    return "O";
                case 'Ù':
                case 'Ü':
                    return "U";
                case 'Ý':
                    return "Y";
                case 'Ç':
                    return "C";
                case 'Æ':
                    return "AE";
                case '$':
                    return "USD";

                default:
                    return Char.ToString();
            }
        }

        /// <summary>
        /// Same mapping as ConvertChar plus the grave and circumflex forms, so 'é', 'à' and 'Û'
        /// also become plain letters; any other character is returned as is.
        /// </summary>
        private static string ConvertCharFULL(char Char)
        {
            switch (Char)
            {
                case 'è':
                case 'é':
                case 'ê':
                case 'ë':
                    return "e";
                case 'à':
                case 'á':
                case 'â':
                case 'ã':
                case 'ä':
                case 'å':
                    return "a";
                case 'ì':
                case 'í':
                case 'î':
                case 'ï':
                    return "i";
                case 'ò':
                case 'ó':
                case 'ô':
                case 'õ':
                case 'ö':
                    return "o";
                case 'ù':
                case 'ú':
                case 'û':
                case 'ü':
                    return "u";
                case 'ÿ':
                    return "y";
                case 'ç':
                    return "c";
                case 'æ':
                    return "ae";
                case 'È':
                case 'É':
                case 'Ê':
                case 'Ë':
                    return "E";
                case 'À':
                case 'Á':
                case 'Â':
                case 'Ä':
                case 'Å':
                    return "A";
                case 'Ì':
                case 'Í':
                case 'Î':
                case 'Ï':
                    return "I";
                case 'Ò':
                case 'Ó':
                case 'Õ':
                case 'Ö':
                    return "O";
                case 'Ù':
                case 'Ú':
                case 'Û':
                case 'Ü':
                    return "U";
                case 'Ý':
                    return "Y";
                case 'Ç':
                    return "C";
                case 'Æ':
                    return "AE";
                case '$':
                    return "USD";

                default:
                    return Char.ToString();
            }
        }

        private string ConvertSansAccent(string chaine)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < chaine.Length; i++)
            {
                sb.Append(ConvertCharFULL(chaine[i]));
            }

            return sb.ToString();
        }

        public Campaign SetPlanifierEnvoi(ContexteMetier ctx, long id_travail)
        {
            return _RunSync(async () =>
            {
                var client = new CampaignsClient(_HttpClient);

                // Updates the campaign with this identifier, with the flag set to true, and
                // returns the campaign the service sends back.
                var result = await client.PutCampaignAsync(id_travail, true).ConfigureAwait(false);

                return result;
            });
        }


        public Campaign SetAnnulerEnvoi(ContexteMetier ctx, long id_travail)
        {
            return _RunSync(async () =>
            {
                var client = new CampaignsClient(_HttpClient);

                var result = await client.DeleteCampaignAsync(id_travail).ConfigureAwait(false);

                return result;
            });
        }

        public List<Campaign> GetObtenirHistorique(ContexteMetier ctx, DateTime datedebut, DateTime datefin)
        {
            // Blocking wrapper, so the history call gets _RunSync's error translation.
            return _RunSync(async () =>
            {
                return await GetObtenirHistoriqueAsync(ctx, datedebut, datefin);
            });
        }

        public async Task<List<Campaign>> GetObtenirHistoriqueAsync(ContexteMetier ctx, DateTime datedebut, DateTime datefin)
        {
            var client = new CampaignsClient(_HttpClient);

            // The range becomes half-open, from midnight of the first day to midnight after the
            // last day. A campaign created at 23:59 on the last day is kept; one created at 00:00
            // the next day is not.
            datedebut = datedebut.Date;
            datefin = datefin.Date.AddDays(1);

            // Only the start date is sent to the service; the end bound is applied locally below.
            var campaigns = await client.GetCampaignsAsync(
                ctx.IOLicence.CustomerCode, null, null, true, null,
                datedebut,
                10000).ConfigureAwait(false);

            List<Campaign> results = new List<Campaign>();

            foreach (var x in campaigns.Data)
            {
                // Creation times are converted to the machine's local time before they are
                // compared with the two dates.
                if (x.DateCreation.LocalDateTime >= datedebut
                    && x.DateCreation.LocalDateTime < datefin)
                {
                    results.Add(x);
                }
            }

            return results;
        }

        /// <summary>
        /// One failed recipient from the error report: the number comes from the first column, the
        /// return code from the second and PTT from the third.
        /// </summary>
        public class AdresseInvalide
        {
            public string Tel;
            public string PTT;
            public CodeDeRetour CodeDeRetour;
        }

        public List<AdresseInvalide> GetAdressesInvalidesSMS(ContexteMetier ctx, long id_travail)
        {
            return _RunSync(async () =>
            {
                return await GetAdressesInvalidesSMSAsync(ctx, id_travail);
            });
        }

        public async Task<List<AdresseInvalide>> GetAdressesInvalidesSMSAsync(ContexteMetier ctx, long id_travail)
        {
            List<AdresseInvalide> results = new List<AdresseInvalide>();
            CampaignsClient client = new CampaignsClient(_HttpClient);

            // Uses the context's cancellation token, so cancelling the running treatment stops the
            // download.
            string csv = await client.GetCampaignErrorCsvAsync2(id_travail, ctx.ProgressTraitment.CancellationToken).ConfigureAwait(false);

            // An empty report gives an empty list.
            if (csv.Length > 0)
            {
                int line = 0;
                using (StringReader sr = new StringReader(csv))
                {
                    string str;
                    while ((str = sr.ReadLine()) != null)
                    {
                        // The first line is the CSV header and is skipped; line is incremented on
                        // every line read.
                        if (line++ > 0)
                        {
                            // Quotes are removed before splitting on ';', so the row "A";"2";"B"
                            // gives Tel A, code 2 (Bloquer) and PTT B. Rows with fewer than three
                            // fields are dropped.
                            str = str.Replace("\"", "");
                            string[] split = str.Split(';');
                            if (split.Length >= 3)
                            {
                                AdresseInvalide ai = new AdresseInvalide();
                                ai.Tel = split[0];
                                ai.PTT = split[2];
                                // A code that is not an integer, such as an empty field, stays -1
                                // and becomes Inconnue.
                                int cdr = -1;
                                try
                                {
                                    cdr = Convert.ToInt32(split[1]);
                                }
                                catch
                                {

                                }

                                switch (cdr)
                                {

                                    case 1: // MT_MESSAGE_FAILED_PERMANENT, l'adresse sms invalide
                                    case 3: // MT_MESSAGE_REFUND, remboursement (par exemple le numéro est devenu indisponible sur le réseau à un instant T...)
                                        ai.CodeDeRetour = CodeDeRetour.EchecPermanent;
                                        break;
                                    case 2: //MT_DESTINATION_BLOCKED, le client ne souhaite plus recevoir de sms
                                        ai.CodeDeRetour = CodeDeRetour.Bloquer;
                                        break;
                                    case 4: // MT_MESSAGE_FAILED_TEMPORARY
                                        ai.CodeDeRetour = CodeDeRetour.EchecTemporaire;
                                        break;
                                    default:
                                        ai.CodeDeRetour = CodeDeRetour.Inconnue;
                                        break;
                                }

                                results.Add(ai);
                            }
                        }
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// These values are not the service's codes: service code 2 becomes Bloquer (0) and service
        /// code 1 becomes EchecPermanent (2), so a service code must never be cast straight to this
        /// enum.
        /// </summary>
        public enum CodeDeRetour
        {
            [Description("Le client ne souhaite plus recevoir de SMS")]
            Bloquer = 0,
            [Description("Le numéro de téléphone est invalide ou inconnu")]
            EchecPermanent = 2,
            [Description("Le SMS n'a pu être distribué pour des raisons techniques")]
            EchecTemporaire = 16,
            [Description("Erreur de inconnue")]
            Inconnue = -1
        }
    }
}
