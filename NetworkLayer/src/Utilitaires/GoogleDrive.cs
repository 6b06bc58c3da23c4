/*
 * Reads Google Sheets stored in Google Drive and reports them through the InfoFileFTP type brought
 * in from FtpClient. GetFiles, GetFilesFtp, GetSizeFiles and Download each obtain read-only OAuth
 * credentials and build Drive and Sheets services, aimed at the default endpoints or at the
 * address in the GESTION_API_GOOGLE variable. They then resolve a folder by name and list the
 * spreadsheets in it, either returning names, sizes and dates or exporting one tab as a
 * semicolon-separated CSV. The OAuth client secret comes from an embedded resource. The token is
 * cached on disk in a folder per instance id, so different ids keep separate authorizations. The
 * Drive and Sheets listing calls run synchronously; only the credential and the value fetch are
 * awaited.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using NetworkLayer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using Google.Apis.Sheets.v4;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Sheets.v4.Data;
using Google.Apis.Download;
using static NetworkLayer.Utilitaires.FtpClient;
using System.Reflection;
using System.Text.RegularExpressions;

namespace NetworkLayer.Utilitaires
{
    public class GoogleDrive
    {
        /// <summary>
        /// Root folder for the token caches; GetCredentialAsync trims trailing slashes from it and
        /// appends the instance id.
        /// </summary>
        private string path = "c:/etc/Rensaren/Google";
        // Adresse des services Drive et Sheets ; sans la variable, ceux de Google.
        public const string VariableAdresse = "GESTION_API_GOOGLE";
        /// <summary>
        /// Read once, when the type is initialized, so changing the variable later has no effect in
        /// a running process. Trailing slashes are trimmed and exactly one is appended, so a value
        /// with or without a final slash gives the same base.
        /// </summary>
        private static readonly string Adresse = Environment.GetEnvironmentVariable(VariableAdresse);
        private static readonly string BaseDrive = string.IsNullOrEmpty(Adresse) ? null : Adresse.TrimEnd('/') + "/drive/v3/";
        private static readonly string BaseSheets = string.IsNullOrEmpty(Adresse) ? null : Adresse.TrimEnd('/') + "/";
        private string id = "";
        /// <summary>
        /// The id selects the token cache folder, so each distinct id is authorized separately.
        /// </summary>
        public GoogleDrive(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// Only obtains a credential, which runs the authorization when no token is cached; the
        /// credential itself is discarded.
        /// </summary>
        public async Task TestConnect()
        { UserCredential credential = await GetCredentialAsync(); }

        /// <summary>
        /// Requests only the read-only Drive and Sheets scopes. A missing embedded secret raises
        /// FileNotFoundException before any network call. The token store path is built from the
        /// path field, then the id, then a token store folder. fullPath: true makes FileDataStore
        /// use that path as given rather than under the user's application data folder. When no
        /// usable token is stored, the broker runs the interactive user authorization.
        /// </summary>
        private async Task<UserCredential> GetCredentialAsync()
        {
            var scopes = new[] { DriveService.Scope.DriveReadonly, SheetsService.Scope.SpreadsheetsReadonly };

            var assembly = Assembly.GetExecutingAssembly();
            // Le nom exact de la ressource (namespace + fichier)
            string resourceName = "NetworkLayer.client_secret_YOUR_CLIENT_ID.apps.googleusercontent.com.json";
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    throw new FileNotFoundException("La ressource embarquée n'a pas été trouvée.");
                }

                return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                    GoogleClientSecrets.FromStream(stream).Secrets,
                    scopes,
                    "RensarenUser",
                    CancellationToken.None,
                    new FileDataStore(path.TrimEnd('\\').TrimEnd('/')+"/"+id + "/RensarenUser.TokenStore", fullPath: true)
                    );
            }
          
        }


        /// <summary>
        /// Manual end-to-end sequence. It finds the first folder named Work, takes the first
        /// spreadsheet in it, reads its tab list and exports the first tab to a CSV file named
        /// after the spreadsheet.
        /// </summary>
        public async Task testc()
        {
            
            var credential = await GetCredentialAsync();
            // Both services share the one credential; their BaseUri comes from the static fields.
            var drive = new DriveService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseDrive });
            var sheets = new SheetsService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseSheets });

            string sourceFolder    = "Work";

            var spreadsheets = ListSpreadsheetsName(drive, sourceFolder);
            if (spreadsheets.Count == 0) { Console.WriteLine("Aucun Google Sheet dans ce dossier (ou pas d'accès)."); return; }

            string sId = spreadsheets[0].Id; // On prend le premier




            // sId holds a folder id here, because ListSpreadsheetsName searches folders.
            spreadsheets = ListSpreadsheetsInFolder(drive, sId);
            if (spreadsheets.Count == 0) { Console.WriteLine("Aucun Google Sheet dans ce dossier (ou pas d'accès)."); return; }

           
            // 2) Lister les onglets
            var sheetList = ListSheets(sheets, spreadsheets[0].Id);

            await ExportTabToCsvAsync(sheets, spreadsheets[0].Id, sheetList[0].title, "C:/Users/jmartin/Documents/Rensaren/14.02/"+ FiltrerNomFichier(spreadsheets[0].Name) + ".csv");

        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars reports with '_', keeping the
        /// length the same; for example Q1/Q2 becomes Q1_Q2.
        /// </summary>
        private string FiltrerNomFichier(string nom)
        {
            // Récupère les caractères interdits par le système
            char[] invalidChars = Path.GetInvalidFileNameChars();

            // StringBuilder pour reconstruire une chaîne "propre"
            StringBuilder sb = new StringBuilder(nom.Length);

            foreach (char c in nom)
            {
                if (invalidChars.Contains(c))
                    sb.Append('_'); // On remplace par un tiret bas
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }






        /// <summary>
        /// Fetches the values of the whole tab by passing its title as the range, then writes one
        /// CSV line per row. An empty tab returns null Values, which becomes an empty list and
        /// leaves an empty file. Rows shorter than the widest row are padded with empty quoted
        /// cells, so every line has the same number of fields: rows [a] and [b,c] give "a";"" and
        /// "b";"c". The file is overwritten, not appended to.
        /// </summary>
        public async Task ExportTabToCsvAsync(
            SheetsService sheets,
            string spreadsheetId,
            string tabTitle,
            string outputCsvPath)
        {
            // 1) Lire toute la plage utilisée de l'onglet
            //    Range = "'Onglet'" suffit pour toute la plage utilisée.
            var req = sheets.Spreadsheets.Values.Get(spreadsheetId, tabTitle);

            var data = await req.ExecuteAsync();
            IList<IList<object>> rows = data.Values ?? new List<IList<object>>();

            // 2) Déterminer le nombre max de colonnes (certaines lignes peuvent être plus courtes)
            int maxCols = rows.Count == 0 ? 0 : rows.Max(r => r?.Count ?? 0);

            // 3) Écrire CSV compatible Excel (FR): séparateur ';' + UTF-8 + guillemets autour de chaque cellule
            StringBuilder sb = new StringBuilder();
            using (var writer = new StreamWriter(outputCsvPath, false, Encoding.UTF8))
            {
                foreach (var row in rows)
                {
                    for (int c = 0; c < maxCols; c++)
                    {
                        // A null row or a null cell gives an empty cell.
                        string cell = (row != null && c < row.Count && row[c] != null) ? row[c].ToString() : "";
                        if (c > 0) sb.Append(';');
                        sb.Append(EscapeCsv(cell));
                    }
                    writer.WriteLine(sb.ToString());
                    sb = new StringBuilder();
                }
            }
        }

        // Variante pour tout l'onglet (plage utilisée)
        public async Task ExportTabToCsvAsync(
            SheetsService sheets,
            string spreadsheetId,
            string tabTitle,
            FileStream outputFile)
        {
            // 1) Lire toute la plage utilisée de l'onglet
            //    Range = "'Onglet'" suffit pour toute la plage utilisée.
            var req = sheets.Spreadsheets.Values.Get(spreadsheetId, tabTitle);

            var data = await req.ExecuteAsync();
            IList<IList<object>> rows = data.Values ?? new List<IList<object>>();

            // 2) Déterminer le nombre max de colonnes (certaines lignes peuvent être plus courtes)
            int maxCols = rows.Count == 0 ? 0 : rows.Max(r => r?.Count ?? 0);

            // 3) Écrire CSV compatible Excel (FR): séparateur ';' + UTF-8 + guillemets autour de chaque cellule
            StringBuilder sb = new StringBuilder();
            // Produces the same output as the path overload, written into the caller's FileStream
            // from its current position. Disposing the StreamWriter also closes that FileStream,
            // so the stream cannot be used after this call.
            using (var writer = new StreamWriter(outputFile, Encoding.UTF8))
            {
                foreach (var row in rows)
                {
                    for (int c = 0; c < maxCols; c++)
                    {
                        string cell = (row != null && c < row.Count && row[c] != null) ? row[c].ToString() : "";
                        if (c > 0) sb.Append(';');
                        sb.Append(EscapeCsv(cell));
                    }
                    writer.WriteLine(sb.ToString());
                    sb = new StringBuilder();
                }
            }
        }


       
      

        /// <summary>
        /// Wraps a tab title for A1 notation, doubling apostrophes: Bob's becomes 'Bob''s'.
        /// </summary>
        private string QuoteSheetName(string name)
        {
            // A1 notation : on doit quoter si besoin (et échapper les ' en les doublant)
            string inner = name.Replace("'", "''");
            return "'" + inner + "'";
        }

        /// <summary>
        /// Doubles embedded double quotes and turns CR into a space before quoting the cell; LF
        /// characters stay inside the quotes.
        /// </summary>
        private string EscapeCsv(string s)
        {
            string t = s.Replace("\"", "\"\"").Replace('\r', ' ');
            return "\"" + t + "\"";
        }

        /// <summary>
        /// Escapes a value for a string literal in a Drive query. Backslashes are doubled first so
        /// that the backslash added before an apostrophe is not doubled again: O'Brien becomes
        /// O\'Brien. Null gives an empty value.
        /// </summary>
        private string EscapeQueryValue(string value)
        {
            return (value ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
        }

       

        /// <summary>
        /// The Fields mask limits the response to each tab's id and title; SheetId.Value throws if
        /// an id is absent.
        /// </summary>
        public List<SheetInfo> ListSheets(SheetsService sheets, string spreadsheetId)
        {
            var req = sheets.Spreadsheets.Get(spreadsheetId);
            req.Fields = "sheets(properties(sheetId,title))"; // réponse réduite

            var ss = req.Execute();
            return ss.Sheets.Select(s => new SheetInfo(
                s.Properties.SheetId.Value,
                s.Properties.Title
            )).ToList();
        }

        /// <summary>
        /// Lists non-trashed Google Sheets files whose parent is folderId, shared drives included.
        /// Only one request is made, with PageSize 100, so the result holds at most that first
        /// page. A null Files list becomes an empty list.
        /// </summary>
        public List<Google.Apis.Drive.v3.Data.File> ListSpreadsheetsInFolder( DriveService drive, string folderId)
        {
            var req = drive.Files.List();
            req.Q = "'" + EscapeQueryValue(folderId) + "' in parents and mimeType='application/vnd.google-apps.spreadsheet' and trashed=false";
            req.Fields = "files(id,name,parents,modifiedTime,fileExtension,mimeType)";
            req.PageSize = 100;
            req.SupportsAllDrives = true;
            req.IncludeItemsFromAllDrives = true;

            var res = req.Execute();
            if (res.Files == null)
                return new List<Google.Apis.Drive.v3.Data.File>();  // retourne une liste vide

            return res.Files.ToList();
        }
        /// <summary>
        /// The same query, narrowed to an exact name match.
        /// </summary>
        public List<Google.Apis.Drive.v3.Data.File> ListSpreadsheetsInFolderName(DriveService drive, string folderId, string Name)
        {
            var req = drive.Files.List();
            req.Q = "'" + EscapeQueryValue(folderId) + "' in parents and mimeType='application/vnd.google-apps.spreadsheet' and name='" + EscapeQueryValue(Name) + "' and trashed=false";
            req.Fields = "files(id,name,parents,modifiedTime,fileExtension,mimeType)";
            req.PageSize = 100;
            req.SupportsAllDrives = true;
            req.IncludeItemsFromAllDrives = true;


            var res = req.Execute();
            if (res.Files == null)
                return new List<Google.Apis.Drive.v3.Data.File>();  // retourne une liste vide

            return res.Files.ToList();
        }

        /// <summary>
        /// Despite its name, searches for folders, not spreadsheets, with the given name anywhere
        /// in Drive; callers take the first hit as the folder to list.
        /// </summary>
        public List<Google.Apis.Drive.v3.Data.File> ListSpreadsheetsName(DriveService drive, string Name)
        {
            var req = drive.Files.List();
            req.Q =  "mimeType='application/vnd.google-apps.folder' and name='" + EscapeQueryValue(Name) + "' and trashed=false";
            req.Fields = "files(id,name,parents,modifiedTime,fileExtension,mimeType)";
            req.PageSize = 100;
            req.SupportsAllDrives = true;
            req.IncludeItemsFromAllDrives = true;

            var res = req.Execute();
            if (res.Files == null)
                return new List<Google.Apis.Drive.v3.Data.File>();  // retourne une liste vide

            return res.Files.ToList();
        }


        /// <summary>
        /// The whole trimmed path is used as one folder name, so A/B searches for a folder
        /// literally named A/B. With no match, or with an empty path, the Drive root is listed. A
        /// file is kept when its MIME type contains type as a substring. The listing calls' Fields
        /// masks do not request a size, so Size is normally null and reported as 0.
        /// </summary>
        public async Task<InfoFileFTP[]> GetFilesFtp(string path, string type)
        {
            path = path.TrimEnd('\\').TrimEnd('/');
            var files = new List<InfoFileFTP>();
            var credential = await GetCredentialAsync();
            var drive = new DriveService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseDrive });



            // root is Drive's alias for the user's top-level folder.
            string sourceFolder = "root";
            if (path != "")
            {
                string subPath = path;
                var spreadsheetsInFolder = ListSpreadsheetsName(drive, subPath);
                if (spreadsheetsInFolder.Count > 0) { sourceFolder = spreadsheetsInFolder[0].Id; }
            }
            var spreadsheets = ListSpreadsheetsInFolder(drive, sourceFolder);
            foreach (var gsFile in spreadsheets)
            {
                // An empty type matches every file, since IndexOf with an empty string returns 0.
                if (gsFile.MimeType.IndexOf(type) >= 0)
                {
                    files.Add(new InfoFileFTP(gsFile.Name, gsFile.Size ?? 0, gsFile.ModifiedTimeDateTimeOffset?.DateTime ?? DateTime.MinValue)); // Fichiers
                }
            }
            return files.ToArray();
        }

        /// <summary>
        /// Exports one tab of the first spreadsheet named FileName in the resolved folder whose
        /// MIME type contains type. The tab chosen is the one titled onglet, else one titled
        /// importation in any letter case, else the first tab. If no file matches, nothing is
        /// written to outputFile.
        /// </summary>
        public async Task Download(string path, string type, string FileName,string onglet, FileStream outputFile)
        {
            path = path.TrimEnd('\\').TrimEnd('/');
            var credential = await GetCredentialAsync();
            var drive = new DriveService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseDrive });
            var sheets = new SheetsService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseSheets });



            string sourceFolder = "root";
            if (path != "")
            {
                string subPath = path;
                var spreadsheetsInFolder = ListSpreadsheetsName(drive, subPath);
                if (spreadsheetsInFolder.Count >0) {sourceFolder = spreadsheetsInFolder[0].Id;}
            }
            var spreadsheets = ListSpreadsheetsInFolderName(drive, sourceFolder,FileName);
            foreach (var gsFile in spreadsheets)
            {
                if (gsFile.MimeType.IndexOf(type) >= 0)
                {
                    var sheetList = ListSheets(sheets, gsFile.Id);
                    var ong = sheetList.FirstOrDefault(s => s.title == onglet);
                    if (ong == null) { ong = sheetList.FirstOrDefault(s => s.title.ToLower() == "importation"); }
                    // sheetList[0] throws if the spreadsheet reports no tabs.
                    if (ong == null) { ong = sheetList[0]; }

                    await ExportTabToCsvAsync(sheets, gsFile.Id, ong.title, outputFile);
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same folder, file and tab selection as the FileStream overload, but writes to a
        /// file path that is overwritten.
        /// </summary>
        public async Task Download(string path, string type, string FileName,string onglet, string outputFile)
        {
            path = path.TrimEnd('\\').TrimEnd('/');
            var credential = await GetCredentialAsync();
            var drive = new DriveService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseDrive });
            var sheets = new SheetsService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseSheets });



            string sourceFolder = "root";
            if (path != "")
            {
                string subPath = path;
                var spreadsheetsInFolder = ListSpreadsheetsName(drive, subPath);
                if (spreadsheetsInFolder.Count >0) {sourceFolder = spreadsheetsInFolder[0].Id;}
            }
            var spreadsheets = ListSpreadsheetsInFolderName(drive, sourceFolder,FileName);
            foreach (var gsFile in spreadsheets)
            {
                if (gsFile.MimeType.IndexOf(type) >= 0)
                {
                    var sheetList = ListSheets(sheets, gsFile.Id);
                    var ong = sheetList.FirstOrDefault(s => s.title == onglet);
                    if (ong == null) { ong = sheetList.FirstOrDefault(s => s.title.ToLower() == "importation"); }
                    if (ong == null) { ong = sheetList[0]; }

                    await ExportTabToCsvAsync(sheets, gsFile.Id, ong.title, outputFile);
                    break;
                }
            }
        }

        /// <summary>
        /// Maps each matching spreadsheet name to its size, usually 0 as in GetFilesFtp.
        /// </summary>
        public async Task<Dictionary<string, long>> GetSizeFiles(string path, string type)
        {
            path = path.TrimEnd('\\').TrimEnd('/');
            var files = new Dictionary<string, long>();
            var credential = await GetCredentialAsync();
            var drive = new DriveService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseDrive });



            string sourceFolder = "root";
            if (path != "")
            {
                string subPath = path;
                var spreadsheetsInFolder = ListSpreadsheetsName(drive, subPath);
                if (spreadsheetsInFolder.Count >0) {sourceFolder = spreadsheetsInFolder[0].Id;}
            }
            var spreadsheets = ListSpreadsheetsInFolder(drive, sourceFolder);
            foreach (var gsFile in spreadsheets)
            {
                if (gsFile.MimeType.IndexOf(type) >= 0)
                {
                    // When names repeat, the first listed entry is kept.
                    if (files.ContainsKey(gsFile.Name) == false)
                    {
                        files.Add(gsFile.Name, gsFile.Size?? 0); // Fichiers
                    }

                }
            }

            return files;
        }


        /// <summary>
        /// Converts the wildcard filter into an anchored regex: '?' becomes one character and '*'
        /// any run, so *.csv becomes ^(.*).csv$. Other characters go into the pattern unchanged, so
        /// a '.' matches any character. The name is tested with its extension appended when Drive
        /// reports one, but the entry returned is the bare name.
        /// </summary>
        public async Task<string[]> GetFiles(string path, string type, string Filtre = "*")
        {
            path = path.TrimEnd('\\').TrimEnd('/');
            var files = new List<string>();
            var credential = await GetCredentialAsync();
            var drive = new DriveService(new BaseClientService.Initializer { HttpClientInitializer = credential, ApplicationName = "Rensaren", BaseUri = BaseDrive });



            string sourceFolder = "root";
            if (path != "")
            {
                string subPath = path;
                var spreadsheetsInFolder = ListSpreadsheetsName(drive, subPath);
                if (spreadsheetsInFolder.Count >0) {sourceFolder = spreadsheetsInFolder[0].Id;}
            }
            var spreadsheets = ListSpreadsheetsInFolder(drive, sourceFolder);
            var regex = new Regex("^" + Filtre.Replace("?", "(.)").Replace("*", "(.*)") + "$");
            foreach (var gsFile in spreadsheets)
            {
                if (gsFile.MimeType.IndexOf(type) >= 0)
                {
                    if (regex.IsMatch(gsFile.Name + (gsFile.FileExtension != null ? "." + gsFile.FileExtension : "")))
                    {
                        files.Add(gsFile.Name); // Fichiers
                    }
                }
            }

            return files.ToArray();
        }
    }

    /// <summary>
    /// Id and title of one tab, as returned by ListSheets; Download picks a tab by comparing
    /// titles.
    /// </summary>
    public class SheetInfo
    {
        public int sheetId;
        public string title;

        public SheetInfo(int sheetId, string title)
        {
            this.sheetId = sheetId;
            this.title = title;
        }
    }
}
