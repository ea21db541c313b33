namespace GarraBex
{
    public class AppData
    {
        public const string ApiUrl = "https://records-service.example/";
        /// <summary>
        /// Every endpoint repeats the ApiUrl host in full, so a host change means editing each
        /// constant.
        /// </summary>
        public const string ProjectServiceEndpoint = "https://records-service.example/api/project";
        public const string AccountServiceEndpoint = "https://records-service.example/api/account";
        public const string ContactServiceEndpoint = "https://records-service.example/api/contact";
        public const string LineServiceEndpoint = "https://records-service.example/api/appraisal";
        public const string ManufacturerServiceEndpoint = "https://records-service.example/api/manufacturer";
        public const string AssetServiceEndpoint = "https://records-service.example/api/asset/primaryonly";
        public const string StatusServiceEndpoint = "https://records-service.example/api/project/updatestatus";
        public const string ImageUpdateEndpoint = "https://records-service.example/api/appraisal/updateimages";

        public static AppData? _instance;
        public DataEntryLockState DataEntryLocks { get; } = new DataEntryLockState();
        public AppData()  
        { 
        }
        /// <summary>
        /// Created on first read; every later read returns the same instance.
        /// </summary>
        public static AppData Instance => _instance ??= new AppData();
        public string? Username { get; set; }
        public string? EmailAddress { get; set; }
        public string? Token { get; set; }
        /// <summary>
        /// _ProjectID reads null until set, while _appraisalID is not nullable and reads 0 until
        /// set.
        /// </summary>
        public int? _ProjectID { get; set; }
        public string? _NextRoom { get; set; }
        public int _appraisalID{ get; set; }

    }
}
