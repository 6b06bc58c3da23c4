/*
 * Remplaçant du client Google.Apis.Sheets.v4, qui n'est pas servi : le service Sheets
 * en lecture seule, avec les seuls appels que fait GoogleDrive (propriétés des onglets
 * d'un classeur, valeurs d'une plage), écrits sur les requêtes REST de Google.Apis.
 */
using System.Collections.Generic;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;
using Newtonsoft.Json;

namespace Google.Apis.Sheets.v4
{
    public class SheetsService : BaseClientService
    {
        public static class Scope
        {
            public const string SpreadsheetsReadonly = "https://www.googleapis.com/auth/spreadsheets.readonly";
        }

        public SheetsService(Initializer initializer) : base(initializer)
        {
            Spreadsheets = new SpreadsheetsResource(this);
        }

        public override string Name => "sheets";

        public override string BaseUri => BaseUriOverride ?? "https://sheets.googleapis.com/";

        public override string BasePath => "";

        public override IList<string> Features => new string[0];

        public virtual SpreadsheetsResource Spreadsheets { get; }
    }

    /// <summary>
    /// Requête GET d'une ressource Sheets, dont les paramètres de chemin sont déclarés par le type.
    /// </summary>
    public abstract class SheetsGetRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected SheetsGetRequest(IClientService service) : base(service)
        {
        }

        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        public override string HttpMethod => "GET";

        protected void AddParameter(string name, string type)
        {
            RequestParameters.Add(name, new Parameter { Name = name, IsRequired = type == "path", ParameterType = type });
        }

        protected override void InitParameters()
        {
            base.InitParameters();
            AddParameter("fields", "query");
        }
    }

    public class SpreadsheetsResource
    {
        private readonly IClientService _Service;

        public SpreadsheetsResource(IClientService service)
        {
            _Service = service;
            Values = new ValuesResource(service);
        }

        public virtual ValuesResource Values { get; }

        public virtual GetRequest Get(string spreadsheetId)
        {
            return new GetRequest(_Service, spreadsheetId);
        }

        public class GetRequest : SheetsGetRequest<Data.Spreadsheet>
        {
            public GetRequest(IClientService service, string spreadsheetId) : base(service)
            {
                SpreadsheetId = spreadsheetId;
                InitParameters();
            }

            [RequestParameter("spreadsheetId", RequestParameterType.Path)]
            public virtual string SpreadsheetId { get; private set; }

            public override string MethodName => "get";

            public override string RestPath => "v4/spreadsheets/{spreadsheetId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                AddParameter("spreadsheetId", "path");
            }
        }

        public class ValuesResource
        {
            private readonly IClientService _Service;

            public ValuesResource(IClientService service)
            {
                _Service = service;
            }

            public virtual GetRequest Get(string spreadsheetId, string range)
            {
                return new GetRequest(_Service, spreadsheetId, range);
            }

            public class GetRequest : SheetsGetRequest<Data.ValueRange>
            {
                public GetRequest(IClientService service, string spreadsheetId, string range) : base(service)
                {
                    SpreadsheetId = spreadsheetId;
                    Range = range;
                    InitParameters();
                }

                [RequestParameter("spreadsheetId", RequestParameterType.Path)]
                public virtual string SpreadsheetId { get; private set; }

                [RequestParameter("range", RequestParameterType.Path)]
                public virtual string Range { get; private set; }

                public override string MethodName => "get";

                public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values/{range}";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    AddParameter("spreadsheetId", "path");
                    AddParameter("range", "path");
                }
            }
        }
    }
}

namespace Google.Apis.Sheets.v4.Data
{
    public class Spreadsheet
    {
        [JsonProperty("sheets")]
        public virtual IList<Sheet> Sheets { get; set; }
    }

    public class Sheet
    {
        [JsonProperty("properties")]
        public virtual SheetProperties Properties { get; set; }
    }

    public class SheetProperties
    {
        [JsonProperty("sheetId")]
        public virtual int? SheetId { get; set; }

        [JsonProperty("title")]
        public virtual string Title { get; set; }
    }

    public class ValueRange
    {
        [JsonProperty("values")]
        public virtual IList<IList<object>> Values { get; set; }
    }
}
