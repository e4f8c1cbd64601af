// Stand-in for ConfigPlugin: IConfiguration, the settings of one build configuration of the app.
namespace ConfigPlugin.Interfaces
{
    public interface IConfiguration
    {
        string CurrentConfiguration { get; }

        string UrlWebService { get; set; }

        string CloudDataBaseConnectionString { get; set; }

        string PushNotificationService { get; set; }

        string UrlAnalyticsService { get; set; }
    }
}
