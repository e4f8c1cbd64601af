/*
 * Holds service endpoints and a cloud database connection string behind IConfiguration;
 * CurrentConfiguration is always "Dev".
 */
using ConfigPlugin.Interfaces;

namespace PrivaRo.Config
{
    public class Configuration : IConfiguration
    {
        public string CurrentConfiguration => "Dev";
        public string UrlWebService { get; set; }
        public string CloudDataBaseConnectionString { get; set; }
        public string PushNotificationService { get; set; }
        public string UrlAnalyticsService { get; set; }
    }
}
