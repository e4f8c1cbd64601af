// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider (Syncfusion.Licensing): it keeps the
// key it is given and does nothing else; no key is made and nothing is checked.
namespace Syncfusion.Licensing
{
    /// <summary>Takes the licence key the app registers.</summary>
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The key last registered.</summary>
        internal static string LicenseKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            LicenseKey = licenseKey;
        }
    }
}
