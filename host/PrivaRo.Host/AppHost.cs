using System;
using System.IO;
using BRIRALIAMobileDataAccess;
using Phone;
using PrivaRo.Abstractions;
using Xamarin.Forms;

namespace PrivaRo.Host
{
    /// <summary>
    /// What the phone's platform project did before handing over to the app: the data folder, the
    /// local database, the platform services, then App itself, started.
    /// </summary>
    public static class AppHost
    {
        public const string DatabaseFileName = "babycare.db3";

        /// <summary>
        /// Starts the app on the phone platform stand-in. The data folder is PRIVARO_DATA, or
        /// ./privaro-data when it is not set.
        /// </summary>
        public static App Start()
        {
            string dataFolder = Path.GetFullPath(Environment.GetEnvironmentVariable("PRIVARO_DATA") ?? "privaro-data");
            Directory.CreateDirectory(dataFolder);
            PhonePlatform.Init(dataFolder);

            string databasePath = Path.Combine(dataFolder, DatabaseFileName);
            new DatabaseContext(databasePath).InitializeDatabase();
            var unitOfWork = new UnitOfWork(databasePath);

            DependencyService.RegisterSingleton<IFileUtil>(new FileUtil(Path.Combine(dataFolder, "images")));

            string apiUrl = Environment.GetEnvironmentVariable("PRIVARO_API_URL");
            if (!string.IsNullOrEmpty(apiUrl))
            {
                apiUrl = apiUrl.TrimEnd('/') + "/";
                Locations.PRIVACY_POLICY_BLOB_PATH = apiUrl + "files/PDF/PrivacyStatement.pdf";
                Locations.TERMS_CONDITIONS_BLOB_PATH = apiUrl + "files/PDF/TermsConditions.pdf";
            }

            App app = PhonePlatform.Run(() => new App(new PlatformInitializer(), unitOfWork));
            PhonePlatform.Run(() => app.SendStart());
            return app;
        }
    }
}
