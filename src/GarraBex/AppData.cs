/*
 * Builds service endpoint URLs, each rebuilt from ApiUrl on every read so a changed
 * GARRABEX_API_URL applies at once, and keeps a lazily created shared instance holding session
 * data: user, email, token, project, next room, appraisal ID and data-entry lock state.
 */
namespace GarraBex
{
    public class AppData
    {
        /// <summary>
        /// The records service; the GARRABEX_API_URL setting points the app at another host, and
        /// every endpoint is built on it.
        /// </summary>
        public static string ApiUrl => Environment.GetEnvironmentVariable("GARRABEX_API_URL") ?? "https://records-service.example/";
        /// <summary>
        /// Plain concatenation adds no slash, so ApiUrl must end in one; otherwise "api/project"
        /// runs straight into the host name.
        /// </summary>
        public static string ProjectServiceEndpoint => ApiUrl + "api/project";
        public static string AccountServiceEndpoint => ApiUrl + "api/account";
        public static string ContactServiceEndpoint => ApiUrl + "api/contact";
        public static string LineServiceEndpoint => ApiUrl + "api/appraisal";
        public static string ManufacturerServiceEndpoint => ApiUrl + "api/manufacturer";
        public static string AssetServiceEndpoint => ApiUrl + "api/asset/primaryonly";
        public static string StatusServiceEndpoint => ApiUrl + "api/project/updatestatus";
        public static string ImageUpdateEndpoint => ApiUrl + "api/appraisal/updateimages";

        public static AppData? _instance;
        public DataEntryLockState DataEntryLocks { get; } = new DataEntryLockState();
        public AppData()  
        { 
        }
        /// <summary>
        /// Created on first read; later reads return that same object unless _instance is assigned
        /// directly.
        /// </summary>
        public static AppData Instance => _instance ??= new AppData();
        public string? Username { get; set; }
        public string? EmailAddress { get; set; }
        public string? Token { get; set; }
        public int? _ProjectID { get; set; }
        public string? _NextRoom { get; set; }
        public int _appraisalID{ get; set; }

    }
}
